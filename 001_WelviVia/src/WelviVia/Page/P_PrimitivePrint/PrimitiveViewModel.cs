/*
 * A Stylet screen for editing print jobs, each stored as a text file with one PrimitiveStatement
 * per line in the jobs folder under the application home. On first view load it lists that
 * folder's files in MJobList and loads the first one, or builds a new skeleton job if the folder
 * is empty. Pages in the statement list are bracketed by PageStart and PageFinish. FindPageStart
 * and FindPageFinish scan outward from MCurStatementIdx to find the current page's bounds, which
 * the insert, move and delete handlers then use. Selecting a statement first writes the edited
 * argument rows back into the previous statement. Preview runs the statements against a
 * PrimitiveJob and stacks the page bitmaps on the view's canvas.
 */
using Stylet;
using System.Collections.Generic;
using System.IO;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media;
using WelviVia.Model;
using WelviVia.gl;
using PelriRio.Utils;

using System.IO.Compression;
using System.Linq;

using System.Drawing.Printing;
using PelriRio.Primitive;
using PelriRio.core;
using Microsoft.Win32;
using System.Windows.Controls.Primitives;

namespace WelviVia.Page.P_PrimitivePrint
{
    internal class PrimitiveViewModel : Screen, IViewAware
    {
        #region View
        /// <summary>
        /// Backing field for SView, taken from the Stylet view on first load; the selection and
        /// canvas code reach the list boxes through it.
        /// </summary>
        private PrimitiveView amm;

        public PrimitiveView SView
        {
            get { return amm; }
            set
            {
                if (Equals(amm, value)) return;
                amm = value;
                NotifyOfPropertyChange(() => SView);
            }
        }
        #endregion


        #region 属性
        /// <summary>
        /// Set only at the end of OnViewLoaded's first run, so setup happens once and job-list
        /// selection events raised during setup are ignored.
        /// </summary>
        private bool BLoaded = false;
        private string amn;
        /// <summary>
        /// The JobBean being edited. ChangeJobSelection or DoJobInit fills it, and OnJobSave writes
        /// to its JobPath.
        /// </summary>
        public JobBean MCurJob;
        public int MCurJobIdx;

        public string MCurJobsPath
        {
            get { return amn; }
            set
            {
                if (string.Equals(amn, value, StringComparison.Ordinal)) return;
                amn = value;
                NotifyOfPropertyChange(() => MCurJobsPath);
            }
        }

        private BindableCollection<JobBean> amo = new BindableCollection<JobBean>();

        public BindableCollection<JobBean> MJobList
        {
            get { return amo; }
            set
            {
                if (Equals(amo, value)) return;
                amo = value;
                NotifyOfPropertyChange(() => MJobList);
            }
        }

        private string amp;

        public string MCurJobName
        {
            get { return amp; }
            set
            {
                if (string.Equals(amp, value, StringComparison.Ordinal)) return;
                amp = value;
                NotifyOfPropertyChange(() => MCurJobName);
            }
        }

        private BindableCollection<PrimitiveStatement> amq = new BindableCollection<PrimitiveStatement>();

        public BindableCollection<PrimitiveStatement> MJobStatementList
        {
            get { return amq; }
            set
            {
                if (Equals(amq, value)) return;
                amq = value;
                NotifyOfPropertyChange(() => MJobStatementList);
            }
        }

        /// <summary>
        /// Backing field for MCurStatementIdx, the position in MJobStatementList that FindPageStart
        /// and FindPageFinish scan from; negative values are treated as no selection.
        /// </summary>
        private int amr;

        public int MCurStatementIdx
        {
            get { return amr; }
            set
            {
                if (amr == value) return;
                amr = value;
                NotifyOfPropertyChange(() => MCurStatementIdx);
            }
        }

        private PrimitiveStatement ams;

        public PrimitiveStatement MCurPrimitive
        {
            get { return ams; }
            set
            {
                if (Equals(ams, value)) return;
                ams = value;
                NotifyOfPropertyChange(() => MCurPrimitive);
            }
        }

        private string amt;
        public string MCurOpTitle
        {
            get { return amt; }
            set
            {
                if (string.Equals(amt, value, StringComparison.Ordinal)) return;
                amt = value;
                NotifyOfPropertyChange(() => MCurOpTitle);
            }
        }

