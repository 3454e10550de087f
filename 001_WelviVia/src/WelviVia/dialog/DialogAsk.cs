/*
 * Wraps PelriRio.dialog.WpfMsgBox.Show in short calls for an information prompt, a yes/no question
 * and a yes/no/cancel question. Each box gets a localized title looked up through LangUse.Get. The
 * owner overloads pass a parent window through to Show, and the others pass none.
 */
using System.Windows;

namespace WelviVia.dialog
{
    class DialogAsk
    {
        /// <summary>
        /// Shows an OK-only box with the asterisk icon under the T_PROMPT title and ignores the
        /// result.
        /// </summary>
        public static void Prompt(string msg)
        {
            PelriRio.dialog.WpfMsgBox.Show(msg, WelviVia.gl.LangUse.Get("T_PROMPT"),
                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk,
                 System.Windows.MessageBoxResult.None, System.Windows.MessageBoxOptions.None);
        }

        /// <summary>
        /// Returns true only when Yes is chosen, so No and every other result, such as a box closed
        /// without a choice, come back as false.
        /// </summary>
        public static bool Yes(string msg)
        {
            if (PelriRio.dialog.WpfMsgBox.Show(msg, WelviVia.gl.LangUse.Get("T_QUESTION"),
                   System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question,
                    System.Windows.MessageBoxResult.None, System.Windows.MessageBoxOptions.None)
                    == System.Windows.MessageBoxResult.Yes)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Hands back the raw MessageBoxResult so callers can tell No apart from Cancel, which Yes
        /// cannot do.
        /// </summary>
        public static MessageBoxResult YesNoCancel(string msg)
        {
            return PelriRio.dialog.WpfMsgBox.Show(msg, WelviVia.gl.LangUse.Get("T_QUESTION"),
                MessageBoxButton.YesNoCancel, System.Windows.MessageBoxImage.Question,
                 System.Windows.MessageBoxResult.None, System.Windows.MessageBoxOptions.None);
        }

        /// <summary>
        /// Same as Yes(msg), but the box is shown with owner as its parent window.
        /// </summary>
        public static bool Yes (System.Windows.Window owner,string msg)
        {
            if (PelriRio.dialog.WpfMsgBox.Show(owner,msg, WelviVia.gl.LangUse.Get("T_QUESTION"),
                   System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question,
                    System.Windows.MessageBoxResult.None, System.Windows.MessageBoxOptions.None)
                    == System.Windows.MessageBoxResult.Yes)
                return true;
            else
                return false;
        }

        public static MessageBoxResult YesNoCancel(Window owner,string msg)
        {
            return PelriRio.dialog.WpfMsgBox.Show(owner,msg, WelviVia.gl.LangUse.Get("T_QUESTION"),
                MessageBoxButton.YesNoCancel, System.Windows.MessageBoxImage.Question,
                 System.Windows.MessageBoxResult.None, System.Windows.MessageBoxOptions.None);
        }

    }
}
