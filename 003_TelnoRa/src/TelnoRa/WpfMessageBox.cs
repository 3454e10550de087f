using System.Windows;

namespace TelnoRa
{
    /// <summary>
    /// Message box used by DialogAsk; shows the standard WPF box.
    /// </summary>
    class WpfMessageBox
    {
        public static MessageBoxResult Show(string msg, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return MessageBox.Show(msg, caption, button, icon);
        }

        public static MessageBoxResult Show(Window owner, string msg, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return MessageBox.Show(owner, msg, caption, button, icon);
        }
    }
}