        private string amu;
        public string MCurOp
        {
            get { return amu; }
            set
            {
                if (string.Equals(amu, value, StringComparison.Ordinal)) return;
                amu = value;
                NotifyOfPropertyChange(() => MCurOp);
            }
        }

        private string amv;
        public string MCurPrototype
        {
            get { return amv; }
            set
            {
                if (string.Equals(amv, value, StringComparison.Ordinal)) return;
                amv = value;
                NotifyOfPropertyChange(() => MCurPrototype);
            }
        }

        private string amw;
        public string MCurStatementStr
        {
            get { return amw; }
            set
            {
                if (string.Equals(amw, value, StringComparison.Ordinal)) return;
                amw = value;
                NotifyOfPropertyChange(() => MCurStatementStr);
            }
        }

        /// <summary>
        /// Backing field for the argument rows shown for the current statement. ShowCurStatement
        /// fills it from the prototype, and DoSaveStatement reads it back into the statement's
        /// Args.
        /// </summary>
        private BindableCollection<JobArgType> amx = new BindableCollection<JobArgType>();
        public BindableCollection<JobArgType> MCurArgsList
        {
            get { return amx; }
            set
            {
                if (Equals(amx, value)) return;
                amx = value;
                NotifyOfPropertyChange(() => MCurArgsList);
            }
        }

        #endregion


        #region PrimitiveViewModel() 初始化
        public PrimitiveViewModel()
        {

        }

        /// <summary>
        /// OnActivate and OnDeactivate dereference TabItemModel, so this has to run before the
        /// screen is activated.
        /// </summary>
        public void Init()
        {
            TabItemModel = new TabItemModel
            {
                Text = LangUse.Get("Act_PrintStatement")
            };
        }

        public void Close(object sender, MouseButtonEventArgs e)
        {
            RequestClose();
        }


        private TabItemModel amy;
        public TabItemModel TabItemModel
        {
            get { return amy; }
            set
            {
                if (Equals(amy, value)) return;
                amy = value;
                NotifyOfPropertyChange(() => TabItemModel);
            }
        }

        protected override void OnActivate()
        {
            TabItemModel.IsSelect = true;//创建新的选项卡，这是选中状态，防止出错
        }
        protected override void OnDeactivate()
        {
            TabItemModel.IsSelect = false;//创建失活的选项卡，这是非选中状态，防止出错
        }
        protected override void OnViewLoaded()
        {
            // The view can raise its loaded event more than once; the BLoaded check keeps the
            // folder scan and job setup from repeating.
            if (BLoaded == false)
            {
                SView = this.View as PrimitiveView;
                // Jobs live in a fixed jobs subfolder of the application home, created here if
                // missing so the scan and later saves have a target.
                MCurJobsPath = BRAVATIXApplication.GetInstance().GetHome() + "\\jobs";
                if (!Directory.Exists(MCurJobsPath))
                {
                    Directory.CreateDirectory(MCurJobsPath);
                }
                DirectoryInfo root = new DirectoryInfo(MCurJobsPath);
                // Every file in the folder becomes a job entry, with no extension filter. The
                // displayed name is the file name without its extension, and the full path is kept
                // for loading.
                foreach (FileInfo file in root.GetFiles())
                {
                    JobBean job = new JobBean
                    {
                        JobPath = file.FullName,
                        JobName = BRAVATIXFile.GetBaseNameWithoutExt(file.Name)
                    };
                    MJobList.Add(job);
                }

                // A non-empty folder opens its first job. An empty one gets a freshly named job
                // with the four-statement skeleton from DoJobInit.
                if (MJobList.Count > 0)
                {
                    MCurJobIdx = 0;
                    ChangeJobSelection(0);
                }
                else
                {
                    DoJobInit(true);
                }
                BLoaded = true;
            }
        }

        public void MnuFile_New(object sender, RoutedEventArgs e)
        {

        }

        public void MnuFile_Open(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            // Only files with the .xlsp extension are offered; the chosen file replaces the
            // current statement list through DoLoadFile.
            ofd.Filter = Clang.Get("ImageFile") + "|*.xlsp";
            if (ofd.ShowDialog() == true)
            {
                DoLoadFile(ofd.FileName);
            }
        }
        #endregion

