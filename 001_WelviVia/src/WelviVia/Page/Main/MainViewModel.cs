/*
 * Hosts every editor and tool page as a tab, with one tab active at a time, and opens labels from
 * files, templates, packages, memory strings or URLs. It also keeps crash-recovery copies of
 * edited labels. A 100 ms timer refreshes the log and samples memory. Every 31st tick it writes
 * each edited local label into an editcache folder, under a file named by the MD5 of the label's
 * path, and records md5→path in tblRecover. At startup the tab bar calls OpenCachedLabelFile,
 * which maps each cache file back to its path and reopens it. Closing a tab or the window deletes
 * that label's cache file, so only copies left by an unclean exit survive.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;
using Stylet;
using WelviVia.cloud;
using static WelviVia.Config.Boot;
using WelviVia.db;
using WelviVia.dialog;
using WelviVia.dialog.ModelMng;
using WelviVia.gl;
using WelviVia.Page.NewLabel;
using WelviVia.Page.P_HomeView;
using WelviVia.Page.P_LabelEdit;
using WelviVia.Page.P_ModelPrint;
using WelviVia.Page.P_PdfComposite;
using WelviVia.Page.P_PdfGenerate;
using WelviVia.Page.P_PkgMng;
using WelviVia.Page.P_PkgUse;
using WelviVia.Page.P_PrimitivePrint;
using WelviVia.Page.TabBar;
using WelviVia.syncdata;
using PelriRio.core;
using PelriRio.core.xmlfilter;
using PelriRio.Print.Channel;
using PelriRio.Utils;

namespace WelviVia.Page.Main
{
    /// <summary>
    /// 主窗体
    /// </summary>
    public class MainViewModel : Conductor<Screen>.Collection.OneActive
    {
        private MainView _sView;
        private TabBarViewModel _tab;
        /// <summary>
        /// A DispatcherTimer ticks on the UI thread, so the tick handler can touch Items and the
        /// tab view models directly.
        /// </summary>
        private DispatcherTimer timer;
        /// <summary>
        /// Tick counter that runs from 0 to 31. Reaching 31 triggers a cache save and resets it to
        /// 0. Values divisible by 10 trigger a memory sample.
        /// </summary>
        private long lastTime;

        private MainView SView
        {
            get => _sView;
            set
            {
                if (Equals(_sView, value))
                {
                    return;
                }

                _sView = value;
                NotifyOfPropertyChange(() => SView);
            }
        }

        public TabBarViewModel Tab
        {
            get => _tab;
            set
            {
                if (Equals(_tab, value))
                {
                    return;
                }

                _tab = value;
                NotifyOfPropertyChange(() => Tab);
            }
        }

        public void OnActionLoad()
        {
            SView = View as MainView;
            Application.Current.MainWindow = SView;
            // TabBarViewModel.Load and the ChangeTo methods reach this instance through
            // Global.G_mainView, so it must be set before the tab bar loads.
            Global.G_mainView = this;

            Global.LoadAttrExpandStatus();

            // Screen size is converted to pixels so it can be compared with the window's Width and
            // Height.
            double sw = UnitConvert.MM2Px(UnitConvert.ScreenWidth);
            double sh = UnitConvert.MM2Px(UnitConvert.ScreenHeight);
            Clog.V("屏幕宽高=" + sw+","+sh);
            //如果默认宽高超过屏幕，就缩到屏幕的3/4并居中
            if (SView.Width > sw || SView.Height > sh)
            {
                // Example: with a 1920x1080 px screen and a 2000 px wide window, the window
                // becomes 1440x810 and is placed at left 240, top 135.
                double w = sw * 3.0 / 4.0;
                double h = sh * 3.0 / 4.0;
                SView.Width = w;
                SView.Height = h;
                SView.Left = (sw - w) / 2;
                SView.Top = (sh - h) / 2;
            }

            Tab = new TabBarViewModel();
            //这个定时器的用处有：刷新日志、统计内存、保存编辑缓存
            timer = new DispatcherTimer()
            {
                Interval = TimeSpan.FromMilliseconds(100),
            };
            // At 100 ms per tick, a cache save every 31 ticks runs about every 3.1 seconds.
            timer.Tick += ProcessTimerEvent;
            timer.Start();
            try
            {
                // The three searches share one try, so an exception from one skips the ones after
                // it. The Bluetooth SPP search runs only when SPP is enabled and the Bluetooth
                // check passes. Sync has its own try, so it still starts.
                BRAVATIXChannelDriver.SearchDriverPrinterThread(SView.MHandle);
                BRAVATIXChannelUsb.SearchUsbPrinterWithThread();
                if (Global.gl_useSPP && BRAVATIXChannelSpp.CheckBluetoothStatus())
                {
                    BRAVATIXChannelSpp.SearchSppPrinterWithThread(SView.MHandle, true);
                }
            }
            catch (Exception ex)
            {
                Clog.V("启动打印机搜索:" + ex.Message);
            }
            try
            {
                ThreadSyncData.getInstance().Start();
            }
            catch (Exception ex)
            {
                Clog.V("启动同步:" + ex.Message);
            }
        }


        public void OnActionClose(object sender, RoutedEventArgs e)
        {            
            DoClose();                        
        }

        public void DoClose()
        {
            // Label tabs are asked in order. A single refusal from CanBeClose cancels the whole
            // exit, and the window and timer keep running.
            foreach (var item in Items)
            {
                var v1 = item as LabelEditViewModel;
                if (v1 != null)
                {
                    //在关闭前，做一下询问。
                    if (!v1.CanBeClose())
                    {
                        return;
                    }
                }
            }
            foreach (var item in Items)
            {
                var v1 = item as LabelEditViewModel;
                if (v1 != null)
                {
                    //主动关闭的时候完成
                    ClearEditCache(v1.m_path);
                }
            }
            // Stopping the timer here keeps a later tick from writing cache files again after they
            // were cleared above.
            timer?.Stop();

            RequestClose();

            // Environment.Exit ends the process at once, even if printer search or sync threads
            // are still running.
            Environment.Exit(0);
        }
        /// <summary>
        /// 定时器
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProcessTimerEvent(object sender, EventArgs e)
        {
            // The log refresh sits outside the try. Any exception from the memory sample or the
            // cache save is swallowed, so the timer keeps ticking.
            Clog.Refresh();
            try
            {
                //去获取一下内存?
                if (lastTime % 10 == 0)
                {
                    //暂时这样写
                    Process p = Process.GetCurrentProcess();
                    if (p != null)
                    {
                        // WorkingSet64 is in bytes, and the two divisions give whole megabytes.
                        // For example, 157286400 bytes gives "150M".
                        StaticValues.GSMemoryUsed = ((int)(p.WorkingSet64 / 1024 / 1024)).ToString() + "M";
                    }
                }

                //去保存各种编辑窗口。每31次定时器触发做一次。 
                if (++lastTime > 30)
                {
                    lastTime = 0;
                    TryDoSaveCache();
                }
            }
            catch { }
        }

        /// <summary>
        /// Called at startup by TabBarViewModel.Load. Each file name in editcache is an MD5 key,
        /// and its original path is looked up in tblRecover. Files with no row, or whose path does
        /// not end in .xlsd, are skipped. The loop is driven by files, so rows without a file are
        /// never read.
        /// </summary>
        public void OpenCachedLabelFile()
        {
            var dir = new DirectoryInfo(BRAVATIXApplication.GetInstance().GetHome() +
                                        "editcache");
            if (dir == null || !dir.Exists)
            {
                return;
            }

            foreach (var item in dir.GetFiles())
            {
                string md5Name = item.Name;
                string full = item.FullName;
                //通过这个名称id去获取path
                string sql = "select path from tblRecover where md5 = @md5";
                SQLiteParameter[] parameters = new SQLiteParameter[]
                {
                new SQLiteParameter("@md5", DbType.String)
                };
                parameters[0].Value = md5Name;
                var path = YinIDDBMain.GetInstance().ExecuteScalar(sql, parameters);

                if (BRAVATIXString.IsNullOrEmpty(path) || !path.EndsWith(".xlsd"))
                {
                    continue;
                }

                // The cache file supplies the content, while the original path becomes the tab's
                // path. Later cache writes for this tab therefore hash to the same key and
                // overwrite this file.
                DoOpenLocalModelWithPath(full, path);
            }
        }
        /// <summary>
        /// 保存一下其他数据
        /// </summary>
        private void TryDoSaveCache()
        {
            //执行创建文件夹
            string folder = BRAVATIXApplication.GetInstance().GetHome() + "editcache";
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            // Only tabs whose path ends in .xlsd are cached. New labels with an empty path have no
            // key to recover under, so they are skipped.
            foreach (var item in Items)
            {
                var v1 = item as LabelEditViewModel;
                if (v1 != null)
                {
                    //把新建的都保存下来了，问题不大
                    //是编辑过的
                    string lablePath = v1.m_path;
                    //是本地文件
                    if (BRAVATIXString.IsNullOrEmpty(lablePath) || !lablePath.EndsWith(".xlsd"))
                    {
                        continue;
                    }

                    // The key is the MD5 of the full path, so the same path always maps to the
                    // same cache file name. ClearEditCache relies on this.
                    string s256 = BRAVATIXString.GetMD5(lablePath);

                    // MUpdated marks unsaved edits. BUpdatedCache marks edits made since the last
                    // cache write, so an unchanged tab is not rewritten every cycle.
                    if (v1.MUpdated)
                    {
                        if (v1.BUpdatedCache)
                        {
                            // The flag is cleared before writing, so the next write for this tab
                            // happens only after something sets it again.
                            v1.BUpdatedCache = false;

                            //文本中替换
                            string sql = "replace into tblRecover (md5,path) values (@md5,@path)";
                            SQLiteParameter[] parameters = new SQLiteParameter[]
                            {
                            new SQLiteParameter("@md5", DbType.String),
                            new SQLiteParameter("@path", DbType.String)
                            };
                            parameters[0].Value = s256;
                            parameters[1].Value = lablePath;
                            YinIDDBMain.GetInstance().ExecSQL(sql, parameters);

                            //替换文件
                            //保存这个文件，暂时就当保存文件模板
                            var labelModel = v1.MyLabel;
                            // Layout is the label name, then "width|height", then the label XML, a
                            // blank line, and the data-set XML when it is not empty.
                            // OpenCachedLabelFile passes this file to LabelFile.LoadFromFile, so
                            // the layout must stay readable by it.
                            string fullPath = folder + "\\" + s256;
                            //暂时放项目文件和源码文件;
                            string xml = labelModel.ToXml();
                            // The false argument overwrites any previous cache file for this key
                            // instead of appending to it.
                            StreamWriter sw = new StreamWriter(fullPath, false, Encoding.UTF8);
                            sw.WriteLine(labelModel.LabelName);
                            sw.WriteLine(labelModel.Width + "|" + labelModel.Height);
                            sw.WriteLine(xml);
                            sw.WriteLine("");
                            var baseXml = new meltaToProtoType().ToXml(labelModel.dataSet);
                            if (!string.IsNullOrEmpty(baseXml))
                            {
                                sw.WriteLine(baseXml);
                            }
                            sw.Close();
                            Clog.D("保存缓存" + lablePath);
                        }
                    }
                    else
                    {
                        //如果文件未编辑了，那删除缓存文件
                        string fullPath = folder + "\\" + s256;
                        //先判断文件存在不存在
                        if (File.Exists(fullPath))
                        {
                            File.Delete(fullPath);
                            Clog.D("清缓存" + lablePath);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 删除编辑缓存
        /// </summary>
        /// <param name="labelpath"></param>
        public void ClearEditCache(string labelpath)
        {
            // Uses the same .xlsd rule and MD5 key as TryDoSaveCache. If they differ, the cache
            // file will not be found.
            if (BRAVATIXString.IsNullOrEmpty(labelpath) || !labelpath.EndsWith(".xlsd"))
            {
                return;
            }
            //把文件路径的MD5算出来
            string s256 = BRAVATIXString.GetMD5(labelpath);
            string fullPath = BRAVATIXApplication.GetInstance().GetHome() + "editcache" + "\\" + s256;
            if (File.Exists(fullPath))
            {
                File.Delete(fullPath);
            }
        }
        //清理所有的缓存
        public void ClearAllCache()
        {
            //清理用的，暂时就删除所有的文件。
            string folder = BRAVATIXApplication.GetInstance().GetHome() + "editcache";
            //先判断文件存在不存在
            if (Directory.Exists(folder))
            {
                // This removes the files of open tabs too. TryDoSaveCache recreates the folder on
                // its next run, but writes only tabs whose BUpdatedCache is set.
                DirectoryInfo dir = new DirectoryInfo(folder);
                //递归删除整个文件夹
                dir.Delete(true);
            }
        }

        public void DoNewLabelModel()
        {
            // The active home or label tab is grayed while the modal dialog is open. Other page
            // types are left as they are.
            Screen a = ActiveItem;
            if (a != null)
            {
                if (a is HomeViewModel a1)
                {
                    //如果为HomeViewModel，就灰度一下
                    a1.IsGray = true;
                }
                else if (a is LabelEditViewModel a2)
                {
                    //如果为LabelEditViewModel，就灰度一下
                    a2.IsGray = true;

                }
            }

            var v1 = new NewLabelViewModel(this, null);
            try
            {
                // ShowDialog blocks until the dialog closes. Catching its exceptions makes sure
                // the graying below is always undone.
                Manager.ShowDialog(v1);
            }
            catch (Exception ee)
            {
                Clog.V(ee.Message);

            }

            //后做一次反灰度处理
            if (a != null)
            {
                if (a is HomeViewModel a1)
                {
                    //如果为HomeViewModel，就取消灰度
                    a1.IsGray = false;
                }
                else if (a is LabelEditViewModel a2)
                {
                    //如果为LabelEditViewModel，就取消灰度
                    a2.IsGray = false;

                }
            }
        }
        public void DoNewLabelModelFromTemplete(BeanFile bean)
        {
            // Shows the details dialog for the chosen file. An empty bean.url then means a local
            // template; otherwise the model comes from a package.
            var yyy = new WpfShowModelDetail(bean.FileId);
            if (yyy.ShowDialog().Value)
            {
                BeanModel mm = yyy.GetModel();
                mm.LabelUrl = bean.url;
                //这里先去创建
                if (BRAVATIXString.IsNullOrEmpty(bean.url))
                {
                    //模板文件的bindpath.
                    LabelModel model = LabelFile.CreateLabelByTemplate(mm);
                    if (model == null)
                    {
                        return;
                    }
                    else
                    {
                        string newName = model.LabelName;
                        //找到这个名称下，相同的名称，最大的一个命名情况，然后起名字。
                        //保证名称是不会重复的;
                        newName += YinIDDBMain.GetInstance().GetLabelModelName(newName);
                        model.LabelName = newName;
                        model.paperInfo.PaperName = LangUse.Get("T_LABEL");
                        LabelEditViewModel modelview = new LabelEditViewModel();
                        // The tab gets an empty path, so it is not cached until it gets an .xlsd
                        // path.
                        modelview.Init(model, LABELFROM.LOCAL_FILE, "", "", true);
                        ActivateItem(modelview);
                    }
                }
                else
                {
                    //是从包里来的
                    LabelModel model = LabelFile.CreateLabelByModel(mm);
                    if (model == null)
                    {
                        return;
                    }
                    //加一个前缀
                    model.LabelName = LangUse.Get("T_Newer") + model.LabelName;
                    // Elements from a package may have no ID. Each missing one, in both Elements
                    // and ElementsInner, gets a new short UUID.
                    foreach (var item in model.Elements)
                    {
                        var item2 = item as ElementBase;
                        //补全元素ID
                        if (item2.ID == null)
                        {
                            item2.ID = BRAVATIXString.GenShortUuid();
                        }
                    }
                    foreach (var item in model.ElementsInner)
                    {
                        var item2 = item as ElementBase;
                        //补全元素ID
                        if (item2.ID == null)
                        {
                            item2.ID = BRAVATIXString.GenShortUuid();
                        }
                    }
                    LabelEditViewModel modelview = new LabelEditViewModel();
                    modelview.Init(model, LABELFROM.LOCAL_FILE, "", "", true);
                    ActivateItem(modelview);
                }
            }
        }
        public void DoNewLabelModelFromLabel(BeanFile bean)
        {
            // Copies an existing label file into a new tab, but only after the user confirms.
            var model = LabelFile.LoadFromFile(bean.Path, false);
            if (model == null)
            {
                return;
            }
            string newName = bean.Name;
            if (!DialogAsk.Yes(string.Format(LangUse.Get("ASK_NEW_LABEL"), newName)))
            {
                return;
            }
            //找到这个名称下，相同的名称，最大的一个命名情况，然后起名字。
            //保证名称是不会重复的;
            newName += YinIDDBMain.GetInstance().GetLabelModelName(newName);
            //id要新生。
            model.ModelId = BRAVATIXString.GenUID();
            model.LabelName = newName;
            LabelEditViewModel modelview = new LabelEditViewModel();
            modelview.Init(model, LABELFROM.LOCAL_FILE, "", "", true);
            ActivateItem(modelview);
        }

        public void DoOpenLabelModelWithBean(BeanFile bean)
        {
            if (bean.TypId == BeanFileType.MEMORY_XML)
            {
                // The model is built from the XML in bean.Description and tied to bean.saveurl,
                // with an empty path, so it is never cached.
                LabelModel model = new LabelModel("", 10, 10);
                model.LoadFromStr(bean.Description);
                LabelEditViewModel modelview = new LabelEditViewModel();
                modelview.Init(model, LABELFROM.REMOTE_STRING, "", bean.saveurl, false);
                ActivateItem(modelview);
            }
            else if (bean.TypId == BeanFileType.CLOUD_MODEL_XLSD)
            {
                // Here bean.Path is used as a URL. If loading returns null, no tab opens.
                LabelModel model = LabelFile.LoadFromUrl(bean.Path);
                if (model != null)
                {
                    LabelEditViewModel modelview = new LabelEditViewModel();
                    modelview.Init(model, LABELFROM.REMOTE_FILE, bean.Path, bean.saveurl, false);
                    ActivateItem(modelview);
                }
            }
            else
            {
                var v1 = bean.Path;
                LabelModel model = LabelFile.LoadFromFile(v1, false);
                if (model != null)
                {
                    LabelEditViewModel modelview = new LabelEditViewModel();
                    modelview.Init(model, LABELFROM.LOCAL_FILE, v1, "", false);
                    ActivateItem(modelview);
                    // Only local file opens are recorded in history.
                    new DBHistory().Save(v1);
                }
            }


        }

        public void DoOpenLabelModelWithDlg()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = LangUse.Get("OpenXlsdFilter");
            var b1 = dialog.ShowDialog();
            if (b1.GetValueOrDefault())
            {
                var themePath = dialog.FileName;
                DoOpenLocalModelWithPath(themePath);
            }
        }
        /// <summary>
        /// With tpath null, srcpath opens as a normal file and is recorded in history. With tpath
        /// set, srcpath is a cache file and tpath the original label path. Init then gets the same
        /// true flag as new labels, and no history entry is written.
        /// </summary>
        public void DoOpenLocalModelWithPath(string srcpath, string tpath = null)
        {
            var themePath = srcpath;
            //装载模式
            LabelModel model = LabelFile.LoadFromFile(themePath, false);
            if (model != null)
            {
                if (BRAVATIXString.IsNullOrEmpty(tpath))
                {
                    //新开档
                    LabelEditViewModel modelview = new LabelEditViewModel();
                    modelview.Init(model, LABELFROM.LOCAL_FILE, themePath, "", false);
                    ActivateItem(modelview);
                    new DBHistory().Save(themePath);
                }
                else
                {
                    //恢复数据，
                    LabelEditViewModel modelview = new LabelEditViewModel();
                    modelview.Init(model, LABELFROM.LOCAL_FILE, tpath, "", true);
                    ActivateItem(modelview);
                }
            }
        }

        public void ChangeToPkgMngViewModel()
        {
            // Each ChangeTo method keeps one tab per page type. An existing tab is reactivated;
            // otherwise a new one is created, initialized and activated.
            foreach (var item in Global.G_mainView.Items)
            {
                if ((item) is PkgMngViewModel)
                {
                    ActivateItem(item);
                    return;
                }
            }
            PkgMngViewModel modelview = new PkgMngViewModel();
            modelview.Init();
            ActivateItem(modelview);
        }

        public void ChangeToPkgUseViewModel()
        {
            foreach (var item in Global.G_mainView.Items)
            {
                if ((item) is PkgUseViewModel)
                {
                    ActivateItem(item);
                    return;
                }
            }
            PkgUseViewModel modelview = new PkgUseViewModel();
            modelview.Init();
            ActivateItem(modelview);
        }

        internal void ChangeToPdfCompositeViewModel()
        {
            foreach (var item in Global.G_mainView.Items)
            {
                if ((item) is PdfCompositeViewModel)
                {
                    ActivateItem(item);
                    return;
                }
            }
            PdfCompositeViewModel modelview = new PdfCompositeViewModel();
            modelview.Init();
            ActivateItem(modelview);
        }

        internal void ChangeToPrimitivePrintViewModel()
        {
            foreach (var item in Global.G_mainView.Items)
            {
                if ((item) is PrimitiveViewModel)
                {
                    ActivateItem(item);
                    return;
                }
            }
            PrimitiveViewModel modelview = new PrimitiveViewModel();
            modelview.Init();
            ActivateItem(modelview);
        }

        internal void ChangeToPdfGenerateViewModel()
        {
            foreach (var item in Global.G_mainView.Items)
            {
                if ((item) is PdfGenerateViewModel)
                {
                    ActivateItem(item);
                    return;
                }
            }
            PdfGenerateViewModel modelview = new PdfGenerateViewModel();
            modelview.Init();
            ActivateItem(modelview);
        }

        /// <summary>
        /// 关闭所有的Label页面
        /// </summary>
        internal void CloseAllLabelView()
        {
            // CloseItem changes Items during the foreach, so after each close the scan breaks and
            // starts over. It ends when a pass finds no label tab, or at the first refusal, which
            // leaves the remaining tabs open.
            bool needRestart = true;
            while (needRestart)
            {
                needRestart = false;
                foreach (var item in Global.G_mainView.Items)
                {
                    var v1 = item as LabelEditViewModel;
                    if (v1 != null)
                    {
                        if (!v1.CanBeClose())
                        {
                            return;
                        }
                        Global.G_mainView.CloseItem(v1);
                        needRestart = true;
                        break;
                    }
                }
            }
        }
        //通知子窗体更新语言
        public void RefreshAllSubFormsLanguage()
        {
            // Only tabs that are BRAVATIXScreen receive the broadcast; other screens are skipped.
            // The two methods below work the same way.
            foreach (var view in Global.G_mainView.Items)
            {
                if (view is BRAVATIXScreen v1)
                {
                    v1.RefreshLanguage();
                }
            }
        }
        public void RefreshMainSetting()
        {
            foreach (var view in Global.G_mainView.Items)
            {
                if (view is BRAVATIXScreen v1)
                {
                    v1.RefreshSetting();
                }
            }
        }

        public void ReloadPrinterList()
        {
            foreach (var view in Global.G_mainView.Items)
            {
                if (view is BRAVATIXScreen v1)
                {
                    v1.ReloadPrinterList();
                }
            }
        }

        internal void ChangeToModelPrintViewModel()
        {
            foreach (var item in Global.G_mainView.Items)
            {
                if ((item) is ModelPrintViewModel)
                {
                    ActivateItem(item);
                    return;
                }
            }
            ModelPrintViewModel modelview = new ModelPrintViewModel();
            modelview.Init();
            ActivateItem(modelview);
        }
    }
}
