/*
 * Lists the label templates kept in the common-zone folder under the application home, through a
 * single shared page object. LoadTree ignores its flag and reloads the models with empty
 * arguments. LoadModels ignores the category it receives and scans the fixed folder, creating the
 * folder if it is missing. Each .xml or .xlsd file that LabelFile.CheckFile accepts becomes a
 * BeanFile in m_Models. FilePath holds the label name cut to 25 characters, Name holds the full
 * name, and PicImg holds the preview image.
 */
using System;
using System.IO;
using WelviVia.gl;
using WelviVia.cloud;
using PelriRio.Utils;
using PelriRio.net;
using PelriRio.Bean;



namespace WelviVia.Page.P_HomeView
{
    /// <summary>
    /// 通过目录页面加载模板
    /// </summary>
    public class Home_Favorite : Home_Base
    {
        static Home_Favorite m_instance;
        /// <summary>
        /// Creates the shared instance on the first call and returns that same object on every
        /// later call.
        /// </summary>
        public static Home_Favorite GetInstance()
        {
            if (m_instance == null)
            {
                m_instance = new Home_Favorite();

            }
            return m_instance;
        }
        public Home_Favorite() : base()
        {
        }

        public override void LoadTree(bool bRefresh)
        {
            LoadModels("", "");
        }

        /// <summary>
        /// 加载目录列表
        /// </summary>
        public override void LoadModels(string cid, string name)
        {
            m_Models.Clear();
            // The incoming cid is overwritten, so callers' category arguments have no effect. The
            // path is the home folder, then Asset\\, then the localized ZONE_COMMON folder name.
            cid = BRAVATIXApplication.GetInstance().GetHome() + "Asset\\" + LangUse.Get("ZONE_COMMON");
            DirectoryInfo folder = new DirectoryInfo(cid);
            if (!folder.Exists)
                folder.Create();
            foreach (FileInfo thisFile in folder.GetFiles())
            {
                string fext = thisFile.Extension.ToLower();
                // The extension is lowercased first, so .XML and .Xlsd also match.
                if (fext.EndsWith(".xml") || fext.EndsWith(".xlsd"))
                {
                    string filename = thisFile.Name;
                    string file_path = cid + "\\" + filename;
                    // A file that the check rejects gives null and is left out of the list.
                    LabelItem label = LabelFile.CheckFile(file_path, false);
                    if (label != null)
                    {
                        BeanFile bf = new BeanFile
                        {
                            TypId = BeanFileType.LOCAL_MODEL_XLSD,
                            Category = cid,
                            FilePath = BRAVATIXString.GetShortStr(label.labelName, 25),
                            Name = label.labelName,
                            FileId = label.labelId,
                            Path = file_path,
                            PicImg = BRAVATIXBitmapImage.BitmapToBitmapImage(label.imgpreview)
                        };
                        m_Models.Add(bf);
                    }
                }
            }
        }
    }
}
