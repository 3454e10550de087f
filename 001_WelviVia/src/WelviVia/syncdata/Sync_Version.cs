/*
 * Scheduled version-check job. SyncPrepare runs the check only when automatic checking is enabled,
 * and it records the check time either way. The upload and download steps do nothing.
 */
using PelriRio.Utils;
using WelviVia.gl;
using WelviVia.net;

namespace WelviVia.syncdata {
    public class Sync_Version : Sync_BASE {

        public Sync_Version(BRAVATIXApplication app) : base(app) {
            msyncname = "versioncheck";
            mtblname = "";
            msynctype = SYNC_TYPE.SYNC_OTHER;
        }

        public override void SyncPrepare() {
            var app = BRAVATIXApplication.GetInstance();
            Clog.V("####-PREPARE_" + msyncname + "_" + app.IsLogin().ToString());
            if (BRAVATIXConfig.bAUTOCHKVERSION) {
                WpfVersionCheck.Global_ChkVersionSync(true, true);
            }
            // Stamped even when checking is disabled, so the node still waits its full interval.
            SetLastChecktime();
        }
        public override void UpldData() {
        }
        public override void DnldQuery() {
        }
        public override void DnldQuerySelf() {
        }
    }
}
