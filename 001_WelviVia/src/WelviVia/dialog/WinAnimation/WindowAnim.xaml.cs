/*
 * Borderless window with a shadow border, double-click maximize, drag-to-restore from the
 * maximized state and an animated close. mRestoreForDragMove links the handlers: a mouse press on
 * the maximized window sets it, the first mouse move uses and clears it, and releasing the left
 * button clears it.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace WelviVia.dialog.WinAnimation
{
    /// <summary>
    /// WindowAnim.xaml 的交互逻辑
    /// </summary>
    public partial class WindowAnim : Window
    {
        bool mRestoreForDragMove;

        public WindowAnim()
        {
            InitializeComponent();
            // Clearing the flag on release stops a plain click on a maximized window from
            // restoring it on a later mouse move.
            this.MouseLeftButtonUp += delegate (object s, MouseButtonEventArgs e) {
                mRestoreForDragMove = false;
            };
        }

        private void Window_StateChanged(object sender, System.EventArgs e)
        {
            switch (this.WindowState)
            {
                case WindowState.Maximized://当窗口最大化显示时，需要给窗口设置一个最大宽高，正好等于屏幕的宽高，否则窗口内容超出屏幕范围
                    this.MaxWidth = SystemParameters.WorkArea.Width + 16;
                    this.MaxHeight = SystemParameters.WorkArea.Height + 16;
                    // Maximized uses a 5-pixel window border and no shadow margin; Normal below
                    // swaps this for no border and a 10-pixel margin.
                    this.BorderThickness = new Thickness(5);
                    WindowShadowBorder.Margin = new Thickness(0);
                    break;

                case WindowState.Normal://当窗口恢复正常大小时，需要给窗口四周留出一点空隙，让出空间显示四周的阴影
                    this.BorderThickness = new Thickness(0);
                    WindowShadowBorder.Margin = new Thickness(10);
                    break;
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                // Double-click toggles maximize only when the window can be resized.
                if (this.ResizeMode == ResizeMode.CanResize || this.ResizeMode == ResizeMode.CanResizeWithGrip)
                {
                    this.WindowState = (this.WindowState == WindowState.Maximized) ? WindowState.Normal : WindowState.Maximized;
                }
            }
            else
            {
                // Records whether the drag began on a maximized window, so OnMouseMove knows to
                // restore it first.
                mRestoreForDragMove = (this.WindowState == WindowState.Maximized);
                this.DragMove();
            }
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (mRestoreForDragMove)
            {
                mRestoreForDragMove = false;

                this.WindowState = WindowState.Normal;
                var point = e.MouseDevice.GetPosition(this);
                // Places the restored window so the cursor keeps its relative spot: with point.X
                // 960, grid width 800 and work area 1920, Left = 960 − 800·960/1920 − 10 = 550.
                this.Left = point.X
                        - (this.ClientGrid.ActualWidth * point.X / SystemParameters.WorkArea.Width)
                        - (this.WindowShadowBorder.Margin.Left);
                this.Top = point.Y
                        - (this.ClientGrid.ActualHeight * point.Y / SystemParameters.WorkArea.Height)
                        - (this.WindowShadowBorder.Margin.Top);
                this.DragMove();
            }
        }

        private void CloseWindowButton_Click(object sender, RoutedEventArgs e)
        {
            // The HideWindow storyboard comes from the window's resources; if it is absent the
            // button does nothing, otherwise the window closes only when the animation completes.
            Storyboard hideWindow = (Storyboard)this.Resources["HideWindow"];
            if (hideWindow != null)
            {
                hideWindow.Completed += delegate (object a, System.EventArgs b)
                {
                    this.Close();
                };
                hideWindow.Begin(this);
            }
        }
    }
}
