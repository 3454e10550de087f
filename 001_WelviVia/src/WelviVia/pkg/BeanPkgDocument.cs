using PelriRio.Utils;

namespace WelviVia.pkg
{
    /// <summary>
    /// 打印项目的文档(云端 pkgdoc)
    /// </summary>
    public class BeanPkgDocument
    {
        public string DocID { get; set; }
        public string DocName { get; set; }
        public string DocPath { get; set; }
        public string PkgID { get; set; }
        public int Version { get; set; }

        public static BeanPkgDocument FromJson(Cjson json)
        {
            return new BeanPkgDocument
            {
                DocID = json.GetStr("docid"),
                DocName = json.GetStr("docname"),
                DocPath = json.GetStr("docpath"),
                PkgID = json.GetStr("pkgid"),
                Version = json.GetInt("version"),
            };
        }
    }
}
