/*
 * Stand-in for Stylet's Conductor<T>.Collection.OneActive, written from the project's calls:
 * holds a list of screens of which one is active (the tabs of the main window).
 */
namespace Stylet
{
    public static class Conductor<T> where T : class
    {
        public static class Collection
        {
            public class OneActive : Screen, IChildDelegate
            {
                private T activeItem;

                public BindableCollection<T> Items { get; } = new BindableCollection<T>();

                public T ActiveItem
                {
                    get => activeItem;
                    set => SetAndNotify(ref activeItem, value);
                }

                /// <summary>Adds the item if new, deactivates the old active item and activates this one.</summary>
                public void ActivateItem(T item)
                {
                    if (item == null)
                    {
                        return;
                    }
                    if (!Items.Contains(item))
                    {
                        Items.Add(item);
                    }
                    if (item is Screen screen)
                    {
                        screen.Parent = this;
                    }
                    if (!ReferenceEquals(item, ActiveItem))
                    {
                        (ActiveItem as Screen)?.Deactivate();
                        ActiveItem = item;
                    }
                    if (IsActive)
                    {
                        (item as Screen)?.Activate();
                    }
                }

                /// <summary>Removes the item; when it was active, its neighbour becomes active.</summary>
                public void CloseItem(T item)
                {
                    int index = Items.IndexOf(item);
                    if (index < 0)
                    {
                        return;
                    }
                    if (item is Screen screen)
                    {
                        screen.Deactivate();
                        screen.Parent = null;
                    }
                    if (ReferenceEquals(item, ActiveItem))
                    {
                        T next = null;
                        if (index + 1 < Items.Count)
                        {
                            next = Items[index + 1];
                        }
                        else if (index > 0)
                        {
                            next = Items[index - 1];
                        }
                        Items.RemoveAt(index);
                        ActiveItem = null;
                        ActivateItem(next);
                    }
                    else
                    {
                        Items.RemoveAt(index);
                    }
                }

                void IChildDelegate.CloseItem(object item, bool? dialogResult)
                {
                    CloseItem(item as T);
                }

                internal override void OnActivated()
                {
                    (ActiveItem as Screen)?.Activate();
                }

                internal override void OnDeactivating()
                {
                    (ActiveItem as Screen)?.Deactivate();
                }
            }
        }
    }
}
