/*
 * Fetches the shared template catalog from the server as a two-level tree and lists the templates
 * of a chosen category. LoadTree sends two blocking, token-authenticated GET requests with zone
 * SHARE. listFirst returns "id#name" strings for the top level, and listSecond returns an object
 * that maps each top-level id to a JSON array of child names. LoadModels queries listModel with
 * the category id and the current user id, and turns each returned object into a BeanFile that
 * holds URLs rather than a local path.
 */
using HandyControl.Tools.Extension;
using WelviVia.cloud;
using WelviVia.gl;
using PelriRio.Bean;
using PelriRio.json;
using PelriRio.net;
using PelriRio.Utils;
using System;
using System.Collections.Generic;
using System.Text;

    namespace WelviVia.Page.P_HomeView
    {
        class Home_ModelShare : Home_Base
        {
            static Home_ModelShare m_instance;
            public static Home_ModelShare GetInstance()
            {
                if (m_instance == null)
                {
                    m_instance = new Home_ModelShare();

                }
                return m_instance;
            }

            private string urlCloudTempleList = BRAVATIXConfig.HttpServerUrl + "/model/listModel?userId=";
            private string urlCloudTempleDetail = BRAVATIXConfig.HttpServerUrl + "/templete/listOnApp?userId=";
            private string urlCloudUserFile = BRAVATIXConfig.HttpServerUrl + "/file/listnew?userId=";

            public Home_ModelShare() : base()
            {
                LoadTree(false);
            }


            /// <summary>
            /// 加载目录列表
            /// </summary>
            public override void LoadTree(bool refresh = false)
            {
                // Returns early when the tree is already marked as loaded and no refresh is asked
                // for.
                if (m_Loaded && !refresh)
                    return;
                // Cleared before the request, so a failed request leaves an empty tree.
                m_Tree.Clear();

                try
                {
                    string url = BRAVATIXConfig.HttpServerUrl + "/model/listFirst";
                    BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
                    args.Put("zone", "SHARE");
                    Cjson resultJson = HttpSyncUtils.RequestJsonByGetWithToken(url, args);
                    if (resultJson == null) return;
                    JSONArray contents = resultJson.GetArray("data");
                    for (int j = 0; j < contents.Length(); j++)
                    {
                        // Each entry is split on #: "12#Food" gives Cid "12" and Name "Food". An
                        // entry without # makes ss[1] throw, and the catch below logs it and keeps
                        // the nodes built so far.
                        string[] ss = ((string)contents.Get(j)).Split('#');
                        ModelCategory mc = new ModelCategory
                        {
                            Cid = ss[0],
                            Name = ss[1],
                            Type = ModelCategoryType.T_SHARE
                        };
                        m_Tree.Add(mc);
                    }
                    resultJson = HttpSyncUtils.RequestJsonByGetWithToken(BRAVATIXConfig.HttpServerUrl + "/model/listSecond", args);
                    // The response is replaced by its data object, whose keys are the top-level
                    // ids. A null response makes this line throw, and the catch below handles it.
                    resultJson = resultJson.GetJsonObject("data");
                    int count0 = m_Tree.Count;
                    for (int i = 0; i < count0; i++)
                    {
                        ModelCategory parent = m_Tree[i];
                        string groupname = parent.Name;
                        string groupid = parent.Cid;
                        // Each group's value is read as a string and parsed as a JSON array of
                        // child names.
                        contents = new JSONArray(resultJson.GetStr(groupid));
                        if (parent.Children == null)
                            parent.Children = new List<ModelCategory>();
                        for (int j = 0; j < contents.Length(); j++)
                        {
                            string item0 = (string)contents.Get(j);
                            ModelCategory mc = new ModelCategory();
                            // A child id joins the parent id and the child name with _, so parent
                            // "12" and child "Cakes" give "12_Cakes".
                            mc.Cid = groupid + "_" + item0;
                            mc.Name = item0;
                            mc.Type = ModelCategoryType.T_SHARE;
                            parent.Children.Add(mc);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Clog.E(ex, "加载目录树");
                    return;
                }
            }
            public override void LoadModels(string CategoryId, string CategoryName)
            {
                m_Models.Clear();
                string url = BRAVATIXConfig.HttpServerUrl + "/model/listModel";
                BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
                args.Put("zone", "SHARE");
                args.Put("tid", CategoryId);
                args.Put("userId", BRAVATIXApplication.GetInstance().GetUserID());
                Cjson resultJson = HttpSyncUtils.RequestJsonByGetWithToken(url, args);
                // With no response the list stays empty. This method has no catch, so a malformed
                // reply throws to the caller.
                if (resultJson == null) return;
                JSONArray contents = resultJson.GetArray("data");
                for (int j = 0; j < contents.Length(); j++)
                {
                    JSONObject item1 = (JSONObject)contents.Get(j);
                    BeanFile beanFile = new BeanFile
                    {
                        TypId = BeanFileType.None,
                        Category = CategoryName,
                        FileId = item1.GetString("id"),
                        FilePath = item1.GetString("name"),
                        Spec = item1.GetString("size"),
                        Description = item1.GetString("description"),
                        url = item1.GetString("url"),
                        UrlPreview = item1.GetString("img"),
                        UrlBkg = item1.GetString("preview")
                    };
                    // When only the preview URL is present it is copied into UrlBkg, so UrlBkg is
                    // filled whenever UrlPreview is.
                    if (BRAVATIXString.IsNullOrEmpty(beanFile.UrlBkg) && !BRAVATIXString.IsNullOrEmpty(beanFile.UrlPreview))
                        beanFile.UrlBkg = beanFile.UrlPreview;
                    m_Models.Add(beanFile);
                }
            }

            static string urlCloudTempleLevelOne = BRAVATIXConfig.HttpServerUrl + "/model/listFirst";
            static string urlCloudTempleLevelTwo = BRAVATIXConfig.HttpServerUrl + "/model/listSecond";

        }
    }
