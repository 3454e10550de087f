/*
 * Stand-in for gong-wpf-dragdrop's ItemsControlExtensions, written from the project's one call:
 * SetSelectedItem selects the given item in a list control.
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
    }
}
