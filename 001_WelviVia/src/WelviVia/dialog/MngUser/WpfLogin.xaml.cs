/*
 * Login dialog with two modes chosen by the tab selection: index 0 logs in with phone and SMS
 * code, any other index with account, password and a locally drawn captcha. Loading fills fields
 * from the stored user, draws the captcha, removes the third tab and restores the last mode, which
 * closing writes back. SMS requests first pass through the WpfCheckCode dialog. Both modes build a
 * query-style URL that DoLogin extends, splits at '?' and posts; on success it stores a new
 * BeanUser and closes with true.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using WelviVia.gl;
using PelriRio.Bean;
using PelriRio.dialog;
using PelriRio.net;
using PelriRio.Utils;
using static WelviVia.gl.BRAVATIXConfig;
using static WelviVia.gl.Global;

namespace WelviVia.dialog.MngUser
{
    /// <summary>
    /// WpfLogin.xaml 的交互逻辑
    /// </summary>
    public partial class WpfLogin : Window
    {
        /// <summary>
        /// Captcha text drawn into ImgCheck, replaced by every DoGenVCode call.
        /// </summary>
        private string m_vcode;
        public WpfLogin()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var user = BRAVATIXApplication.GetInstance().GetUserInfo();
            if (user != null)
            {
                TxtUserName.Text = user.GetUserName();
                TxtMobile.Text = user.GetPhone();
            }
            DoGenVCode();
            // Runs before the saved index is applied, so that index refers to the tabs left after
            // removal.
            LoginControl.Items.RemoveAt(2);
            var loginMode = IMJini.GetInstance().GetInt("HIS", "LOGINMODE", 0);
            LoginControl.SelectedIndex = loginMode;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            IMJini.GetInstance().PutInt("HIS", "LOGINMODE", LoginControl.SelectedIndex).Commit();
        }

        private void BtnGetCode_Click(object sender, RoutedEventArgs e)
        {
            var phone = TxtMobile.Text;
            if (!BRAVATIXString.IsValidChineseMobileNumber(phone))
            {
                BRAVATIXToast.Show(LangUse.Get("T_InvalidMobile"), 2);
                return;
            }
            // The SMS request is sent only when the check-code dialog returns true; an invalid
            // number stops earlier with a toast.
            if (new WpfCheckCode { Owner = this }.ShowDialog().Value )
            {
                var reqData = HttpSyncUtils.RequestByGet(HttpServerUrl + "/user/sms?phone=" + $"86|{(phone.Equals("") ? "11" : phone)}",
                    Encoding.UTF8, out var info);
                if (info.Error)
                {
                    WpfMsgBox.Show(info.Message, "获取验证码失败");
                    return;
                }
                // The server's "msg" is shown whatever it says; only transport errors are reported
                // as failures.
                var jobj = new Cjson(reqData);
                WpfMsgBox.Show(jobj.GetStr("msg"));
            }
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // Phone mode sends the typed SMS code directly; the captcha comparison below applies
            // only to account mode.
            if (LoginControl.SelectedIndex == 0)
            {
                var reqUrl = HttpServerUrl + "/user/login?type=2";
                reqUrl += "&u_phone=";
                var phone = TxtMobile.Text;
                reqUrl += $"86|{(phone.Equals("") ? "11" : phone)}";
                reqUrl += "&u_code=";
                reqUrl += TxtVCode.Text;
                DoLogin(reqUrl);
                return;
            }
            var url = HttpServerUrl + "/user/login?type=1";
            url += "&account=";
            var account = TxtUserName.Text;
            url += Uri.EscapeDataString(account.Equals("") ? "testuser" : account);
            url += "&pswd=";
            var pswd = TxtPassWord.Text;
            url += Uri.EscapeDataString(pswd.Equals("") ? "PASSWORD_PLACEHOLDER" : pswd);
            // The parameters are built before this check. Comparison is exact and case-sensitive,
            // and a mismatch draws a fresh captcha, so each captcha gets one try.
            if (!TxtCheck.Text.Equals(m_vcode))
            {
                BRAVATIXToast.Show("请输入正确的验证码", 2);
                DoGenVCode();
                return;
            }
            DoLogin(url);
        }

        private void DoLogin(string url)
        {
            url += "&signinDev=";
            url += MachineInfo.GetInstance().GetMachineID();
            url += "&version=";
            url += gl_appVersion;
            // Called before the request, so it runs whether or not this login then succeeds.
            BRAVATIXApplication.GetInstance().SetLogin(false);
            // 参数（含密码）放在 POST 正文里，不进 URL
            var query = url.IndexOf('?');
            // Both callers build a URL containing '?', so the split is at the first one:
            // "…/user/login?type=1&account=a" posts to "…/user/login" with body
            // "type=1&account=a&signinDev=…&version=…".
            var respond = HttpSyncUtils.RequestByPost(url.Substring(0, query), Encoding.UTF8.GetBytes(url.Substring(query + 1)), Encoding.UTF8, out var ef);
            // Null on a transport error, or when the response check or the "data" lookup yields
            // null; only the transport error gets a message box.
            var jobj = ef.Error ? null : Cjson.ChkNetRespond(respond, false)?.GetJsonObject("data");
            if (jobj == null)
            {
                if (ef.Error) WpfMsgBox.Show(ef.Message, "登陆失败");
                return;
            }
            var uid = jobj.GetStr("uid");
            var name = jobj.GetStr("name");
            var token = jobj.GetStr("token");
            var photo = jobj.GetStr("photo");
            var role = jobj.GetInt("role");
            BeanUser user = new BeanUser();
            user.SetUserID(uid);
            user.SetToken(token);
            user.SetUserName(name);
            user.SetPhotoUrl(photo);
            user.SetRole(role);
            user.SetLogin(true);
            // The user is saved and set as current before DialogResult closes the window.
            user.SaveLocal();
            BRAVATIXApplication.GetInstance().SetUserInfo(user);
            BRAVATIXToast.Show("你已可以使用系统的登录用户的功能", 2);
            this.DialogResult = true;
        }

        private void ImgCheck_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && e.ClickCount == 2)
            {
                DoGenVCode();
                e.Handled = true;
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void DoGenVCode()
        {
            m_vcode = CreateRandomCode(4);
            var bitmap = BRAVATIXBitmap.BuildRandomPic(m_vcode);
            ImgCheck.Source = BRAVATIXBitmapImage.BitmapToBitmapImage(bitmap);
        }

        /// <summary>
        /// Picks each character independently from 36 uppercase letters and digits; length 4, as
        /// DoGenVCode uses, gives 36^4 = 1,679,616 possible codes. A new Random is created on each
        /// call.
        /// </summary>
        public string CreateRandomCode(int length)
        {
            var chars = "QWERTYUIOPASDFGHJKLZXCVBNM1234567890";
            var rd = new Random();
            string mvCode = "";
            for (var i = 0; i < length; i++)
            {
                mvCode += chars[rd.Next(0, chars.Length)].ToString();
            }
            return mvCode;
        }
    }
}
