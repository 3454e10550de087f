/*
 * Backs a Stylet dialog that creates a new label template or edits an existing one; the
 * constructor picks the mode by whether a label was passed in. Load binds to the view, fills the
 * printer list and the form fields, then starts a one-shot timer whose tick selects a printer and
 * redraws the preview. Changing the printer rebuilds the print document, refills the paper-name
 * list and picks a paper entry, and choosing a paper sets and locks or unlocks the size fields.
 * Confirm copies every form value into a LabelModel through SaveSettings. Almost every handler
 * reads SView, so Load must run before any of them.
 */
using Stylet;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PelriRio.core;
using PelriRio.Utils;

namespace WelviVia.Page.NewLabel
{
    public partial class NewLabelViewModel : Screen
    {
        private int _labelStyle;
        private int _labelDpiSelected;
        private int _mPrinterDpi;
        private string _mPrinterName;

        /// <summary>
        /// The setter returns early on an equal value, so OnLabelStyleChanged runs, before the
        /// change notification, only when the value really changes.
        /// </summary>
        public int LabelStyle
        {
            get { return _labelStyle; }
            set
            {
                if (_labelStyle == value) return;
                _labelStyle = value;
                OnLabelStyleChanged();
                NotifyOfPropertyChange(() => LabelStyle);
            }
        }
        public int LabelDpiSelected
        {
            get { return _labelDpiSelected; }
            set
            {
                if (_labelDpiSelected == value) return;
                _labelDpiSelected = value;
                NotifyOfPropertyChange(() => LabelDpiSelected);
            }
        }
        public int MPrinterDpi
        {
            get { return _mPrinterDpi; }
            set
            {
                if (_mPrinterDpi == value) return;
                _mPrinterDpi = value;
                NotifyOfPropertyChange(() => MPrinterDpi);
            }
        }
        public string MPrinterName
        {
            get { return _mPrinterName; }
            set
            {
                // Ordinal comparison also treats two nulls as equal, so setting null over null
                // raises no notification.
                if (string.Equals(_mPrinterName, value, StringComparison.Ordinal)) return;
                _mPrinterName = value;
                NotifyOfPropertyChange(() => MPrinterName);
            }
        }
        /// <summary>
        /// ConfigPrinter refills this list with the current printer's paper sizes in their own
        /// order, then adds the self-defined entry and the label entry. An index below the
        /// printer's PaperSizes count therefore maps straight onto PaperSizes.
        /// </summary>
        private BindableCollection<string> _ListPaperName = new BindableCollection<string>();//纸张名称列表
        /// <summary>
        /// Filled by LoadPrinters; InPrinterList matches printer names against this list.
        /// </summary>
        private BindableCollection<PelriRio.Bean.BeanPrinter> _MListPrinter = new BindableCollection<PelriRio.Bean.BeanPrinter>();//打印机列表

        public void OnLabelStyleChanged()
        {

        }

        public WelviVia.Page.Main.MainViewModel MainView
        {
            get { return _mainView; }
            set
            {
                if (Equals(_mainView, value)) return;
                _mainView = value;
                NotifyOfPropertyChange(() => MainView);
            }
        }
        private NewLabelView _sView;
        private NewLabelView SView
        {
            get { return _sView; }
            set
            {
                if (Equals(_sView, value)) return;
                _sView = value;
                NotifyOfPropertyChange(() => SView);
            }
        }

        private WelviVia.Page.Main.MainViewModel _mainView;


