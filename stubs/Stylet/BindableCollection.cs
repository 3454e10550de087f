/*
 * Stand-in for Stylet's BindableCollection, written from the project's calls: an
 * ObservableCollection whose changes run on the UI thread (lists are filled from worker
 * threads), with AddRange and Refresh. Without a WPF Application (tests) it works in place.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;

namespace Stylet
{
    public class BindableCollection<T> : ObservableCollection<T>
    {
        public BindableCollection()
        {
        }

        /// <summary>Adds all items and raises one Reset instead of one event per item.</summary>
        public void AddRange(IEnumerable<T> items)
        {
            OnUIThread(() =>
            {
                CheckReentrancy();
                foreach (var item in items)
                {
                    Items.Add(item);
                }
                RaiseReset();
            });
        }

        /// <summary>Tells bound views to re-read the whole list.</summary>
        public void Refresh()
        {
            OnUIThread(RaiseReset);
        }

        private void RaiseReset()
        {
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void InsertItem(int index, T item) => OnUIThread(() => base.InsertItem(index, item));

        protected override void SetItem(int index, T item) => OnUIThread(() => base.SetItem(index, item));

        protected override void RemoveItem(int index) => OnUIThread(() => base.RemoveItem(index));

        protected override void MoveItem(int oldIndex, int newIndex) => OnUIThread(() => base.MoveItem(oldIndex, newIndex));

        protected override void ClearItems() => OnUIThread(() => base.ClearItems());

        private static void OnUIThread(Action action)
        {
            object dispatcher = UIDispatcher();
            if (dispatcher == null || !RunOn(dispatcher, action))
            {
                action();
            }
        }

        /// <summary>Runs the action on the dispatcher's thread; false when already on it.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool RunOn(object dispatcher, Action action)
        {
            var d = (Dispatcher)dispatcher;
            if (d.CheckAccess())
            {
                return false;
            }
            d.Invoke(action);
            return true;
        }

        private static bool noWpf;

        /// <summary>The application's dispatcher, or null when there is no WPF application.</summary>
        private static object UIDispatcher()
        {
            if (noWpf)
            {
                return null;
            }
            try
            {
                return AppDispatcher();
            }
            catch (Exception)
            {
                // PresentationFramework cannot be loaded (tests under Mono).
                noWpf = true;
                return null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Dispatcher AppDispatcher() => Application.Current?.Dispatcher;
    }
}
