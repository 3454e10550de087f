/*
 * Shows the current user's account details in a window and lets them log in or out, refresh their
 * profile, do a daily sign-on, and register or unregister. The window is its own DataContext, so
 * the XAML binds straight to the M* string properties. RefreshLoginStatus reads the application
 * singleton and rebuilds both those properties and the visible controls. Each server action does a
 * blocking POST, updates the shared BeanUser or clears it, and then calls RefreshLoginStatus.
 * Sign-on also starts an asynchronous sign-info request, whose callback stores the sign fields on
 * this window.
 */
using System;
using System.Windows;
using PelriRio.Utils;
using PelriRio.net;
using PelriRio.Bean;
using WelviVia.gl;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace WelviVia.dialog.MngUser
{
    public partial class WpfUserStatus : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Each setter ignores a value that is ordinally equal to the current one, so
        /// PropertyChanged fires only on a real change and the bindings don't update for nothing.
        /// </summary>
        public string MAccount { get => m_account; set { if (string.Equals(m_account, value, StringComparison.Ordinal)) { return; } m_account = value; OnPropertyChanged(); } }
        public string MUserName { get => m_userName; set { if (string.Equals(m_userName, value, StringComparison.Ordinal)) { return; } m_userName = value; OnPropertyChanged(); } }
        public string MScore { get => m_score; set { if (string.Equals(m_score, value, StringComparison.Ordinal)) { return; } m_score = value; OnPropertyChanged(); } }
        public string MOnTime { get => m_onTime; set { if (string.Equals(m_onTime, value, StringComparison.Ordinal)) { return; } m_onTime = value; OnPropertyChanged(); } }
        public string MLoginTime { get => m_loginTime; set { if (string.Equals(m_loginTime, value, StringComparison.Ordinal)) { return; } m_loginTime = value; OnPropertyChanged(); } }
        public string MLoginCount { get => m_loginCount; set { if (string.Equals(m_loginCount, value, StringComparison.Ordinal)) { return; } m_loginCount = value; OnPropertyChanged(); } }
        public string MTotalOnTime { get => m_totalOnTime; set { if (string.Equals(m_totalOnTime, value, StringComparison.Ordinal)) { return; } m_totalOnTime = value; OnPropertyChanged(); } }
        public string MGroups { get => m_groups; set { if (string.Equals(m_groups, value, StringComparison.Ordinal)) { return; } m_groups = value; OnPropertyChanged(); } }
        public string MLevel { get => m_level; set { if (string.Equals(m_level, value, StringComparison.Ordinal)) { return; } m_level = value; OnPropertyChanged(); } }
        public string MTotalTime { get => m_totalTime; set { if (string.Equals(m_totalTime, value, StringComparison.Ordinal)) { return; } m_totalTime = value; OnPropertyChanged(); } }

        /// <summary>
        /// These are the backing fields for the bound properties; each stays null until
        /// RefreshLoginStatus or a setter assigns it.
        /// </summary>
        private string m_account;
        private string m_userName;
        private string m_score;
        private string m_onTime;
        private string m_loginTime;
        private string m_loginCount;
        private string m_totalOnTime;
        private string m_groups;
        private string m_level;
        private string m_totalTime;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the caller's name, so the MScore setter raises the event for
        /// "MScore" without passing a literal.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The null-conditional call makes raising the event a no-op while nothing is bound or
        /// subscribed.
        /// </summary>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }

        public WpfUserStatus()
        {
            InitializeComponent();
            // Setting DataContext to this instance makes every XAML binding resolve against the M*
            // properties declared above.
            this.Owner = Application.Current.MainWindow;
            this.DataContext = this;
        }

        private void Window_Closed(object sender, EventArgs e)
        {

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The refresh runs on Loaded rather than in the constructor, so the named controls it
            // touches already exist.
            RefreshLoginStatus();
        }

        /// <summary>
        /// Every path that changes login state or user data ends here, and the display is rebuilt
        /// only from the singleton's current state.
        /// </summary>
        private void RefreshLoginStatus()
        {
            string userId = BRAVATIXApplication.GetInstance().GetUserID();

            // In the logged-out branch MAccount is not reset, so it keeps whatever value the last
            // logged-in refresh set.
            if (!BRAVATIXApplication.GetInstance().IsLogin())
            {
                MUserName = "没有用户登录";
                MScore = "";
                MOnTime = "";
                MTotalOnTime = "";
                MLoginTime = "";
                MLoginCount = "";

                VUserInfo.Text = "没有用户登录";
                // The relative URI is resolved against the window's base URI to load the default
                // avatar.
                VPicPhoto.Source = new BitmapImage(new Uri("../../Asset/Img/man.png", UriKind.Relative));
                VBtnLogin.Visibility = Visibility.Visible;
                VBtnLogout.Visibility = Visibility.Collapsed;
                VOnBtns.Visibility = Visibility.Collapsed;

                // Only one of Register and Unregister is enabled at a time, and which one depends
                // on the login state.
                VBtnUnregister.IsEnabled = false;
                VBtnRegister.IsEnabled = true;
            }
            else
            {
                VBtnLogin.Visibility = Visibility.Collapsed;
                VBtnLogout.Visibility = Visibility.Visible;
                VOnBtns.Visibility = Visibility.Visible;

                VBtnUnregister.IsEnabled = true;
                VBtnRegister.IsEnabled = false;

                BeanUser user = BRAVATIXApplication.GetInstance().GetUserInfo();

                MAccount = user.GetAccount();
                MUserName = user.GetUserName();
                // The score is shown as text here, and the info block below formats it a second
                // time for display.
                MScore = (user.GetScore()).ToString() ?? "";
                MOnTime = "";
                MTotalOnTime = "";
                MLoginTime = user.GetLoginTime();
                MLoginCount = "";

                string headPicUrl = user.GetPhotoUrl();
                // A null or empty photo URL falls back to the default avatar. Any other value goes
                // to the absolute Uri constructor, which throws UriFormatException on a relative
                // string.
                if (BRAVATIXString.IsNullOrEmpty(headPicUrl))
                {
                    VPicPhoto.Source = new BitmapImage(new Uri("../../Asset/Img/man.png", UriKind.Relative));
                }
                else
                {
                    VPicPhoto.Source = new BitmapImage(new Uri(headPicUrl));
                }

                // This builds CRLF-separated lines. For a user named A with id 42, the first line
                // reads "用户： A(42)" and then a line break follows.
                string NL = "\r\n";
                string strInfo = "用户： " + MUserName + "(" + userId + ")" + NL;
                strInfo += "电话号码:" + user.GetPhone() + NL;
                strInfo += "电子邮箱:" + user.GetEmail() + NL;
                strInfo += "用户积分:" + user.GetScore().ToString() + NL;
                VUserInfo.Text = strInfo;
            }
        }

        /// <summary>
        /// The synchronous POST blocks the UI thread until the server answers. On success the
        /// method changes the shared BeanUser in place, persists it with SaveLocal, and then
        /// redraws.
        /// </summary>
        private void DoGetUserInfo()
        {
            //用户Id
            BeanUser curUser = BRAVATIXApplication.GetInstance().GetUserInfo();
            BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
            args.Put("userId", curUser.GetToken());
            args.Put("token", curUser.GetToken());
            string resq = HttpSyncUtils.RequestByPost(BRAVATIXConfig.HttpServerUrl + "/user/get", args);
            Cjson json = new Cjson(resq);

            string code = json.GetStr("code");
            string msg = json.GetStr("msg");
            // When the code is not OK, the server message is shown and nothing on the user
            // changes.
            if (!Cjson.IsOK(code))
            {
                MessageBox.Show(msg, "刷新失败");
                return;
            }

            json = json.GetJsonObject("data");
            curUser.SetUserName(json.GetStr("name"));
            curUser.SetPhotoUrl(json.GetStr("photo"));
            curUser.SetPhone(json.GetStr("phone"));
            curUser.SetRole(json.GetInt("role"));
            curUser.SetEmail(json.GetStr("email"));
            curUser.SetAddress(json.GetStr("address"));
            // A score that is not numeric makes int.Parse throw before SaveLocal runs, so the
            // changes already set on curUser stay in memory but are not saved.
            curUser.SetScore(int.Parse(json.GetStr("score")));
            curUser.SetAccount(json.GetStr("account"));
            curUser.SaveLocal();

            RefreshLoginStatus();
        }

        //Logout
        private void OnBtn_Logout(object sender, RoutedEventArgs e)
        {
            // The logout goes ahead only after the user confirms; ClearUser then makes IsLogin
            // false for the redraw.
            if (!DialogAsk.Yes("真的退出登录吗?"))
            {
                return;
            }
            //退出登录
            BRAVATIXApplication.GetInstance().ClearUser();
            RefreshLoginStatus();
        }

        private void OnBtn_Refresh(object sender, RoutedEventArgs e)
        {
            DoGetUserInfo();
        }

        /// <summary>
        /// The sign-on posts a fixed score of 5 with an empty loc. The server's data field holds
        /// the new score, which replaces the user's score.
        /// </summary>
        private void OnBtn_SignOn(object sender, RoutedEventArgs e)
        {
            BeanUser curUser = BRAVATIXApplication.GetInstance().GetUserInfo();
            BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
            args.Put("userId", curUser.GetToken());
            args.Put("token", curUser.GetToken());
            args.Put("loc", "");
            args.Put("score", 5);
            Cjson json = new Cjson(
                HttpSyncUtils.RequestByPost(BRAVATIXConfig.HttpServerUrl + "/user/signin", args));

            string code = json.GetStr("code");
            string msg = json.GetStr("msg");
            if (!Cjson.IsOK(code))
            {
                MessageBox.Show(msg, "刷新失败");
                return;
            }

            int score = json.GetInt("data");
            curUser.SetScore(score);

            // Today's short date is committed to the ini store under the USER/USER_LAST_SIGNON
            // key. This is the same string format that ShowSignInfo compares with signTime.
            string strCurDay = BRAVATIXTime.GetShortDateStr();
            IMJini.GetInstance().PutString("USER", "USER_LAST_SIGNON", strCurDay).Commit();
            // ChkSignInfo only starts an asynchronous request, so the RefreshLoginStatus below
            // runs before its callback fills the sign fields.
            ChkSignInfo();

            RefreshLoginStatus();
        }

        /// <summary>
        /// These fields are written only by OnRespondActionCommon and read only by ShowSignInfo.
        /// </summary>
        private string signTotalDay;
        private string signDays;
        private string signTime;
        private int signGold;

        private bool m_signable;
        /// <summary>
        /// m_signable is cleared before the network check, so it stays false when there is no
        /// connection. Otherwise the request goes out and the method returns at once, and the reply
        /// arrives in OnRespondActionCommon.
        /// </summary>
        private void ChkSignInfo()
        {
            BeanUser curUser = BRAVATIXApplication.GetInstance().GetUserInfo();

            string msg;
            m_signable = false;

            if (!BRAVATIXNetUtils.IsNetConnected(out msg))
            {
                return;
            }

            string url = BRAVATIXConfig.HttpServerUrl + "/user/getsigninfo";
            BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
            args.Put("userId", curUser.GetToken());
            HttpAsyncUtils.RequestByPost(url, args, OnRespondActionCommon);
        }

        /// <summary>
        /// The callback ignores a null response. Otherwise it toasts the server message for 2 and
        /// copies the sign time, day counts and total score into the fields.
        /// </summary>
        private void OnRespondActionCommon(Cjson json)
        {
            if (json == null) return;

            string info = json.GetStr("msg");
            BRAVATIXToast.Show(info, 2);

            signTime = json.GetStr("signtime");
            signTotalDay = json.GetStr("totalday");
            signDays = json.GetStr("numday");
            signGold = json.GetInt("totalscore");

            m_signable = false;
        }

        private void ShowSignInfo()
        {
            string strCurDay = BRAVATIXTime.GetShortDateStr();

            // CompareTo orders the strings, so with both dates in the same zero-padded format a
            // later day sorts after signTime and gives a positive result. A null signTime also
            // compares as greater.
            VBtnSignOn.IsEnabled = (m_signable && (strCurDay.CompareTo(signTime) > 0));
        }

        //从服务器注销
        private void OnBtn_Unregister(object sender, RoutedEventArgs e)
        {
            // Unregistering follows the same confirm, POST and check pattern as refresh. On
            // success it also clears the local user, like logout does.
            bool bYes = DialogAsk.Yes("你要注销吗？此后需要注册才能使用会员功能");
            if (!bYes)
                return;

            //用户Id
            BeanUser curUser = BRAVATIXApplication.GetInstance().GetUserInfo();
            BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
            args.Put("userId", curUser.GetToken());
            args.Put("token", curUser.GetToken());
            string resq = HttpSyncUtils.RequestByPost(BRAVATIXConfig.HttpServerUrl + "/user/unregister", args);
            Cjson json = new Cjson(resq);

            string code = json.GetStr("code");
            string msg = json.GetStr("msg");
            if (!Cjson.IsOK(code))
            {
                MessageBox.Show(msg, "刷新失败");
                return;
            }

            BRAVATIXApplication.GetInstance().ClearUser();
            RefreshLoginStatus();
        }

        //登录
        private void OnBtn_Login(object sender, RoutedEventArgs e)
        {
            // The login dialog is modal and owned by this window, and the view is redrawn only
            // when it returns true.
            WpfLogin dlg = new WpfLogin
            {
                Owner = this
            };
            bool? ret = dlg.ShowDialog();
            if (ret.Value == true)
            {
                RefreshLoginStatus();
            }
        }

        //编辑
        private void OnBtn_Edit(object sender, RoutedEventArgs e)
        {
            // The edit dialog gets the same BeanUser instance. This window does not redraw
            // afterwards, so changes appear at the next refresh.
            BeanUser curUser = BRAVATIXApplication.GetInstance().GetUserInfo();
            WpfUserEdit dlg = new WpfUserEdit(curUser)
            {
                Owner = this
            };
            _ = dlg.ShowDialog();
        }

        private void OnBtn_Register(object sender, RoutedEventArgs e)
        {
            // The register dialog is modal and owned by this window. Its result does not change
            // anything shown here.
            WpfUserRegister dlg = new WpfUserRegister
            {
                Owner = this
            };
            bool? ret = dlg.ShowDialog();
            _ = ret.Value;
        }
    }
}
