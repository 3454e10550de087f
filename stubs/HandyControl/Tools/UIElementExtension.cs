/*
 * Stand-in for HandyControl's UIElement extensions, written from the project's calls: Show, Hide
 * and Collapse set the element's Visibility.
 */
using System.Windows;

namespace HandyControl.Tools.Extension
{
    public static class UIElementExtension
    {
        public static void Show(this UIElement element) => element.Visibility = Visibility.Visible;

        public static void Hide(this UIElement element) => element.Visibility = Visibility.Hidden;

        public static void Collapse(this UIElement element) => element.Visibility = Visibility.Collapsed;
    }
}
