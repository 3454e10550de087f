/*
 * Sync_BASE subclass that only sets its table tblreport and name report.
 */
using PelriRio.Utils;

namespace WelviVia.syncdata {
    public class Sync_Report : Sync_BASE {
        public Sync_Report(BRAVATIXApplication app) : base(app) {
            mtblname = "tblreport";
            msyncname = "report";
        }
    }
}