        /// <summary>
        /// Null in create mode. In edit mode this same object is changed in place: ConfigPrinter
        /// switches its printer as soon as the printer selection changes, and SaveSettings writes
        /// the form values into it.
        /// </summary>
        private readonly PelriRio.core.LabelModel MyLabel;//输入参数，修改还原
        /// <summary>
        /// Set true only while Load fills the view's fields, and cleared before the style layout
        /// and the timer are set up.
        /// </summary>
        private bool bOnLoad;
        private readonly bool isNewer;//是否新建模板
        /// <summary>
        /// Runs once: its tick handler stops it first.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _dispatcherTimer;//窗体加载使用的计时器
        /// <summary>
        /// Created in Load and replaced on every printer change. Its PrinterSettings supplies the
        /// paper sizes and the fallback printer name.
        /// </summary>
        private System.Drawing.Printing.PrintDocument MPrintDocument;
        /// <summary>
        /// A null label means a new template. Otherwise the given label is kept and later edited in
        /// place.
        /// </summary>
        public NewLabelViewModel(WelviVia.Page.Main.MainViewModel mainView, PelriRio.core.LabelModel label = null)
        {
            PelriRio.Utils.Clog.V("新建标签模板");
            MainView = mainView;
            if (label != null)
            {
                MyLabel = label;
                isNewer = false;
            }
            else
            {
                MyLabel = null;
                isNewer = true;
            }
        }
        /// <summary>
        /// Must run after the view is attached, because SView comes from casting View; if View is
        /// not a NewLabelView, SView is null and the next line throws. In create mode MPrinterName
        /// stays "", so the timer's DoSetPrinter falls back to the print document's printer.
        /// </summary>
        public void Load()
        {
            bOnLoad = true;
            SView = View as NewLabelView;
            SView.PanelAdvance.Visibility = Visibility.Collapsed;
            SView.PathClose.Data = Geometry.Parse(WelviVia.gl.BRAVATIXConfig.shapeOpen);
            MPrintDocument = new System.Drawing.Printing.PrintDocument();
            LoadPrinters();
            this.MPrinterName = "";
            if (!isNewer)
            {
                SView.LoadProperty(MyLabel);
                // MPrinterDpi holds the index that FromDpiToIdx gives for the label's PageDpi, not
                // the DPI value itself.
                this.MPrinterDpi = PelriRio.Utils.UnitConvert.FromDpiToIdx(MyLabel.PageDpi.ToString());
                this.MPrinterName = MyLabel.printerInfo.PrinterName;
                SView.BtnConfirm.Content = WelviVia.gl.LangUse.Get("T_SaveReturn");
            }
            else
            {
                SView.NewProperty();
            }
            bOnLoad = false;
            ChangeLabelStyleLayout();
            PelriRio.Utils.Clog.V("已经装载成功");


            // Printer selection and the preview redraw are put off for one second so that Load
            // finishes first.
            _dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
            _dispatcherTimer.Tick += DispatcherTimer_Tick;
            _dispatcherTimer.Interval = TimeSpan.FromSeconds(1);
            _dispatcherTimer.Start();
        }
        /// <summary>
        /// 当窗体装载完成以后，
        /// 选择打印机
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Stopping before the work keeps later ticks from selecting the printer again.
            _dispatcherTimer.Stop();
            BRAVATIXClock myClock = new BRAVATIXClock();
            PelriRio.Utils.Clog.V("完成新建初始化，去选择当前打印机");
            // T0, T1 and T2 are successive Step readings from the clock and are only written to
            // the log.
            long T0 = myClock.Step();
            DoSetPrinter(MPrinterName);
            long T1 = myClock.Step();
            PelriRio.Utils.Clog.V("完成打印机选择");
            RedrawPaperPreviewImage();
            long T2 = myClock.Step();
            PelriRio.Utils.Clog.V("新建标签:初始=" + T0+",选打印机="+T1+",其他="+T2);
        }
        /// <summary>
        /// 高级设置
        /// </summary>
        public void OnExpandAdvance(object sender, MouseButtonEventArgs e)
        {
            // Toggles the advanced panel and swaps the arrow geometry between the open and close
            // shapes, so the icon matches the panel state.
            if (SView.PanelAdvance.Visibility == Visibility.Collapsed)
            {
                SView.PanelAdvance.Visibility = Visibility.Visible;
                SView.PathClose.Data = Geometry.Parse(WelviVia.gl.BRAVATIXConfig.shapeClose);
            }
            else
            {
                SView.PanelAdvance.Visibility = Visibility.Collapsed;
                SView.PathClose.Data = Geometry.Parse(WelviVia.gl.BRAVATIXConfig.shapeOpen);
            }
        }
        public void Close(object sender, MouseButtonEventArgs e)
        {
            this.RequestClose(null);
        }
        //取消按钮
        public void OnBtnCancel(object sender, RoutedEventArgs e)
        {
            this.RequestClose(null);
        }
        /// <summary>
        /// For a new template the filled LabelModel is handed to a fresh LabelEditViewModel, which
        /// is activated in the main view. For an edit, MyLabel itself is overwritten. Setting
        /// DialogResult closes the view when it was shown as a dialog.
        /// </summary>
        public void OnBtnConfirm(object sender, RoutedEventArgs e)
        {

            if (isNewer)
            {
                PelriRio.core.LabelModel tmpLabel = SaveSettings(null);

                WelviVia.Page.P_LabelEdit.LabelEditViewModel aNewee = new WelviVia.Page.P_LabelEdit.LabelEditViewModel();
                aNewee.Init(tmpLabel, Page.P_LabelEdit.LABELFROM.LOCAL_FILE,"","",true);
                MainView.ActivateItem(aNewee);

            }
            else
            {
                SaveSettings(MyLabel);
            }
            this.SView.DialogResult = true;
        }

