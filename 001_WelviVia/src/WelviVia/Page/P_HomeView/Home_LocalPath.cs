/*
 * Browses a local disk folder for label files. It builds a directory tree up to three levels below
 * a configured root and lists the .xml and .xlsd files of the current folder. The root and the
 * current folder are kept in the CFG section as LABELDIRROOT and LABELDIRCUR, and the root
 * defaults to the user's Documents folder. LoadTree resets the state and calls the recursive
 * LoadFileSystem, which marks the node equal to m_curDir and sets HasSelected. It falls back to
 * the root when nothing matched, then calls LoadModels, which saves the folder it lists.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using PelriRio.Utils;
using PelriRio.net;
using WelviVia.cloud;
using WelviVia.gl;
using System.Collections.Generic;
using HandyControl.Tools.Extension;

namespace WelviVia.Page.P_HomeView
{
    /// <summary>
    /// 加载本地文件
    /// </summary>
    public class Home_LocalPath : Home_Base
    {

        static Home_LocalPath m_instance;

        public static Home_LocalPath GetInstance()
        {
            if (m_instance == null)
            {
                m_instance = new Home_LocalPath();

            }
            return m_instance;
        }

        string m_rootDir;
        string m_curDir;

        /// <summary>
        /// Counts directories considered for expansion during one LoadTree call. It is reset to 1
        /// for the root, and once it passes 200 no further subtrees are expanded.
        /// </summary>
        int m_numdir;
        /// <summary>
        /// Set when any scanned node matches m_curDir. If it is still false after the scan,
        /// LoadTree makes the root current.
        /// </summary>
        bool HasSelected;
        public Home_LocalPath() : base()
        {

            LoadTree(false);
        }

        /// <summary>
        /// Ignores bRefresh: every call rereads both settings and rescans the disk.
        /// </summary>
        public override void LoadTree(bool bRefresh = false)
        {
            m_rootDir = IMJini.GetInstance().GetString("CFG", "LABELDIRROOT", "");
            m_curDir = IMJini.GetInstance().GetString("CFG", "LABELDIRCUR", "");
            m_Tree = new List<ModelCategory>();
            m_numdir = 1;
            HasSelected = false;
            if (BRAVATIXString.IsNullOrEmpty(m_rootDir))
            {
                m_rootDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                IMJini.GetInstance().PutString("CFG", "LABELDIRROOT", m_rootDir).Commit();
            }
            ModelCategory mc = new ModelCategory
            {
                Name = ".",
                Cid = m_rootDir
            };
            mc.Type = ModelCategoryType.T_LOCALPATH;
            // The root is selected only when the stored current folder is exactly the same string
            // as the root path.
            mc.IsSelected = m_rootDir.Equals(m_curDir);
            mc.Children = new List<ModelCategory>();
            m_Tree.Add(mc);
            if (mc.IsSelected)
            {
                HasSelected = true;
                mc.IsExpand = true;
                m_curitem = mc;
            }
            else
                mc.IsExpand = false;
            // At level 0 the root's direct subfolders are added to m_Tree itself, next to the root
            // node, not to the root's Children.
            LoadFileSystem(m_Tree, m_rootDir, 0);
            // The stored folder may not appear in the scanned tree, for example because it lies
            // deeper than three levels or no longer exists. In that case the root becomes current
            // and the setting is rewritten.
            if (!HasSelected)
            {
                mc.IsSelected = true;
                m_curitem = mc;
                m_curDir = mc.Cid;
                IMJini.GetInstance().PutString("CFG", "LABELDIRCUR", mc.Cid).Commit();
            }
            LoadModels(m_curDir, "");
            m_Loaded = true;
        }

        void LoadFileSystem(List<ModelCategory> Parent, string path, int Level)
        {
            if (BRAVATIXString.IsNullOrEmpty(path)) return;
            try
            {
                //检查用户对文件夹的权限
                var directoryInfo = Directory.GetAccessControl(path);
                // Reads the explicit and inherited rules as NTAccount identities. If reading the
                // access control list throws, the catch below returns and the folder gets no
                // subfolders in the tree.
                List<FileSystemAccessRule> rules = directoryInfo.GetAccessRules(true, true, typeof(NTAccount)).OfType<FileSystemAccessRule>().ToList();
                var currentUser = Path.Combine(Environment.UserDomainName, Environment.UserName);
                Predicate<FileSystemAccessRule> predicate = (FileSystemAccessRule rule) =>
                {
                    return rule.IdentityReference.Value.Equals(currentUser, StringComparison.OrdinalIgnoreCase) &&
                    rule.AccessControlType == AccessControlType.Allow;
                };
                bool buserAllow = rules.Exists(predicate);
                // A folder with fewer than three access rules is not scanned for subfolders.
                if (rules.Count < 3)
                    return;
            }
            catch
            {
                return;
            }
            try
            {
                string[] dirs = Directory.GetDirectories(path);
                string[] files = Directory.GetFiles(path);
                foreach (string file in dirs)
                {
                    string filename = Path.GetFileName(file);
                    // Skips names that start with . or $, such as $RECYCLE.BIN.
                    if (filename.StartsWith(".") || filename.StartsWith("$"))
                        continue;
                    ModelCategory mc = new ModelCategory();
                    mc.Name = filename;
                    // Child ids are joined with /, while LoadModels joins file names with \\. The
                    // stored current folder must equal this exact string for the node to be
                    // reselected.
                    mc.Cid = path + "/" + mc.Name;
                    mc.IsSelected = mc.Cid.Equals(m_curDir);

                    mc.Type = ModelCategoryType.T_LOCALPATH;
                   
                        Parent.Add(mc);
                    if (mc.IsSelected)
                    {
                        m_curitem = mc;
                        HasSelected = true;
                    }
                    if (Level < 2)
                    {
                        // The counter is pre-incremented from 1, so at most 199 subfolders get a
                        // Children list and are expanded. Later folders are still added, but as
                        // leaves with null Children.
                        if (++m_numdir <= 200)
                        {
                            mc.Children = new List<ModelCategory>();
                            LoadFileSystem(mc.Children, file, Level + 1);
                        }
                    }
                }
            }
            catch (Exception tex)
            {
                // A listing error is logged as a warning and ends the scan of this level; nodes
                // already added stay in the tree.
                Clog.W("路径:" + tex.Message);
            }
        }
        /// <summary>
        /// 加载模板并预览
        /// </summary>
        public override void LoadModels(string cid, string name = "")
        {
            m_Models.Clear();
            string path = cid;
            // With no cid, it uses the selected node, then the first tree node. It returns with an
            // empty list when there is no tree or no path.
            if (BRAVATIXString.IsNullOrEmpty(path))
            {
                if (m_Tree == null) return;
                if (m_curitem != null)
                    path = m_curitem.Cid;
                else
                    path = m_Tree[0].Cid;
                if (BRAVATIXString.IsNullOrEmpty(path))
                    return;
            }
            DirectoryInfo target = new DirectoryInfo(path);
            if (!target.Exists) return;
            // The folder is saved only after it is confirmed to exist, so a missing path never
            // overwrites the stored current folder.
            IMJini.GetInstance().PutString("CFG", "LABELDIRCUR", path).Commit();
            try
            {
                DirectoryInfo folder = new DirectoryInfo(path);
                if (!folder.Exists)
                {
                    return;
                }
                foreach (FileInfo fileInfo in folder.GetFiles())
                {
                    string fext = fileInfo.Extension.ToLower();
                    if (fext.EndsWith(".xml") || fext.EndsWith(".xlsd"))
                    {
                        string filename = fileInfo.Name;
                        string file_path = path + "\\" + filename;
                        LabelItem label = LabelFile.CheckFile(file_path, true);
                        if (label != null)
                        {
                            // Name is the label name cut to 25 characters and FilePath is the file
                            // name cut to 40. HasPic is set to true for every listed file.
                            BeanFile bf = new BeanFile
                            {
                                TypId = BeanFileType.LOCAL_FILE,
                                Category = path,
                                Name = BRAVATIXString.GetShortStr(label.labelName, 25),
                                FilePath = BRAVATIXString.GetShortStr(filename, 40),
                                Path = file_path,
                                PicImg = BRAVATIXBitmapImage.BitmapToBitmapImage(label.imgpreview),
                                HasPic = true
                            };
                            m_Models.Add(bf);
                        }

                    }
                }
            }
            catch (Exception tex)
            {
                // Any failure while enumerating or checking files ends the listing early; models
                // already added remain.
                Clog.W("路径:" + tex.Message);
            }
        }
    }
}