        #region 作业列表操作
        public void VJobList_Refresh(object sender, RoutedEventArgs e)
        {
            DoLoadJobList();
        }

        private void DoLoadJobList()
        {

        }

        public void VJobList_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // Selection changes that arrive before setup finishes are dropped, because MJobList is
            // still being filled.
            if (BLoaded)
            {
                ChangeJobSelection(SView.VJobList.SelectedIndex);
            }
        }

        /// <summary>
        /// An index of -1 means the list box has no selection and nothing is loaded. Otherwise the
        /// chosen job becomes current and its file replaces the statement list.
        /// </summary>
        private void ChangeJobSelection(int Idx)
        {
            if (Idx == -1)
            {
                return;
            }
            MCurJobIdx = Idx;
            MCurJob = MJobList[Idx];
            MCurJobName = MCurJob.JobName;
            DoLoadFile(MCurJob.JobPath);
        }

        public void OnAddStatement(object sender, RoutedEventArgs e)
        {
            // The new statement is built from the operation name currently in MCurOp. It is
            // inserted at the index of the current page's PageFinish, which pushes PageFinish down
            // and makes the statement the page's last body item. Example: in JobStart, PageStart,
            // PageFinish, JobFinish with the index at 2, it lands at 2.
            PrimitiveStatement stmt = new PrimitiveStatement(MCurOp);
            int n0 = FindPageFinish();
            if (n0 < 0)
            {
                BRAVATIXToast.Show("未找到标签页", WindowToastEnum.warning);
                return;
            }
            MJobStatementList.Insert(n0, stmt);
        }
        #endregion

        #region 当前语句
        public void VJobStatementList_SelectionChanged(object sender, RoutedEventArgs e)
        {
            ChangeStatementSelection(SView.VJobStatementList.SelectedIndex);
        }

