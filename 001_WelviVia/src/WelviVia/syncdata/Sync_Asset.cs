/*
 * Asks the server, once per sync pass, for the latest update time of each shared asset kind, and
 * records any newer time under the "SYNC" section of local settings. SyncPrepare drives the work:
 * ChkAsset posts the encrypted user id and machine id, walks the returned "data" array and
 * dispatches each entry by its assetName string to a per-kind check. Every check compares the
 * stored time with the server time and writes only when the server's is newer. The icon and
 * message checks also clear their local caches.
 */
using System;
using System.Linq;
using System.Text;
using WelviVia.db;
using WelviVia.gl;
using PelriRio.json;
using PelriRio.net;
using PelriRio.Utils;

namespace WelviVia.syncdata
{  
    //检查资源更新情况

    class Sync_Asset : Sync_BASE
    {
        /// <summary>
        /// Settings section name shared by every per-kind update key below.
        /// </summary>
        private static string SYNC = "SYNC";
        public Sync_Asset(BRAVATIXApplication app) : base(app)
        {
            msyncname = "assetcheck";
            mtblname = "";
            msynctype = SYNC_TYPE.SYNC_OTHER;
        }

        public override void SyncPrepare()
        {
            BRAVATIXApplication mjapp = BRAVATIXApplication.GetInstance();
            Clog.V("####-PREPARE_" + msyncname+"_"+mjapp.IsLogin());

             // The asset check runs to completion before SetLastChecktime is called.
             HaseNewAsset(true);
             SetLastChecktime();           
        }

        /// <summary>
        /// The upload and both download hooks return at once, so all of this step's work happens in
        /// SyncPrepare.
        /// </summary>
        public override void UpldData()
        {

            return;
        }

        public override void DnldQuery()
        {


            return;
        }


        public override void DnldQuerySelf()
        {
            return ;
        }

        private void HaseNewAsset(bool bSilent)
        {
            ChkAsset(bSilent);
        }

        private void ChkAsset(bool bSilent)
        {
            BRAVATIXHttpArgs arg = new BRAVATIXHttpArgs();
            arg.Put("userid", BRAVATIXApplication.GetInstance().GetEncryptUserId());
            arg.Put("spotid", MachineInfo.GetInstance().GetMachineID());

            NetEffect effect;
            // The response body is expected to be JSON holding a "data" array of objects, each
            // with assetName and lastupdateTime.
            String recRef = HttpSyncUtils.RequestByPost(BRAVATIXConfig.HttpServerUrl + "/asset/checkall",
                arg,
                Encoding.UTF8, out effect);

            // Only JSONException is caught and logged. Any other exception from parsing or from a
            // check reaches the caller.
            try
            {
                Cjson json = new Cjson(recRef);
                JSONArray jsonData = json.GetArray("data");
                // With no "data" array, nothing is recorded and no cache is cleared.
                if (jsonData == null)
                {
                    return;
                }
                for (int i = 0; i < jsonData.Length(); i++)
                {
                    JSONObject jo = jsonData.GetJSONObject(i);
                    String assetName = jo.GetString("assetName");
                    long lastTime = jo.GetLong("lastupdateTime");
                    // Names that match no case fall to default and are skipped, so an unknown
                    // asset kind leaves the loop running.
                    switch (assetName)
                    {
                        case "广告":
                            checkAds(lastTime);
                            break;
                        case "字库":
                            checkFont(lastTime);
                            break;
                        case "图标":
                            CheckIcons(lastTime);
                            break;
                        case "边框":
                            checkFrame(lastTime);
                            break;
                        case "模板":
                            checkModels(lastTime);
                            break;
                        case "文件":
                            checkFile(lastTime);
                            break;
                        case "消息":
                            CheckMsg(lastTime);
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (JSONException e)
            {
                Clog.W("SyncAsset:"+e.Message);
            }
        }

        private void checkAds(long lastTime)
        {
            // Each check works the same way. The stored time defaults to 0, so any positive server
            // time counts as new on first run. For example, with 1000 stored and 1200 from the
            // server, the check logs and stores 1200. If the server sends 1000 or less, it returns
            // at once.
            long time = IMJini.GetInstance().GetLong(SYNC, "banner_update", 0);
            if (time >= lastTime) return;
            Clog.V("广告已更新：" + time + "<->" + lastTime);
            IMJini.GetInstance().PutLong(SYNC, "banner_update", lastTime).Commit();
        }

        private void checkModels(long lastTime)
        {
            long time = IMJini.GetInstance().GetLong(SYNC, "model_update", 0);
            if (time >= lastTime) return;
            Clog.V("云端模板已更新");
            IMJini.GetInstance().PutLong(SYNC, "model_update", lastTime).Commit();           
        }

        private void CheckIcons(long lastTime)
        {
            long time = IMJini.GetInstance().GetLong(SYNC, "icon_update", 0);
            if (time >= lastTime) return;
            Clog.V("图标已更新");
            IMJini.GetInstance().PutLong(SYNC, "icon_update", lastTime).Commit();

            // The icon cache is cleared only after the new time has been committed.
            YinIDDBMain.ClearNetCache("图标");
        }

        private void CheckMsg(long lastTime)
        {
            long time = IMJini.GetInstance().GetLong(SYNC, "msg_update", 0);
            if (time >= lastTime) return;
            Clog.V("云端消息资源已更新：" + lastTime);
            IMJini.GetInstance().PutLong(SYNC, "msg_update", lastTime).Commit();


            // Message caches are split by zone: one zone per user id, plus a shared "common" zone.
            String userid = BRAVATIXApplication.GetInstance().GetUserID();

            YinIDDBMain mainDB = YinIDDBMain.GetInstance();
            // The user's rows are deleted only when a user id is present. Single quotes are
            // doubled so the id stays one SQL string literal, and the common zone is always
            // cleared.
            if (!BRAVATIXString.IsNullOrEmpty(userid))
            {
                mainDB.ExecSQL("delete from tblcachemsg where zone='"+userid.Replace("'", "''")+"'");
            }
            mainDB.ExecSQL("delete from tblcachemsg where zone='common'");
        }

        private void checkFile(long lastTime)
        {
            long time = IMJini.GetInstance().GetLong(SYNC, "file_update", 0);
            if (time >= lastTime) return;
            Clog.V("云端文件已更新");
            IMJini.GetInstance().PutLong(SYNC, "file_update", lastTime).Commit();
        }

        private void checkFont(long lastTime)
        {
            // The font, frame, file, ads and model checks only record the new time and touch no
            // cache.
            long time = IMJini.GetInstance().GetLong(SYNC, "font_update", 0);
            if (time >= lastTime) return;
            Clog.V("字库已更新");
            IMJini.GetInstance().PutLong(SYNC, "font_update", lastTime).Commit();
        }

        private void checkFrame(long lastTime)
        {
            long time = IMJini.GetInstance().GetLong(SYNC, "frame_update", 0);
            if (time >= lastTime) return;
            Clog.V("边框已更新");
            IMJini.GetInstance().PutLong(SYNC, "frame_update", lastTime).Commit();
        }
    }
}
