/*
 * Sync_BASE subclass that only sets its table tbluserlog and name userlog.
 */
using PelriRio.Utils;

namespace WelviVia.syncdata {
    class Sync_UserLog : Sync_BASE {
        public Sync_UserLog(BRAVATIXApplication app) : base(app) {
            mtblname = "tbluserlog";
            msyncname = "userlog";
        }
    }
}
