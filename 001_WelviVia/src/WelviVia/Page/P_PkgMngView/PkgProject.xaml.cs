/*
 * Edits one package project and its version history in a WPF control. SetPkg binds the project to
 * the project panel and loads its picture when the image value is an http address. For ids not
 * starting with "517", it also shows the version panel and loads the version list.
 * ReloadVersionList fills MListVersion and loads the last entry's version into MPkgCurVersion.
 * Each version object gets MyOnRefreshVersion as its callback, so VPanelVersion is rebound
 * whenever that version refreshes. The list selection decides which version is current, and the
 * Prev and Next buttons only move that selection.
 */
using Microsoft.Win32;
using PropertyChanged;
using Stylet;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using WelviVia.dialog;
using WelviVia.gl;
using WelviVia.pkg;
using PelriRio.net;
using PelriRio.Utils;

namespace WelviVia.Page.P_PkgMngView
{
    /// <summary>
    /// PkgProject.xaml 的交互逻辑
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public partial class PkgProject : UserControl
    {
        private bool m_bNew = false;
        //The Package
        public BeanPkgProject MCurPkg { get; set; } = new BeanPkgProject();
        //The Package's version list
        public BindableCollection<BeanPkgVersion> MListVersion { get; set; } = new BindableCollection<BeanPkgVersion>();

        /// <summary>
        /// Version shown in VPanelVersion. It is replaced on selection and on creating a new
        /// version, and every new instance needs MyOnRefreshVersion wired in.
        /// </summary>
        public BeanPkgVersion MPkgCurVersion { get; set; }


        public PkgProject()
        {
            MPkgCurVersion = new BeanPkgVersion()
            {
                MOnFreshVersion = MyOnRefreshVersion
            };
            InitializeComponent();
            //同步界面
            this.DataContext = this;
            // The project panel gets its own DataContext, so replacing MCurPkg does not reach it;
            // SetPkg resets it by hand.
            VPanelProject.DataContext = MCurPkg;
            

        }
        //界面刷新
        private void MyOnRefreshVersion()
        {
            // Clearing first forces WPF to re-evaluate the bindings, because assigning the same
            // instance again would change nothing.
            VPanelVersion.DataContext = null;
            VPanelVersion.DataContext = MPkgCurVersion;
        }
        //设置包的ID，
        public void SetPkg(BeanPkgProject pkg, bool bNew = false)
        {
            m_bNew = bNew;
            // A null package or null PkgID leaves the current project and panels as they are,
            // though m_bNew is still updated.
            if (pkg != null && pkg.PkgID != null)
            {
                MCurPkg = pkg;
                VPanelProject.DataContext = null;
                VPanelProject.DataContext = MCurPkg;
                // Both "http" and "https" addresses pass this test. Any other value keeps the
                // previously shown image.
                if (MCurPkg.PkgImage != null && MCurPkg.PkgImage.StartsWith("http"))
                {
                    VPkgImg.Source = BitmapFrame.Create(new Uri(MCurPkg.PkgImage), BitmapCreateOptions.None, BitmapCacheOption.Default);
                }
                //重新加载历史版本列表
                if (MCurPkg.PkgID.StartsWith("517"))
                {
                    VPanelVersion.Visibility = Visibility.Collapsed;
                }
                else
                {
                    VPanelVersion.Visibility = Visibility.Visible;
                    ReloadVersionList();
                }
            }

        }

        //尝试保存项目名称信息与图片
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            if (!DialogAsk.Yes("真的要保存打印项目信息吗")) return;
            MCurPkg.SaveCurPkgInfoDetail();
        }

