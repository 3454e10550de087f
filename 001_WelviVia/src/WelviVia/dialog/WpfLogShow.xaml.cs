/*
 * Keeps one shared log window, created on first need, whose list box shows messages passed to
 * AddMsg through a Stylet BindableCollection. ShowOrHide toggles that window and creates it first
 * if it is missing. When shown, it is kept on top of other windows.
 */
using Stylet;
using System.Windows;
using PelriRio.Utils;

namespace WelviVia.dialog
{
    /// <summary>
    /// WpfLogShow.xaml 的交互逻辑
    /// </summary>
    public partial class WpfLogShow : Window
    {
        public BindableCollection<string> ListMsg { get; set; } = new BindableCollection<string>();
        /// <summary>
        /// This instance is shared by the static methods and stays null until Init or ShowOrHide
        /// runs.
        /// </summary>
        private static WpfLogShow g_log;
        public WpfLogShow()
        {
            InitializeComponent();
            DataContext = this;
        }
        public static void Init()
        {
            g_log = new WpfLogShow();
            Clog.gShowMsg = g_log.AddMsg;
            Clog.V("主界面开始");
        }
        public static void Reset()
        {
        }
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            // The close button only hides the shared window, so it can be shown again.
            e.Cancel = true;
            Hide();
        }
        public static void ShowOrHide()
        {
            if (g_log == null)
            {
                Init();
            }
            if (g_log.IsVisible)
            {
                // Hiding keeps the instance, so its messages survive until it is shown again.
                g_log.Hide();
            }
            else
            {
                g_log.Show();
                g_log.Topmost = true;
            }
        }

        public void AddMsg(string msg)
        {
            // Once the count passes 1000, the oldest entries are dropped until 300 remain. At 1001
            // entries, 701 are removed and the new message makes 301.
            if (ListMsg.Count > 1000)
            {
                while (ListMsg.Count > 300)
                {
                    ListMsg.RemoveAt(0);
                }
            }
            ListMsg.Add(msg);
        }
    }
}
