/*
 * Collects account, password and contact details for a new user through WPF bindings to the
 * window's own properties, checks them, and posts them to the server's register endpoint. The
 * window is its own DataContext, so each setter raises PropertyChanged to refresh the bound
 * controls. Once the IsNotify gate is open, the account setter also runs the local account check.
 * OK runs the account check and then the password check, and each caches its accepted value in
 * m_account or m_pswd. DoRegister sends those cached values, so it must run only after both checks
 * succeed.
 */
using System.Windows;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using PelriRio.dialog;
using PelriRio.net;
using PelriRio.Utils;
using WelviVia.gl;

namespace WelviVia.dialog.MngUser {
    /// <summary>
    /// WpfUserRegister.xaml 的交互逻辑
    /// </summary>
    public partial class WpfUserRegister : Window, INotifyPropertyChanged {

        /// <summary>
        /// Stays false until OnWinLoaded has reset every field, so those resets do not trigger
        /// CheckAccount and its toast on an empty account.
        /// </summary>
        private bool IsNotify = false;
        /// <summary>
        /// Account and password last accepted by the checks; these cached values, not the bound
        /// properties, are what DoRegister sends.
        /// </summary>
        string m_account;
        string m_pswd;
        string mAccount;
        string mPswd1;
        string mPswd2;
        string mName;
        string mEmail;
        string mAddress;
        string mPhone;
        string mCode;

        public event PropertyChangedEventHandler PropertyChanged;

        public string MAccount {
            get => mAccount;
            set {
                // Ordinal comparison skips equal assignments, so the hook and PropertyChanged fire
                // only on a real change; going from null to an empty string still counts as one.
                if (string.Equals(mAccount, value, StringComparison.Ordinal))
                    return;
                mAccount = value;
                OnMAccountChanged();
                OnPropertyChanged("MAccount");
            }
        }
        public string MPswd1 {
            get => mPswd1;
            set {
                if (string.Equals(mPswd1, value, StringComparison.Ordinal))
                    return;
                mPswd1 = value;
                OnMPswd1Changed();
                OnPropertyChanged("MPswd1");
            }
        }
        public string MPswd2 {
            get => mPswd2;
            set {
                if (string.Equals(mPswd2, value, StringComparison.Ordinal))
                    return;
                mPswd2 = value;
                OnMPswd2Changed();
                OnPropertyChanged("MPswd2");
            }
        }
        public string MName {
            get => mName;
            set {
                if (string.Equals(mName, value, StringComparison.Ordinal))
                    return;
                mName = value;
                OnPropertyChanged("MName");
            }
        }
        public string MEmail {
            get => mEmail;
            set {
                if (string.Equals(mEmail, value, StringComparison.Ordinal))
                    return;
                mEmail = value;
                OnPropertyChanged("MEmail");
            }
        }
        public string MAddress {
            get => mAddress;
            set {
                if (string.Equals(mAddress, value, StringComparison.Ordinal))
                    return;
                mAddress = value;
                OnPropertyChanged("MAddress");
            }
        }
        public string MPhone {
            get => mPhone;
            set {
                if (string.Equals(mPhone, value, StringComparison.Ordinal))
                    return;
                mPhone = value;
                OnPropertyChanged("MPhone");
            }
        }
        public string MCode {
            get => mCode;
            set {
                if (string.Equals(mCode, value, StringComparison.Ordinal))
                    return;
                mCode = value;
                OnPropertyChanged("MCode");
            }
        }

        /// <summary>
        /// CallerMemberName fills in the calling member's name when the argument is omitted; the
        /// setters here pass their names explicitly.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }

        public void OnMAccountChanged()
        {
            // With the gate open, every account edit is validated at once, showing a toast and
            // refocusing the account box on failure.
            if (IsNotify == false)
                return;
            CheckAccount();
        }

        public void OnMPswd1Changed()
        {
            // Nothing follows the gate check, so password edits are validated only when OK is
            // pressed.
            if (IsNotify == false)
                return;
        }

        public void OnMPswd2Changed()
        {
            if (IsNotify == false)
                return;
        }

        public WpfUserRegister()
        {
            InitializeComponent();
            this.DataContext = this;
        }

        private void OnWinLoaded(object sender, RoutedEventArgs e)
        {
            // Each setter goes from null to empty here, which raises PropertyChanged and clears
            // the bound controls; IsNotify is still false, so no account check runs.
            MAccount = "";
            MPswd1 = "";
            MPswd2 = "";
            MName = "";
            MAddress = "";
            MEmail = "";
            MPhone = "";
            MCode = "";

            IsNotify = true;
        }

