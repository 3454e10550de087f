using System.Windows;

namespace PelriRio.dialog
{
	/// <summary>
	/// 消息框，转给 System.Windows.MessageBox
	/// </summary>
	public class WpfMsgBox
	{
		public static MessageBoxResult Show(string msg)
		{
			return MessageBox.Show(msg);
		}

		public static MessageBoxResult Show(string msg, string caption)
		{
			return MessageBox.Show(msg, caption);
		}

		public static MessageBoxResult Show(string msg, string caption, MessageBoxButton button,
			MessageBoxImage icon, MessageBoxResult defaultResult, MessageBoxOptions options)
		{
			return MessageBox.Show(msg, caption, button, icon, defaultResult, options);
		}

		public static MessageBoxResult Show(Window owner, string msg, string caption, MessageBoxButton button)
		{
			return MessageBox.Show(owner, msg, caption, button);
		}

		public static MessageBoxResult Show(Window owner, string msg, string caption, MessageBoxButton button,
			MessageBoxImage icon, MessageBoxResult defaultResult, MessageBoxOptions options)
		{
			return MessageBox.Show(owner, msg, caption, button, icon, defaultResult, options);
		}

		// PkgChangeAndSet 调用时不带标题
		public static MessageBoxResult Show(Window owner, string msg, MessageBoxButton button,
			MessageBoxImage icon, MessageBoxResult defaultResult, MessageBoxOptions options)
		{
			return MessageBox.Show(owner, msg, "", button, icon, defaultResult, options);
		}
	}
}
