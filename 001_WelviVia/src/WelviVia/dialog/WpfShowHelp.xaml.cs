/*
 * A modal help window that shows a message as paragraphs in a rich text box, one per line. The
 * first line is shown in bold. ShowHelpMsg places the window with its right edge at the given X
 * and its top 30 units below Y.
 */
using System.Windows;
using System.Windows.Documents;
using PelriRio.core;

namespace WelviVia.dialog
{
    /// <summary>
    /// Interaction logic for WpfShowHelp.xaml
    /// </summary>
    public partial class WpfShowHelp : Window
    {
        public WpfShowHelp(string helpmsg)
        {
            this.InitializeComponent();
            this.Owner = Application.Current.MainWindow;
            this.VText.Document.Blocks.Clear();

            // The text is trimmed and CRLF is turned into LF, so splitting on '\n' leaves no stray
            // '\r'. A null message splits as "" and gives one empty paragraph.
            if (helpmsg != null)
            {
                helpmsg = helpmsg.Trim();
                helpmsg = helpmsg.Replace("\r\n", "\n");    //兼容
            }

            string[] strs = (helpmsg ?? "").Split('\n');
            for (int i = 0; i < strs.Length; ++i)
            {
                Paragraph paragraph = new Paragraph();
                Run run = new Run(strs[i]);
                if (i == 0)
                {
                    run.FontWeight = FontWeights.Bold;
                }
                paragraph.Inlines.Add(run);
                this.VText.Document.Blocks.Add(paragraph);
            }
        }

        public static void ShowHelpMsg(string helpmsg, double X, double Y)
        {
            WpfShowHelp wpfShowHelp = new WpfShowHelp(helpmsg);
            // Width is read right after construction, so the window is placed by its set Width,
            // not by a measured size.
            wpfShowHelp.Left = X - wpfShowHelp.Width;
            wpfShowHelp.Top = Y + 30;
            wpfShowHelp.WindowStartupLocation = WindowStartupLocation.Manual;
            wpfShowHelp.ShowDialog();
        }
    }
}