        /// <summary>
        /// Asks the server whether the account is taken; only a null reply records it in m_account,
        /// and no message is shown either way.
        /// </summary>
        public void OnCheckAccount(object sender, EventArgs e)
        {
            BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
            args.Put("account", MAccount);
            String url = BRAVATIXConfig.HttpServerUrl + "/user/checkaccount";
            var ret = HttpSyncUtils.RequestJsonByGet("", url, args);
            if (ret != null)
                return;
            m_account = MAccount;
        }

        public bool CheckAccount()
        {
            // On failure m_account keeps whatever value it held before, so BtnOk must stop here
            // rather than go on to DoRegister.
            if (!BRAVATIXString.CheckValidAccount(MAccount))
            {
                BRAVATIXToast.Show("账号需要以字母开始6个字符以上的字母数字串");
                VAccount.Focus();
                return false;
            }
            m_account = MAccount;
            return true;
        }

        public bool CheckPswd()
        {
            // Cleared first so a failed check leaves no earlier password behind for DoRegister.
            m_pswd = "";
            if (BRAVATIXString.IsNullOrEmpty(MPswd1) || BRAVATIXString.IsNullOrEmpty(MPswd2))
            {
                BRAVATIXToast.Show("PSWD Error");
                return false;
            }
            // The comparison is ordinal and case-sensitive, so "Abc" and "abc" fail here with the
            // same toast as empty input.
            if (!MPswd1.Equals(MPswd2))
            {
                BRAVATIXToast.Show("PSWD Error");
                return false;
            }
            if (!BRAVATIXString.CheckValidPassword(MPswd1))
            {
                BRAVATIXToast.Show("PSWD Too Simple");
                return false;
            }
            m_pswd = MPswd1;
            return true;
        }

        private void DoRegister()
        {
            BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
            args.Put("account", m_account);
            args.Put("passwd", m_pswd);
            args.Put("uname", MName);
            args.Put("address", MAddress);
            args.Put("email", MEmail);
            // The phone is sent with a "86|" prefix, so 13912345678 goes out as 86|13912345678;
            // the SMS request builds the same form.
            args.Put("u_phone", "86|" + MPhone);
            args.Put("u_code", MCode);

            String url = BRAVATIXConfig.HttpServerUrl + "/user/register";
            var ret = HttpSyncUtils.RequestJsonByPost(url, args);
            // A null reply ends here with no message from this method, and the form stays open for
            // another try.
            if (ret == null)
            {
                return;
            }
            // Closes with DialogResult true only if the user answers yes; otherwise the filled
            // form stays open.
            if(DialogAsk.Yes("注册成功，是否继续"))
                this.DialogResult=true;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // The order matters, because each check fills the cached value that DoRegister sends.
            if (!CheckAccount())
                return;
            if (!CheckPswd())
                return;
            // A missing phone or code stops registration without any toast.
            if (BRAVATIXString.IsNullOrEmpty(MPhone) || BRAVATIXString.IsNullOrEmpty(MCode))
                return;

            DoRegister();
        }

        private void BtnGetCode_Click(object sender, RoutedEventArgs e)
        {
            var phone = this.MPhone;
            // The number is validated before the check-code dialog opens, so an invalid number
            // never reaches that dialog.
            if (!BRAVATIXString.IsValidChineseMobileNumber(phone))
            {
                BRAVATIXToast.Show(LangUse.Get("T_InvalidMobile"));
                return;
            }
            var dlg = new WpfCheckCode {Owner = this};
            var ret = dlg.ShowDialog();
            // The dialog's result is read through Value; a false result cancels the SMS request.
            if (!ret.Value)
                return;
            String url = BRAVATIXConfig.HttpServerUrl + "/user/sms?phone="+ 
                ("86|"+ (phone.Equals("")?"11":phone));

            // effect reports request failures; on success the body is parsed as JSON, and its msg
            // field is shown whatever it says.
            var str = HttpSyncUtils.RequestByGet(url, System.Text.Encoding.UTF8, out PelriRio.net.NetEffect effect);
            if (effect.Error)
            {
                WpfMsgBox.Show(effect.Message, "获取验证码失败");
                return;
            }
            Cjson js = new Cjson(str);
            WpfMsgBox.Show(js.GetStr("msg"), "");

        }

        private void OnValidAccount(object sender, RoutedEventArgs e)
        {
            // Checks the format locally first, then asks the server. A non-null reply is shown as
            // the account already existing, and only a null reply stores it in m_account.
            if (!BRAVATIXString.CheckValidAccount(MAccount))
            {
                WpfMsgBox.Show("非法的账号", "注册");
                return;
            }
            BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
            args.Put("account", MAccount);
            String url = BRAVATIXConfig.HttpServerUrl + "/user/checkaccount";
            var ret = HttpSyncUtils.RequestJsonByGet("", url, args);
            if (ret != null)
            {
                WpfMsgBox.Show("账号已存在", "注册");
                return;
            }
            m_account = MAccount;
        }
    }
}
