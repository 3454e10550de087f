/*
 * Shows HandyControl question boxes with a fixed caption and a question icon. The owner overloads
 * tie the box to a given window.
 */
using HandyControl.Data;
using System.Windows;
using WpfMessageBox = System.Windows.MessageBox;

namespace TelnoRa
{
    class DialogAsk
    {
        /// <summary>
        /// Any result other than Yes, including closing the box, counts as false.
        /// </summary>
        public static bool Yes(string msg)
        {
            
            return WpfMessageBox.Show(msg, "系统询问",
                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Returns the raw result, so callers can tell No from Cancel.
        /// </summary>
        public static MessageBoxResult YesNoCancel(string msg)
        {
            return WpfMessageBox.Show(msg, "系统询问",
                MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
        }

        public static bool Yes(Window owner, string msg)
        {
            
            return WpfMessageBox.Show(owner, msg, "系统询问",
                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        public static MessageBoxResult YesNoCancel(Window owner, string msg)
        {
            return WpfMessageBox.Show(owner, msg, "系统询问",
                MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
        }
    }
}
