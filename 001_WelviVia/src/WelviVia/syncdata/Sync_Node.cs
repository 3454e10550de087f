/*
 * Scheduling entry for one sync job: its interval in seconds, retry count, ID and a download-only
 * flag. The constructor writes the ID into the sync object before calling Load_Ini. The running
 * flag lets ThreadSyncData skip a job that is already in progress.
 */
namespace WelviVia.syncdata {
    public class Sync_Node {
        public Sync_BASE msync;
        public int tgap;
        public int nretry;
        public bool bDnldOnly;
        private bool m_running = false;

        public Sync_Node(Sync_BASE psync, int agap, int aretry, string aid, bool aDnldOnly) {
            msync = psync;
            tgap = agap;
            nretry = aretry;
            msync.msyncid = aid;
            bDnldOnly = aDnldOnly;
            msync.Load_Ini();
        }

        public string GetId() {
            return msync.msyncid;
        }
        public bool IsRunning() {
            return m_running;
        }
        public void SetRunning(bool b) {
            m_running = b;
        }
    }
}
