/*
 * Window-chrome event handlers for a window template kept in a resource dictionary. Since the
 * handlers are not on the window itself, each one reaches its Window through the sender's
 * TemplatedParent. It then drags, closes, minimizes, or toggles between maximized and normal.
 */
using System.Windows;
using System.Windows.Input;

namespace WelviVia.Style {
    public partial class BRAVATIXPopWindow : ResourceDictionary {
        //窗体拖动
        private void BRAVATIXPopWindow_MouseLeftButtonDown(object sender, MouseEventArgs e) {
            // The sender must sit inside a Window's control template, or this cast fails.
            var window = (Window)((FrameworkElement)sender).TemplatedParent;
            // WPF's DragMove throws unless the left button is down, so the pressed check guards
            // it.
            if (e.LeftButton == MouseButtonState.Pressed) {
                window.DragMove();
            }
        }

        //关闭窗体
        private void BRAVATIXPopWindowBtnClose_Click(object sender, RoutedEventArgs e) {
            var window = (Window)((FrameworkElement)sender).TemplatedParent;
            window.Close();
        }

        //最小化窗体
        private void BRAVATIXPopWindowBtnMinimized_Click(object sender, RoutedEventArgs e) {
            var window = (Window)((FrameworkElement)sender).TemplatedParent;
            window.WindowState = WindowState.Minimized;
        }

        //最大化窗体
        private void BRAVATIXPopWindowBtnMaxNormal_Click(object sender, RoutedEventArgs e) {
            var window = (Window)((FrameworkElement)sender).TemplatedParent;
            if (window.WindowState == WindowState.Maximized) {
                window.WindowState = WindowState.Normal;
            } else {
                // Capping the size at the work area keeps the maximized window out of the taskbar
                // area. These limits stay in place after the window is restored to Normal.
                window.MaxWidth = SystemParameters.WorkArea.Width;
                window.MaxHeight = SystemParameters.WorkArea.Height;
                window.WindowState = WindowState.Maximized;
            }
        }
    }
}
