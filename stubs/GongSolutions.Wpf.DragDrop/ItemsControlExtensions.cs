/*
 * Stand-in for gong-wpf-dragdrop's ItemsControlExtensions, written from the project's calls:
 * SetSelectedItem selects the given item in a list control; SetItemSelected also in a tree.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace GongSolutions.Wpf.DragDrop.Utilities
{
    public static class ItemsControlExtensions
    {
        public static void SetSelectedItem(this ItemsControl itemsControl, object item)
        {
            if (itemsControl is Selector selector)
            {
                selector.SelectedItem = item;
            }
        }

        public static void SetItemSelected(this ItemsControl itemsControl, object item, bool selected)
        {
            if (itemsControl is Selector selector)
            {
                selector.SelectedItem = selected ? item : null;
            }
            else if (itemsControl.ItemContainerGenerator.ContainerFromItem(item) is TreeViewItem treeItem)
            {
                treeItem.IsSelected = selected;
            }
        }
    }
}
