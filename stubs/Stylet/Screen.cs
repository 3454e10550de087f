/*
 * Stand-in for Stylet's Screen and IViewAware, written from the project's calls. A screen knows
 * its view and its parent (a conductor or the window showing it), is activated/deactivated by
 * them, and asks its parent to close it through RequestClose.
 */
using System.Threading.Tasks;
using System.Windows;

namespace Stylet
{
    /// <summary>A view model that is told which view shows it.</summary>
    public interface IViewAware
    {
        UIElement View { get; }

        void AttachView(UIElement view);
    }

    /// <summary>Something that can close one of its child screens (a conductor or a window).</summary>
    internal interface IChildDelegate
    {
        void CloseItem(object item, bool? dialogResult);
    }

    public class Screen : PropertyChangedBase, IViewAware
    {
        private string displayName;

        public Screen()
        {
            displayName = GetType().FullName;
        }

        /// <summary>Shown as the window title; defaults to the type's full name.</summary>
        public string DisplayName
        {
            get => displayName;
            set => SetAndNotify(ref displayName, value);
        }

        public bool IsActive { get; private set; }

        public object Parent { get; set; }

        public UIElement View { get; private set; }

        public void AttachView(UIElement view)
        {
            View = view;
            if (view is FrameworkElement fe)
            {
                fe.Loaded += (s, e) => OnViewLoaded();
            }
        }

        internal void Activate()
        {
            if (IsActive)
            {
                return;
            }
            IsActive = true;
            OnActivate();
            OnActivated();
        }

        internal void Deactivate()
        {
            if (!IsActive)
            {
                return;
            }
            OnDeactivating();
            IsActive = false;
            OnDeactivate();
        }

        /// <summary>Lets a conductor pass activation on to its active item.</summary>
        internal virtual void OnActivated()
        {
        }

        internal virtual void OnDeactivating()
        {
        }

        protected virtual void OnActivate()
        {
        }

        protected virtual void OnDeactivate()
        {
        }

        /// <summary>Called each time the view's Loaded event fires.</summary>
        protected virtual void OnViewLoaded()
        {
        }

        public virtual Task<bool> CanCloseAsync()
        {
            return Task.FromResult(true);
        }

        /// <summary>Asks the parent (conductor or window) to close this screen.</summary>
        public void RequestClose(bool? dialogResult = null)
        {
            (Parent as IChildDelegate)?.CloseItem(this, dialogResult);
        }
    }
}