        //刷新历史版本信息
        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            //reload project info
            MCurPkg.LoadDetailFromCloud();

        }

        private void OnBtnRefrehVersionList(object sender, RoutedEventArgs e)
        {
            ReloadVersionList();
         
        }
        //在线加载版本列表及选中第一个版本
        private void ReloadVersionList()
        {
            VGridVersion.Visibility = Visibility.Visible;
            // A null result leaves the old list in place. An empty list clears it and leaves
            // MPkgCurVersion unchanged.
            BindableCollection<BeanPkgVersion> list = MCurPkg.LoadListVersion();
            if (list != null)
            {
                MListVersion.Clear();
                MListVersion.AddRange(list);
                VListVersion.ItemsSource = MListVersion;
                foreach (BeanPkgVersion version in MListVersion)
                {
                    // Loaded items get the callback so their own refreshes rebind the panel.
                    version.MOnFreshVersion = MyOnRefreshVersion;
                }
                if (MListVersion.Count > 0)
                {
                    MPkgCurVersion.PID = MCurPkg.PkgID;
                    // With three versions, the Version at index 2 is copied into the existing
                    // MPkgCurVersion, which keeps its callback, and then loaded.
                    MPkgCurVersion.Version = MListVersion[MListVersion.Count - 1].Version;
                    MPkgCurVersion.LoadFromCloud();

                }
            }
        }
        //版本历史选择项目变更
        private void OnChangePkgVersionSelection(object sender, RoutedEventArgs e)
        {
            int n = VListVersion.SelectedIndex;
            // Index -1 appears when the selection is cleared, such as during Clear in a reload,
            // and is ignored.
            if (n != -1)
            {
                // The list item itself becomes current, so edits and saves act on that item.
                MPkgCurVersion = MListVersion[n];
                VPanelVersion.DataContext = MPkgCurVersion;
            }
        }
        //设定刷新按钮事件
        private void BtnVersionRefresh_Click(object sender, RoutedEventArgs e)
        {
            MPkgCurVersion.LoadFromCloud();
        }

        private void BtnVersionSave_Click(object sender, RoutedEventArgs e)
        {
            if (!DialogAsk.Yes("真的要保存打印项目版本信息吗")) return;
            // Marks the version as existing before saving, unlike BtnVersionNew_Click, which sets
            // bNew true.
            MPkgCurVersion.bNew = false;
            MPkgCurVersion.SaveToCloud();

        }

        private void BtnVersionPrev_Click(object sender, RoutedEventArgs e)
        {
            int n = VListVersion.SelectedIndex;
            // Higher indexes are treated as older versions. With 4 items, index 3 shows the toast
            // and index 1 moves to 2. With no selection (-1), index 0 is selected.
            if (n >= MListVersion.Count - 1)
            {
                BRAVATIXToast.Show("已是最早版本", 2);
            }
            else
            {
                VListVersion.SelectedIndex = n + 1;
            }
        }

        private void BtnVersionNext_Click(object sender, RoutedEventArgs e)
        {
            // No selection (-1) and index 0 both count as already being at the newest version.
            if (VListVersion.SelectedIndex <= 0)
            {
                BRAVATIXToast.Show("已是最后版本", 2);
            }
            else
            {
                VListVersion.SelectedIndex--;
            }
            
        }
        //新建一个Ver.Sion
        private void BtnVersionNew_Click(object sender, RoutedEventArgs e)
        {
            //把当前版本给新版
            MPkgCurVersion = new BeanPkgVersion()
            {
                MOnFreshVersion = MyOnRefreshVersion
            };
            // The new version takes the current LastVersion, which is incremented only after the
            // save. With LastVersion 5, version 5 is saved and the project then stores 6.
            MPkgCurVersion.Version = MCurPkg.LastVersion;
            MPkgCurVersion.PID = MCurPkg.PkgID;
            MPkgCurVersion.Mark = "";
            MPkgCurVersion.bNew = true;
            MPkgCurVersion.SaveToCloud();
            // The new version is only bound to the panel; it does not appear in MListVersion until
            // the list is reloaded.
            MyOnRefreshVersion();
            MCurPkg.LastVersion++;
            MCurPkg.SaveCurPkgInfoDetail();
            MCurPkg.LoadDetailFromCloud();
        }
        //删除当前版本
        private void BtnVersionDel_Click(object sender, RoutedEventArgs e)
        {
            MPkgCurVersion.DeleteCloud();
            // Reloading the list also reloads MPkgCurVersion from the last entry, replacing the
            // deleted one.
            ReloadVersionList();
        }

        private void OnPkgImg_MouseDown(object sender, MouseButtonEventArgs e)
        {
            //双击左键
            if (e.ChangedButton == MouseButton.Left && e.ClickCount == 2)
            {
                OpenFileDialog openfileDlg = new OpenFileDialog
                {
                    Filter = Clang.Get("ImageFile") + "|*.jpg;*.jpeg;*.png"
                };
                bool? res = openfileDlg.ShowDialog();
                // A cancelled dialog returns false, and nothing is uploaded.
                if (res.Value)
                {
                    String filepath = openfileDlg.FileName;
                    //选择文件完成
                    String fileName = BRAVATIXFile.GetBaseNameWithoutExt(filepath);
                    BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
                    args.Put("pkgId", MCurPkg.PkgID);
                    // The package id is sent as both pkgId and imgId.
                    args.Put("imgId", MCurPkg.PkgID);
                    args.Put("token", BRAVATIXApplication.GetInstance().GetToken());
                    args.Put("filename", filepath);
                    // The file's base name without extension is passed as the upload's directory
                    // argument.
                    String filedir = fileName;
                    String resstr = HttpSyncUtils.HttpUploadOneFile(BRAVATIXConfig.HttpServerUrl + "/pkgproject/upldimg", filepath, filedir, args);
                    Cjson node = Cjson.ChkNetRespond(resstr, true);
                    // When the response check gives null, no toast is shown and the project is not
                    // reloaded.
                    if (node != null)
                    {
                        BRAVATIXToast.Show("题图上传成功", 2);
                        MCurPkg.LoadDetailFromCloud();
                    }
                }

            }
        }
    }
}
