/*
 * Code-behind for a user-profile dialog whose public properties are filled from a BeanUser and
 * bound through DataContext, with change notification added by the PropertyChanged weaver
 * attribute. Changing the account sends a synchronous request and, on success, updates the bound
 * value and the application's stored user. Name and phone edits and the save button send the
 * profile fields in an asynchronous POST. The reply callback overwrites the bound fields with the
 * server's values and saves them, with the score, to the stored user.
 */
using System.Windows;
using PelriRio.Bean;
using PelriRio.Utils;
using PelriRio.net;
using WelviVia.gl;

namespace WelviVia.dialog.MngUser
{
    [PropertyChanged.AddINotifyPropertyChangedInterface]
    public partial class WpfUserEdit
    {
        private string UID;

        public string MAccount { get; set; }
        
        public string MName { get; set; }
        
        public string MPhone { get; set; }

        public string MEmail { get; set; }
        
        public string MAddress { get; set; }
        
        public string MPhotoUrl { get; set; }
        
        public WpfUserEdit(BeanUser userInfo)
        {
            // Properties are filled before InitializeComponent and DataContext, so the bindings
            // read the user's values on their first pass.
            UID = userInfo.GetUserID();
            MAccount = userInfo.GetAccount();
            MName = userInfo.GetUserName();
            MPhone = userInfo.GetPhone();
            MPhotoUrl = userInfo.GetPhotoUrl();
            MEmail = userInfo.GetEmail();
            MAddress = userInfo.GetAddress();
            InitializeComponent();
            DataContext = this;
        }

        private void OnChangeAccount(object sender, RoutedEventArgs e)
        {
            var strVal = WpfDialogInputStr.InputText("请输入新的账号");
            // A null result skips the request entirely.
            if (strVal != null)
            {
                string url = BRAVATIXConfig.HttpServerUrl + "/user/changeaccount";
                BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
                args.Put("uuid", UID);
                args.Put("account", strVal);
                var ret = HttpSyncUtils.RequestJsonByGetWithToken(url, args);
                // The bound value and the application-wide user change only when the request
                // returns non-null. The shared user info is saved locally and then set again on
                // the application.
                if (ret != null)
                {
                    MAccount = strVal;
                    var smkApp = BRAVATIXApplication.GetInstance();
                    smkApp.GetUserInfo().SetAccount(strVal);
                    smkApp.GetUserInfo().SaveLocal();
                    smkApp.SetUserInfo(smkApp.GetUserInfo());
                }
            }
        }
        
        private void OnChangePswd(object sender, RoutedEventArgs e)
        {
        }

        private void OnChangeName(object sender, RoutedEventArgs e)
        {
            string strVal = this.MName;
            // ReinputText shows the current value for editing and writes the result back through
            // strVal; only a true return applies it and starts a save.
            if (WpfDialogInputStr.ReinputText(Clang.Trans("请输入新的昵称"), ref strVal))
            {
                MName = strVal;
                DoSaveUserInfo();
            }
        }

        private void OnChangePhone(object sender, RoutedEventArgs e)
        {
            string strVal = this.MPhone;
            if (WpfDialogInputStr.ReinputText(Clang.Trans("请输入新的手机号"), ref strVal))
            {
                MPhone = strVal;
                DoSaveUserInfo();
            }
        }

        private void OnSaveUserInfo(object sender, RoutedEventArgs e)
        {
            DoSaveUserInfo();
        }

        private void DoSaveUserInfo()
        {
            // Fields are copied into a BeanUser and read back from it to build the request
            // arguments.
            var testUser = new BeanUser();
            testUser.SetUserName(MName);
            testUser.SetEmail(MEmail);
            testUser.SetPhone(MPhone);
            testUser.SetAddress(MAddress);
            string url = BRAVATIXConfig.HttpServerUrl + "/user/save";
            BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
            args.Put("userId", BRAVATIXApplication.GetInstance().GetUserInfo().GetToken());
            args.Put("uname", testUser.GetUserName());
            args.Put("email", testUser.GetEmail());
            args.Put("phone", testUser.GetPhone());
            args.Put("address", testUser.GetAddress());
            // The request is asynchronous, so this returns at once and OnResponsGetTpeJson applies
            // the server's reply later.
            HttpAsyncUtils.RequestByPost(url, args,OnResponsGetTpeJson);
        }

        void OnResponsGetTpeJson(Cjson jo)
        {
            // Bound properties take the server's values, replacing what was just entered, and the
            // photo URL is refreshed too.
            MName = jo.GetStr("uname");
            MPhone = jo.GetStr("phone");
            MEmail = jo.GetStr("email");
            MAddress = jo.GetStr("address");
            MPhotoUrl = jo.GetStr("photo");
            int score = jo.GetInt("score");
            //保存本地
            var userInfo = BRAVATIXApplication.GetInstance().GetUserInfo();
            // The shared user object receives the same values plus the score, and SaveLocal then
            // stores them.
            userInfo.SetUserName(MName);
            userInfo.SetPhone(MPhone);
            userInfo.SetEmail(MEmail);
            userInfo.SetScore(score);
            userInfo.SetAddress(MAddress);
            userInfo.SaveLocal();
        }
    }
}
