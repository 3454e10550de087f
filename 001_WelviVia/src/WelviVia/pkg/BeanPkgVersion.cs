using System;
using System.Data;
using WelviVia.db;
using WelviVia.gl;
using PelriRio.net;
using PelriRio.Utils;

namespace WelviVia.pkg
{
    /// <summary>
    /// 打印项目的一个版本(云端 pkgversion)
    /// </summary>
    public class BeanPkgVersion
    {
        public string PID { get; set; }
        public int Version { get; set; }
        public string Mark { get; set; }
        public bool bNew;
        public Action MOnFreshVersion;

        public static BeanPkgVersion FromJson(Cjson json)
        {
            return new BeanPkgVersion
            {
                PID = json.GetStr("pkgid"),
                Version = json.GetInt("version"),
                Mark = json.GetStr("mark"),
            };
        }

        public void LoadFromCloud()
        {
            Cjson respond = HttpSyncUtils.RequestJsonByGetWithToken(BRAVATIXConfig.HttpServerUrl + "/pkgversion/get", MkArgs());
            Cjson data = respond?.GetJsonObject("data");
            if (data == null)
                return;
            Mark = data.GetStr("mark");
            MOnFreshVersion?.Invoke();
        }

        public void SaveToCloud()
        {
            BRAVATIXHttpArgs args = MkArgs();
            args.Put("op", bNew ? 0 : 1);
            args.Put("mark", Mark);
            HttpSyncUtils.RequestJsonByGetWithToken(BRAVATIXConfig.HttpServerUrl + "/pkgversion/save", args);
        }

        public void DeleteCloud()
        {
            HttpSyncUtils.RequestJsonByGetWithToken(BRAVATIXConfig.HttpServerUrl + "/pkgversion/delete", MkArgs());
        }

        private BRAVATIXHttpArgs MkArgs()
        {
            BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
            args.Put("pkgId", PID);
            args.Put("version", Version);
            return args;
        }

        /// <summary>
        /// 本地主库中登记的项目版本(列 PID, Version)
        /// </summary>
        public DataRowCollection GetNeed2Done()
        {
            return YinIDDBMain.GetInstance().QueryDataRows("select * from pkgversion");
        }

        public override string ToString()
        {
            return Version.ToString();
        }
    }
}
