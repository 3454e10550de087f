/*
 * Keeps a ListBox scrolled to its newest entry. The behavior subscribes to the item collection's
 * change events when attached and unsubscribes when detached. After each change it scrolls the
 * last item into view.
 */
using HandyControl.Interactivity;
using System.Collections.Specialized;
using System.Windows.Controls;

namespace TelnoRa.behavior
{
    public class ListBoxScrollToBottomBehavior : Behavior<ListBox>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            ((INotifyCollectionChanged)AssociatedObject.Items).CollectionChanged += ListBoxScrollToBottomBehavior_CollectionChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            ((INotifyCollectionChanged)AssociatedObject.Items).CollectionChanged -= ListBoxScrollToBottomBehavior_CollectionChanged;
        }

        private void ListBoxScrollToBottomBehavior_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // After a Clear there are no items, so no scroll is attempted.
            if (AssociatedObject.HasItems)
            {
                AssociatedObject.ScrollIntoView(AssociatedObject.Items[AssociatedObject.Items.Count - 1]);
            }
        }
    }
}
