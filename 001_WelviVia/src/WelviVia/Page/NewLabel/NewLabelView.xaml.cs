/*
 * A WPF dialog that edits a label's properties. It fills its controls from a LabelModel through
 * LoadProperty, or with defaults from the ini configuration through NewProperty. It derives the
 * overall paper size from the label size and the row and column layout, pretty-prints the label's
 * XML script, and records a chosen or cleared background image in bkgimgContent and bkgimgChanged.
 * After the window handle exists, a message hook reacts to device-change messages by starting a
 * USB printer search or by having the view model reload its printers.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Xml;
using WelviVia.gl;
using WelviVia.Page.Main;
using PelriRio.core;
using PelriRio.Print.Channel;
using PelriRio.Utils;

namespace WelviVia.Page.NewLabel {
    /// <summary>
    /// Interaction logic for NewLabelView.xaml
    /// </summary>
    public partial class NewLabelView : Window {
        //设备变化时要用到的句柄
        public IntPtr MHandle;
        public MainViewModel MainViewModel { get; set; }

        // The window manager makes views without arguments.
        public NewLabelView() : this(Global.G_mainView) {
        }

        /// <summary>
        /// The hook is attached in SourceInitialized rather than here because the window has no
        /// native handle until then. Owner is set to the application's main window, so the dialog
        /// stays with it.
        /// </summary>
        public NewLabelView(MainViewModel mainViewModel) {
            InitializeComponent();
            MainViewModel = mainViewModel;
            ShowInTaskbar = false;
            Owner = Application.Current.MainWindow;

            /* 添加监听 */
            SourceInitialized += MainWindow_SourceInitialized;
        }

        //添加监听
        private void MainWindow_SourceInitialized(object sender, EventArgs e) {
            // MHandle is valid only from this point on, and it is kept so the same handle can be
            // used when devices change.
            MHandle = new WindowInteropHelper(this).Handle;
            HwndSource.FromHwnd(MHandle).AddHook(WndProc);
        }
        //处理监听消息
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) {
            // The hook always returns IntPtr.Zero and never sets handled, so every message,
            // including these three, still gets default processing.
            switch (msg) {
                case 0x0219: // WM_DEVICECHANGE 此时设备正在被移除之前或被加入之后，在此之前可以做一些例如，关闭打印机端口等操作
                        Clog.V("WM_DEVICECHANGE");
                    BRAVATIXChannelUsb.SearchUsbPrinterWithThread();
                    break;
                case 0x0801: // 在此之后，可以枚举新设备，打开端口等操作
                    Clog.V("WM_DEVICECHANGE");
                    ((NewLabelViewModel)DataContext).LoadPrinters();
                    break;
                case 0x0811: // 此时设备已经被移除，尝试更新打印机端口状态
                    ((NewLabelViewModel)DataContext).LoadPrinters();
                    break;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Copies every LabelModel field into its control, converting the print direction, DPI and
        /// paper direction to combo indexes. The paper size is recalculated only after all label
        /// and layout values are in place, because CalcPaperSize reads them back from the controls.
        /// </summary>
        internal void LoadProperty(LabelModel cLabel) {
            VLabelName.Text = cLabel.LabelName;
            LabelWidth.Value = cLabel.Width;
            LabelHeight.Value = cLabel.Height;

            LabelStyle.SelectedIndex = cLabel.Style;
            LabelTailPos.SelectedIndex = cLabel.TailPos;
            LabelTailLen.Value = cLabel.TailLength;
            LabelRingDepth.Value = cLabel.RingDepth;
            LabelRoundCorner.Value = cLabel.RoundRadius;

            // When the label has no background content, the preview is cleared so an image from a
            // previously loaded label does not remain.
            if (!BRAVATIXString.IsNullOrEmpty(cLabel.BkgContent)) {
                BkgBmp.Source = BRAVATIXBitmapImage.GetImageSouceFromContent(cLabel.BkgContent);
            } else {
                BkgBmp.Source = null;
            }
            CheckBkgImg.IsChecked = cLabel.IsOriginBMP;

            LabelAuthor.Text = cLabel.LabelAuthor;
            LabelTime.Text = cLabel.UpdateTime;
            LabelDescription.Text = cLabel.Description;
            // The script box shows the label's XML, indented only if it carries an XML
            // declaration.
            LabelScript.Text = FormatXML(cLabel.ToXml());

            //p1
            PrinterName.SelectedIndex = 0;
            PrintDirection.SelectedIndex = UnitConvert.NormalDirection(cLabel.printerInfo.PrintDirect);
            LabelMirror.SelectedIndex = cLabel.MirrorMode;
            CheckRFID.IsChecked = cLabel.RfidUse;
            CheckCPCL.IsChecked = (cLabel.CpclMode != 0);
            //DPI和缺口
            CB_DPI.SelectedIndex = UnitConvert.FromDpiToIdx(cLabel.PageDpi.ToString());
            NuDensity.Value = cLabel.PrintDensity;
            NuSpeed.Value = cLabel.PrintSpeed;
            NuQuality.Value = cLabel.PrintQuality;

            
            //纸张规格
            GapType.SelectedIndex = cLabel.PaperType;
            NuPaperGap.Value = cLabel.PageGap;
            NuPaperLen.Value = cLabel.PaperLength;
            CheckRFID.IsChecked = cLabel.RfidUse;
            CheckCPCL.IsChecked = cLabel.CpclMode != 0;

            {//布局属性
                PaperInfo paper = cLabel.paperInfo;
                PaperMarginLeft.Value = paper.MarginLeft;
                PaperMarginTop.Value = paper.MarginTop;
                PaperMarginRight.Value = paper.MarginRight;
                PaperMarginBottom.Value = paper.MarginBottom;

                PaperRowSpace.Value = paper.RowSpace;
                PaperColSpace.Value = paper.ColSpace;
                // Non-positive stored counts fall back to one, for example Rows 0 shows as 1.
                // Non-positive paper sizes fall back to 10.
                PaperRowNum.Value = paper.Rows <= 0 ? 1 : paper.Rows;
                PaperColNum.Value = paper.Cols <= 0 ? 1 : paper.Cols;
                PaperWidth.Value = paper.PaperWidth <= 0 ? 10 : paper.PaperWidth;
                PaperHeight.Value = paper.PaperHeight <= 0 ? 10 : paper.PaperHeight;

                CboxPaperName.Text = paper.PaperName;
                CboxPaperDirection.SelectedIndex = UnitConvert.NormalDirection(paper.LabelDirection);
                // For a paper named with the T_LABEL text or left empty, this overwrites the
                // PaperWidth and PaperHeight just loaded with the derived size.
                CalcPaperSize();

            }
            LabelTime.Text = cLabel.UpdateTime;
            LabelAuthor.Text = cLabel.LabelAuthor;
            // An empty stored author leaves the author box read-only.
            LabelAuthor.IsReadOnly = BRAVATIXString.IsNullOrEmpty(cLabel.LabelAuthor);
        }

        /// <summary>
        /// Makes a one-cell layout with zero margins and names the paper with the T_LABEL text, so
        /// CalcPaperSize recomputes the paper to match the label. With one row and one column the
        /// spacing terms become zero.
        /// </summary>
        public void SetSingleLabel() {
            PaperRowNum.Value = 1;
            PaperColNum.Value = 1;
            PaperMarginLeft.Value = 0;
            PaperMarginTop.Value = 0;
            PaperMarginRight.Value = 0;
            PaperMarginBottom.Value = 0;
            CboxPaperName.Text = LangUse.Get("T_LABEL");
            CalcPaperSize();
        }

        /// <summary>
        /// Acts only when the paper name is the localized T_LABEL text or empty. Otherwise it
        /// returns without changing the paper size controls or their enabled state.
        /// </summary>
        public void CalcPaperSize() {
            if (!(LangUse.Get("T_LABEL").Equals(CboxPaperName.Text)
                || "".Equals(CboxPaperName.Text))) {
                return;
            }
            PaperWidth.IsEnabled = false;
            PaperHeight.IsEnabled = false;
            float lw = (float)LabelWidth.Value;
            float lh = (float)LabelHeight.Value;
            float lt = (float)LabelTailLen.Value;
            // Style index 1 adds the tail length to the width.
            if (LabelStyle.SelectedIndex == 1) {
                lw += lt;
            }
            // Sizes are not written when the label width or height is not positive, but the size
            // boxes stay disabled.
            if (lw <= 0 || lh <= 0) return;
            // Direction indexes 1 and 3 swap the label's width and height before the layout is
            // applied.
            if (CboxPaperDirection.SelectedIndex == 1 || CboxPaperDirection.SelectedIndex == 3) { //横排才能转
                float t = lw;
                lw = lh;
                lh = t;
            }
            float mleft = (float)PaperMarginLeft.Value;
            float mtop = (float)PaperMarginTop.Value;
            float mright = (float)PaperMarginRight.Value;
            float mbottom = (float)PaperMarginBottom.Value;
            float rspace = (float)PaperRowSpace.Value;
            float cspace = (float)PaperColSpace.Value;
            int RowNum = (int)PaperRowNum.Value;
            int ColNum = (int)PaperColNum.Value;
            if (RowNum < 1) RowNum = 1;
            if (ColNum < 1) ColNum = 1;
            // Example: a 50x30 label, style 0, direction 0, all margins 2, two columns with
            // spacing 3 and three rows with spacing 1 gives w = 2+100+3+2 = 107 and h = 2+90+2+2 =
            // 96.
            float w = mleft +  lw * ColNum + (ColNum - 1) * cspace + mright;
            float h = mtop +  lh * RowNum + (RowNum - 1) * rspace + mbottom;
            PaperWidth.Value = w;
            PaperHeight.Value = h;

        }

        /// <summary>
        /// Only a string containing the "&lt;?xml version" declaration text is parsed and
        /// re-indented; any other string comes back unchanged. A declared but malformed document
        /// makes LoadXml throw XmlException.
        /// </summary>
        public static string FormatXML(string XMLstring) {
            if (!XMLstring.Contains("<?xml version"))
                return XMLstring;
            return ConvertXmlDocumentTostring(GetXmlDocument(XMLstring));
        }
        /// <summary>
        /// 格式化为字符串
        /// </summary>
        /// <param name="xmlDocument"></param>
        /// <returns></returns>
        public static string ConvertXmlDocumentTostring(System.Xml.XmlDocument xmlDocument) {
            //使用MemoryStream类存储数据
            MemoryStream stream = new MemoryStream();
            XmlTextWriter writer = new XmlTextWriter(stream, null) { Formatting = System.Xml.Formatting.Indented };
            //缩进方式
            xmlDocument.Save(writer);
            StreamReader sr = new StreamReader(stream);
            // Save leaves the stream positioned at its end, so it is rewound to the start for
            // ReadToEnd to return the written text.
            stream.Position = 0;
            string xmlString = sr.ReadToEnd();

            sr.Close();
            stream.Close();

            return xmlString;
        }
        /// <summary>
        /// 将字符串转换为xml
        /// </summary>
        /// <param name="xmlString">字符串</param>
        /// <returns></returns>
        public static XmlDocument GetXmlDocument(string xmlString) {
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(xmlString);
            return xmlDocument;
        }

        /// <summary>
        /// Label size and corner radius come from the CONFIG section of the ini file, with 50, 30
        /// and 2 as fallbacks. The author box is left editable, and the remaining fields get fixed
        /// starting values.
        /// </summary>
        public void NewProperty() {
            IMJini ini = IMJini.GetInstance();
            VLabelName.Text = LabelFile.GenUnamedLabelName();
            LabelWidth.Value = ini.GetFloat("CONFIG", "LABELWIDTH", 50);
            LabelHeight.Value =  ini.GetFloat("CONFIG", "LABELHEIGHT", 30);
            LabelRoundCorner.Value = ini.GetFloat("CONFIG", "LABELCORNER", 2);
            LabelTime.Text = BRAVATIXTime.GetLongTimeStr();
            LabelAuthor.Text = BRAVATIXApplication.GetInstance().GetUserID();
            LabelAuthor.IsReadOnly = false;

            LabelStyle.SelectedIndex = 0;
            LabelTailPos.SelectedIndex = 0;
            LabelTailLen.Value = 40;
            LabelRingDepth.Value = 20;

            //p1
            CB_DPI.SelectedIndex = 0;
            NuDensity.Value = 6;
            NuSpeed.Value = 3;
            NuQuality.Value = 1;
            GapType.SelectedIndex = 2;
            NuPaperGap.Value = 3;
            PrintDirection.SelectedIndex = 1;
            CheckRFID.IsChecked = false;
            CheckCPCL.IsChecked = false;
            LabelMirror.SelectedIndex = 0;

            {//纸张布局页面
                // This overrides the GapType index of 2 set above, so Global.DEFAULT_GAPTYPE is
                // the value that takes effect.
                GapType.SelectedIndex = Global.DEFAULT_GAPTYPE;
                CboxPaperDirection.SelectedIndex = 0;
            }

            // Focusing the field and selecting the generated name lets the user's first keystrokes
            // replace it.
            VLabelName.Focus();
            VLabelName.SelectAll();
        }
        /// <summary>
        /// 清除背景图片
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnBtnClearBkg(object sender, RoutedEventArgs e) {
            BkgBmp.Source = null;
            bkgimgContent = null;
            // A null bkgimgContent together with bkgimgChanged true marks the background as
            // removed. This is kept apart from the case where bkgimgChanged is false, which means
            // no change was made.
            bkgimgChanged = true; //这个会影响背景图的选择！！
        }

        /// <summary>
        /// Holds the value returned by SelectBitmapFile, or null after the background is cleared.
        /// It is meaningful only together with bkgimgChanged.
        /// </summary>
        public string bkgimgContent;
        public bool bkgimgChanged = false;

        /// <summary>
        /// 单击背景图片区域时触发，选择背景图片
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnBkgImg_ImageSelected(object sender, RoutedEventArgs e) {
            Bitmap bmp;
            string s = BRAVATIXBitmap.SelectBitmapFile(out bmp);
            // When the selection returns null, the previous content and preview are kept, yet
            // bkgimgChanged is still set below.
            if(s!=null) {
                bkgimgContent = s;
                BkgBmp.Source= BRAVATIXBitmapImage.BitmapToBitmapImage(bmp);
                if (bmp != null) bmp.Dispose();
            }
            bkgimgChanged = true; //这个会影响背景图的选择！！
        }
    }
}
