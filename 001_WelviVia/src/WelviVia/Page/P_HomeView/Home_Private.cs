/*
 * Shows the user's private templates by category from the local model database and compares each
 * with the user's cloud file list. LoadTree reads the stored category from HOME/MODELS_PRIVATE
 * (default "0") and builds one node per database category, plus a garbage node with id "99". It
 * then loads the models. LoadModels fills m_Models from the database with preview images, saves
 * the category, and calls LoadMyFileFromCloud, which matches cloud entries to m_listmyFile by file
 * id and writes a numeric sync code. The constructor runs LoadTree and then LoadInitModels, so the
 * first category is loaded twice.
 */
using System.Collections.Generic;
using WelviVia.db;
using PelriRio.Bean;
using PelriRio.net;
using PelriRio.json;
using PelriRio.Utils;
using WelviVia.cloud;
using WelviVia.gl;
using System.Drawing;
using System;

namespace WelviVia.Page.P_HomeView
{
    class Home_Private : Home_Base
    {
        static Home_Private m_instance;
        private string m_curCategory;
        private string m_userid;
        /// <summary>
        /// Database result for the current category. Cloud-only entries are appended here after
        /// m_Models has been filled, so they do not appear in m_Models.
        /// </summary>
        List<BeanFile> m_listmyFile;
        public static Home_Private GetInstance()
        {
            if (m_instance == null)
            {
                m_instance = new Home_Private();

            }
            return m_instance;
        }

        private string urlCloudUserFile = BRAVATIXConfig.HttpServerUrl + "/file/listnew?userId=";

        public Home_Private() : base()
        {
            LoadTree(false);
            LoadInitModels();
        }

        public override void LoadTree(bool bRefresh = false)
        {
            m_curCategory = IMJini.GetInstance().GetString("HOME", "MODELS_PRIVATE", "0");
            BeanUser ui = BRAVATIXApplication.GetInstance().GetUserInfo();
            m_userid = ui.GetUserID();
            m_Tree.Clear();
            List<string> categorys = KMDBMain_Model.GetLabelModelCategoryList(m_userid);
            foreach (string name in categorys)
            {
                // An empty category name is shown as ROOT while its Cid stays empty; a null name
                // would throw in Equals.
                ModelCategory mc = new ModelCategory
                {
                    Name = BRAVATIXString.IsNullOrEmpty(name) ? "ROOT" : name,
                    Type = ModelCategoryType.T_PRIVATE,
                    Cid = name,
                    IsSelected = name.Equals(m_curCategory)
                };
                m_Tree.Add(mc);
            }
            // The garbage node "99" is appended only when the tree is not marked as loaded or a
            // refresh is asked for.
            if (!m_Loaded || bRefresh)
            {

                ModelCategory mc = new ModelCategory
                {
                    Name = LangUse.Get("T_GARBAGE"),
                    Type = ModelCategoryType.T_PRIVATE,
                    Cid = "99",
                    IsSelected = "99".Equals(m_curCategory)
                };
                m_Tree.Add(mc);
            }
            // Loading models here also saves the category and contacts the cloud, so every tree
            // build makes a network request.
            LoadModels(m_curCategory, "");
        }

        internal void LoadInitModels()
        {
             LoadModels(m_curCategory,"");
        }