        /// <summary>
        /// originLabel为null表示新建，否者表示修改
        /// </summary>
        /// <param name="originlabel"></param>
        /// <returns></returns>
        private PelriRio.core.LabelModel SaveSettings(PelriRio.core.LabelModel originlabel)
        {
            SView.CalcPaperSize();//自动计算纸张尺寸

            double tmp_LBl_Width = SView.LabelWidth.Value;
            double tmp_LBl_Height = SView.LabelHeight.Value;
            string tmp_LBL_Name = SView.VLabelName.Text.Trim();
            // Example: a name box holding "   " trims to "", so GenUnamedLabelName supplies the
            // name.
            tmp_LBL_Name = (tmp_LBL_Name.Length == 0) ? WelviVia.gl.LabelFile.GenUnamedLabelName() : tmp_LBL_Name;

            PelriRio.core.LabelModel aLL;
            //将界面上的数值赋值给打印模板，
            if (originlabel != null)
            {
                aLL = originlabel;
                aLL.LabelName = tmp_LBL_Name;
                aLL.Width = (float)tmp_LBl_Width;
                aLL.Height = (float)tmp_LBl_Height;
            }
            else
            {
                string aName = tmp_LBL_Name;
                aLL = new LabelModel(aName, (float)(tmp_LBl_Width), (float)(tmp_LBl_Height))
                {
                    CreateTime = PelriRio.Utils.BRAVATIXTime.GetLongTimeStr(),
                    ModelId = PelriRio.Utils.BRAVATIXString.GenUID(),
                };
            }
            aLL.UpdateTime = PelriRio.Utils.BRAVATIXTime.GetLongTimeStr();
            aLL.Description = SView.LabelDescription.Text;
            aLL.LabelAuthor = SView.LabelAuthor.Text.Trim();

            // Tail length, ring depth and corner radius are saved whatever the style is, even when
            // the view hides their panels.
            float tailLen = (float)(SView.LabelTailLen.Value);
            float ringDepth = (float)(SView.LabelRingDepth.Value);
            float roundCorner = (float)(SView.LabelRoundCorner.Value);

            // The style index is the same one ChangeLabelStyleLayout switches on: 0, 1 or 2.
            aLL.Style = SView.LabelStyle.SelectedIndex;
            aLL.TailPos = SView.LabelTailPos.SelectedIndex;
            aLL.TailLength = tailLen;
            aLL.RingDepth = ringDepth;
            aLL.RoundRadius = roundCorner;

            float atmp_paperWitdth = (float)(SView.PaperWidth.Value);
            float atmp_paperHeight = (float)(SView.PaperHeight.Value);
            float atmp_paperMarginLeft = (float)(SView.PaperMarginLeft.Value);
            float atmp_paperMarginTop = (float)(SView.PaperMarginTop.Value);
            float atmp_paperMarginRight = (float)(SView.PaperMarginRight.Value);
            float atmp_paperMarginBottom = (float)(SView.PaperMarginBottom.Value);
            float atmp_paperRowSpac = (float)(SView.PaperRowSpace.Value); ;
            float atmp_paperColSpac = (float)(SView.PaperColSpace.Value);
            // Casting the numeric boxes to int drops the fraction; for example, 2.9 rows becomes
            // 2.
            int atmp_paperRow = (int)(SView.PaperRowNum.Value);
            int atmp_papaerCol = (int)(SView.PaperColNum.Value);


            // The paper name is taken from the combo text, so it may be one of the two localized
            // entries rather than a system paper size.
            aLL.paperInfo.PaperName = SView.CboxPaperName.Text;
            aLL.paperInfo.Cols = atmp_papaerCol;
            aLL.paperInfo.Rows = atmp_paperRow;

            aLL.paperInfo.MarginLeft = atmp_paperMarginLeft;
            aLL.paperInfo.MarginTop = atmp_paperMarginTop;
            aLL.paperInfo.MarginRight = atmp_paperMarginRight;
            aLL.paperInfo.MarginBottom = atmp_paperMarginBottom;
            aLL.paperInfo.PaperHeight = atmp_paperHeight;
            aLL.paperInfo.PaperWidth = atmp_paperWitdth;
            aLL.paperInfo.ColSpace = atmp_paperColSpac;
            aLL.paperInfo.RowSpace = atmp_paperRowSpac;
            aLL.paperInfo.LabelDirection = SView.CboxPaperDirection.SelectedIndex;


            float tmp_Dpi,tmp_DIRECT;
            string tmp_PrinterName;
            //2.打印参数

            tmp_Dpi = PelriRio.Utils.UnitConvert.FromIdxToDpi(SView.CB_DPI.SelectedIndex);
            tmp_PrinterName = PrinterInfo.ToPrinterType(SView.PrinterName.Text);
            tmp_DIRECT = SView.PrintDirection.SelectedIndex;
            // The printer's type comes from its display name through ToPrinterType. The display
            // name and the print direction index are stored with it.
            aLL.AddPrinter(tmp_PrinterName, SView.PrinterName.Text, (int)tmp_DIRECT, 0.0f, 0.0f, 0);
      
            // Each of these checkboxes must hold true or false, because reading .Value from a null
            // IsChecked throws.
            aLL.RfidUse = SView.CheckRFID.IsChecked.Value;
            aLL.CpclMode = SView.CheckCPCL.IsChecked.Value ? 1 : 0;
            aLL.MirrorMode = SView.LabelMirror.SelectedIndex;
            ////////////////////////////dpi发生变化以后需要重新构造图像数据
            if (tmp_Dpi != aLL.PageDpi)
            {
                aLL.PageDpi = tmp_Dpi;
                if (!isNewer)
                {
                    aLL.RebuildBitmap();
                }
            }


            //模板间隙相关
            aLL.PaperType = SView.GapType.SelectedIndex;
            aLL.PageGap = (float)(SView.NuPaperGap.Value);
            aLL.PaperLength = (float)SView.NuPaperLen.Value;

            //高级参数
            aLL.PrintDensity = (int)SView.NuDensity.Value;//浓度
            aLL.PrintSpeed = (int)SView.NuSpeed.Value;//速度
            aLL.PrintQuality = (int)SView.NuQuality.Value;//质量

            // A changed background image always wins. When editing without a change, aLL is
            // originlabel itself, so the existing content is kept. A new label without a change
            // keeps whatever its constructor set.
            if (SView.bkgimgChanged)//如果用了修改以后的数据
            {
                aLL.BkgContent = SView.bkgimgContent;
            }
            else if (originlabel != null)    //没修改就还是原来的数据
            {
                aLL.BkgContent = originlabel.BkgContent;
            }
            aLL.IsOriginBMP = SView.CheckBkgImg.IsChecked.Value;
            return aLL;
        }



