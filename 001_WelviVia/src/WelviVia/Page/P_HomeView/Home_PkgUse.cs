/*
 * Builds the package tree for cloud print entities and lists the entities of one package. LoadTree
 * puts a fixed "common" node first, appends the user's groups from grouplistbyuser, then requests
 * the common-zone package list. Each package is attached under the first top-level node whose Cid
 * equals its partner field. LoadModels asks entitylist for one package id and turns each entity
 * into a BeanFile whose preview image is decoded from a Base64 string.
 */
using System;
using System.Collections.Generic;
using System.Text;
using WelviVia.gl;
using WelviVia.cloud;
using PelriRio.Utils;
using PelriRio.net;
using PelriRio.Bean;
using PelriRio.json;

namespace WelviVia.Page.P_HomeView
{
    class Home_PkgUse : Home_Base
    {
        static Home_PkgUse m_instance;
        public static Home_PkgUse getInstance()
        {
            if (m_instance == null)
            {
                m_instance = new Home_PkgUse();

            }
            return m_instance;
        }

        /// <summary>
        /// These URL properties are built on each read, so they follow any later change to
        /// HttpServerUrl.
        /// </summary>
        private string UrlPkgUseListGroup
        {
            get
            {
                return BRAVATIXConfig.HttpServerUrl + "/pkguse/listgroup";
            }
        }
        private string UrlPkgUseListPkg
        {
            get
            {
                return BRAVATIXConfig.HttpServerUrl + "/pkguse/pkglist";
            }
        }
        private string urlPkgUseListEntity
        {
            get
            {
                return BRAVATIXConfig.HttpServerUrl + "/pkguse/entitylist";
            }
        }
        private string urlPkgUseListModel
        {
            get
            {
                return BRAVATIXConfig.HttpServerUrl + "/pkguse/listmodel";
            }
        }

        public Home_PkgUse() : base()
        {
            LoadTree(false);
        }

        /// <summary>
        /// 加载目录列表
        /// </summary>
        public override void LoadTree(bool refresh = false)
        {
            if (m_Loaded && !refresh)
                return;
            // The common node is added before any request, so it is present even when the server
            // gives no response.
            m_Tree.Clear();
            ModelCategory mc = new ModelCategory
            {
                Cid = "common",
                Name = "公共",
                Type = ModelCategoryType.T_CLOUDPROJECT
            };
            m_Tree.Add(mc);

            try
            {
                string url = BRAVATIXConfig.HttpServerUrl + "/user/grouplistbyuser";
                BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
                args.Put("userId", BRAVATIXApplication.GetInstance().GetUserInfo().GetToken());
                Cjson resultJson = HttpSyncUtils.RequestJsonByGetWithToken(url, args);
                // With no response only the common node remains and m_Loaded stays false, so the
                // next LoadTree call tries again.
                if (resultJson == null) return;

                JSONArray contents = resultJson.GetArray("data");
                for (int j = 0; j < contents.Length(); j++)
                {
                    // A malformed group entry is logged and skipped without stopping the others.
                    try
                    {
                        Cjson itemJson = new Cjson(contents.GetJSONObject(j));
                        mc = new ModelCategory
                        {
                            Cid = itemJson.GetStr("groupid"),
                            Name = itemJson.GetStr("groupname"),
                            Type = ModelCategoryType.T_CLOUDPROJECT,

                        };
                        m_Tree.Add(mc);
                    }
                    catch (JSONException ex)
                    {
                        Clog.E(ex, "构造类型树");
                    }
                }

                url = UrlPkgUseListPkg;
                args = new BRAVATIXHttpArgs();
                // Packages are requested for the common zone only, then grouped by their partner
                // id below.
                args.Put("zone", "common");
                resultJson = HttpSyncUtils.RequestJsonByGetWithToken(url, args);
                if (resultJson == null) return;
                contents = resultJson.GetArray("data");
                // Only the top-level nodes present at this point are searched, and each package
                // goes under the first match. A package whose partner is "common" lands under the
                // fixed node. A package whose partner matches no node is dropped.
                int count0 = m_Tree.Count;
                for (int j = 0; j < contents.Length(); j++)
                {
                    JSONObject item = contents.GetJSONObject(j);
                    ModelCategory mci = new ModelCategory();
                   mci.Cid = item.GetString("pkgid");
                    mci.Name = item.GetString("pkgname");
                    mci.Type = ModelCategoryType.T_CLOUDPROJECT;

                 string   groupid = item.GetString("partner");
                    for (int i = 0; i < count0; i++)
                    {
                        ModelCategory parent = m_Tree[i];
                        string groupname = parent.Name;
                        if (parent.Cid.Equals(groupid))
                        {
                            if (parent.Children == null)
                                parent.Children = new List<ModelCategory>();
                            parent.Children.Add(mci);
                            break;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Clog.E(ex, "加载目录树");
                return;
            }
            // Reached only when every request and parse has succeeded; any early return or
            // exception leaves m_Loaded false.
            m_Loaded = true;
        }
        public override void LoadModels(string CategoryId, string CategoryName)
        {
            m_Models.Clear();

            // This is the same endpoint as urlPkgUseListEntity, and CategoryId is sent as the
            // package id.
            string url = BRAVATIXConfig.HttpServerUrl + "/pkguse/entitylist";
            BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
            args.Put("pkgid", CategoryId);
            Cjson resultJson = HttpSyncUtils.RequestJsonByGetWithToken(url, args);
            if (resultJson == null) return;
            try
            {
                // If reading the data array fails, the outer catch swallows the error and the list
                // stays as built so far.
                JSONArray contents = resultJson.GetArray("data");
                for (int j = 0; j < contents.Length(); j++)
                {
                    // An exception while building one entity is logged, and only that entity is
                    // skipped.
                    try
                    {
                    JSONObject item1 = (JSONObject)contents.Get(j);
                    BeanFile beanFile = new BeanFile
                    {
                        TypId = BeanFileType.CLOUD_PRINT,
                        Category = CategoryName,
                        FileId = item1.GetString("entityid"),
                        FilePath = item1.GetString("entityname"),
                        Spec = item1.GetString("size"),
                        Description = item1.GetString("description"),
                        url = item1.GetString("labelurl"),
                        UrlPreview = item1.GetString("bkgImg"),
                        UrlBkg = item1.GetString("previewImg"),
                        HasPic = false
                    };
                    // Name mirrors the entity name. HasPic becomes true after the preview decode
                    // returns without throwing.
                    beanFile.Name = beanFile.FilePath;
                    beanFile.PicImg = BRAVATIXBitmapImage.Base64StringToBitmapImage(item1.GetString("preview"));
                    beanFile.HasPic = true;
                    m_Models.Add(beanFile);
                    }
                    catch (Exception ex)
                    {
                        Clog.E(ex, "加载模型");
                    }
                }
            }
            catch
            {

            }
        }
    }
}
