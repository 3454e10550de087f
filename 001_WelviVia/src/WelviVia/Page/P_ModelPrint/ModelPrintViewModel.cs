/*
 * Backs a Stylet-driven WPF page with three jobs: it lists template print jobs read from the
 * tbljobs table, opens a label from a file, cloud URL or template and draws it onto the page's
 * canvas, and edits a list of print statements. When the view loads, the view model caches the
 * view in SView, places the rich text box and reloads the job list. Picking a job copies it into
 * MCurJob, MCurJobIdx and MCurJobName. Every route for opening a label ends in DoEditPrintModel,
 * which renders background and foreground bitmaps into two stacked images and appends sample rich
 * text. MJobStatementList is shared by the preview, save and load handlers: preview runs the
 * statements into a PrimitiveJob and stacks its page bitmaps vertically, while save and load write
 * and read one statement per text line.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using Stylet;
using WelviVia.db;
using WelviVia.dialog;
using WelviVia.dialog.ModelMng;
using WelviVia.cloud;
using WelviVia.gl;
using WelviVia.Model;
using PelriRio.core;
using PelriRio.Utils;
using PelriRio.Primitive;
using System.Windows.Documents;
using System.Windows.Media;
using PelriRio.Print;
using System.Data;
using System.IO;


namespace WelviVia.Page.P_ModelPrint
{
    internal class ModelPrintViewModel: Screen, IViewAware 
    {
        //=================================================================
        //                          属性变量
        //=================================================================

        private BRAVATIXPrintTask m_KPTask = null;               // 作业

        /// <summary>
        /// Set in OnViewLoaded; the methods that draw to the page dereference it, so they work only
        /// after the view has loaded.
        /// </summary>
        public ModelPrintView SView { get => _sView; set { if (Equals(_sView, value)) return; _sView = value; OnPropertyChanged("SView"); } }
        private ModelPrintView _sView;

        public string MModelPath { get => _modelPath; set { if (string.Equals(_modelPath, value, StringComparison.Ordinal)) return; _modelPath = value; OnPropertyChanged("MModelPath"); } }
        private string _modelPath;

        /// <summary>
        /// Filled only by ReloadModelJobs from tbljobs; its order gives the index that
        /// ChangeJobSelection uses.
        /// </summary>
        public BindableCollection<CModelJob> MJobList { get => _jobList; set { if (Equals(_jobList, value)) return; _jobList = value; OnPropertyChanged("MJobList"); } }
        private BindableCollection<CModelJob> _jobList = new BindableCollection<CModelJob>();

        /// <summary>
        /// MCurJob and MCurJobIdx are plain fields, so changing them raises no property
        /// notification; only MCurJobName does.
        /// </summary>
        public CModelJob MCurJob = null;

        public string MCurJobName { get => _curJobName; set { if (string.Equals(_curJobName, value, StringComparison.Ordinal)) return; _curJobName = value; OnPropertyChanged("MCurJobName"); } }
        private string _curJobName;

        public int MCurJobIdx = 0;

        public string MCurJobsPath { get => _curJobsPath; set { if (string.Equals(_curJobsPath, value, StringComparison.Ordinal)) return; _curJobsPath = value; OnPropertyChanged("MCurJobsPath"); } }
        private string _curJobsPath;

        //=================================================================
        //                                事件
        //=================================================================
        bool Loaded = false;

        //=================================================================
        //                         可绑定属性
        //=================================================================
        // 如果是独立窗口，需要初始化这个属性
        public void Init()
        {
            // OnActivate and OnDeactivate dereference TabItemModel, so Init must run before the
            // screen is first activated.
            TabItemModel = new TabItemModel { Text = LangUse.Get("Act_ModelPrint") };   // 需要更新当前语言字符串
        }
        // 通用关闭页面
        public void Close(object sender, MouseButtonEventArgs e)
        {
            // RequestClose asks Stylet's parent conductor to close this screen; the sender and
            // event arguments are not used.
            RequestClose();
        }

        public TabItemModel TabItemModel { get => _tabItemModel; set { if (Equals(_tabItemModel, value)) return; _tabItemModel = value; OnPropertyChanged("TabItemModel"); } }
        private TabItemModel _tabItemModel;

        protected override void OnActivate() { TabItemModel.IsSelect = true; }
        protected override void OnDeactivate() { TabItemModel.IsSelect = false; }

        //=================================================================
        //                            处理UI 事件
        //=================================================================
        protected override void OnViewLoaded()
        {
            // Loaded guards only the caching of the view; the positioning and job reload below run
            // on every view load.
            if (!Loaded)
            {
                SView = this.View as ModelPrintView;
                Loaded = true;
            }

            // Places the rich text box at (100,100) on the canvas; DoEditPrintModel later moves it
            // to (110,110) over the label images.
            SView.VRichTextBox.SetValue(Canvas.LeftProperty, 100.0);
            SView.VRichTextBox.SetValue(Canvas.TopProperty, 100.0);
            ReloadModelJobs();
        }

        private void ReloadModelJobs()
        {
            // Clearing first makes a reload replace the list instead of appending duplicates of
            // rows already shown.
            MJobList.Clear();
            // Each row of tbljobs becomes one CModelJob through FromDataRow, in the order the
            // query returns them.
            foreach (DataRow dr in YinIDDBMain.GetInstance().QueryDataRows("select * from tbljobs ", null))
            {
                CModelJob job = new CModelJob();
                job.FromDataRow(dr);
                MJobList.Add(job);
            }
        }

        public void VJobList_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // SView is still null before the first view load, so selection changes are ignored
            // until then.
            if (Loaded)
            {
                ChangeJobSelection(SView.VJobList.SelectedIndex);
            }
        }

        private void ChangeJobSelection(int Idx)
        {
            // A SelectedIndex of -1 means nothing is selected; the previous current job is kept
            // rather than cleared.
            if (Idx == -1)
            {
                return;
            }
            MCurJobIdx = Idx;
            MCurJob = MJobList[Idx];
            MCurJobName = MCurJob.JobName;
        }

        public void MnuFile_New(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "模板作业(*.xlsm)|*.xlsm";
            bool? rt = dlg.ShowDialog();
            if (rt.Value)
            {
                CModelJob job = new CModelJob();
                job.UUID = BRAVATIXString.GenUID();
                job.Path = dlg.FileName;
                job.User = BRAVATIXApplication.GetInstance().GetUserID();
                string basename = BRAVATIXFile.GetBaseNameWithoutExt(dlg.FileName);
                // The insert is built by string concatenation, so each single quote is doubled to
                // stay inside the quoted SQL literal; a file named it's.xlsm is stored as it''s.
                string safeName = (basename ?? "").Replace("'", "''");
                string safePath = (job.Path ?? "").Replace("'", "''");
                YinIDDBMain.GetInstance().InsertData("insert into tbljobs (uuid,name,path) values ('"
                    + job.UUID + "','" + safeName + "','" + safePath + "')");
                // The new job object is not added to MJobList directly; re-reading tbljobs is what
                // makes the inserted row appear.
                ReloadModelJobs();

            }
        }

        /// <summary>
        /// 打开本机模板
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void MnuFile_Open(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFileDialog { Filter = LangUse.Get("OpenXlsdFilter") };
            var result = dlg.ShowDialog();
            if (result == true)
            {
                string srcpath = dlg.FileName;
                DoOpenLocalModelWithPath(srcpath);
            }
        }

        /// <summary>
        /// 加载模板
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnSelectModel(object sender, RoutedEventArgs e)
        {
            var dlg = new DialogSelectModel();
            var rt = dlg.ShowDialog();
            if (rt.Value)
            {
                BeanFile bean = dlg.MSelectedBean;
                if (bean == null)
                {
                    return;
                }
                // Private and local label files open as they are, cloud templates in PNG or XLSD
                // form go through the template detail dialog, and local model files are copied as
                // new labels; any other type matches no case and nothing opens.
                switch (bean.TypId)
                {
                    case BeanFileType.PRIVATE_LABEL:
                        DoOpenLabelModelWithBean(bean);
                        break;
                    case BeanFileType.LOCAL_FILE:
                        DoOpenLabelModelWithBean(bean);
                        break;
                    case BeanFileType.CLOUD_MODEL_PNG:
                        DoNewLabelModelFromTemplete(bean);
                        break;
                    case BeanFileType.CLOUD_MODEL_XLSD:
                        DoNewLabelModelFromTemplete(bean);
                        break;
                    case BeanFileType.LOCAL_MODEL_PNG:
                        DoNewLabelModelFromLabel(bean);
                        break;
                    case BeanFileType.LOCAL_MODEL_XLSD:
                        DoNewLabelModelFromLabel(bean);
                        break;
                }
            }
        }

        public void DoOpenLocalModelWithPath(string srcpath)
        {
            var label = LabelFile.LoadFromFile(srcpath, false);
            if (label != null)
            {
                // Here the path goes into history before the label is rendered, and only when the
                // load returned a label.
                var dbhistory = new DBHistory();
                dbhistory.Save(srcpath);
                DoEditPrintModel(label);
            }
        }
        // 打开一个标签,私有标签,云标签或本地标签
        public void DoOpenLabelModelWithBean(BeanFile bean)
        {
            // A MEMORY_XML bean carries the label content in its Description, so no file is read:
            // an empty label is built and then filled from that string.
            if (bean.TypId == BeanFileType.MEMORY_XML)
            {
                LabelModel label = new LabelModel("", 10, 10);
                label.LoadFromStr(bean.Description);
                DoEditPrintModel(label);
                return;
            }
            else if (bean.TypId == BeanFileType.CLOUD_MODEL_XLSD)
            {
                // For a cloud XLSD bean, Path holds a URL; a null result leaves the page
                // unchanged.
                LabelModel label = LabelFile.LoadFromUrl(bean.Path);
                if (label != null)
                {
                    DoEditPrintModel(label);
                }
                return;
            }
            // Every other type is treated as a local file path, and history is saved only after
            // the file loads and is shown.
            var srcpath = bean.Path;
            var label1 = LabelFile.LoadFromFile(srcpath, false);
            if (label1 != null)
            {
                DoEditPrintModel(label1);
                var dbhistory = new DBHistory();
                dbhistory.Save(srcpath);
            }
        }

        // 从模板创建新的标签 或者从私有标签创建
        public void DoNewLabelModelFromTemplete(BeanFile bean)
        {
            var dlg = new WpfShowModelDetail(bean.FileId);
            var rt = dlg.ShowDialog();
            // A cancelled detail dialog leaves the page unchanged.
            if (rt.Value)
            {
                var mdl = dlg.GetModel();
                mdl.LabelUrl = bean.url;        // 将模板覆盖到新创建的模板中，方便再次更新
                // An empty url takes the template route, otherwise the model route; either one
                // returns without drawing if creation yields null.
                if (BRAVATIXString.IsNullOrEmpty(bean.url))
                {
                    var label = LabelFile.CreateLabelByTemplate(mdl);
                    if (label == null)
                    {
                        return;
                    }
                    var name = label.LabelName;
                    // The text returned for the current name is appended to it, so the final name
                    // is the template name followed by that returned text.
                    name += YinIDDBMain.GetInstance().GetLabelModelName(name);
                    label.LabelName = name;
                    label.paperInfo.PaperName = WelviVia.gl.LangUse.Get("T_LABEL");
                    DoEditPrintModel(label);
                }
                else
                {
                    var label = LabelFile.CreateLabelByModel(mdl);
                    if (label == null)
                    {
                        return;
                    }
                    // Labels built from a model get the localized T_Newer text in front of their
                    // name.
                    label.LabelName = WelviVia.gl.LangUse.Get("T_Newer") + label.LabelName;
                    // Elements without an ID get a short UUID while existing IDs stay untouched;
                    // Elements and ElementsInner are walked the same way.
                    foreach (var i in label.Elements)
                    {
                        ElementBase e = i;
                        if (e.ID == null)
                        {
                            e.ID = BRAVATIXString.GenShortUuid();
                        }
                    }
                    foreach (var i in label.ElementsInner)
                    {
                        ElementBase e = i;
                        if (e.ID == null)
                        {
                            e.ID = BRAVATIXString.GenShortUuid();
                        }
                    }
                    DoEditPrintModel(label);
                }
            }
        }

        // 从本地标签创建新的标签
        public void DoNewLabelModelFromLabel(BeanFile bean)
        {
            var label = LabelFile.LoadFromFile(bean.Path, false);
            if (label != null)
            {
                string name = bean.Name;
                // The confirmation shows the bean name; on No nothing opens, on Yes the copy gets
                // its own ModelId instead of the source file's.
                if (DialogAsk.Yes(string.Format(LangUse.Get("ASK_NEW_LABEL"), name)))
                {
                    name += YinIDDBMain.GetInstance().GetLabelModelName(name);
                    label.ModelId = BRAVATIXString.GenUID();
                    label.LabelName = name;
                    DoEditPrintModel(label);
                }
            }
        }

        private void DoEditPrintModel(LabelModel label)
        {
            // The display size is applied to both image controls so the background and foreground
            // bitmaps line up one over the other at (100,100).
            double width = label.DisplayWidth();
            double height = label.DisplayHeight();
            var bmp = label.BuildBackgroundBmp();
            // The front bitmap is built in SEPERATOR mode and shown in VImageFront, above the
            // background image.
            var bmpfront = label.BuildLabelPrintBitmap(BuildMode.SEPERATOR, 0, 0, 0, 0);
            BitmapImage bi = BRAVATIXBitmapImage.BitmapToBitmapImage(bmp);
            BitmapImage bfront = BRAVATIXBitmapImage.BitmapToBitmapImage(bmpfront);
            this.SView.VImageBkg.Source = bi;
            this.SView.VImageFront.Source = bfront;
            this.SView.VImageBkg.Width = width;
            this.SView.VImageBkg.Height = height;
            this.SView.VImageFront.Width = width;
            this.SView.VImageFront.Height = height;
            this.SView.VImageBkg.SetValue(Canvas.LeftProperty, 100.0);
            this.SView.VImageBkg.SetValue(Canvas.TopProperty, 100.0);
            this.SView.VImageFront.SetValue(Canvas.LeftProperty, 100.0);
            this.SView.VImageFront.SetValue(Canvas.TopProperty, 100.0);
            this.SView.VRichTextBox.SetValue(Canvas.LeftProperty, 110.0);
            this.SView.VRichTextBox.SetValue(Canvas.TopProperty, 110.0);
            // LoadRichText appends a paragraph, so each label opened adds another copy of the
            // sample text to the rich text box.
            LoadRichText();
        }

        public void OnJobInit(object sender, RoutedEventArgs e)
        {
            // Uses the same append, so repeated calls add further paragraphs rather than replacing
            // the text.
            LoadRichText();
        }

        private void LoadRichText()
        {
            // Create a Paragraph
            Paragraph paragraph = new Paragraph();
            // Create a Span
            Span boldRedSpan = new Span();
            boldRedSpan.FontSize = 14;
            boldRedSpan.FontWeight = FontWeights.Bold;
            boldRedSpan.Foreground = Brushes.Red;
            // Add some text to the Span
            boldRedSpan.Inlines.Add(new Run("This is a bold and red text."));
            // Add the Span to the Paragraph
            paragraph.Inlines.Add(boldRedSpan);
            // Add the Paragraph to the RichTextBox
            this.SView.VRichTextBox.Document.Blocks.Add(paragraph);
        }

        
        
        //=================================================================
        //                         Print Job
        //=================================================================


        public BindableCollection<PrimitiveStatement> MJobStatementList { get => _jobStatementList; set { if (Equals(_jobStatementList, value)) return; _jobStatementList = value; OnPropertyChanged("MJobStatementList"); } }
        /// <summary>
        /// Shared by preview, save and load; statements run and are written in list order.
        /// </summary>
        private BindableCollection<PrimitiveStatement> _jobStatementList = new BindableCollection<PrimitiveStatement>();

        public PrimitiveStatement MCurStatement { get => _curStatement; set { if (Equals(_curStatement, value)) return; _curStatement = value; OnPropertyChanged("MCurStatement"); } }
        private PrimitiveStatement _curStatement;



        public void OnShowPanelAdd(object sender, RoutedEventArgs e)
        {

        }

        public void OnHidePanelAdd(object sender, RoutedEventArgs e)
        {

        }

        public void VListPrimitive_SelectionChanged(object sender, RoutedEventArgs e)
        {
            
        }
        public void OnAddStatement(object sender, RoutedEventArgs e)
        {
            
        }

        public void OnRefreshView(object sender, RoutedEventArgs e)
        {
            // A fresh job is built on each refresh, so page bitmaps from an earlier preview are
            // not reused.
            PrimitiveJob job = new PrimitiveJob();
            
            try
            {
                job.SetBuildMode(BuildMode.PREVIEW);
                DoPreviewJob(job);
                // The canvas is cleared only after DoPreviewJob returns, so an exception while
                // building the job leaves the previous pages shown.
                SView.VCanvas.Children.Clear();
                int offset = 0;
                for (int i = 0; i < job.PageNum; i++)
                {
                    var bmp = job.GetPage(i).m_bmp;
                    var image = new Image()
                    {
                        Source = BRAVATIXBitmapImage.BitmapToBitmapImage(bmp)
                    };
                    // Pages stack vertically: each image goes at the running offset, which then
                    // grows by the page's pixel height plus a 10-pixel gap, converted by
                    // UnitConvert.PxToWpfDpi and truncated to int; two 400-pixel pages put the
                    // second at the converted value of 410.
                    Canvas.SetTop(image, offset);
                    offset += (int)UnitConvert.PxToWpfDpi(bmp.Height + 10);
                    SView.VCanvas.Children.Add(image);
                }

            }
            catch
            {
            }
        }

        private void DoPreviewJob(PrimitiveJob job)
        {
            foreach (PrimitiveStatement stm in MJobStatementList)
            {
                switch (stm.OpType)
                {
                    // JobStart needs no action in preview.
                    case JobStatementType.JobStart:
                        break;
                    case JobStatementType.JobFinish:
                    // JobFinish and JobPrintStart both end the job and return at once, so
                    // statements after them in the list are not run.
                    case JobStatementType.JobPrintStart:
                        {
                            job.JobFinish();
                            return;
                        }
                    case JobStatementType.PageFinish:
                        // Closes the current page so that the following statements start a new
                        // one.
                        job.PageFinish();
                        break;
                    default:
                        {
                            try
                            {
                                // Any other statement is dispatched by its OpName with its Args; a
                                // failure is logged and the loop goes on with the next statement.
                                PrimitivePrototypes.CallStatement(job, stm.OpName, stm.Args);
                            }
                            catch(Exception e)
                            {
                                Clog.V("Error:" + e.Message);
                            }
                        }
                        break;
                }
            }
            // Reached only when no finish statement was met, so JobFinish runs exactly once on
            // either path.
            job.JobFinish();
        }

        public void OnJobFinish(object sender, RoutedEventArgs e)
        {
            // Appends a page-end marker built from the text "PageFinish", the same string
            // constructor that OnJobLoad uses for each line.
            MJobStatementList.Add(new PrimitiveStatement("PageFinish"));
        }
        // 保存印刷作业
        public void OnJobSave(object sender, RoutedEventArgs e)
        {

            SaveFileDialog saveFileDialog = new SaveFileDialog()
            {
                FileName = "模板作业文件",
                DefaultExt = ".xlsp",
                Filter = "模板作业 (.xlsm)|*.xlsm"
            };
            var rt = saveFileDialog.ShowDialog();
            if (rt.Value)
            {
                // The false argument makes the writer overwrite an existing file instead of
                // appending to it.
                using (StreamWriter writer = new StreamWriter(saveFileDialog.FileName, false))
                {
                    foreach (PrimitiveStatement stm in MJobStatementList)
                    {
                        // One line per statement; OnJobLoad reads them back line by line, so a
                        // save and load round-trip holds only as far as ToString and the string
                        // constructor agree.
                        string textToSave = stm.ToString();
                        writer.WriteLine(textToSave);
                    }
                    writer.Close();
                }
            }
        }

        public void OnJobLoad(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog()
            {
                DefaultExt = ".xlsm",
                Filter = "模板作业 (.xlsm)|*.xlsm"
            };
            if (openFileDialog.ShowDialog() == true)
            {
                // Loading replaces the current statements, and every line of the file, blank ones
                // included, becomes one statement.
                MJobStatementList.Clear();
                foreach (string line in File.ReadAllLines(openFileDialog.FileName))
                {
                    MJobStatementList.Add(new PrimitiveStatement(line));
                }
            }
        }
    }
}
