/*
 * Lets the user pick one of four UI languages and closes as soon as one is chosen. Each button
 * passes a culture name to Boot.ChangeCulture, then ShowCurLang reads the thread's current UI
 * culture back into the bound properties.
 */
using PropertyChanged;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Windows;
using WelviVia.gl;
using PelriRio.Utils;

namespace WelviVia.Config
{
    [PropertyChanged.AddINotifyPropertyChangedInterface]
    public partial class DlgSetLanguage : Window
    {
        public string CurLangName { get; set; }
        public string CurLangDisplayName { get; set; }

        public DlgSetLanguage ()
        {
            this.InitializeComponent();
            // Binding to itself lets the XAML read CurLangName and CurLangDisplayName; the
            // PropertyChanged attribute adds change notification so the labels follow later
            // updates.
            this.DataContext = this;
            // False fills the labels without setting DialogResult, which can only be set once the
            // window is shown with ShowDialog.
            ShowCurLang(false);
        }
        private void ShowCurLang (bool bConfirm = true)
        {
            var cu = System.Threading.Thread.CurrentThread.CurrentUICulture;
            CurLangDisplayName = cu.DisplayName;
            CurLangName = cu.Name;
            if (bConfirm)
                this.DialogResult = true;
        }

        private void OnChangeChinese (object sender, RoutedEventArgs e)
        {
            Boot.ChangeCulture("zh-CN");
            ShowCurLang();
        }

        private void OnChangeEnglish (object sender, RoutedEventArgs e)
        {
            Boot.ChangeCulture("en-US");
            ShowCurLang();
        }

        private void OnChangeJapenese (object sender, RoutedEventArgs e)
        {
            Boot.ChangeCulture("ja-JP");
            ShowCurLang();
        }

        private void OnChangeViet (object sender, RoutedEventArgs e)
        {
            Boot.ChangeCulture("vi-VN");
            ShowCurLang();
        }
    }
}
