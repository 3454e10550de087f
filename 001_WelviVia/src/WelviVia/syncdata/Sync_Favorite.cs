/*
 * Syncs a user's label files (".xlsd") with a cloud file list instead of "/syncdata" records.
 * SyncPrepare posts the zone, machine id and stored Tlast to the file-list URL, then handles each
 * returned entry in one of three ways: it deletes the local copy, uploads a newer local file, or
 * downloads the cloud file. It then moves Tlast to one past the newest cloud time, held back to
 * the earliest failed download so that entry is asked for again. UpldData pushes labels the local
 * store lists as needing sync, only when logged in. The base query methods are overridden as
 * empty, so the record download path is not used.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using WelviVia.db;
using WelviVia.gl;
using PelriRio.json;
using PelriRio.net;
using PelriRio.Utils;

namespace WelviVia.syncdata
{
    public class Sync_Favorite : Sync_BASE
    {
        public List<BeanModel> fileNameList;
        /// <summary>
        /// Number of entries in the most recent file-list reply.
        /// </summary>
        public int numCloud = 0;

        public Sync_Favorite(BRAVATIXApplication app) : base(app)
        {
            msyncname = "labels_favorite";
            mtblname = "ModelInfo";
            msynctype = SYNC_TYPE.SYNC_OTHER;
            msyncfilesfx = ".xlsd";
        }
        public override void Refresh()
        {
            // Only reloads the cursor; the transfer work is in SyncPrepare and UpldData.
            Load_Ini();
        }

        public override void SyncPrepare()
        {
            Clog.V("####-PREPARE_" + msyncname + "_" + m_app.IsLogin());
            // The zone comes from the language resource and falls back to "common" when empty.
            string zone = LangUse.Get("ZONE_FAVORITE");
            string def = "common";
            if (BRAVATIXString.IsNullOrEmpty(zone))
            {
                zone = def;
            }
            string userId = m_app.GetUserID();
            string encryptUserId = m_app.GetEncryptUserId();
            Clog.V("检查用户[" + userId + "]在云端的文件");

            BRAVATIXHttpArgs p = new BRAVATIXHttpArgs();
            p.Put("zone", zone);
            p.Put("spotId", MachineInfo.GetInstance().GetMachineID());

            // 取出已经保存在本地的最后的时间
            long DateCloud = BRAVATIXString.ParseStringToLong(BRAVATIXTime.Timestr2Timestamp(Tlast));
            // DateCloud starts as the stored Tlast in numeric form and only moves forward while
            // entries are read.
            p.Put("date", Tlast);

            string response = HttpSyncUtils.RequestByPost(BRAVATIXConfig.UrlfilelistNew(), p);
            Clog.V("HTTP<-{0}", BRAVATIXString.GetShortStr(response, 80));

            //set last time
            SetLastChecktime();

            //返回先是查询云端（DateCloud是从本地开始查起的），并比较，没有的下载；
            //--》
            //然后是上传没有的。
            if (response == null)
            {
                // This return, and the one for a code other than "OK", leave Tlast unchanged, so
                // the same range is asked for next time.
                return;
            }

            int numOK = 0;
            // Stays at long.MaxValue when nothing fails, so the final Math.Min leaves DateCloud
            // alone.
            long failCloud = long.MaxValue;
            try
            {
                Cjson jsonResult = new Cjson(response);

                if (!jsonResult.GetStr("code").Equals("OK"))
                {
                    return;
                }
                else
                {
                    JSONArray jsonArr = new JSONArray(jsonResult.GetStr("data"));

                    numCloud = jsonArr.Length();
                    Clog.V("云端总更新数：" + numCloud);
                    for (int i = 0; i < numCloud; i++)
                    {
                        BeanModel bean = new BeanModel(new Cjson(jsonArr.GetJSONObject(i)));

                        string modelId = bean.GetModelId();
                        string dtc = bean.getCloudTime();
                        long ltc = BRAVATIXString.ParseStringToLong(BRAVATIXTime.Timestr2Timestamp(dtc));
                        // Example: stored time 1000 and entries at 1005 and 1010 give DateCloud
                        // 1011, so the next request starts after the newest entry.
                        if (ltc >= DateCloud)
                        {
                            DateCloud = ltc + 1;
                        }
                        // A cloud deletion removes the user's local label record and skips the
                        // entry.
                        if (bean.getFlag() == BeanModel.FILE_CLOUD_DELETED)
                        {
                            Clog.V("云端已删除：" + modelId);
                            KMDBMain_Model.DeleteLabelInfoPrivateByID(modelId, userId);
                            continue;
                        }

                        // modelId对应的是每一个标签的ID
                        BeanModel me = KMDBMain_Model.GetModelInfoById(modelId);
                        if (me != null)
                        {
                            // 更新云端ID的时间和状态
                            me.setCloudMd5(bean.getCloudMd5());
                            me.setCloudTime(dtc);
                            // 比较 适合上传，或下载？
                            if (me.CheckSync())
                            {
                                numOK += 1;
                                if (me.getFlag() == BeanModel.FILE_LOCAL_NEWER)
                                {
                                    // 本地 文件 更新，应该上传到 服务器
                                    doUpldLabel(me);
                                }
                                else
                                {
                                    // 云端 文件  应该 下载 到本地
                                    if (!DoDnldLabel(bean))
                                    {
                                        // A failed download caps the new Tlast at this entry's
                                        // time. Entries at 1005 (failed) and 1010 give min(1011,
                                        // 1005) = 1005, so 1005 is covered again next run.
                                        failCloud = Math.Min(failCloud, ltc);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // 云端有的数据，本地没有的；（因为本地是在这里开始查询；）
                            // 不管本地的标签是否存在，都保存到对应登录用户的目录下面（包括未登录的时候的userId）；
                            if (!DoDnldLabel(bean))
                            {
                                failCloud = Math.Min(failCloud, ltc);
                            }
                            numOK += 1;
                            continue;
                        }
                    }
                }
            }
            catch (JSONException e)
            {
                // A malformed reply stops the loop, but entries already read still advance Tlast
                // below.
                Clog.W("SyncFavorite:" + e.Message);
            }
            DateCloud = Math.Min(DateCloud, failCloud);
            Tlast = BRAVATIXTime.TimestampSecond2timestr(DateCloud);

            Clog.V("本次同步数=" + numOK + ",最后时间=" + Tlast);

            Commit_Last();
        }

        /// <summary>
        /// 从云端下载标签到本地; false when the file could not be fetched, so the next sync asks for it again
        /// </summary>
        private bool DoDnldLabel(BeanModel bean)
        {
            Clog.V("云端更新:" + bean.modelid + "-->执行下载");
            string modelId = bean.modelid;
            string userId = BRAVATIXApplication.GetInstance().GetUserID();
            string encryptUserId = BRAVATIXApplication.GetInstance().GetEncryptUserId();
            string realPath = BRAVATIXConfig.GetUserLabelPath();
            // The label folder is created on demand; failing to create it counts as a failed
            // download.
            if (!Directory.Exists(realPath))
            {
                if (Directory.CreateDirectory(realPath) == null)
                {
                    Clog.V("无法创建目录" + realPath);
                    return false;
                }
            }
            // The download URL is built from the encrypted user id and the model id.
            string sLabelUrlPath = BRAVATIXConfig.Urlfiledown() + "?userId=" + encryptUserId + "&fileId=" + modelId;

            // 保存在本地的目录中 realPath 
            // 一个标签文件
            string fileName = modelId + ".xlsd";
            // An id that would make an invalid or "."/".." file name is logged and reported as
            // handled, so it does not hold Tlast back.
            if (!IsPlainFileName(fileName))
            {
                Clog.V("标签ID无效:" + modelId);
                return true;
            }
            Clog.V("开始下载:" + fileName);
            string filepath = realPath + fileName;

            // 从云端下载到本地
            if (HttpSyncUtils.DnldFileFromUrl(filepath, sLabelUrlPath))
            {
                Clog.V("下载成功!" + filepath);
                // Records the downloaded file for this user and model; the meaning of 5 is not
                // shown.
                KMDBMain_Model.DBSaveModelFileInfo(userId, modelId, filepath, 5);
            }
            else
            {
                Clog.V("下载失败!");
                return false;
            }
            return true;
        }


        /// <summary>
        /// Rejects any character the platform forbids in file names, e.g. "a/b.xlsd" fails on '/'.
        /// </summary>
        private static bool IsPlainFileName(string name)
        {
            return name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && name != "." && name != "..";
        }

        private void doUpldLabel(BeanModel bean)
        {
            Clog.V("本地更新：" + bean.modelid + "-->需要上传");
            string uid = BRAVATIXApplication.GetInstance().GetEncryptUserId();
            string sFilePath = bean.localPath;
            string modelId = bean.modelid;
            string labelName = bean.labelName;
            if (!File.Exists(sFilePath))
            {
                Clog.V("待上传的文件：" + sFilePath + "(" + labelName + ")不存在");
                return;
            }

            // Sent as the upload file name; only the middle part varies, carrying the model id.
            string zfname = "XXX|" + modelId + "|YYYY";
            BRAVATIXHttpArgs p = new BRAVATIXHttpArgs();
            p.Put("userid", uid);
            p.Put("modelId", modelId);
            p.Put("fileName", labelName);
            p.Put("spotid", MachineInfo.GetInstance().GetMachineID());
            string responsestr = HttpSyncUtils.HttpUploadOneFile(BRAVATIXConfig.Urlfileup(), sFilePath, zfname, p);
            // A reply that does not parse keeps "-3" and counts as failed. "-2" is logged as
            // already in the cloud. No local flag is changed here whatever the outcome.
            string status = "-3";
            try
            {
                JSONObject jresult = new JSONObject(responsestr);
                status = jresult.GetString("status");
            }
            catch (JSONException e1)
            {
                Clog.V("上传应答：" + responsestr);
                Clog.V("申请：" + sFilePath);
                Clog.V("错误：" + e1.Message);
            }
            switch (status)
            {
                case "-2":
                    Clog.V("云端已有" + sFilePath);
                    return;
                case "-6":
                case "-5":
                case "-1":
                case "-4":
                case "-3":
                    Clog.V("上传文件：" + sFilePath + "--> 失败" + status + "," + responsestr);
                    return;
                default:
                    Clog.V("上传成功" + sFilePath);
                    break;
            }
        }

        public override void UpldData()
        {
            BRAVATIXApplication app = BRAVATIXApplication.GetInstance();
            bool isLogin = app.IsLogin();
            Clog.V("####-UpldData" + msyncname + "_" + isLogin);
            // Nothing is uploaded while logged out.
            if (!isLogin)
            {
                return;
            }

            //获取本地数据，进行非覆盖可删除风格的更新。
            List<BeanModel> modelList =
                KMDBMain_Model
                    .getNeedSyncLabelList(BRAVATIXApplication.GetInstance().GetUserID(), 100);
            if (modelList != null)
            {
                foreach (BeanModel bean in modelList)
                {
                    doUpldLabel(bean);
                }
            }
        }

        /**
       * 为什么不需要查询 标签
       * 因为如果本地数据库有 则会 列出；
       * 没有的会自动 删除 ModelInfo 表内的内容
       */
        public override void DnldQuery()
        {
        }
        /// <summary>
        /// 不需要查询自己
        /// </summary>
        public override void DnldQuerySelf()
        {
        }
    }
}
