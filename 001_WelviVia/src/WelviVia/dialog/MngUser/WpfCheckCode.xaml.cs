/*
 * Shows a generated verification code as an image and closes with a true dialog result only when
 * the typed text matches it. A new code is made on load, after each wrong entry and on a left
 * double-click on the image, and each time m_code and the picture are replaced together so they
 * stay in step.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using WelviVia.form.MngUser;
using PelriRio.Utils;

namespace WelviVia.dialog.MngUser
{
    /// <summary>
    /// WpfCheckCode.xaml 的交互逻辑
    /// </summary>
    public partial class WpfCheckCode : Window
    {
        /// <summary>
        /// Code currently pictured; input is trimmed but compared with Equals, so case must match
        /// exactly.
        /// </summary>
        private string m_code;
        public WpfCheckCode()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            GenLocalCode();
        }

        private void BtnCheck_Click(object sender, RoutedEventArgs e)
        {
            var code = TxtCheck.Text.Trim();
            // Empty or whitespace-only input does nothing: no toast and no new code.
            if (code.Length == 0)
            {
                return;
            }
            if (m_code.Equals(code))
            {
                this.DialogResult = true;
            }
            else
            {
                BRAVATIXToast.Show("输入编码错误，请重新输入", 2);
                // Regenerating after a miss gives each code only one attempt.
                GenLocalCode();
            }
        }

        private void GenLocalCode()
        {
            var verfiyCode = new GenVerifyCode();
            verfiyCode.CreateCode();
            m_code = verfiyCode.Code;
            var ico = verfiyCode.CreateValidateImage(m_code);
            ImgCheck.Source = BRAVATIXBitmapImage.BitmapToBitmapImage(ico);
        }

        private void ImgCheck_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && e.ClickCount == 2)
            {
                GenLocalCode();
                e.Handled = true;
            }
        }
    }
}
