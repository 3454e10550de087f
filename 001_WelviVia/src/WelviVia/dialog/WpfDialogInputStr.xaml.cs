using System.Windows;

namespace WelviVia.dialog
{
    /// <summary>
    /// 输入一行文字; 确定时 MValue 为输入的值
    /// </summary>
    public partial class WpfDialogInputStr : Window
    {
        public string MPrompt { get; set; }
        public string MValue { get; set; }
        public string MTitle { get; set; }

        public WpfDialogInputStr(string prompt, string value, string title)
        {
            MPrompt = prompt;
            MValue = value;
            MTitle = title;
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            DataContext = this;
        }

        private void OnBtnOK(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        /// <summary>
        /// 返回输入的文字, 取消时返回 null
        /// </summary>
        public static string InputText(string prompt)
        {
            var dlg = new WpfDialogInputStr(prompt, "", "");
            return dlg.ShowDialog() == true ? dlg.MValue : null;
        }

        /// <summary>
        /// 以 value 为初值重新输入; 确定时改写 value 并返回 true
        /// </summary>
        public static bool ReinputText(string prompt, ref string value)
        {
            var dlg = new WpfDialogInputStr(prompt, value, "");
            if (dlg.ShowDialog() != true)
            {
                return false;
            }
            value = dlg.MValue;
            return true;
        }
    }
}
