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

        public bool IsLogin() { return m_login; }
        public void SetLogin(bool bLogin) { m_login = bLogin; }
        public string GetUserID() { return m_userid; }
        public void SetUserID(string id) { m_userid = id; }
        public string GetToken() { return m_token; }
        public void SetToken(string token) { m_token = token; }
        public string GetUserName() { return m_username; }
        public void SetUserName(string name) { m_username = name; }

        public void SaveLocal()
        {
            IMJini.GetInstance().PutBoolean(SECTION, "login", m_login)
                .PutString(SECTION, IMJini.UserID, m_userid)
                .PutString(SECTION, "token", m_token)
                .PutString(SECTION, "username", m_username).Commit();
        }

        public void LoadLocal()
        {
            IMJini ini = IMJini.GetInstance();
            m_login = ini.GetBoolean(SECTION, "login", false);
            m_userid = ini.GetString(SECTION, IMJini.UserID, "");
            m_token = ini.GetString(SECTION, "token", "");
            m_username = ini.GetString(SECTION, "username", "");
        }
    }
}