        /// <summary>
        /// 加载纸张列表
        /// </summary>
        public Stylet.BindableCollection<string> ListPaperName
        {
            get
            {
                return _ListPaperName;
            }
            set
            {
                if (Equals(_ListPaperName, value))
                {
                    return;
                }
                _ListPaperName = value;
                NotifyOfPropertyChange(() => ListPaperName);
            }
        }
        /// <summary>
        /// 根据打印机的名称，将纸张加载到界面
        /// </summary>
        /// <param name="PrintName"></param>
        private void ConfigPrinter(string PrintName)
        {

            // Only the text before the first '#' is used as the printer name; for example,
            // "Office#2" becomes "Office".
            if (PrintName.Contains("#"))
            {
                string[] tmpPii = PrintName.Split('#');
                PrintName = tmpPii[0];
            }
            // In edit mode the label switches printer right away, and the direction combo is
            // synced to that printer's normalized direction.
            if (null != MyLabel)
            {
                MyLabel.ChangePrinterByName(PrintName);
                this.SView.PrintDirection.SelectedIndex = PelriRio.Utils.UnitConvert.NormalDirection(MyLabel.printerInfo.PrintDirect);
            }

            ListPaperName.Clear();
            foreach (System.Drawing.Printing.PaperSize papsr in MPrintDocument.PrinterSettings.PaperSizes)
            {
                ListPaperName.Add(papsr.PaperName);
            }
            // The label entry is added last and the self-defined entry just before it. With N
            // system sizes, index N is self-defined and index N+1 is the label entry.
            string tmpStr = WelviVia.gl.LangUse.Get("T_LABEL");
            string tmpStr2 = WelviVia.gl.LangUse.Get("T_SelfDefine");
            ListPaperName.Add(tmpStr2);
            ListPaperName.Add(tmpStr);
        }

