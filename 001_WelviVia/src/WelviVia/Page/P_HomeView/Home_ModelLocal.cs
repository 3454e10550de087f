/*
 * Lists the template folders under the configured label-model path as a flat category tree and
 * loads the templates of one folder. The constructor reads the root once and builds the tree.
 * LoadModels records the folder it loaded in m_curDir, which a later LoadTree uses to mark the
 * matching category as selected. Template files (.xml or .xlsd) and .png images both become
 * BeanFile entries when LabelFile.CheckFile accepts them, each kind with its own type id and
 * naming.
 */
using System;
using PelriRio.Utils;
using PelriRio.net;
using WelviVia.cloud;
using PelriRio.Bean;
using WelviVia.gl;
using System.Collections.Generic;
using HandyControl.Tools.Extension;
using System.IO;

namespace WelviVia.Page.P_HomeView
{
    class Home_ModelLocal : Home_Base
    {
        
        /// <summary>
        /// Fixed at construction, so later changes to the configured model path are not seen by
        /// this instance.
        /// </summary>
        readonly string m_localModelrootDir;
        string m_curDir;

        static Home_ModelLocal m_instance;
        public static Home_ModelLocal GetInstance()
        {
            if (m_instance == null)
            {
                m_instance = new Home_ModelLocal();

            }
            return m_instance;
        }

        public Home_ModelLocal() : base()
        {
            m_localModelrootDir = BRAVATIXConfig.GetLabelModelPath(null);
            LoadTree(true);
        }

        public override void LoadTree(bool bRefresh)
        {
            m_Tree = new List<ModelCategory>();
            // Only direct subfolders become categories, and each gets an empty Children list.
            // GetDirectories throws if the root folder is missing.
            foreach (string dir in Directory.GetDirectories(m_localModelrootDir))
            {
                ModelCategory mc = new ModelCategory
                {
                    Name = Path.GetFileName(dir)
                };
                mc.Cid = m_localModelrootDir + "/" + mc.Name;
                // m_curDir is null until LoadModels runs, so the first build selects nothing.
                mc.IsSelected = mc.Cid.Equals(m_curDir);
                mc.Type = ModelCategoryType.T_LOCALMODEL;
                m_Tree.Add(mc);
                mc.Children = new List<ModelCategory>();
            }
        }

        public override void LoadModels(string cid, string name)
        {
            m_Models.Clear();
            DirectoryInfo folder = new DirectoryInfo(cid);
            // GetFiles throws when cid does not exist, which leaves m_Models cleared.
            FileInfo[] thisFile = folder.GetFiles();
            // Recorded before the loop, so the next LoadTree marks this folder even if the listing
            // stops early.
            m_curDir = cid;
            foreach (FileInfo fileInfo in thisFile)
            {
                string fext = fileInfo.Extension.ToLower();
                if (fext.EndsWith(".xml") || fext.EndsWith(".xlsd"))
                {
                    string filename = fileInfo.Name;
                    string file_path = cid + "\\" + filename;
                    LabelItem label = LabelFile.CheckFile(file_path, false);
                    if (label == null)
                        continue;
                    // Template entries show the parsed label name through FilePath and leave Name
                    // unset.
                    BeanFile bf = new BeanFile
                    {
                        Category = cid,
                        FilePath = label.labelName,
                        Path = file_path,
                        TypId = BeanFileType.LOCAL_MODEL_XLSD,
                        PicImg = BRAVATIXBitmapImage.BitmapToBitmapImage(label.imgpreview)
                    };
                    m_Models.Add(bf);
                }
                else if (fext.EndsWith(".png"))
                {
                    string filename = fileInfo.Name;
                    string file_path = cid + "\\" + filename;
                    LabelItem label = LabelFile.CheckFile(file_path, false);
                    if (label == null)
                        continue;
                    BeanFile bf = new BeanFile
                    {
                        Category = cid,
                        FilePath = filename,
                        Path = file_path,
                        TypId = BeanFileType.LOCAL_MODEL_PNG,
                        PicImg = BRAVATIXBitmapImage.BitmapToBitmapImage(label.imgpreview)
                    };
                    string mname = BRAVATIXFile.GetBaseNameWithoutExt(filename);
                    // The display name drops everything from the first @. A base name "Box@2x"
                    // gives x = 3 and the name "Box". An @ at index 0 is kept, because x must be
                    // greater than 0.
                    int x = mname.IndexOf("@");
                    if (x > 0) mname = mname.Substring(0, x);
                    bf.Name = mname;
                    m_Models.Add(bf);
                }
            }
        }
    }
}
