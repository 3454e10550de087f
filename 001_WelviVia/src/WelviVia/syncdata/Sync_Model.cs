/*
 * Keeps the user's label model files (.xlsd) in step between the local database and the cloud.
 * SyncPrepare posts the last check time Tlast and gets back the models changed since then. For
 * each one it deletes the local record, uploads the local copy when that is newer, or downloads
 * the cloud copy. Tlast then moves just past the newest cloud time, but never beyond the earliest
 * failed download, so failed items are requested again. UpldData pushes up to 100 locally pending
 * models, and both download-query steps are empty.
 */
using System;
using System.Collections.Generic;
using PelriRio.Utils;
using PelriRio.json;
using PelriRio.net;
using WelviVia.gl;
using WelviVia.db;

namespace WelviVia.syncdata {
    public class Sync_Model : Sync_BASE {
        public List<BeanModel> fileNameList;
        /// <summary>
        /// Number of entries in the most recent server reply.
        /// </summary>
        public int numCloud;

        /// <summary>
        /// The sync name includes the user ID, so each user gets a separate name.
        /// </summary>
        public Sync_Model(BRAVATIXApplication app) : base(app) {
            msyncname = "model_" + m_app?.GetUserID();
            mtblname = "ModelInfo";
            msynctype = SYNC_TYPE.SYNC_OTHER;
            msyncfilesfx = ".xlsd";
        }

        public override void Refresh() {
            // Rebuilt before Load_Ini so that Load_Ini sees the current user's name after the user
            // changes.
            msyncname = "model_" + m_app?.GetUserID();
            Load_Ini();
        }

        public override void SyncPrepare() {
            Clog.V("####-PREPARE_" + msyncname + "_" + m_app.IsLogin().ToString());
            // The check time is stamped even without a login, so the scheduler treats this round
            // as done.
            if (!m_app.IsLogin()) {
                SetLastChecktime();
                return;
            }
            string userid = m_app.GetUserID();
            string userkey = m_app.GetEncryptUserId();
            Clog.V("检查用户[" + userid + "]在云端的文件");
            BRAVATIXHttpArgs postargs = new BRAVATIXHttpArgs();
            postargs.Put("userId", userkey);
            postargs.Put("spotId", MachineInfo.GetInstance().GetMachineID());
            // The last sync time in seconds becomes the starting high-water mark for this round.
            long Tlast_l = Tlast.Timestr2Timestamp().ParseStringToLong();
            postargs.Put("date", Tlast);
            string tstr = HttpSyncUtils.RequestByPost(BRAVATIXConfig.UrlfilelistNew(), postargs);
            Clog.V("HTTP<-{0}", tstr.GetShortStr(80));
            // The check time is stamped before the reply is checked, so a failed request also
            // counts as a completed check.
            SetLastChecktime();
            if (tstr == null) {
                return;
            }
            int num_cntok = 0;
            // Starting at long.MaxValue means the later Math.Min leaves Tlast_l unchanged when no
            // download failed.
            long Tfail_l = long.MaxValue;
            try {
                Cjson filelist = new Cjson(tstr);
                if (!filelist.GetStr("code").Equals("OK")) {
                    return;
                }
                JSONArray data = new JSONArray(filelist.GetStr("data"));
                numCloud = data.Length();
                Clog.V("云端总更新数：" + numCloud);
                for (int i = 0; i < numCloud; i++) {
                    BeanModel bean = new BeanModel(new Cjson(data.GetJSONObject(i)));
                    string bid = bean.GetModelId();
                    string mtimecloud = bean.getCloudTime();
                    long mtime1 = mtimecloud.Timestr2Timestamp().ParseStringToLong();
                    // The mark only moves up. Example: Tlast_l 1000 with cloud times 1200 and 1500
                    // ends at 1501.
                    if (mtime1 >= Tlast_l) {
                        Tlast_l = mtime1 + 1;
                    }
                    //云端文件已删除
                    if (bean.getFlag() == BeanModel.FILE_CLOUD_DELETED) {
                        Clog.V("云端已删除：" + bid);
                        KMDBMain_Model.DeleteLabelInfoPrivateByID(bid, userid);
                    } else {
                        BeanModel localmodel = KMDBMain_Model.GetModelInfoById(bid);
                        if (localmodel != null) {
                            localmodel.setCloudMd5(bean.getCloudMd5());
                            localmodel.setCloudTime(mtimecloud);
                            // Only a model that CheckSync reports as out of step is acted on. An
                            // upload failure never holds back Tlast; only a failed download does.
                            if (localmodel.CheckSync()) {
                                num_cntok++;
                                if (localmodel.getFlag() == BeanModel.FILE_LOCAL_NEWER) {
                                    DoUpldLabelModel(localmodel);
                                } else if (!DoDnldLabelModel(bean)) {
                                    Tfail_l = Math.Min(Tfail_l, mtime1);
                                }
                            }
                        } else {
                            // A model with no local record is always downloaded, and it is counted
                            // even when the download fails.
                            if (!DoDnldLabelModel(bean)) {
                                Tfail_l = Math.Min(Tfail_l, mtime1);
                            }
                            num_cntok++;
                        }
                    }
                }
            }
            catch (JSONException e) {
                Clog.W("SyncPrepare:" + e.Message);
            }
            // Example: the mark reached 1501 but the item at 1200 failed to download, so Tlast
            // becomes 1200 and the next request can return that item again.
            Tlast_l = Math.Min(Tlast_l, Tfail_l);
            Tlast = BRAVATIXTime.TimestampSecond2timestr(Tlast_l);
            Clog.V("本次同步数=" + num_cntok.ToString() + ",最后时间=" + Tlast);
            Commit_Last();
        }