        /// <summary>
        /// Records the page bounds around the old index, saves the outgoing statement, switches to
        /// the new one, then recolours the list items when the selection crossed into another page.
        /// </summary>
        private void ChangeStatementSelection(int Idx)
        {
            if (Idx == -1)
            {
                return;
            }
            // Computed before MCurStatementIdx changes, so these bounds describe the page being
            // left.
            int n0 = FindPageStart();
            int n1 = FindPageFinish();
            // The argument rows still belong to the outgoing statement at this point, so they must
            // be written back before MCurPrimitive is replaced.
            if (MCurStatementIdx >= 0)
            {
                DoSaveStatement();
            }
            MCurStatementIdx = Idx;
            MCurPrimitive = MJobStatementList[Idx];
            ShowCurStatement();

            int m0 = FindPageStart();
            int m1 = FindPageFinish();
            // Recolouring runs only when the page start moved. The page left is dimmed and the
            // page entered is drawn black. ContainerFromIndex returns null for items with no
            // generated container, and the pattern match skips those.
            if (m0 != n0)
            {
                if (n0 > 0)
                {
                    for (int i = n0; i <= n1; i++)
                    {
                        if (SView.VJobStatementList.ItemContainerGenerator.ContainerFromIndex(i) is ListBoxItem lbi)
                        {
                            lbi.Foreground = Brushes.DarkGray;
                        }
                    }
                }
                if (m0 > 0)
                {
                    for (int i = m0; i <= m1; i++)
                    {
                        if (SView.VJobStatementList.ItemContainerGenerator.ContainerFromIndex(i) is ListBoxItem lbi)
                        {
                            lbi.Foreground = Brushes.Black;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// With no matching prototype, the title is the bare op name, the prototype and statement
        /// text read "Op()", and no argument rows are shown.
        /// </summary>
        private void ShowCurStatement()
        {
            MCurOp = MCurPrimitive.OpName;
            MCurOpTitle = MCurPrimitive.OpName;
            MCurStatementStr = MCurOp + "()";
            MCurPrototype = MCurOp + "()";
            MCurArgsList.Clear();

            PrimitivePrototype pp = PrimitivePrototypes.FindPrototype(MCurOp);
            if (pp != null)
            {
                MCurOpTitle = pp.Title;
                // Stored arguments are split with a quote-aware splitter and matched to prototype
                // arguments by position. If the prototype has three arguments but only two values
                // are stored, the third row gets an empty value.
                string[] args = BRAVATIXString.SplitStrWithQuotaion(MCurPrimitive.Args);
                List<string> al = new List<string>();
                List<string> tl = new List<string>();
                for (int i = 0; i < pp.Args.Count; i++)
                {
                    string an = pp.Args[i].ArgName;
                    string at = pp.Args[i].ArgType;
                    // Rows keep only the last part of the prototype's type string.
                    // DoSaveStatement's quoting test compares against that shortened form.
                    string at1 = BRAVATIXString.LastPart(at);
                    MCurArgsList.Add(new JobArgType(an, at1, (i < args.Length) ? args[i] : ""));
                    al.Add(an);
                    tl.Add(at);
                }
                MCurPrototype = pp.Prototype;
                // The statement text is built from the stored Args, not from the rows, so it
                // reflects the last saved state.
                MCurStatementStr = MCurOp + "(" + MCurPrimitive.Args + ")";
            }
        }

        //创建语句字符串
        public void OnSaveCurPrimitive(object sender, RoutedEventArgs e)
        {
            DoSaveStatement();
        }

        public void OnRecoverCurPrimitive(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Rebuilds the current statement's Args from the argument rows. A row whose type is
        /// exactly "String" (ordinal, case-sensitive) is wrapped in single quotes, so hi becomes
        /// 'hi', while other values pass through as typed. The pieces are combined by ListStrToStr
        /// with a comma separator. Does nothing when no statement is current.
        /// </summary>
        private void DoSaveStatement()
        {
            List<string> args = new List<string>();
            if (MCurPrimitive != null)
            {
                if (MCurArgsList != null)
                {
                    for (int i = 0; i < MCurArgsList.Count; i++)
                    {
                        string argref = MCurArgsList[i].ArgValue;
                        string argtype = MCurArgsList[i].ArgType;
                        if ("String".Equals(argtype))
                        {
                            argref = "'" + argref + "'";
                        }
                        args.Add(argref);
                    }
                }
                MCurPrimitive.Args = BRAVATIXString.ListStrToStr(args, ",");
            }
        }

        public void OnPrimitiveDn(object sender, RoutedEventArgs e)
        {
            // Moves the current statement one step toward its page's PageFinish by swapping it
            // with its neighbour. n0 < n1 - 1 stops it in the last body slot. Example: with
            // PageFinish at 4, a statement at 3 stays put and one at 2 swaps with 3. Statements at
            // or below PageFinish in the enum never move.
            int n1 = FindPageFinish();
            if (n1 < 0)
                return;
            int n0 = MCurStatementIdx;
            if (n0 < n1 - 1 && MJobStatementList[n0].OpType > JobStatementType.PageFinish)
            {
                (MJobStatementList[n0], MJobStatementList[n0 + 1]) = (MJobStatementList[n0 + 1], MJobStatementList[n0]);
                MCurStatementIdx++;
                ShowCurStatement();
            }
        }

        public void OnPrimitiveUp(object sender, RoutedEventArgs e)
        {
            // Mirror of OnPrimitiveDn. n1 > n0 + 1 keeps the statement below the slot right after
            // PageStart, and structural statements stay fixed.
            int n0 = FindPageStart();
            if (n0 < 0)
                return;
            int n1 = MCurStatementIdx;
            if (n1 > n0 + 1 && MJobStatementList[n1].OpType > JobStatementType.PageFinish)
            {
                (MJobStatementList[n1], MJobStatementList[n1 - 1]) = (MJobStatementList[n1 - 1], MJobStatementList[n1]);
                MCurStatementIdx--;
                ShowCurStatement();
            }
        }

        public void OnPrimitiveFirst(object sender, RoutedEventArgs e)
        {

            int n0 = FindPageStart();
            if (n0 < 0)
                return;
            int n1 = MCurStatementIdx;
            // Already-first body statements and structural statements are left alone. Otherwise
            // the item is taken out and reinserted directly after PageStart.
            if (n1 <= n0 + 1 || MJobStatementList[n1].OpType <= JobStatementType.PageFinish)
                return;
            var item = MJobStatementList[n1];
            MJobStatementList.RemoveAt(n1);
            MJobStatementList.Insert(n0 + 1, item);
            MCurStatementIdx = n0 + 1;
            ShowCurStatement();
        }

        public void OnPrimitiveLast(object sender, RoutedEventArgs e)
        {
            int n1 = FindPageFinish();
            if (n1 < 0)
                return;
            int n0 = MCurStatementIdx;
            // After RemoveAt(n0) with n0 below n1, PageFinish shifts to n1 - 1, so inserting there
            // places the item just before it. Example: PageFinish at 5 and current at 2; after
            // removal PageFinish sits at 4, and the item goes back in at 4.
            if (n0 >= n1 - 1 || MJobStatementList[n0].OpType <= JobStatementType.PageFinish)
                return;
            var item = MJobStatementList[n0];
            MJobStatementList.RemoveAt(n0);
            MJobStatementList.Insert(n1 - 1, item);
            MCurStatementIdx = n1 - 1;
            ShowCurStatement();
        }

        public void OnPrimitiveClear(object sender, RoutedEventArgs e)
        {
            // Identical in effect to OnPrimitiveRemove. Structural statements are refused;
            // otherwise the current statement is removed and selection moves to the previous
            // index, which raises the list's selection-changed handler.
            if (MCurStatementIdx < 0)
            {
                BRAVATIXToast.Show("未选择语句", WindowToastEnum.warning);
                return;
            }
            if (MJobStatementList[MCurStatementIdx].OpType <= JobStatementType.PageFinish)
            {
                BRAVATIXToast.Show("不能删除作业语句", WindowToastEnum.warning);
                return;
            }

            MJobStatementList.RemoveAt(MCurStatementIdx);
            SView.VJobStatementList.SelectedIndex = MCurStatementIdx - 1;
        }

        public void OnPrimitiveRemove(object sender, RoutedEventArgs e)
        {
            // Removing a statement then setting SelectedIndex to the previous position re-enters
            // ChangeStatementSelection, which saves the argument rows and shows that statement.
            if (MCurStatementIdx < 0)
            {
                BRAVATIXToast.Show("未选择语句", WindowToastEnum.warning);
                return;
            }
            if (MJobStatementList[MCurStatementIdx].OpType <= JobStatementType.PageFinish)
            {
                BRAVATIXToast.Show("不能删除作业语句", WindowToastEnum.warning);
                return;
            }

            MJobStatementList.RemoveAt(MCurStatementIdx);
            SView.VJobStatementList.SelectedIndex = MCurStatementIdx - 1;
        }
        #endregion



        #region 作业保存加载
        public void OnJobSaveAs(object sender, RoutedEventArgs e)
        {
            // Writes the current statements to a chosen .xlsp file. MCurJob's name and path are
            // left unchanged, so a later OnJobSave still writes to the old path.
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.FileName = "目印原语作业文件";
            dialog.DefaultExt = ".xlsp";
            dialog.Filter = "原语作业 (.xlsp)|*.xlsp";
            if (dialog.ShowDialog() == true)
            {
                DoSaveFile(dialog.FileName);
            }
        }

        public void OnJobSave(object sender, RoutedEventArgs e)
        {
            // A job with no name gets a generated id and a path inside the jobs folder. The folder
            // is recreated if it was deleted after load.
            if (BRAVATIXString.IsNullOrEmpty(MCurJobName))
            {
                MCurJobName = BRAVATIXString.GenDigitID("JOB");
                MCurJob.JobName = MCurJobName;
                MCurJob.JobPath = MCurJobsPath + "\\" + MCurJobName + ".xlsp";
                if (!Directory.Exists(MCurJobsPath))
                {
                    Directory.CreateDirectory(MCurJobsPath);
                }
            }
            DoSaveFile(MCurJob.JobPath);
        }

        //保存作业
        private void DoSaveFile(string fname)
        {
            // Overwrites the file rather than appending. Each line is the statement's ToString
            // text, which DoLoadFile reads back by passing the line to the PrimitiveStatement
            // constructor.
            using (StreamWriter sw = new StreamWriter(fname, false))
            {
                foreach (var stmt in MJobStatementList)
                {
                    string line = stmt.ToString();
                    sw.WriteLine(line);
                }
                sw.Close();
            }
        }


        public void OnJobLoad(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.FileName = "目印原语作业文件";
            openFileDialog.DefaultExt = ".xlsp";
            openFileDialog.Filter = "原语作业 (.xlsp)|*.xlsp";
            if (openFileDialog.ShowDialog() == true)
            {
                DoLoadFile(openFileDialog.FileName);
            }
        }

        //加载作业
        private void DoLoadFile(string fname)
        {
            // Lines are parsed into a temporary list first, so a failed read shows a toast and
            // leaves the current statement list untouched. The false argument turns off
            // byte-order-mark encoding detection.
            List<PrimitiveStatement> loaded = new List<PrimitiveStatement>();
            try
            {
                using (StreamReader sw = new StreamReader(fname, false))
                {
                    while (!sw.EndOfStream)
                    {
                        PrimitiveStatement stmt = new PrimitiveStatement(sw.ReadLine());
                        loaded.Add(stmt);
                    }
                    sw.Close();
                }
            }
            catch (Exception ex)
            {
                BRAVATIXToast.Show("加载作业失败:" + ex.Message, WindowToastEnum.warning);
                return;
            }
            // Replaces the list contents in place, so the bound list box keeps the same
            // collection. MCurStatementIdx is not reset by the load.
            MJobStatementList.Clear();
            foreach (var stmt in loaded)
            {
                MJobStatementList.Add(stmt);
            }
        }
        #endregion


        #region 作业预览打印
        public void OnRefreshView(object sender, RoutedEventArgs e)
        {
            DoPreviewJob();
        }

        private void DoPreviewJob()
        {
            // Statements run in order until the first JobFinish or JobPrintStart. JobStart is
            // skipped, and PageFinish closes the page on the job. Every other statement, including
            // PageStart, is dispatched by name with its argument string. A failing statement is
            // only logged, so the rest of the preview still renders.
            PrimitiveJob job = new PrimitiveJob();
            job.Jobmode = BuildMode.PREVIEW;
            foreach(var stmt in MJobStatementList)
            {
                if (stmt.OpType == JobStatementType.JobFinish || stmt.OpType == JobStatementType.JobPrintStart)
                {
                    break;
                }
                switch(stmt.OpType)
                {
                    case JobStatementType.JobStart:
                        break;
                    case JobStatementType.PageFinish:
                        job.PageFinish();
                        break;
                    default:
                        {
                            try
                            {
                                PrimitivePrototypes.CallStatement(job, stmt.OpName, stmt.Args);
                            }
                            catch (Exception ex)
                            {
                                Clog.V("Error:" + ex.Message);
                            }
                        }
                        break;
                }
            }
            // Called even when the loop stopped early, so page bitmaps exist for the canvas code
            // below.
            job.JobFinish();
            //创建预览图像，放置在画布上
            SView.VCanvas.Children.Clear();
            // Pages are stacked 10 units from the left and 10 from the top. Each next top adds the
            // bitmap height in WPF units plus 10, so two pages that each convert to 500 sit at
            // tops 10 and 520.
            int y = 10;
            for (int i = 0; i < job.PageNum; i++)
            {
                var bmp1 = job.GetPage(i).m_bmp;
                Image img = new Image
                {
                    Source = BRAVATIXBitmapImage.BitmapToBitmapImage(bmp1)
                };
                Canvas.SetTop(img, y);
                Canvas.SetLeft(img, 10);
                y += (int)UnitConvert.PxToWpfDpi(bmp1.Height)+10;
                SView.VCanvas.Children.Add(img);
            }
        }
        #endregion


        public void OnJobInit(object sender, RoutedEventArgs e)
        {
            DoJobInit(true);
        }

        public void OnJobRemove(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// With bNewJob true or an empty job list, a new job with a generated name and a path in
        /// the jobs folder is appended and made current. The statement list is then reset to the
        /// JobStart, PageStart, PageFinish, JobFinish skeleton, and the PageFinish at index 2 is
        /// selected so added statements land inside the first page.
        /// </summary>
        private void DoJobInit(bool bNewJob)
        {
            if (bNewJob || MJobList.Count == 0)
            {
                MCurJobName = BRAVATIXString.GenDigitID("JOB");
                JobBean job = new JobBean
                {
                    JobPath = MCurJobsPath + "\\" + MCurJobName + ".xlsp",
                    JobName = MCurJobName
                };
                MJobList.Add(job);
                MCurJobIdx = 0;
                MCurJob = job;
            }
            MJobStatementList.Clear();
            MJobStatementList.Add(new PrimitiveStatement("JobStart"));
            MJobStatementList.Add(new PrimitiveStatement("PageStart"));
            MJobStatementList.Add(new PrimitiveStatement("PageFinish"));
            MJobStatementList.Add(new PrimitiveStatement("JobFinish"));
            MCurStatementIdx = 2;
            SView.VJobStatementList.SelectedIndex = 2;
        }

        public void OnPageInit(object sender, RoutedEventArgs e)
        {
            // Expects the list to end with the job's closing statement. A new PageStart and
            // PageFinish pair goes just before it. Example: with four items, PageStart lands at 3
            // and PageFinish at 4, and the post-increments leave MCurStatementIdx at 5, the moved
            // closing statement.
            MCurStatementIdx = MJobStatementList.Count - 1;
            MJobStatementList.Insert(MCurStatementIdx++, new PrimitiveStatement("PageStart"));
            MJobStatementList.Insert(MCurStatementIdx++, new PrimitiveStatement("PageFinish"));
        }

        public void OnSetModel(object sender, RoutedEventArgs e)
        {

        }

        public void OnSetData(object sender, RoutedEventArgs e)
        {

        }


        public void OnPageRemove(object sender, RoutedEventArgs e)
        {
            if (MCurStatementIdx < 0)
            {
                BRAVATIXToast.Show("未选择标签页", WindowToastEnum.warning);
                return;
            }
            // The index is first moved to the page's PageStart so that FindPageFinish scans from
            // there.
            int n0 = FindPageStart();
            if (n0 >= 0)
                MCurStatementIdx = n0;
            int n1 = FindPageFinish();
            if (n0 < 0)
            {
                BRAVATIXToast.Show("未找到标签页", WindowToastEnum.warning);
                return;
            }
            //删除Dn-Up之间的全部语句 
            int num = Math.Max(1, n1 - n0 + 1);
            while (num-- > 0)
            {
                MJobStatementList.RemoveAt(n0);
            }
            MCurStatementIdx = n0 - 1;
        }


        //FindPageStart
        private int FindPageStart()
        {
            // Scans backwards from the current index, clamped to the last item, and returns the
            // nearest PageStart at or before it, or -1. It does not stop at a PageFinish, so from
            // between pages it returns the previous page's start.
            for (int n0 = Math.Min(MCurStatementIdx, MJobStatementList.Count - 1); n0 >= 0; n0--)
            {
                if (MJobStatementList[n0].OpType == JobStatementType.PageStart)
                {
                    return n0;
                }
            }
            return -1;
        }

        //FindPageFinish
        private int FindPageFinish()
        {
            // Scans forward from the current index and returns the first PageFinish at or after
            // it. It returns -1 when the index is negative or no PageFinish follows. In the fresh
            // skeleton with index 2 it returns 2.
            for (int n0 = MCurStatementIdx; n0 >= 0 && n0 < MJobStatementList.Count; n0++)
            {
                if (MJobStatementList[n0].OpType == JobStatementType.PageFinish)
                {
                    return n0;
                }
            }
            return -1;
        }


        public void OnAddStatment(object sender, RoutedEventArgs e)
        {
            // Like OnAddStatement, but the statement name comes from the clicked Button's Tag. The
            // new statement is selected afterwards, which runs ChangeStatementSelection on it.
            int n0 = FindPageFinish();
            if (n0 < 0)
            {
                BRAVATIXToast.Show("未找到标签页", WindowToastEnum.warning);
                return;
            }

            string stn = ((Button)sender).Tag.ToString();//添加的语句名称
            MJobStatementList.Insert(n0, new PrimitiveStatement(stn));
            SView.VJobStatementList.SelectedIndex = n0;
        }
    }


    /// <summary>
    /// A job-list entry pairing the displayed name with the .xlsp file that loading and OnJobSave
    /// use.
    /// </summary>
    public class JobBean
    {
        public string JobName { get; set; }
        public string JobPath { get; set; }
        public JobBean()
        {

        }
    }
}