        public override void LoadModels(string cid, string name)
        {
            m_Models.Clear();
           m_listmyFile = KMDBMain_Model.GetLabelModelByCategory(m_userid, cid);
            foreach (BeanFile bf in m_listmyFile)
            {
                // Previews are read from each entry's path. Entries with no readable preview keep
                // the PicImg and HasPic values they came with from the database.
                Bitmap bmp = LabelFile.LoadPreviewImage(bf.Path);
                if (bmp != null)
                {
                    bf.PicImg = BRAVATIXBitmapImage.BitmapToBitmapImage(bmp);
                    bf.HasPic = true;
                }
                m_Models.Add(bf);
            }
            // The category is saved on every call, even when it has not changed.
            m_curCategory = cid;
            IMJini.GetInstance().PutString("HOME", "MODELS_PRIVATE", m_curCategory).Commit();
            LoadMyFileFromCloud(cid);
        }
        /// <summary>
        /// 从云端获取我的模板列表并标记同步状态
        /// </summary>
        private void LoadMyFileFromCloud(string category)
        {
            string userId = BRAVATIXApplication.GetInstance().GetUserID();
            string token = BRAVATIXApplication.GetInstance().GetToken();
            NetEffect ne;
            // The user token is appended as the userId query value, followed by a fixed date
            // parameter, and the reply is read as UTF-8 text.
            string jstr = HttpSyncUtils.RequestByGet(urlCloudUserFile + token + "&date=2000-1-1 0:0:0", System.Text.Encoding.UTF8, out ne);
            JSONObject jsonObject = null;
            // A reply that cannot be parsed abandons the comparison and leaves all sync values
            // unchanged.
            try
            {
                jsonObject = new JSONObject(jstr);
            }
            catch (System.Exception)
            {
                return;
            }
            // Only a reply with status "1" is processed.
            if (!jsonObject.GetString("status").Equals("1"))
            {
                return;
            }
            string localdir = BRAVATIXConfig.GetUserLabelPath();
            // Cloud-only entries get a path under the user label folder, in a subfolder named
            // after the category unless it is empty or ROOT. For example, category "Work" and file
            // id "f1" give the user label path followed by \\Work\\f1.xlsd.
            if (!BRAVATIXString.IsNullOrEmpty(category) && !"ROOT".Equals(category))
                localdir += "\\" + category;
            JSONArray jsonArray = jsonObject.GetJSONArray("content");
            for (int i = 0; i < jsonArray.Length(); i++)
            {
                JSONObject cur = (JSONObject)jsonArray.Get(i);
                string filid = cur.GetString("fileId");
                string filename = cur.GetString("fileName");
                int flags = cur.GetInt("flag");
                // updTime is converted to a millisecond timestamp string and parsed. A non-numeric
                // result makes long.Parse throw out of this method.
                long cloudtime = long.Parse(BRAVATIXTime.Timestr2TimestampMillion(cur.GetString("updTime")));
                string cloudmd5 = cur.GetString("md5");
                string locfile = localdir + "\\" + filid + ".xlsd";
                BeanFile bfl = null;
                // Linear search by FileId; the first matching local entry is used.
                for (int k = 0; k < m_listmyFile.Count; k++)
                {
                    if (m_listmyFile[k].FileId.Equals(filid))
                    {
                        bfl = m_listmyFile[k];
                        break;
                    }
                }
                if (bfl == null)//本地没有
                {
                    // A cloud entry with flag 0 and no local copy is ignored. Any other flag adds
                    // a new entry with code 32, whose Path and url both point to the expected
                    // local file.
                    if (flags != 0)
                    {
                        BeanFile bf = new BeanFile
                        {
                            FileId = filid,
                            FilePath = filename,
                            Path = locfile,
                            url = locfile,
                            cloudmd5 = cloudmd5,
                            cloudtime = cloudtime,
                            sync = 32
                        };
                        m_listmyFile.Add(bf);
                    }
                    continue;
                }
                // A local entry whose cloud flag is 0 gets code 68.
                if (flags == 0)//已经删除
                {
                    bfl.sync = 68;
                }
                else//本地文件存在
                {
                    bfl.cloudmd5 = cloudmd5;
                    bfl.cloudtime = cloudtime;
                    // If the hashes differ, the times decide: a cloud time greater than the local
                    // time gives 49, otherwise 19. Equal hashes give 17. For example, cloudtime
                    // 2000 and loctime 1500 with different hashes give 49.
                    if (!cloudmd5.Equals(bfl.locmd5))
                    {
                        long curtime = bfl.loctime;
                        if (cloudtime > curtime)
                        {
                            bfl.sync = 49;
                        }
                        else
                            bfl.sync = 19;
                    }
                    else
                    {
                        bfl.sync = 17;
                    }
                }
            }
        }

    }
}