        /// <summary>
        /// false when the file could not be fetched, so the next sync asks for it again
        /// </summary>
        private bool DoDnldLabelModel(BeanModel bean) {
            Clog.V("云端更新:" + bean.modelid + "-->执行下载");
            string modelid = bean.modelid;
            // An ID with characters that are not allowed in a file name is skipped. It returns
            // true so its time does not hold Tlast back.
            if (modelid != null && modelid.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0) {
                Clog.V("模板ID无效:" + modelid);
                return true;
            }
            string userid = BRAVATIXApplication.GetInstance().GetUserID();
            string userkey = BRAVATIXApplication.GetInstance().GetEncryptUserId();
            //保存文件的目录
            string localdir = BRAVATIXConfig.GetUserLabelPath();
            // The download fails if the label directory is missing and cannot be created.
            if ((!System.IO.Directory.Exists(localdir)) && (System.IO.Directory.CreateDirectory(localdir) == null)) {
                Clog.V("无法创建目录" + localdir);
                return false;
            }
            string url = BRAVATIXConfig.Urlfiledown() + "?userId=" + userkey + "&fileId=" + modelid;
            string filename = modelid + ".xlsd";
            Clog.V("开始下载:" + filename);
            // The path is built by plain concatenation, so GetUserLabelPath must end with a
            // directory separator.
            string path = localdir + filename;
            if (HttpSyncUtils.DnldFileFromUrl(path, url)) {
                Clog.V("下载成功!" + path);
                KMDBMain_Model.DBSaveModelFileInfo(userid, modelid, path, 5);
            } else {
                Clog.V("下载失败!");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns nothing; the upload result is only written to the log, so callers cannot detect
        /// a failure.
        /// </summary>
        private void DoUpldLabelModel(BeanModel bean) {
            Clog.V("本地更新：" + bean.modelid + "-->需要上传");
            string userkey = BRAVATIXApplication.GetInstance().GetEncryptUserId();
            //本地文件目录名
            string localpath = bean.localPath;
            string modelid = bean.modelid;
            string modelname = bean.labelName;
            if (!System.IO.File.Exists(localpath)) {
                Clog.V("待上传的文件：" + localpath + "(" + modelname + ")不存在");
                return;
            }
            string arg1 = "XXX|" + modelid + "|YYYY";
            //上传模板上云
            BRAVATIXHttpArgs parameters = new BRAVATIXHttpArgs();
            parameters.Put("userid", userkey);
            parameters.Put("modelId", modelid);
            parameters.Put("fileName", modelname);
            parameters.Put("spotid", MachineInfo.GetInstance().GetMachineID());
            string responseStr = HttpSyncUtils.HttpUploadOneFile(BRAVATIXConfig.Urlfileup(), localpath, arg1, parameters);
            // Starts at -3, so a reply that cannot be parsed lands in the failure branch.
            string rr = "-3";
            try {
                JSONObject res = new JSONObject(responseStr);
                rr = res.GetString("status");
            } catch (JSONException e) {
                Clog.V("上传应答：" + responseStr);
                Clog.V("申请：" + localpath);
                Clog.V("错误：" + e.Message);
            }

            switch (rr) {
                case "-6":
                case "-5":
                case "-4":
                case "-3":
                case "-1":
                    Clog.V("上传文件：" + localpath + "--> 失败" + rr + "," + responseStr);
                    break;
                case "-2":
                    Clog.V("云端已有" + localpath);
                    break;
                // Any status not listed above, including unknown ones, is logged as a success.
                default:
                    Clog.V("上传成功" + localpath);
                    break;
            }
        }

        public override void UpldData() {
            var app = BRAVATIXApplication.GetInstance();
            Clog.V("####-UpldData" + msyncname + "_" + app.IsLogin().ToString());
            if (!app.IsLogin()) {
                return;
            }
            // At most 100 pending models are uploaded per round; the rest wait for later rounds.
            List<BeanModel> localfilelist = KMDBMain_Model.getNeedSyncLabelList(BRAVATIXApplication.GetInstance().GetUserID(), 100);
            if (localfilelist != null) {
                foreach (var item in localfilelist) {
                    DoUpldLabelModel(item);
                }
            }
        }

        /// <summary>
        /// Empty because SyncPrepare already handles downloads for this sync.
        /// </summary>
        public override void DnldQuery() {
        }

        public override void DnldQuerySelf() {
        }
    }
}
