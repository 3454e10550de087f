/*
 * Keeps one shared application object that reports the install folder and version and holds the
 * current user record. LoadLastUserInfo or SetUserInfo must run before GetUserID and GetToken can
 * return anything but empty strings. SetLogin and ClearUser write their changes back through the
 * user's SaveLocal. The registration join code is kept apart from the user, in IMJini storage.
 */
namespace PelriRio.Utils
{
    public class BRAVATIXApplication
    {
        private static BRAVATIXApplication m_instance;

        private PelriRio.Bean.BeanUser m_userinfo;

		public readonly string SysVersion = "1.0";

		/// <summary>
		/// Creates the shared instance on the first call and returns that same object on every
		/// later call.
		/// </summary>
		public static BRAVATIXApplication GetInstance()
        {
            if (m_instance == null) m_instance = new BRAVATIXApplication();
            return m_instance;
        }

		public string GetSysVersion()
        {
           return SysVersion;
        }

		public string GetHome()
        {
    
            return System.AppDomain.CurrentDomain.BaseDirectory;

        }
        /// <summary>
        /// Returns the session token, so it is empty whenever IsLogin is false.
        /// </summary>
        public string GetEncryptUserId()
        {
            return GetToken();
        }

		/// <summary>
		/// Replaces any user set earlier with a fresh record filled from local storage.
		/// </summary>
		public void LoadLastUserInfo()
        {
            m_userinfo = new PelriRio.Bean.BeanUser();
            m_userinfo.LoadLocal();
           
        }

		public bool IsLogin()
        {

            // Before any user is loaded or set, the user counts as logged out.
            if (m_userinfo == null) return false;
            return m_userinfo.IsLogin();
        }

        public PelriRio.Bean.BeanUser GetUserInfo()
        {
            return m_userinfo;
        }

		public void ClearUser()
        {
            // Keeps the same user object but blanks its ID, token and name, marks it logged out
            // and saves it. The next LoadLastUserInfo therefore reads a logged-out user. It does
            // nothing when no user is held.
            if (m_userinfo != null)
            {
                m_userinfo.SetLogin(false);
                m_userinfo.SetUserID("");
                m_userinfo.SetToken("");
                m_userinfo.SetUserName("");
                m_userinfo.SaveLocal();
            }
        }

		public void SetUserInfo(PelriRio.Bean.BeanUser u)
        {
            m_userinfo = u;
        }

		public void SetLogin(bool bLogin)
        {
            if (m_userinfo != null)
            {
                m_userinfo.SetLogin(bLogin);
                m_userinfo.SaveLocal();
            }
        }

		public string GetUserID()
        {

            if (IsLogin()) return m_userinfo.GetUserID();
            return "";
        }
        public string GetToken()
        {

            if (IsLogin()) return m_userinfo.GetToken();
            return "";
        }
		
        public void SetRegJoinCode(string code)
        {
            string KeyJoinCode = "REGCODE";
            // Stored under section "REGCODE", key "code"; the value is written out only at Commit.
            IMJini.GetInstance().PutString(KeyJoinCode, "code", code).Commit();
        }
        public string GetRegPartnerID()
        {
            var code = IMJini.GetInstance().GetString("REGCODE", "code", "");
            BRAVATIXString.IsNullOrEmpty(code);
            return "common";
        }
    }
}