        /// <summary>
        /// 改变打印纸张
        /// </summary>
        public void OnChangePaperNameSelect(object sender, RoutedEventArgs e)
        {
            // An index of -1 or one past the list means nothing is selected. The change is applied
            // only when the combo text already equals the selected item, meaning the selection has
            // been committed.
            int tmp_CboxNameNo = SView.CboxPaperName.SelectedIndex;
            if (tmp_CboxNameNo < 0 || tmp_CboxNameNo > ListPaperName.Count - 1)
            {
                return;//仅点击选项时触发，点击其他地方时不触发
            }
            string tmpStr = ListPaperName[tmp_CboxNameNo];
            string tmpStr2 = SView.CboxPaperName.Text;
            if (tmpStr.Equals(tmpStr2))
            {
                DoChangePaperName(tmp_CboxNameNo);
            }
        }
        /// <summary>
        /// 纸张名称列表下拉框关闭
        /// </summary>
        public void OnPaperNameClosed(object sender, EventArgs e)
        {
            // Applies the selection when the dropdown closes, but only when a valid item is
            // selected.
            int tmp_CboxNameNo = SView.CboxPaperName.SelectedIndex;
            if (tmp_CboxNameNo < 0 || tmp_CboxNameNo > ListPaperName.Count - 1)
            {
                return;//仅点击选项时触发，点击其他地方时不触发
            }
            DoChangePaperName(tmp_CboxNameNo);
        }
        /// <summary>
        /// Example for a printer with three paper sizes: an index from 0 to 2 applies that system
        /// size to the print document, fills the size fields and locks them; index 3 (self-defined)
        /// unlocks them; index 4 (label entry) locks them so the program can set the size. The
        /// preview is redrawn in every case.
        /// </summary>
        private void DoChangePaperName(int idx)
        {
            //先判断是不是系统推荐的那个，如果是就采用系统状态
            //否者直接采用系统状态

            if (idx < MPrintDocument.PrinterSettings.PaperSizes.Count)
            {//在 默认的系统预设的纸张范围内
                if (SView.CboxPaperName.SelectedIndex != -1)//如果选中了系统纸张
                {//让它赋值给打印机相关系统变量
                    MPrintDocument.PrinterSettings.DefaultPageSettings.PaperSize = MPrintDocument.PrinterSettings.PaperSizes[SView.CboxPaperName.SelectedIndex];
                    // PaperSize reports its size in hundredths of an inch; DrvUnit2CM converts it
                    // before the value goes into the height and width fields.
                    SView.PaperHeight.Value = (double)PelriRio.Utils.UnitConvert.DrvUnit2CM(MPrintDocument.PrinterSettings.DefaultPageSettings.PaperSize.Height);
                    SView.PaperWidth.Value = (double)PelriRio.Utils.UnitConvert.DrvUnit2CM(MPrintDocument.PrinterSettings.DefaultPageSettings.PaperSize.Width);
                }
                //选中系统范围内还是自定义的，分配相应的处理
                SView.PaperHeight.IsEnabled = false;//纸张大小不让修改
                SView.PaperWidth.IsEnabled = false;
            }
            else
            {
                string tmpStr = ListPaperName[idx];
                string tmp_Name = WelviVia.gl.LangUse.Get("T_LABEL");
                string tmp_CBoxLabel_SelfDef = WelviVia.gl.LangUse.Get("T_SelfDefine");
                if (tmp_Name.Equals(tmpStr))    //选择了标签纸张
                {
                    SView.PaperHeight.IsEnabled = false;//纸张大小不让修改，由程序赋值
                    SView.PaperWidth.IsEnabled = false;//纸张大小不让修改，由程序赋值
                }
                else//选择自定义
                {
                    SView.PaperHeight.IsEnabled = true;//纸张大小可以由用户自定义
                    SView.PaperWidth.IsEnabled = true;//纸张大小可以由用户自定义
                    // When editing a label that was saved as self-defined, its stored size is
                    // restored; otherwise the fields keep their current values.
                    if (!isNewer)//不是新建，而是修改
                    {
                        if (tmp_CBoxLabel_SelfDef.Equals(MyLabel.paperInfo.PaperName))
                        {
                            SView.PaperHeight.Value = MyLabel.paperInfo.PaperHeight;
                            SView.PaperWidth.Value = MyLabel.paperInfo.PaperWidth;
                        }
                    }
                }
            }
            RedrawPaperPreviewImage();
        }
        /// <summary>
        /// 改变打印机
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnChangePrinter(object sender, RoutedEventArgs e)
        {
            // A new PrintDocument is made for each printer so that its PaperSizes belong to the
            // chosen printer. Only then does ConfigPrinter rebuild the paper list from it. Edit
            // mode then restores the saved paper name, and create mode uses the label entry.
            BRAVATIXClock myClock = new BRAVATIXClock();
            PelriRio.Utils.Clog.V("打印机切换");
            string tmp_Str = SView.PrinterName.Text;
            MPrintDocument = new System.Drawing.Printing.PrintDocument();
            MPrintDocument.PrinterSettings.DefaultPageSettings.PrinterSettings.PrinterName = tmp_Str;
            ConfigPrinter(tmp_Str);
            long T0 = myClock.Step();
            if (!isNewer)//不是新建而是修改时
            {
                if (string.IsNullOrEmpty(MyLabel.paperInfo.PaperName))
                {//原本就无纸张名称
                    SView.CboxPaperName.Text = WelviVia.gl.LangUse.Get("T_LABEL");
                }
                else
                {
                    SView.CboxPaperName.Text = MyLabel.paperInfo.PaperName;
                    // Setting Text to a name that is not in the list leaves SelectedIndex at -1,
                    // so a saved paper the new printer lacks falls back to the label entry.
                    if (SView.CboxPaperName.SelectedIndex <= -1)
                    {
                        SView.CboxPaperName.Text = WelviVia.gl.LangUse.Get("T_LABEL");
                    }
                }
            }
            else
            {
                SView.CboxPaperName.Text = WelviVia.gl.LangUse.Get("T_LABEL");
            }
            long T1 = myClock.Step();
            PelriRio.Utils.Clog.V("打印机切换完成："+"TTT=" + T0+","+T1 );
        }

