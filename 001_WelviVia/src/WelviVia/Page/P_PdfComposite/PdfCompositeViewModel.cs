/*
 * Tiles the pages of a source PDF into a grid of rows and columns on large output pages, and can
 * crop each page first and preview it over a background PDF. Settings live in numbered sections of
 * the IMJini store. OnChangeConfigFile picks the section index, LoadCurCompositeConfig fills the
 * bound properties from that section, and OnSaveConfig writes them back to it. ShowPreview merges
 * the first page of the background and source into a temporary file and renders it into the view,
 * cropping through ShowClipView when clipping is on. OnComposePDFFile runs doCompose on a worker
 * thread, which lays out the cells, paints separators and margin bands, and reports progress
 * through the view's Dispatcher.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Stylet;
using WelviVia.Model;
using WelviVia.pdf;
using PelriRio.Utils;
using Color = System.Drawing.Color;
using Image = System.Windows.Controls.Image;
using Point = System.Windows.Point;
using Rectangle = iTextSharp.text.Rectangle;

namespace WelviVia.Page.P_PdfComposite
{
    /// <summary>
    /// Stylet screen that backs PdfCompositeView; every property raises change notification only
    /// when its value actually differs, so repeated loads of equal values cause no UI churn.
    /// </summary>
    public class PdfCompositeViewModel : Screen
    {
        /// <summary>
        /// Typed view reference, assigned only in OnViewLoaded; the preview image, colour swatch,
        /// message labels and embedded browser are all reached through it, so those paths need the
        /// view loaded first.
        /// </summary>
        private PdfCompositeView SView;

        /// <summary>
        /// Selected configuration index; LoadCurCompositeConfig maps it to a settings section name
        /// and OnChangeConfigFile stores it under CONFIGIDX in section PDFCOMP.
        /// </summary>
        private int mConfigIdx;

        private int MConfigIdx
        {
            get { return mConfigIdx; }
            set
            {
                if (mConfigIdx == value) return;
                mConfigIdx = value;
                OnPropertyChanged(nameof(MConfigIdx));
            }
        }

        /// <summary>
        /// Settings section shared by loading and saving; it is set only in LoadCurCompositeConfig,
        /// so OnSaveConfig writes into whichever section was loaded last.
        /// </summary>
        private string section;

        private string Section
        {
            get { return section; }
            set
            {
                if (string.Equals(section, value, StringComparison.Ordinal)) return;
                section = value;
                OnPropertyChanged(nameof(Section));
            }
        }

        /// <summary>
        /// Source PDF whose pages become the grid cells, in page order.
        /// </summary>
        private string mSrcPDFPath;

        public string MSrcPDFPath
        {
            get { return mSrcPDFPath; }
            set
            {
                if (string.Equals(mSrcPDFPath, value, StringComparison.Ordinal)) return;
                mSrcPDFPath = value;
                OnPropertyChanged(nameof(MSrcPDFPath));
            }
        }

        /// <summary>
        /// Width of page 1 of the source, converted by UnitConvert.PDF2CM in ShowPreview; it is
        /// reset to 0 at the start of each preview, so it stays 0 when the file cannot be read, and
        /// doCompose reuses it for the crop rectangle instead of re-measuring.
        /// </summary>
        private float mSrcPdfWidth;

        public float MSrcPdfWidth
        {
            get { return mSrcPdfWidth; }
            set
            {
                if (mSrcPdfWidth == value) return;
                mSrcPdfWidth = value;
                OnPropertyChanged(nameof(MSrcPdfWidth));
            }
        }

        private float mSrcPdfHeight;

        public float MSrcPdfHeight
        {
            get { return mSrcPdfHeight; }
            set
            {
                if (mSrcPdfHeight == value) return;
                mSrcPdfHeight = value;
                OnPropertyChanged(nameof(MSrcPdfHeight));
            }
        }

        /// <summary>
        /// Page count of the source, written only when ShowPreview opens the file and finds at
        /// least one page.
        /// </summary>
        private float mSrcPdfPageNum;

        public float MSrcPdfPageNum
        {
            get { return mSrcPdfPageNum; }
            set
            {
                if (mSrcPdfPageNum == value) return;
                mSrcPdfPageNum = value;
                OnPropertyChanged(nameof(MSrcPdfPageNum));
            }
        }

        /// <summary>
        /// When true, both preview and composition crop every page by the four clip margins below.
        /// </summary>
        private bool mUseClip;

        public bool MUseClip
        {
            get { return mUseClip; }
            set
            {
                if (mUseClip == value) return;
                mUseClip = value;
                OnPropertyChanged(nameof(MUseClip));
            }
        }

        /// <summary>
        /// Amount trimmed from the left edge; with top, right and bottom it builds the crop
        /// rectangle from (left, bottom) to (page width minus right, page height minus top).
        /// </summary>
        private float mSrcClipLeft;

        public float MSrcClipLeft
        {
            get { return mSrcClipLeft; }
            set
            {
                if (mSrcClipLeft == value) return;
                mSrcClipLeft = value;
                OnPropertyChanged(nameof(MSrcClipLeft));
            }
        }

        private float mSrcClipTop;

        public float MSrcClipTop
        {
            get { return mSrcClipTop; }
            set
            {
                if (mSrcClipTop == value) return;
                mSrcClipTop = value;
                OnPropertyChanged(nameof(MSrcClipTop));
            }
        }

        private float mSrcClipRight;

        public float MSrcClipRight
        {
            get { return mSrcClipRight; }
            set
            {
                if (mSrcClipRight == value) return;
                mSrcClipRight = value;
                OnPropertyChanged(nameof(MSrcClipRight));
            }
        }

        private float mSrcClipBottom;

        public float MSrcClipBottom
        {
            get { return mSrcClipBottom; }
            set
            {
                if (mSrcClipBottom == value) return;
                mSrcClipBottom = value;
                OnPropertyChanged(nameof(MSrcClipBottom));
            }
        }

        /// <summary>
        /// Width left after trimming, filled by OnCalcClipSize; the crop itself is built from the
        /// four margins, not from this value.
        /// </summary>
        private float mSrcClipWidth;

        public float MSrcClipWidth
        {
            get { return mSrcClipWidth; }
            set
            {
                if (mSrcClipWidth == value) return;
                mSrcClipWidth = value;
                OnPropertyChanged(nameof(MSrcClipWidth));
            }
        }

        private float mSrcClipHeight;

        public float MSrcClipHeight
        {
            get { return mSrcClipHeight; }
            set
            {
                if (mSrcClipHeight == value) return;
                mSrcClipHeight = value;
                OnPropertyChanged(nameof(MSrcClipHeight));
            }
        }

        /// <summary>
        /// Cell width shown in the form and saved as LABELWIDTH; it is set from either the full
        /// page or the clipped size, while doCompose takes the cell size from the pages it reads.
        /// </summary>
        private float mClipWidth;

        public float MClipWidth
        {
            get { return mClipWidth; }
            set
            {
                if (mClipWidth == value) return;
                mClipWidth = value;
                OnPropertyChanged(nameof(MClipWidth));
            }
        }

        private float mClipHeight;

        public float MClipHeight
        {
            get { return mClipHeight; }
            set
            {
                if (mClipHeight == value) return;
                mClipHeight = value;
                OnPropertyChanged(nameof(MClipHeight));
            }
        }


        /// <summary>
        /// Output file; when the setting is missing the default name COMPOSITE.PDF is resolved
        /// against the current working directory.
        /// </summary>
        private string mTargetPDFPath;

        public string MTargetPDFPath
        {
            get { return mTargetPDFPath; }
            set
            {
                if (string.Equals(mTargetPDFPath, value, StringComparison.Ordinal)) return;
                mTargetPDFPath = value;
                OnPropertyChanged(nameof(MTargetPDFPath));
            }
        }

        private string mBkgPath;

        public string MBkgPath
        {
            get { return mBkgPath; }
            set
            {
                if (string.Equals(mBkgPath, value, StringComparison.Ordinal)) return;
                mBkgPath = value;
                OnPropertyChanged(nameof(MBkgPath));
            }
        }

        /// <summary>
        /// Rows per output page; rows times columns is the number of source pages placed on each
        /// output page.
        /// </summary>
        private int mNumRow;

        public int MNumRow
        {
            get { return mNumRow; }
            set
            {
                if (mNumRow == value) return;
                mNumRow = value;
                OnPropertyChanged(nameof(MNumRow));
            }
        }

        private int mNumCol;

        public int MNumCol
        {
            get { return mNumCol; }
            set
            {
                if (mNumCol == value) return;
                mNumCol = value;
                OnPropertyChanged(nameof(MNumCol));
            }
        }

        /// <summary>
        /// Gap between rows in the converted layout, also used as the stroke width of the
        /// horizontal separator lines so each line fills its gap.
        /// </summary>
        private float mSeperatorHeight;

        public float MSeperatorHeight
        {
            get { return mSeperatorHeight; }
            set
            {
                if (mSeperatorHeight == value) return;
                mSeperatorHeight = value;
                OnPropertyChanged(nameof(MSeperatorHeight));
            }
        }

        /// <summary>
        /// Gap between columns, also the stroke width of the vertical separator lines.
        /// </summary>
        private float mSeperatorWidth;

        public float MSeperatorWidth
        {
            get { return mSeperatorWidth; }
            set

            {
                if (mSeperatorWidth == value) return;
                mSeperatorWidth = value;
                OnPropertyChanged(nameof(MSeperatorWidth));
            }
        }

        /// <summary>
        /// Left margin of each output page; doCompose paints it as a band in the separator colour,
        /// and the top, right and bottom margins work the same way.
        /// </summary>
        private float mMarginLeft;

        public float MMarginLeft
        {
            get { return mMarginLeft; }
            set
            {
                if (mMarginLeft == value) return;
                mMarginLeft = value;
                OnPropertyChanged(nameof(MMarginLeft));
            }
        }

        private float mMarginTop;

        public float MMarginTop
        {
            get { return mMarginTop; }
            set
            {
                if (mMarginTop == value) return;
                mMarginTop = value;
                OnPropertyChanged(nameof(MMarginTop));
            }
        }

        private float mMarginRight;

        public float MMarginRight
        {
            get { return mMarginRight; }
            set
            {
                if (mMarginRight == value) return;
                mMarginRight = value;
                OnPropertyChanged(nameof(MMarginRight));
            }
        }

        private float mMarginBottom;

        public float MMarginBottom
        {
            get { return mMarginBottom; }
            set
            {
                if (mMarginBottom == value) return;
                mMarginBottom = value;
                OnPropertyChanged(nameof(MMarginBottom));
            }
        }

        /// <summary>
        /// Separator and margin colour, persisted as one ARGB integer; doCompose strokes with only
        /// its R, G and B channels.
        /// </summary>
        private Color mSeperatorColor;

        public Color MSeperatorColor
        {
            get { return mSeperatorColor; }
            set
            {
                if (mSeperatorColor == value) return;
                mSeperatorColor = value;
                OnPropertyChanged(nameof(MSeperatorColor));
            }
        }


        /// <summary>
        /// Paper size is loaded and saved with the configuration, while doCompose derives the
        /// output page size from the grid.
        /// </summary>
        private float mPaperWidth;

        public float MPaperWidth
        {
            get { return mPaperWidth; }
            set
            {
                if (mPaperWidth == value) return;
                mPaperWidth = value;
                OnPropertyChanged(nameof(MPaperWidth));
            }
        }

        private float mPaperHeight;

        public float MPaperHeight
        {
            get { return mPaperHeight; }
            set
            {
                if (mPaperHeight == value) return;
                mPaperHeight = value;
                OnPropertyChanged(nameof(MPaperHeight));
            }
        }

        private bool mSizeByLabel;

        public bool MSizeByLabel
        {
            get { return mSizeByLabel; }
            set
            {
                if (mSizeByLabel == value) return;
                mSizeByLabel = value;
                OnPropertyChanged(nameof(MSizeByLabel));
            }
        }

        /// <summary>
        /// Background PDF drawn beneath the source in ShowPreview only; doCompose does not read it.
        /// </summary>
        private string mBkgPDFPath;

        public string MBkgPDFPath
        {
            get { return mBkgPDFPath; }
            set
            {
                if (string.Equals(mBkgPDFPath, value, StringComparison.Ordinal)) return;
                mBkgPDFPath = value;
                OnPropertyChanged(nameof(MBkgPDFPath));
            }
        }

        /// <summary>
        /// Background is used only when this is true and the file exists.
        /// </summary>
        private bool mBkgUse;

        public bool MBkgUse
        {
            get { return mBkgUse; }
            set
            {
                if (mBkgUse == value) return;
                mBkgUse = value;
                OnPropertyChanged(nameof(MBkgUse));
            }
        }

        /// <summary>
        /// Persisted with the configuration; doCompose places every source page starting from page
        /// 1.
        /// </summary>
        private int mJoinStart;

        public int MJoinStart
        {
            get { return mJoinStart; }
            set
            {
                if (mJoinStart == value) return;
                mJoinStart = value;
                OnPropertyChanged(nameof(MJoinStart));
            }
        }

        private int mJoinNum;

        public int MJoinNum
        {
            get { return mJoinNum; }
            set
            {
                if (mJoinNum == value) return;
                mJoinNum = value;
                OnPropertyChanged(nameof(MJoinNum));
            }
        }

        /// <summary>
        /// Must run before the screen is activated, because OnActivate and OnDeactivate dereference
        /// TabItemModel.
        /// </summary>
        public void Init()
        {
            TabItemModel = new TabItemModel();
            TabItemModel.Text = "PDF拼接";
        }

        /// <summary>
        /// Guards the one-time setup in OnViewLoaded; while false, OnChangeConfigFile loads a
        /// section without reading the combo box or writing CONFIGIDX back.
        /// </summary>
        private bool Loaded = false;

        /// <summary>
        /// First load only: keeps the view, restores the saved configuration index and pushes it
        /// into the combo box, then marks the screen loaded.
        /// </summary>
        protected override void OnViewLoaded()
        {
            if (!Loaded)
            {
                SView = View as PdfCompositeView;
                MConfigIdx = IMJini.GetInstance().GetInt("PDFCOMP", "CONFIGIDX", 0);
                SView.VComboBoxConfigName.SelectedIndex = MConfigIdx;
                Loaded = true;
            }
        }

        /// <summary>
        /// Asks the Stylet conductor to close this screen.
        /// </summary>
        public void Close(object sender, MouseButtonEventArgs e)
        {
            RequestClose();
        }

        private TabItemModel tabItemModel;

        public TabItemModel TabItemModel
        {
            get { return tabItemModel; }
            set
            {
                if (Equals(tabItemModel, value)) return;
                tabItemModel = value;
                OnPropertyChanged(nameof(TabItemModel));
            }
        }

        /// <summary>
        /// Mirrors activation into the tab model so the tab strip shows this tab as selected.
        /// </summary>
        protected override void OnActivate()
        {
            TabItemModel.IsSelect = true;
        }

        protected override void OnDeactivate()
        {
            TabItemModel.IsSelect = false;
        }

        /// <summary>
        /// While loaded, takes the index from the combo box and commits it immediately, then
        /// reloads every property from the matching section.
        /// </summary>
        public void OnChangeConfigFile(object sender, RoutedEventArgs e)
        {
            if (Loaded)
            {
                MConfigIdx = SView.VComboBoxConfigName.SelectedIndex;
                IMJini.GetInstance().PutInt("PDFCOMP", "CONFIGIDX", MConfigIdx).Commit();
            }

            LoadCurCompositeConfig();
        }

        /// <summary>
        /// Reads every setting with a fallback default and then re-renders the preview when the
        /// source file still exists; it writes the colour swatch through SView.
        /// </summary>
        private void LoadCurCompositeConfig()
        {
            // Index 0 uses the base section, any other index n uses the other prefix plus n, so
            // index 2 reads section PFDCOMP2.
            Section = MConfigIdx == 0 ? "PDFCOMP" : "PFDCOMP" + MConfigIdx;
            var ini = IMJini.GetInstance();
            MTargetPDFPath = ini.GetString(Section, "TARGETPATH", "COMPOSITE.PDF");
            MSrcPDFPath = ini.GetString(Section, "SRCPATH", "");
            MSrcClipLeft = ini.GetFloat(Section, "CLIPLEFT", 0);
            MSrcClipTop = ini.GetFloat(Section, "CLIPTOP", 0);
            MSrcClipRight = ini.GetFloat(Section, "CLIPRIGHT", 0);
            MSrcClipBottom = ini.GetFloat(Section, "CLIPBOTTOM", 0);
            MSrcClipWidth = ini.GetFloat(Section, "CLIPWIDTH", 100);
            MSrcClipHeight = ini.GetFloat(Section, "CLIPHEIGHT", 100);
            MUseClip = ini.GetBoolean(Section, "USECLIP", false);
            MBkgPDFPath = ini.GetString(Section, "BKGPATH", "");
            MBkgUse = ini.GetBoolean(Section, "USEBKG", false);
            MSeperatorWidth = ini.GetFloat(Section, "DWIDTH", 2);
            MSeperatorHeight = ini.GetFloat(Section, "DHEIGHT", 2);
            MNumRow = ini.GetInt(Section, "ROWNUM", 100);
            MNumCol = ini.GetInt(Section, "COLNUM", 15);
            MMarginLeft = ini.GetFloat(Section, "MLEFT", 0);
            MMarginTop = ini.GetFloat(Section, "MTOP", 0);
            MMarginRight = ini.GetFloat(Section, "MRIGHT", 0);
            MMarginBottom = ini.GetFloat(Section, "MBOTTOM", 0);
            MPaperWidth = ini.GetFloat(Section, "PAPERWIDTH", 0);
            MPaperHeight = ini.GetFloat(Section, "PAPERHEIGHT", 0);
            // The colour is stored as an ARGB integer; System.Drawing.Color and the WPF Color are
            // different types, so the swatch brush is rebuilt channel by channel.
            var argb = ini.GetInt(Section, "COLOR", 0);
            MSeperatorColor = Color.FromArgb(argb);
            SView.VColorBorder.Background = new SolidColorBrush(
                System.Windows.Media.Color.FromArgb(
                    MSeperatorColor.A, MSeperatorColor.R, MSeperatorColor.G, MSeperatorColor.B));
            MSizeByLabel = ini.GetBoolean(Section, "SIZEBYLABEL", true);

            MJoinStart = ini.GetInt(Section, "JOINSTART", 0);
            MJoinNum = ini.GetInt(Section, "JOINNUM", 0);
            // Only an existing source triggers a preview here, so a background alone is not
            // rendered on load.
            if (File.Exists(MSrcPDFPath))
            {
                ShowPreview();
            }
        }

        /// <summary>
        /// Writes all form values into the current section and commits once at the end; the
        /// configuration index itself is persisted by OnChangeConfigFile.
        /// </summary>
        public void OnSaveConfig(object sender, RoutedEventArgs e)
        {
            var ini = IMJini.GetInstance();
            ini.PutString(Section, "SRCPATH", MSrcPDFPath);
            ini.PutString(Section, "TARGETPATH", MTargetPDFPath);
            ini.PutString(Section, "BKGPATH", MBkgPDFPath);
            ini.PutBoolean(Section, "USEBKG", MBkgUse);

            ini.PutFloat(Section, "CLIPLEFT", MSrcClipLeft);
            ini.PutFloat(Section, "CLIPTOP", MSrcClipTop);
            ini.PutFloat(Section, "CLIPRIGHT", MSrcClipRight);
            ini.PutFloat(Section, "CLIPBOTTOM", MSrcClipBottom);
            ini.PutFloat(Section, "CLIPWIDTH", MSrcClipWidth);
            ini.PutFloat(Section, "CLIPHEIGHT", MSrcClipHeight);
            ini.PutBoolean(Section, "USECLIP", MUseClip);

            ini.PutFloat(Section, "LABELWIDTH", MClipWidth);
            ini.PutFloat(Section, "LABELHEIGHT", MClipHeight);
            ini.PutFloat(Section, "DWIDTH", MSeperatorWidth);
            ini.PutFloat(Section, "DHEIGHT", MSeperatorHeight);
            ini.PutInt(Section, "ROWNUM", MNumRow);
            ini.PutInt(Section, "COLNUM", MNumCol);
            ini.PutFloat(Section, "MLEFT", MMarginLeft);
            ini.PutFloat(Section, "MTOP", MMarginTop);
            ini.PutFloat(Section, "MRIGHT", MMarginRight);
            ini.PutFloat(Section, "MBOTTOM", MMarginBottom);
            ini.PutFloat(Section, "PAPERWIDTH", MPaperWidth);
            ini.PutFloat(Section, "PAPERHEIGHT", MPaperHeight);
            ini.PutBoolean(Section, "SIZEBYLABEL", MSizeByLabel);
            ini.PutInt(Section, "COLOR", MSeperatorColor.ToArgb());

            ini.PutInt(Section, "JOINSTART", MJoinStart);
            ini.PutInt(Section, "JOINNUM", MJoinNum);

            ini.Commit();
        }

        /// <summary>
        /// The WinForms ColorDialog starts at the current colour; on OK the new colour is stored
        /// and the WPF swatch rebuilt, and on cancel nothing changes.
        /// </summary>
        public void OnSelectColor(object sender, RoutedEventArgs e)
        {
            var dlg = new System.Windows.Forms.ColorDialog();
            dlg.Color = MSeperatorColor;
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                MSeperatorColor = dlg.Color;
                SView.VColorBorder.Background = new SolidColorBrush(
                    System.Windows.Media.Color.FromArgb(
                        MSeperatorColor.A, MSeperatorColor.R, MSeperatorColor.G, MSeperatorColor.B));
            }
        }

        public void OnSelectSrcPdf(object sender, RoutedEventArgs e)
        {
            DoSelectSrcPdf();
        }

        /// <summary>
        /// A new source turns clipping off and zeroes the margins before ShowPreview measures it;
        /// the cell size is copied after ShowPreview because that call sets MSrcPdfWidth and
        /// MSrcPdfHeight.
        /// </summary>
        private void DoSelectSrcPdf()
        {
            var dlg = new System.Windows.Forms.OpenFileDialog();
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var filePath = dlg.FileName;
                MSrcPDFPath = filePath;
                MUseClip = false;
                MSrcClipLeft = 0;
                MSrcClipTop = 0;
                MSrcClipRight = 0;
                MSrcClipBottom = 0;
                ShowPreview();
                MClipWidth = MSrcPdfWidth;
                MClipHeight = MSrcPdfHeight;
            }
        }

        /// <summary>
        /// Only records the chosen path; nothing is written until composition runs.
        /// </summary>
        public void OnSelectTargetPdf(object sender, RoutedEventArgs e)
        {
            var saveDlg = new System.Windows.Forms.SaveFileDialog();
            if (saveDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var filePath = saveDlg.FileName;
                MTargetPDFPath = filePath;
            }
        }

        /// <summary>
        /// Records the background and refreshes the preview; the background shows only if MBkgUse
        /// is also true.
        /// </summary>
        private void DoSelectBkg()
        {
            var dlg = new System.Windows.Forms.OpenFileDialog();
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var filePath = dlg.FileName;
                MBkgPDFPath = filePath;
                ShowPreview();
            }
        }

        public void OnGetSrcInfo(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Remaining size after trimming, e.g. width 10 with left 1 and right 2 gives 7.
        /// </summary>
        public void OnCalcClipSize(object sender, RoutedEventArgs e)
        {
            MSrcClipWidth = (MSrcPdfWidth - MSrcClipLeft) - MSrcClipRight;
            MSrcClipHeight = (MSrcPdfHeight - MSrcClipTop) - MSrcClipBottom;
        }

        /// <summary>
        /// Copies into the cell size either the full page size or the clipped size, depending on
        /// whether clipping is on.
        /// </summary>
        public void OnUseSrcInfo(object sender, RoutedEventArgs e)
        {
            if (!MUseClip)
            {
                MClipWidth = MSrcPdfWidth;
                MClipHeight = MSrcPdfHeight;
            }
            else
            {
                MClipWidth = MSrcClipWidth;
                MClipHeight = MSrcClipHeight;
            }
        }

        /// <summary>
        /// Working files resolved against the current directory; the first is overwritten by each
        /// preview, and the second holds the cropped output for both preview and composition.
        /// </summary>
        private readonly string tmpPreviewFile = "TTTTmp.PDF";
        private readonly string clipPreviewFile = "TTTClip.PDF";

        public void OnRefreshPreview(object sender, RoutedEventArgs e)
        {
            ShowPreview();
        }

        /// <summary>
        /// Opens the background and source independently and swallows read errors for each, writes
        /// page 1 of both onto one temporary page, then renders that page or its cropped copy into
        /// the preview image.
        /// </summary>
        private void ShowPreview() //刷新预览
        {
            var desFilePath = tmpPreviewFile;
            // With the background off the empty path fails File.Exists, so no background reader is
            // opened.
            var bkgPath = MBkgUse ? MBkgPDFPath : "";
            PdfReader bkgReader = null; //底板
            float bkgWidth = 0;
            float bkgHeight = 0;
            Rectangle recSrc = null;
            try
            {
                if (File.Exists(bkgPath))
                {
                    bkgReader = new PdfReader(bkgPath);
                    if (bkgReader.NumberOfPages > 0)
                    {
                        recSrc = bkgReader.GetPageSize(1);
                        bkgWidth = recSrc.Width;
                        bkgHeight = recSrc.Height;
                        Console.WriteLine("底板=" + bkgWidth + "," + bkgHeight);
                    }
                    else
                    {
                        bkgReader = null;
                    }
                }
            }
            catch
            {
            }

            PdfReader pdfItemReader = null; //源文件
            // Reset first so a missing or unreadable source leaves the size at 0 rather than the
            // previous file's size.
            MSrcPdfWidth = 0;
            MSrcPdfHeight = 0;
            try
            {
                if (File.Exists(MSrcPDFPath))
                {
                    pdfItemReader = new PdfReader(MSrcPDFPath);
                    if (pdfItemReader.NumberOfPages > 0)
                    {
                        recSrc = pdfItemReader.GetPageSize(1);
                        MSrcPdfWidth = UnitConvert.PDF2CM(recSrc.Width);
                        MSrcPdfHeight = UnitConvert.PDF2CM(recSrc.Height);
                        MSrcPdfPageNum = pdfItemReader.NumberOfPages;
                    }
                    else
                    {
                        pdfItemReader = null;
                    }
                }
            }
            catch
            {
            }

            // With nothing readable, the previous preview image stays on screen.
            if (pdfItemReader == null && bkgReader == null)
            {
                return;
            }

            // The temporary page takes the source page size, converted back to PDF units, so a
            // larger background is cut to that size.
            recSrc = new Rectangle(0, 0, UnitConvert.CM2PDF(MSrcPdfWidth), UnitConvert.CM2PDF(MSrcPdfHeight));

            Document document = null;
            FileStream output = null;
            try
            {
                document = new Document(recSrc, 0, 0, 0, 0);
                // The stream is captured in output so the closing step below can release it even
                // if importing pages throws.
                var writer = PdfWriter.GetInstance(document, output = new FileStream(tmpPreviewFile, FileMode.Create));
                document.Open();
                var over = writer.DirectContent;
                document.NewPage();

                // The background is stamped first so the source page lands on top of it at the
                // same origin.
                if (bkgReader != null && MBkgUse)
                {
                    var newPage1 = writer.GetImportedPage(bkgReader, 1);
                    over.AddTemplate(newPage1, 0, 0);
                }

                if (pdfItemReader != null)
                {
                    var newPage3 = writer.GetImportedPage(pdfItemReader, 1);
                    over.AddTemplate(newPage3, 0, 0);
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                Console.Error.WriteLine(e.StackTrace);
            }

            try
            {
                // Closing runs outside the drawing try so the file is released even when drawing
                // failed, before it is rendered.
                if (document != null) document.Close();
                output?.Close(); // iTextSharp.LGPLv2.Core 关闭文档时不关闭输出流, 这里自己关闭
            }
            catch
            {
            }

            // With clipping on, the cropped copy is rendered instead of the full temporary page.
            if (MUseClip)
            {
                ShowClipView();
            }
            else
            {
                // Renders page 1 of the temporary file to a PNG bitmap and converts it to a WPF
                // image source.
                var bitmap = PDF2Image.ConvertPDF2Image(desFilePath, 1, ImageFormat.Png, PDF2Image.Definition.Five);
                SView.VPreviewImg.Source = BRAVATIXBitmapImage.BitmapToBitmapImage(bitmap);
            }
        }

        /// <summary>
        /// Builds the crop box as lower-left and upper-right corners, e.g. page 10×15 with left 1,
        /// bottom 2, right 1, top 3 gives (1,2) to (9,12) before conversion, then crops the
        /// temporary preview, so the background is cropped too.
        /// </summary>
        private void ShowClipView()
        {
            var rect = new Rectangle(
                UnitConvert.CM2PDF(MSrcClipLeft),
                UnitConvert.CM2PDF(MSrcClipBottom),
                UnitConvert.CM2PDF(MSrcPdfWidth - MSrcClipRight),
                UnitConvert.CM2PDF(MSrcPdfHeight - MSrcClipTop));
            PdfUtils.CropDocument(tmpPreviewFile, clipPreviewFile, rect);
            var bitmap = PDF2Image.ConvertPDF2Image(clipPreviewFile, 1, ImageFormat.Png, PDF2Image.Definition.Five);
            SView.VPreviewImg.Source = BRAVATIXBitmapImage.BitmapToBitmapImage(bitmap);
        }

        /// <summary>
        /// Composition runs on its own thread so the window stays responsive; the thread is neither
        /// joined nor tracked, so a second click starts another one.
        /// </summary>
        public void OnComposePDFFile(object sender, RoutedEventArgs e)
        {
            var thread = new Thread(new ThreadStart(() => { doCompose(); }));
            thread.Start(); // 启动线程
        }

        /// <summary>
        /// Optionally crops every source page, reads cell size and count from the result, checks
        /// the output page size, then fills grid pages and writes the target; progress and errors
        /// go to the message label through ShowMsg.
        /// </summary>
        private void doCompose()
        {
            var srcFilePath = MSrcPDFPath;
            if (!File.Exists(srcFilePath))
            {
                ShowMsg("源文件不存在");
                return;
            }

            // Every page is cropped into the shared working file, which then becomes the source,
            // so cell size is the cropped size.
            if (MUseClip)
            {
                var rect = new Rectangle(
                    UnitConvert.CM2PDF(MSrcClipLeft),
                    UnitConvert.CM2PDF(MSrcClipBottom),
                    UnitConvert.CM2PDF(MSrcPdfWidth - MSrcClipRight),
                    UnitConvert.CM2PDF(MSrcPdfHeight - MSrcClipTop));
                ShowMsg("生成裁剪文件...");
                PdfUtils.CropDocumentAllPage(srcFilePath, clipPreviewFile, rect);
                srcFilePath = clipPreviewFile;
                if (!File.Exists(srcFilePath))
                {
                    ShowMsg("裁剪文件无法生成");
                    return;
                }
            }

            // Half widths are kept because a stroke is centred on its path; drawing at the middle
            // of a gap with width equal to the gap fills it exactly.
            var wDist = UnitConvert.CM2PDF(MSeperatorWidth);
            var wDist2 = wDist / 2f;
            var hDist = UnitConvert.CM2PDF(MSeperatorHeight);
            var hDist2 = hDist / 2f;
            var marginLeft = UnitConvert.CM2PDF(MMarginLeft);
            var marginTop = UnitConvert.CM2PDF(MMarginTop);
            var marginRight = UnitConvert.CM2PDF(MMarginRight);
            var marginBottom = UnitConvert.CM2PDF(MMarginBottom);
            var colCount = MNumCol;
            var rowCount = MNumRow;
            // Cells per output page, e.g. 100 rows by 15 columns gives 1500.
            var eachPageSize = colCount * rowCount;
            ShowMsg("读取中间标签PDF");
            try
            {
                var reader = new PdfReader(srcFilePath);
                var numCell = reader.NumberOfPages;
                // Cell pitch comes from page 1, so every page is placed at that size whatever its
                // own size.
                var recSrc = reader.GetPageSize(1);
                var recContent = reader.GetPageContent(1);
                float srcWidth = recSrc.Width;
                float srcHeight = recSrc.Height;
                // Ceiling division, e.g. 1501 source pages at 1500 per page gives 2 output pages.
                int numSum = (numCell + eachPageSize - 1) / eachPageSize;
                Console.WriteLine("一共有 " + numSum + " 页.");
                ShowMsg("已完成读取中间文件");
                SView.Dispatcher.Invoke(() => { SView.VtextNumLabel.Text = numCell + ""; });
                // Gaps sit only between cells, so one gap is subtracted; e.g. 15 cells of width
                // 100 with gap 5 and no margins give 105×15−5 = 1570.
                var dstWidth = (marginLeft + (srcWidth + wDist) * colCount - wDist) + marginRight;
                var dstHeight = (marginTop + (srcHeight + hDist) * rowCount - hDist) + marginBottom;
                // The limit of 14400 in each direction is checked before any output file is
                // created.
                if (dstWidth > 14400 || dstHeight > 14400)
                {
                    ShowMsg("错误：拼接页大小为(" + dstWidth + "," + dstHeight + ") 超过了最大限制(14400,14400)");
                    return;
                }

                recSrc = new Rectangle(dstWidth, dstHeight);
                var pageSize = recSrc;
                var document = new Document(pageSize, 0, 0, 0, 0);
                var output = new FileStream(MTargetPDFPath, FileMode.Create);
                var writer =
                    PdfWriter.GetInstance(document, output);
                document.Open();

                PdfImportedPage page = null;
                var cb = writer.DirectContent;
                // One output page per group of cells; the last page may be only partly filled.
                for (var j = 0; j < numSum; j++)
                {
                    document.NewPage();
                    SView.Dispatcher.Invoke(() => { SView.VtextNumPage.Text = "拼接第" + (j + 1) + "页."; });
                    for (var r = 0; r < rowCount; r++)
                    {
                        for (var c = 0; c < colCount; c++)
                        {
                            // Row-major order, e.g. page j=1, row 0, column 2 with 1500 per page
                            // gives index 1502, imported as page 1503 because iTextSharp numbers
                            // pages from 1.
                            var cellIndex = j * eachPageSize + r * colCount + c;
                            if (cellIndex < numCell)
                            {
                                page = writer.GetImportedPage(reader, cellIndex + 1);
                                if (page != null)
                                {
                                    // PDF coordinates start at the bottom left, so rows are
                                    // counted down from the top: dstBottom is really the top edge
                                    // of row r, and the page is stamped with its lower-left corner
                                    // srcHeight below it.
                                    var dstLeft = marginLeft + c * (srcWidth + wDist);
                                    var dstBottom = (dstHeight - r * (srcHeight + hDist)) - marginTop;
                                    cb.AddTemplate(page, 1, 0, 0, 1, dstLeft, dstBottom - srcHeight);
                                    // Separators are stroked in the chosen colour, and after each
                                    // cell the stroke is reset to black.
                                    cb.SetRgbColorStroke(MSeperatorColor.R, MSeperatorColor.G, MSeperatorColor.B);
                                    if (wDist > 0)
                                    {
                                        cb.SetLineWidth(wDist);
                                        if (c > 0)
                                        {
                                            // Vertical separator in the middle of the gap left of
                                            // this cell, reaching up into the row gap above
                                            // (except on the first row) so it meets the horizontal
                                            // line.
                                            cb.MoveTo(dstLeft - wDist2, r == 0 ? dstBottom : dstBottom + hDist2);
                                            cb.LineTo(dstLeft - wDist2, dstBottom - srcHeight);
                                            cb.Stroke();
                                        }
                                    }

                                    if (hDist > 0)
                                    {
                                        cb.SetLineWidth(hDist);
                                        if (r > 0)
                                        {
                                            // Horizontal separator in the middle of the gap above
                                            // the cell, extended left across the column gap for
                                            // c>0 so the crossing is filled.
                                            cb.MoveTo(c > 0 ? dstLeft - wDist : dstLeft, dstBottom + hDist2);
                                            cb.LineTo(dstLeft + srcWidth, dstBottom + hDist2);
                                            cb.Stroke();
                                        }
                                    }

                                    cb.SetColorStroke(BaseColor.Black);
                                }
                            }
                        }
                    }

                    // Each margin is painted as one stroke whose width equals the margin, centred
                    // at half the margin, so it covers the band from the page edge to the grid.
                    cb.SetRgbColorStroke(MSeperatorColor.R, MSeperatorColor.G, MSeperatorColor.B);
                    if (marginBottom > 0)
                    {
                        cb.SetLineWidth(marginBottom);
                        cb.MoveTo(0, marginBottom / 2.0f);
                        cb.LineTo(dstWidth, marginBottom / 2.0f);
                        cb.Stroke();
                    }

                    if (marginTop > 0)
                    {
                        cb.SetLineWidth(marginTop);
                        cb.MoveTo(0, dstHeight - (marginTop / 2));
                        cb.LineTo(dstWidth, dstHeight - (marginTop / 2));
                        cb.Stroke();
                    }

                    if (marginLeft > 0)
                    {
                        cb.SetLineWidth(marginLeft);
                        cb.MoveTo(marginLeft / 2, 0);
                        cb.LineTo(marginLeft / 2, dstHeight);
                        cb.Stroke();
                    }

                    if (marginRight > 0)
                    {
                        cb.SetLineWidth(marginRight);
                        cb.MoveTo(dstWidth - (marginRight / 2), 0);
                        cb.LineTo(dstWidth - (marginRight / 2), dstHeight);
                        cb.Stroke();
                    }

                    cb.SetColorStroke(BaseColor.Black);
                }

                // The document is closed on the UI thread through the Dispatcher, and the stream
                // is then closed on the worker.
                SView.Dispatcher.Invoke(() =>
                {
                    document.Close();
                });
                output.Close(); // iTextSharp.LGPLv2.Core 关闭文档时不关闭输出流, 这里自己关闭
                ShowMsg("拼接成功！");
            }
            catch (Exception exception)
            {
                ShowMsg("拼接失败" + exception.Message);
            }
        }

        /// <summary>
        /// Marshals the text onto the UI thread with Invoke, which blocks the caller until the
        /// label is updated, so it can be called from the worker thread.
        /// </summary>
        private void ShowMsg(string v)
        {
            SView.Dispatcher.Invoke(() => { SView.LabelMsg.Text = v; });
        }

        /// <summary>
        /// Hands the quoted target path to explorer, swallowing launch errors, and shows a short
        /// toast when the file is missing.
        /// </summary>
        public void OnBrowserOut(object sender, RoutedEventArgs e)
        {
            if (File.Exists(MTargetPDFPath))
            {
                try
                {
                    System.Diagnostics.Process.Start("explorer", "\"" + MTargetPDFPath + "\"");
                }
                catch
                {
                }
            }
            else
            {
                BRAVATIXToast.Show("未找到拼接文件", 2);
            }
        }

        /// <summary>
        /// Converts the target to an absolute file URI, loads it in the embedded browser and
        /// switches to the third tab; errors are swallowed.
        /// </summary>
        public void OnBrowserInner(object sender, RoutedEventArgs e)
        {
            var path = MTargetPDFPath;
            if (File.Exists(path))
            {
                path = new FileInfo(path).FullName;
                try
                {
                    var uriFile = new Uri(path, UriKind.Absolute);
                    SView.VWebBrowser.Navigate(uriFile);
                    SView.VTab.SelectedIndex = 2;
                }
                catch
                {
                }
            }
            else
            {
                BRAVATIXToast.Show("无拼接文件", 2);
            }
        }

        /// <summary>
        /// Same as OnBrowserOut, but for the source file.
        /// </summary>
        public void OnBrowserSrcFile(object sender, RoutedEventArgs e)
        {
            if (File.Exists(MSrcPDFPath))
            {
                try
                {
                    System.Diagnostics.Process.Start("explorer", "\"" + MSrcPDFPath + "\"");
                }
                catch
                {
                }
            }
            else
            {
                BRAVATIXToast.Show("无源文件", 2);
            }
        }
    }
}
