using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace PelriRio.Utils
{
	public enum WindowToastEnum
	{
		info, success, warning, error
	}

	/// <summary>
	/// 屏幕右下角的短暂提示，可在任何线程调用；没有 WPF 程序时只写日志
	/// </summary>
	public class BRAVATIXToast
	{
		public static void Show(string msg, int level = 0)
		{
			Clog.I("TOAST({0}):{1}", level, msg);
			if (HasApplication()) ShowOnUi(msg, false);
		}

		public static void Show(string msg, WindowToastEnum level)
		{
			Show(msg, (int)level);
		}

		/// <summary>
		/// 提示一直显示，点击后关闭
		/// </summary>
		public static void ShowWithConfirm(string msg)
		{
			Clog.I("TOAST:{0}", msg);
			if (HasApplication()) ShowOnUi(msg, true);
		}

		// WPF 程序集未载入时不触及 WPF 类型
		private static bool HasApplication()
		{
			return AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == "PresentationFramework");
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void ShowOnUi(string msg, bool confirm)
		{
			Application app = Application.Current;
			if (app == null) return;
			app.Dispatcher.BeginInvoke(new Action(() =>
			{
				Window w = new Window
				{
					WindowStyle = WindowStyle.None,
					ResizeMode = ResizeMode.NoResize,
					SizeToContent = SizeToContent.WidthAndHeight,
					Topmost = true,
					ShowInTaskbar = false,
					ShowActivated = false,
					Background = new SolidColorBrush(Color.FromArgb(0xE0, 0x30, 0x30, 0x30)),
					Content = new TextBlock
					{
						Text = msg,
						Foreground = Brushes.White,
						MaxWidth = 360,
						TextWrapping = TextWrapping.Wrap,
						Margin = new Thickness(16, 10, 16, 10)
					}
				};
				w.Loaded += (s, e) =>
				{
					Rect area = SystemParameters.WorkArea;
					w.Left = area.Right - w.ActualWidth - 12;
					w.Top = area.Bottom - w.ActualHeight - 12;
				};
				w.MouseLeftButtonUp += (s, e) => w.Close();
				if (!confirm)
				{
					DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
					timer.Tick += (s, e) => { timer.Stop(); w.Close(); };
					timer.Start();
				}
				w.Show();
			}));
		}
	}
}
