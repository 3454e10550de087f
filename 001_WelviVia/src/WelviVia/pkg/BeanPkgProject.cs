using Newtonsoft.Json;
using Stylet;
using System.Data;
using System.Data.SQLite;
using WelviVia.db;
using WelviVia.gl;
using PelriRio.json;
using PelriRio.net;
using PelriRio.Utils;

namespace WelviVia.pkg
{
    /// <summary>
    /// 云端打印项目(对接包)，当前项目以JSON保存在 ini 的 PKG/SAVED_CURPKGINFO
    /// </summary>
    public class BeanPkgProject
    {
        public string PkgID { get; set; }
        public string PkgName { get; set; }
        public string PkgType { get; set; }
        public string PkgImage { get; set; }
        public string PartnerID { get; set; }
        public string PartnerName { get; set; }
        public string Mark { get; set; }
        public string Printers { get; set; }
        public int CurVersion { get; set; }
        public int LastVersion { get; set; }
        public string CreateTime { get; set; }
        public string UpdateTime { get; set; }
        public string numentities { get; set; }

        public delegate void OnRefreshStatus(BeanPkgProject project);
        [JsonIgnore]
        public OnRefreshStatus MOnFreshStatus;

        public void FromJson(string json)
        {
            JsonConvert.PopulateObject(json, this);
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public void SaveAsDefault()
        {
            IMJini.GetInstance().PutString("PKG", "SAVED_CURPKGINFO", ToJson()).Commit();
        }

        /// <summary>
        /// 从云端重新读取项目信息，完成后通知 MOnFreshStatus
        /// </summary>
        public void LoadDetailFromCloud()
        {
            BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
            args.Put("userId", BRAVATIXApplication.GetInstance().GetToken());
            args.Put("pkgId", PkgID);
            Cjson respond = HttpSyncUtils.RequestJsonByGetWithToken(BRAVATIXConfig.HttpServerUrl + "/pkguse/pkginfo", args);
            Cjson data = respond?.GetJsonObject("data");
            if (data == null)
                return;
            PkgName = data.GetStr("projectName") ?? PkgName;
            Mark = data.GetStr("mark");
            Printers = data.GetStr("printers");
            PartnerID = data.GetStr("partnerId") ?? PartnerID;
            PartnerName = data.GetStr("partnerName") ?? PartnerName;
            UpdateTime = data.GetStr("updateTime");
            PkgImage = data.GetStr("imageUrl");
            LastVersion = data.GetInt("lastversion");
            MOnFreshStatus?.Invoke(this);
        }

        public bool SaveCurPkgInfoDetail()
        {
            BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
            args.Put("mode", 1);
            args.Put("pid", PkgID);
            args.Put("version", CurVersion);
            args.Put("lastVersion", LastVersion);
            args.Put("userId", BRAVATIXApplication.GetInstance().GetToken());
            args.Put("projectName", PkgName);
            args.Put("partnerId", PartnerID);
            args.Put("printers", Printers);
            args.Put("mark", Mark);
            return HttpSyncUtils.RequestJsonByGetWithToken(BRAVATIXConfig.HttpServerUrl + "/pkgproject/save", args) != null;
        }

        public bool DeletePkg()
        {
            BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
            args.Put("pid", PkgID);
            return HttpSyncUtils.RequestJsonByGetWithToken(BRAVATIXConfig.HttpServerUrl + "/pkgproject/delete", args) != null;
        }

        public BindableCollection<BeanPkgVersion> LoadListVersion()
        {
            BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
            args.Put("pkgId", PkgID);
            Cjson respond = HttpSyncUtils.RequestJsonByGetWithToken(BRAVATIXConfig.HttpServerUrl + "/pkgversion/list", args);
            JSONArray data = respond?.GetArray("data");
            if (data == null)
                return null;
            BindableCollection<BeanPkgVersion> list = new BindableCollection<BeanPkgVersion>();
            for (int i = 0; i < data.Length(); i++)
            {
                list.Add(BeanPkgVersion.FromJson(new Cjson(data.GetJSONObject(i))));
            }
            return list;
        }

        public DataRowCollection GetProject(string pid)
        {
            return YinIDDBMain.GetInstance().QueryDataRows("select * from pkgproject where pid=@pid",
                new SQLiteParameter("@pid", DbType.String) { Value = pid });
        }
    }
}