        /// <summary>
        /// WPF 打印方向
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CboxPrintDirect_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            // A change of print direction only redraws the preview.
            RedrawPaperPreviewImage();
        }


        public Stylet.BindableCollection<PelriRio.Bean.BeanPrinter> MListPrinter
        {
            get
            {
                return _MListPrinter;
            }
            set
            {
                if (Equals(_MListPrinter, value))
                {
                    return;
                }
                _MListPrinter = value;
                NotifyOfPropertyChange(() => MListPrinter);
            }
        }
        /// <summary>
        /// 重新读取打印机列表
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnRefreshPrinter(object sender, RoutedEventArgs e)
        {
            // Rescans only when the global gl_useSPP flag is set; the search runs on its own
            // thread and receives the view's MHandle.
            if (WelviVia.gl.Global.gl_useSPP)
                PelriRio.Print.Channel.BRAVATIXChannelSpp.SearchSppPrinterWithThread(SView.MHandle, true);
        }
        /// <summary>
        /// Clears the list and refills it, so repeated calls never leave duplicate entries.
        /// </summary>
        public void LoadPrinters()
        {
            MListPrinter.Clear();
            foreach (PelriRio.Bean.BeanPrinter b in PelriRio.Print.PrinterHelper.GetPrinterList(false))
            {
                MListPrinter.Add(b);
            }
        }
        /// <summary>
        /// Uses an exact, case-sensitive comparison. Callers must not pass null, and DoSetPrinter
        /// checks for null before calling.
        /// </summary>
        private bool InPrinterList(string printerName)
        {
            foreach (PelriRio.Bean.BeanPrinter b in MListPrinter)
            {
                if (printerName.Equals(b.PrinterName))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// 设置当前打印机，不在打印机列表中时使用系统默认打印机
        /// </summary>
        /// <param name="printerName"></param>
        private void DoSetPrinter(string printerName)
        {
            // An empty name, or a name not in the list, shows the print document's printer
            // instead, which for a new PrintDocument is the system default printer. Example: a
            // saved printer that has since been removed is replaced by the default printer.
            if (string.IsNullOrEmpty(printerName) || !InPrinterList(printerName))
            {
                if (null != MPrintDocument)
                {
                    this.SView.PrinterName.Text = MPrintDocument.PrinterSettings.PrinterName;
                }
            }
            else
            {
                this.SView.PrinterName.Text = printerName;
            }
        }
        
        /// <summary>
        /// 更改打印机设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnBtnConfig(object sender, RoutedEventArgs e)
        {
            // Lookups are tried in this order: a USB channel with this name, then a Bluetooth
            // printer whose name matches, then the two built-in test names, and only then the
            // Windows printer settings UI. The first match opens its dialog and returns.
            if (SView.PrinterName.SelectedItem == null)
            {
                return;
            }
            string printName = SView.PrinterName.SelectedItem.ToString();
            if (string.IsNullOrEmpty(printName))
            {
                string message = WelviVia.gl.LangUse.Get("T_UnselectPrinter");
                MessageBox.Show(message + "!", message, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            var usbPrinter = PelriRio.Print.Channel.BRAVATIXChannelUsb.Get(printName);
            if (usbPrinter != null)
            {
                PelriRio.Print.WpfT20Setting appUsbPrint = new PelriRio.Print.WpfT20Setting(usbPrinter)
                {
                    Owner = this.SView,
                };
                appUsbPrint.ShowDialog();
                return;
            }
            foreach (KeyValuePair<string, PelriRio.Print.Channel.BRAVATIXChannelSpp> parSpp in PelriRio.Print.Channel.BRAVATIXChannelSpp.BluePrinterList)
            {
                if (printName.Equals(parSpp.Value.PrinterName))
                {
                    PelriRio.Print.WpfT20Setting appBluetoothPrint = new PelriRio.Print.WpfT20Setting(parSpp.Value)
                    {
                        Owner = this.SView,
                    };
                    appBluetoothPrint.ShowDialog();
                    return;
                }
            }
            //虚拟打印机
            if (printName.Equals("蓝牙测试机T10") || printName.Equals("USB测试机T20"))
            {
                PelriRio.Print.WpfT20Setting appWfTSetting = new PelriRio.Print.WpfT20Setting(new PelriRio.Print.Channel.BRAVATIXChannelUsb())
                {
                    Owner = this.SView,
                };
                appWfTSetting.ShowDialog();
                return;
            }

            //打印机驱动
            try
            {
                using (System.Diagnostics.Process exep = new System.Diagnostics.Process())
                {
                    exep.StartInfo.FileName = "RUNDLL32.EXE";
                    // Double quotes are removed from the name so it cannot break out of the quoted
                    // /n argument to PrintUIEntry.
                    exep.StartInfo.Arguments = "PRINTUI.DLL,PrintUIEntry /e /n \"" + printName.Replace("\"", "") + "\"";
                    exep.StartInfo.UseShellExecute = false;
                    exep.StartInfo.RedirectStandardInput = true;
                    exep.StartInfo.RedirectStandardError = true;
                    exep.StartInfo.CreateNoWindow = true;
                    exep.Start();
                }
            }
            catch
            {
                // Any failure to start the process ends in a short toast instead of an exception.
                PelriRio.Utils.BRAVATIXToast.Show("No Setting Can Do", 2);
            }
        }
        /// <summary>
        /// 【计算】
        /// 当参数调整完成以后，用于计算纸张大小等信息，也方便模板作者对比尺寸是否正确
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnBtnCalc(object sender, RoutedEventArgs e)
        {
            // Switches the paper entry to the label entry before calculating, so the computed size
            // stands for label paper.
            SView.CboxPaperName.Text = WelviVia.gl.LangUse.Get("T_LABEL");
            SView.CalcPaperSize();
            RedrawPaperPreviewImage();
        }
        
        public void OnBtnSingle(object sender, RoutedEventArgs e)
        {
            SView.SetSingleLabel();
        }

        public void ChangeSetting(object sender,RoutedEventArgs e)
        {
            RedrawPaperPreviewImage();
        }

        public void OnChangeLableStyle(object sender, RoutedEventArgs e)
        {
            ChangeLabelStyleLayout();
        }
        /// <summary>
        /// Index 0 hides both the tail and ring panels, 1 shows only the tail panel, and 2 shows
        /// only the ring panel. Any other index leaves visibility as it was. The preview is redrawn
        /// in every case.
        /// </summary>
        private void ChangeLabelStyleLayout()
        {
            switch (this.SView.LabelStyle.SelectedIndex)
            {
                case 0:
                    this.SView.XXTAIL.Visibility = Visibility.Collapsed;
                    this.SView.XXRING.Visibility = Visibility.Collapsed;
                    break;
                case 1:
                    this.SView.XXTAIL.Visibility = Visibility.Visible;
                    this.SView.XXRING.Visibility = Visibility.Collapsed;
                    break;
                case 2:
                    this.SView.XXTAIL.Visibility = Visibility.Collapsed;
                    this.SView.XXRING.Visibility = Visibility.Visible;
                    break;
            }
            RedrawPaperPreviewImage();
        }
    }


}
