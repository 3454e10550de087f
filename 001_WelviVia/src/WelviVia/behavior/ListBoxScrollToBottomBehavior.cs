/*
 * Keeps a ListBox scrolled to its newest entry: once attached, every change to its Items
 * collection scrolls the last item into view, and detaching unhooks the handler so the ListBox no
 * longer references this behavior.
 */
using HandyControl.Interactivity;
using System.Collections.Specialized;
using System.Windows.Controls;

namespace WelviVia.behavior {
    public class ListBoxScrollToBottomBehavior : Behavior<ListBox> {
        protected override void OnAttached() {
            base.OnAttached();
            ((INotifyCollectionChanged)this.AssociatedObject.Items).CollectionChanged += ListBoxScrollToBottomBehavior_CollectionChanged;
        }
        protected override void OnDetaching() {
            base.OnDetaching();
            ((INotifyCollectionChanged)this.AssociatedObject.Items).CollectionChanged -= ListBoxScrollToBottomBehavior_CollectionChanged;
        }
        private void ListBoxScrollToBottomBehavior_CollectionChanged(object sender,
                NotifyCollectionChangedEventArgs e) {
            // The HasItems check stops Count - 1 from becoming -1 when a change such as a Clear
            // leaves the list empty.
            if (this.AssociatedObject.HasItems) {
                this.AssociatedObject.ScrollIntoView(
                    this.AssociatedObject.Items[this.AssociatedObject.Items.Count - 1]);
            }
        }
    }
}
