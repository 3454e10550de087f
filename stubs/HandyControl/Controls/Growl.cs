/*
 * Stand-in for HandyControl's Growl, written from the project's calls: InfoGlobal shows a short
 * message in a small borderless window at the top right of the screen that closes by itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace HandyControl.Controls
{
    public static class Growl
    {
        public static void InfoGlobal(string message)
        {
            Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
            {
                var window = new Window
                {
                    WindowStyle = WindowStyle.None,
                    ResizeMode = ResizeMode.NoResize,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    ShowInTaskbar = false,
                    ShowActivated = false,
                    Topmost = true,
                    Content = new TextBlock { Text = message, Margin = new Thickness(12), MaxWidth = 360, TextWrapping = TextWrapping.Wrap },
                };
                window.Loaded += (s, e) =>
                {
                    window.Left = SystemParameters.WorkArea.Right - window.ActualWidth - 10;
                    window.Top = SystemParameters.WorkArea.Top + 10;
                };
                var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(6) };
                timer.Tick += (s, e) =>
                {
                    timer.Stop();
                    window.Close();
                };
                window.Show();
                timer.Start();
            }));
        }
    }
}
