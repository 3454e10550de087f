/*
 * Describes one field rule: FldName is the output field, SrcFields lists the source columns it
 * reads, and Method is the text that BeanPkgDataTran.DoEvaluete interprets. FromJson fills it from
 * package JSON keys of the same names.
 */
using PelriRio.Utils;

namespace WelviVia.dialog.PkgMng
{
    public class BeanPkgTransMethod
    {
        public string TransID { get; set; }
        public string MethodID { get; set; }
        public string SrcFields { get; set; }
        public string FldName { get; set; }
        public string Method { get; set; }

        internal static BeanPkgTransMethod FromJson(Cjson json)
        {
            return new BeanPkgTransMethod
            {
                TransID = json.GetStr("transid"),
                MethodID = json.GetStr("methodid"),
                FldName = json.GetStr("fldname"),
                SrcFields = json.GetStr("srcfields"),
                Method = json.GetStr("method"),
            };
        }
    }
}
