/*
 * Background sync scheduler with one background thread. The thread waits 2 seconds, then loops:
 * when it is not paused and the network is up it runs DoSyncTask and sleeps for the long period,
 * otherwise it sleeps for the short period. DoSyncTask visits the four nodes in order and runs
 * each node's steps once its interval has passed since its last check. Other threads steer the
 * loop through flags and Interrupt: NotifySync forces one node, Pause and Resume toggle the pause
 * flag, and StopThread ends the loop.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using PelriRio.Utils;
using PelriRio.net;

namespace WelviVia.syncdata {
    public class ThreadSyncData {
        public bool bRunning;
        private static ThreadSyncData m_instance;
        private readonly List<Sync_Node> m_synclst;
        private readonly Thread threadSync;
        private readonly ThreadStart threadSyncStart;
        public static bool bSyncServiceHalt = false;
        private bool bTerminatedByStop = false;
        private bool bOnPause = false;
        /// <summary>
        /// FIRST_EVENT_TIMEOUT goes to Thread.Sleep in milliseconds, which is 2 seconds. The other
        /// two are passed to BRAVATIXTask.Sleep.
        /// </summary>
        private const int FIRST_EVENT_TIMEOUT = 2000;
        private const int PERIODIC_NOCHECK_TIMEOUT = 2000;
        private const int PERIODIC_CHECK_TIMEOUT = 300000;
        /// <summary>
        /// Round counter, incremented at the start of each DoSyncTask and printed as its prefix.
        /// </summary>
        private int COUNT ;

        public static ThreadSyncData getInstance() {
            if (m_instance == null) {
                m_instance = new ThreadSyncData();
            }
            return m_instance;
        }

        public ThreadSyncData() {
            Clog.V("创建同步服务");
            m_synclst = new List<Sync_Node>();
            BRAVATIXApplication app = BRAVATIXApplication.GetInstance();
            // Intervals are in seconds; 21600 is 6 hours. The IDs are what NotifySync and the
            // other lookups match. Resume relies on model sync being the first entry.
            m_synclst.Add(new Sync_Node(new Sync_Model(app), 21600, 100, "模板", false));
            m_synclst.Add(new Sync_Node(new Sync_Version(app), 24 * 3600, 100, "版本", true));
            m_synclst.Add(new Sync_Node(new Sync_Asset(app), 12 * 3600, 100, "资源", true));
            m_synclst.Add(new Sync_Node(new Sync_Favorite(app), 24 * 3600, 100, "常用", false));
            threadSyncStart = ThreadSyncAction;
            threadSync = new Thread(threadSyncStart)
            {
                IsBackground = true //设置成后台线程
            };
        }

        /// <summary>
        /// A Thread can only be started once, so a second Start throws. The exception is caught and
        /// logged, and bRunning is not set.
        /// </summary>
        public void Start() {
            Clog.V("启动同步线程!");
            try {
                threadSync.Start();
                bRunning = true;
            } catch (Exception e) {
                Clog.V("启动服务线程!" + e.Message);
            }
        }

        public void ThreadSyncAction() {
            Clog.V("*** 同步服务开始!");
            try {
                try {
                    // An Interrupt during this first wait is caught, and the loop then starts at
                    // once.
                    Thread.Sleep(FIRST_EVENT_TIMEOUT);
                } catch (ThreadInterruptedException e) {
                    Clog.V("中断=" + e.Message);
                }
                // When an Interrupt reaches the thread while it waits, the exception is caught
                // below and the loop rechecks bTerminatedByStop and bOnPause. This is how Pause,
                // Resume, NotifySync and StopThread take effect early.
                while (!bTerminatedByStop) {
                    try {
                        if (bOnPause) {
                            BRAVATIXTask.Sleep(PERIODIC_NOCHECK_TIMEOUT);
                        } else if (!BRAVATIXNetUtils.IsNetConnected(out string reason)) {
                            BRAVATIXTask.Sleep(PERIODIC_NOCHECK_TIMEOUT);
                        } else {
                            DoSyncTask();
                            BRAVATIXTask.Sleep(PERIODIC_CHECK_TIMEOUT);
                        }
                    } catch (Exception e) {
                        Clog.V("中断=" + e.Message);
                    }
                }
                Clog.V("退出");
            } catch (Exception e) {
                Clog.W("ThreadSyncAction" + e.Message);
            }
        }

        /// <summary>
        /// The flag must be set before the Interrupt so the woken loop sees it and exits.
        /// </summary>
        public void StopThread() {
            Clog.V("服务结束");
            if (threadSync != null) {
                bTerminatedByStop = true;
                threadSync.Interrupt();
            }
        }

        private void DoSyncTask() {
            StringBuilder sb = new StringBuilder("【" + ++COUNT + "】");
            foreach (var it in m_synclst) {
                // Stop and network state are checked before each node, so a round can end part way
                // through the list.
                if (bTerminatedByStop) {
                    break;
                }
                if (false == BRAVATIXNetUtils.IsNetConnected(out string reason)) {
                    break;
                }
                try {
                    long nowsec = long.Parse(BRAVATIXTime.Timestr2Timestamp(BRAVATIXTime.GetLongTimeStr()));
                    if (it.IsRunning()) {
                        sb.Append(it.GetId()).Append("(进行中),");
                        continue;
                    }
                    it.SetRunning(true);
                    long last = long.Parse(BRAVATIXTime.Timestr2Timestamp(it.msync.GetLastChecktime()));
                    // Seconds left until the node is due. Example: tgap 21600 with the last check
                    // 10000 seconds ago gives 11600, which is logged. A value of 0 or less runs
                    // the node.
                    long flag = it.tgap - (nowsec - last);
                    if (flag <= 0) {
                        sb.Append(it.GetId()).Append("(同步),");
                        // The steps run in a fixed order: SyncPrepare, UpldData (skipped for
                        // download-only nodes), DnldQuery, DnldQuerySelf and SyncFinish. An
                        // exception skips the remaining steps for this node only.
                        it.msync.SyncPrepare();
                        if (!it.bDnldOnly) {
                            it.msync.UpldData();
                        }
                        it.msync.DnldQuery();
                        it.msync.DnldQuerySelf();
                        it.msync.SyncFinish();
                    } else {
                        sb.Append(it.GetId()).Append("(").Append(flag).Append("),");
                    }
                } catch (Exception e) {
                    Clog.V(e.Message);
                }
                // The running flag is cleared after the catch, so a failed node is not left marked
                // as running.
                it.SetRunning(false);
            }
            Clog.W(sb.ToString());
        }

        /// <summary>
        /// An unknown ID is ignored. Otherwise the node's check time is cleared before waking the
        /// thread so that the node can come due.
        /// </summary>
        public void NotifySync(string syncid) {
            Sync_Node node = GetSyncNode(syncid);
            if (node == null) {
                return;
            }
            Clog.V("触发" + syncid);
            node.msync.ClearLastChecktime();
            threadSync.Interrupt();
        }

        /// <summary>
        /// Unknown IDs are ignored for both rebuild and reset.
        /// </summary>
        public void RebuildSync(string syncid) {
            Sync_Node node = GetSyncNode(syncid);
            node?.msync.Rebuild();
        }

        public void ResetSync(string syncid) {
            Sync_Node node = GetSyncNode(syncid);
            node?.msync.Reset();
        }

        public void Pause() {
            if (threadSync != null) {
                bOnPause = true;
                threadSync.Interrupt();
            }
        }

        public void Resume() {
            if (threadSync != null) {
                bOnPause = false;
                // Clears the check time of the first node, model sync, so it is reconsidered on
                // the next round.
                m_synclst[0].msync.ClearLastChecktime();
                threadSync.Interrupt();
            }
        }

        /// <summary>
        /// Linear search that returns the first node whose msyncid equals syncid, or null if none
        /// does.
        /// </summary>
        private Sync_Node GetSyncNode(string syncid) {
            if (m_synclst != null) {
                int cnt = m_synclst.Count;
                for (int i = 0; i < cnt; i++) {
                    Sync_Node node = m_synclst[i];
                    if (node.msync.msyncid.Equals(syncid)) {
                        return node;
                    }
                }
            }
            return null;
        }
    }
}
