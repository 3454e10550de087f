/*
 * Code-behind for the borderless startup window. Because WindowStyle is None, the window provides
 * its own controls: the title strip drags the window and the close glyph ends the process. Max
 * toggles between maximized and normal, and Min minimizes.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace WelviVia.Page.Init
{
    /// <summary>
    /// StartUpView.xaml 的交互逻辑
    /// </summary>
    public partial class StartUpView : Window
    {
        private readonly bool IsFull = false;
        public StartUpView()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 当窗口双击的时候
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Max(object sender, MouseButtonEventArgs e)
        {
            if (WindowState == WindowState.Maximized)
            {
                WindowState = WindowState.Normal;
            }
            else
            {
                // Capping the maximum size at the work area, plus 5 pixels, keeps a borderless
                // maximized window from covering the taskbar.
                MaxHeight = SystemParameters.WorkArea.Height + 5;
                MaxWidth = SystemParameters.WorkArea.Width + 5;
                WindowState = WindowState.Maximized;
            }
        }
        private void Close(object sender, MouseButtonEventArgs e)
        {
            // Environment.Exit ends the whole process with code 0, not only this window, so
            // startup stops at whatever step it has reached.
            Environment.Exit(0);
        }
        private void Min(object sender, MouseButtonEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }
        /// <summary>
        /// 窗口鼠标按下事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (IsFull)
                return;

            ResizeMode resize = ResizeMode;
            try
            {
                // ResizeMode is switched to NoResize for the drag and restored afterward. DragMove
                // blocks until the button is released and throws InvalidOperationException if the
                // left button is no longer down, which the empty catch swallows.
                if (ResizeMode != ResizeMode.NoResize)
                {
                    ResizeMode = ResizeMode.NoResize;
                }
                UpdateLayout();//不移动的时候
                this.DragMove();
                if (ResizeMode != resize)
                {
                    ResizeMode = resize;
                }
                UpdateLayout();//不移动的时候
            }
            catch
            {

            }
            finally
            {
                if (ResizeMode != resize)
                {
                    ResizeMode = resize;
                }
            }
        }
    }
}
