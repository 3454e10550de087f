using PelriRio.Utils;

namespace PelriRio.Bean
{
    /// <summary>
    /// 当前登录用户，保存在 Config.ini 的 [USER] 段
    /// </summary>
    public class BeanUser
    {
        private const string SECTION = "USER";

        private bool m_login;
        private string m_userid = "";
        private string m_token = "";
        private string m_username = "";
        private string m_zone = "";
        private int m_role;
        private string m_account = "";
        private string m_phone = "";
        private string m_photo = "";
        private string m_email = "";
        private string m_address = "";
        private int m_score;
        private string m_logintime = "";

        public bool IsLogin() { return m_login; }
        public void SetLogin(bool bLogin)
        {
            if (bLogin && !m_login) m_logintime = BRAVATIXTime.GetLongTimeStr();
            m_login = bLogin;
        }
        public string GetLoginTime() { return m_logintime; }
        public string GetUserID() { return m_userid; }
        public void SetUserID(string id) { m_userid = id; }
        public string GetToken() { return m_token; }
        public void SetToken(string token) { m_token = token; }
        public string GetUserName() { return m_username; }
        public void SetUserName(string name) { m_username = name; }
        public string GetZone() { return m_zone; }
        public void SetZone(string zone) { m_zone = zone; }
        public int GetRole() { return m_role; }
        public void SetRole(int role) { m_role = role; }
        public string GetAccount() { return m_account; }
        public void SetAccount(string account) { m_account = account; }
        public string GetPhone() { return m_phone; }
        public void SetPhone(string phone) { m_phone = phone; }
        public string GetPhotoUrl() { return m_photo; }
        public void SetPhotoUrl(string url) { m_photo = url; }
        public string GetEmail() { return m_email; }
        public void SetEmail(string email) { m_email = email; }
        public string GetAddress() { return m_address; }
        public void SetAddress(string address) { m_address = address; }
        public int GetScore() { return m_score; }
        public void SetScore(int score) { m_score = score; }
        public override string ToString() { return m_username; }

        public void SaveLocal()
        {
            IMJini.GetInstance().PutBoolean(SECTION, "login", m_login)
                .PutString(SECTION, IMJini.UserID, m_userid)
                .PutString(SECTION, "token", m_token)
                .PutString(SECTION, "username", m_username)
                .PutString(SECTION, "zone", m_zone)
                .PutInt(SECTION, "role", m_role)
                .PutString(SECTION, "account", m_account)
                .PutString(SECTION, "phone", m_phone)
                .PutString(SECTION, "photo", m_photo)
                .PutString(SECTION, "email", m_email)
                .PutString(SECTION, "address", m_address)
                .PutInt(SECTION, "score", m_score)
                .PutString(SECTION, "logintime", m_logintime).Commit();
        }

        public void LoadLocal()
        {
            IMJini ini = IMJini.GetInstance();
            m_login = ini.GetBoolean(SECTION, "login", false);
            m_userid = ini.GetString(SECTION, IMJini.UserID, "");
            m_token = ini.GetString(SECTION, "token", "");
            m_username = ini.GetString(SECTION, "username", "");
            m_zone = ini.GetString(SECTION, "zone", "");
            m_role = ini.GetInt(SECTION, "role", 0);
            m_account = ini.GetString(SECTION, "account", "");
            m_phone = ini.GetString(SECTION, "phone", "");
            m_photo = ini.GetString(SECTION, "photo", "");
            m_email = ini.GetString(SECTION, "email", "");
            m_address = ini.GetString(SECTION, "address", "");
            m_score = ini.GetInt(SECTION, "score", 0);
            m_logintime = ini.GetString(SECTION, "logintime", "");
        }
    }
}
