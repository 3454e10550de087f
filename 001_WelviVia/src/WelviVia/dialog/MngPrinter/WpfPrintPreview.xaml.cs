/*
 * A test-print window that applies a paper size and margins, given in centimetres, to one shared
 * PrintDocument and prints a chosen image, or a test pattern, for a set number of pages. On load
 * it reads its settings from the PRINTMNG section of the ini store and fills the printer list;
 * OnSaveConfig writes the same keys back. bOnLoad makes the selection handlers ignore changes made
 * while loading. Printing runs on a background thread. The printing flag, set and cleared through
 * Interlocked, blocks a second job and freezes the page settings until the job ends. PrintPage
 * draws one page per call and counts mPagesLeft down to zero.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using PelriRio.Bean;
using PelriRio.Print;
using PelriRio.Utils;
using Thread = System.Threading.Thread;

namespace WelviVia.dialog.MngPrinter
{
    /// <summary>
    /// WpfPrintPreview.xaml 的交互逻辑
    /// </summary>
    public partial class WpfPrintPreview : Window
    {
        public string MSrcPath { get; set; }
        public int MPageNum { get; set; }
        public int MDpi { get; set; }
        public float MZoom { get; set; }
        public float MWidth { get; set; }
        public float MHeight { get; set; }
        public float MMarginLeft { get; set; }
        public float MMarginTop { get; set; }
        public float MMarginRight { get; set; }
        public float MMarginBottom { get; set; }
        /// <summary>
        /// Filled by DrawPrinterList from PrinterHelper each time the window loads.
        /// </summary>
        private Stylet.BindableCollection<BeanPrinter> MPrinterList { get; set; } = new Stylet.BindableCollection<BeanPrinter>();

        /// <summary>
        /// One document is reused for every job. Its page and end handlers are attached once in the
        /// constructor, so later jobs only change its settings.
        /// </summary>
        private System.Drawing.Printing.PrintDocument printDocument1 = new System.Drawing.Printing.PrintDocument();
        /// <summary>
        /// True only while Window_Loaded runs, so setting controls from code does not trigger the
        /// selection handlers' work.
        /// </summary>
        bool bOnLoad = false;
        /// <summary>
        /// Created in Window_Loaded and read by PrintPage, which logs timing through it.
        /// </summary>
        private BRAVATIXClock clock;
        /// <summary>
        /// 0 means idle and 1 means a job is running. The print thread clears it, so it is always
        /// read or changed through Volatile or Interlocked.
        /// </summary>
        private int printing = 0;
        /// <summary>
        /// Counts down from MPageNum during a job, and each page prints the current value as its
        /// label. With MPageNum 3, the labels come out 3, 2, 1.
        /// </summary>
        private int mPagesLeft;

        public WpfPrintPreview()
        {
            InitializeComponent();
            printDocument1.PrintPage += PrintDocument1_PrintPage;
            printDocument1.EndPrint += printDocument1_EndPrint;
        }

        #region
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            bOnLoad = true;
            clock = new BRAVATIXClock();
            var ini = IMJini.GetInstance();
            // Width and height default to 100 and the margins to 0 when a key is missing. All of
            // these are centimetre values that DoApplyParams converts.
            MWidth = (float)ini.GetFloat("PRINTMNG", "WIDTH", 100);
            MHeight = (float)ini.GetFloat("PRINTMNG", "HEIGHT", 100);
            MMarginLeft = (float)ini.GetFloat("PRINTMNG", "LEFT", 0);
            MMarginTop = (float)ini.GetFloat("PRINTMNG", "TOP", 0);
            MMarginRight = (float)ini.GetFloat("PRINTMNG", "RIGHT", 0);
            MMarginBottom = (float)ini.GetFloat("PRINTMNG", "BOTTOM", 0);
            MPageNum = ini.GetInt("PRINTMNG", "PAGENUM", 10);
            MSrcPath = ini.GetString("PRINTMNG", "PATH", "");
            MDpi = ini.GetInt("PRINTMNG", "DPI", 203);
            MZoom = (float)ini.GetFloat("PRINTMNG", "ZOOM", 1.0f);
            // Applies the loaded values to printDocument1 before any print can start, so the first
            // job uses the stored paper size.
            DoApplyParams();
            DrawPrinterList();
            bOnLoad = false;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
        }

        private void DrawPrinterList()
        {
            MPrinterList.Clear();
            var list = PelriRio.Print.PrinterHelper.GetPrinterList();
            foreach (BeanPrinter bean in list)
            {
                MPrinterList.Add(bean);
            }

            // A fresh local PrintDocument, shadowing the field, starts with the system default
            // printer's name, which is used to pick the matching list entry.
            var printDocument1 = new PrintDocument();
            string defaultPrinterPath = printDocument1.PrinterSettings.PrinterName;
            int nPos = -1;
            for (int i = 0; i < MPrinterList.Count; i++)
            {
                // Keeps the last match. If no entry matches, the selection is left as it was.
                if (MPrinterList[i].PrinterName.Equals(defaultPrinterPath))
                {
                    nPos = i;
                }
            }
            if (nPos >= 0)
            {
                // bOnLoad is still true here, so Printer_SelectedIndexChanged ignores any change
                // this causes.
                this.VPrinter.SelectedIndex = nPos;
            }
        }

        private void Printer_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (bOnLoad)
            {
                return;
            }
            var bean = (PelriRio.Bean.BeanPrinter)this.VPrinter.SelectedItem;
            if (bean == null)
            {
                return;
            }
            // Only USB entries change the target printer. The listed WIFI types do nothing, and
            // any type not listed falls through with no effect.
            switch (bean.ChannelType)
            {
                case PrintChannelType.USB:
                    //USB模式选择时，切换为该打印机；使用网络打印机，
                    printDocument1.DefaultPageSettings.PrinterSettings.PrinterName = bean.PrinterName;
                    break;
                case PrintChannelType.CPCL_WIFI:
                case PrintChannelType.LINETSC_WIFI:
                case PrintChannelType.TSPL_WIFI:
                case PrintChannelType.TSPL32_WIFI:
                case PrintChannelType.ZPL_WIFI:
                case PrintChannelType.ZPL_300DPI_WIFI:
                case PrintChannelType.T20_WIFI:
                    break;
            }
        }

        private void BtnSelBmp_Click(object sender, EventArgs e)
        {
            //打开文件窗口
            var dlg = new Microsoft.Win32.OpenFileDialog();
            // Only a confirmed dialog (true) changes the image path; a cancelled dialog leaves the
            // current path.
            bool? bRet = dlg.ShowDialog();
            if (bRet.Value)
            {
                MSrcPath = dlg.FileName;
                ApplyPreview();
            }
        }
        private void BtnApply_Click(object sender, EventArgs e)
        {
            ApplyPreview();
        }

        void ApplyPreview()
        {
            DoApplyParams();
        }


        void DoApplyParams()
        {
            // While a job is running the settings are left alone, so the pages in progress keep
            // one paper size and one set of margins.
            if (Volatile.Read(ref printing) != 0)
            {
                return;
            }
            // PaperSize and Margins take hundredths of an inch, so each centimetre value goes
            // through UnitConvert.CMToDrvUnit.
            var paperSize = new PaperSize("Custom", PelriRio.Utils.UnitConvert.CMToDrvUnit((decimal)MWidth), PelriRio.Utils.UnitConvert.CMToDrvUnit((decimal)MHeight));
            printDocument1.DefaultPageSettings.PaperSize = paperSize;
            Margins margins = new Margins()
            {
                Left = PelriRio.Utils.UnitConvert.CMToDrvUnit((decimal)MMarginLeft),
                Top = PelriRio.Utils.UnitConvert.CMToDrvUnit((decimal)MMarginTop),
                Right = PelriRio.Utils.UnitConvert.CMToDrvUnit((decimal)MMarginRight),
                Bottom = PelriRio.Utils.UnitConvert.CMToDrvUnit((decimal)MMarginBottom),
            };
            // Puts the drawing origin at the top-left margin corner, so PrintPage's drawing at 0,0
            // lands inside the margins.
            printDocument1.OriginAtMargins = true;
            printDocument1.DefaultPageSettings.Margins = margins;
        }

        private void BtnPrint_Click(object sender, EventArgs e)
        {
            // Applied before claiming the flag, so a print always uses the latest values unless a
            // job is already running.
            DoApplyParams();
            // Atomically changes printing from 0 to 1. If another job already holds it, this click
            // is dropped.
            if (Interlocked.CompareExchange(ref printing, 1, 0) != 0)
            {
                return;
            }
            // The printer name is read from the combo box here, on the UI thread, and captured for
            // the worker thread. This overrides whatever the selection handler set.
            string printerName = VPrinter.Text;
            // Reset before the thread starts, so the first PrintPage sees the full page count.
            mPagesLeft = MPageNum;
            Thread printThread = new Thread(() =>
            {
                try
                {
                    printDocument1.DefaultPageSettings.PrinterSettings.PrinterName = printerName;
                    printDocument1.Print();
                }
                finally
                {
                    // Clearing the flag in finally releases the lock even if Print throws.
                    Interlocked.Exchange(ref printing, 0);
                }
            });
            printThread.Start();
        }

        private void PrintDocument1_PrintPage(object sender, PrintPageEventArgs e)
        {
            // Step is read before Restart, and again after drawing; both values appear in the log
            // line below.
            long t0 = clock.Step();
            clock.Restart();
            Clog.V("AAA:" + mPagesLeft.ToString());
            // Pixel units make the coordinates below device pixels.
            e.Graphics.PageUnit = GraphicsUnit.Pixel;
            if (!BRAVATIXString.IsNullOrEmpty(MSrcPath) && File.Exists(MSrcPath))
            {
                // The using block disposes the image after each page, so the file is not held open
                // between pages.
                using (var image = (System.Drawing.Bitmap)System.Drawing.Image.FromFile(MSrcPath))
                {
                    // DrawImage(image, 0, 0) sizes by the image's resolution. At 203 dpi, a
                    // 406-pixel-wide image is drawn two inches wide whatever the printer's own
                    // resolution.
                    image.SetResolution(MDpi, MDpi);
                    e.Graphics.Clear(System.Drawing.Color.White);
                    e.Graphics.DrawImage(image, 0, 0);
                }
                using (SolidBrush brush = new SolidBrush(Color.FromArgb(255, 0, 0, 0)))
                using (Pen pen = new Pen(brush, 2))
                using (System.Drawing.Font font = new System.Drawing.Font("黑体", 20))
                {
                    e.Graphics.DrawString("第" + mPagesLeft.ToString() + "页", font, brush, new PointF(100, 100));
                }
            }
            else
            {
                using (SolidBrush brush = new SolidBrush(Color.FromArgb(255, 0, 0, 0)))
                using (Pen pen = new Pen(brush, 2))
                using (System.Drawing.Font font = new System.Drawing.Font("黑体", 20))
                {
                    // When there is no readable image, a filled square and an outlined rectangle
                    // are drawn as a test pattern.
                    e.Graphics.FillRectangle(brush, new Rectangle(0, 0, 100, 100));
                    e.Graphics.DrawRectangle(pen, new Rectangle(1, 1, 800, 600));
                    e.Graphics.DrawString("第" + mPagesLeft.ToString() + "页", font, brush, new PointF(100, 100));
                }
            }
            long t1 = clock.Step();
            Clog.V("打印: 启动：" + t0.ToString() + ",打印：" + t1.ToString());
            // Decrements before testing. With MPageNum 2, the first page leaves 1 and asks for
            // more, and the second leaves 0 and stops. A page count of 0 or less still prints
            // exactly one page.
            e.HasMorePages = (--mPagesLeft) > 0;
        }

        private void printDocument1_EndPrint(object sender, PrintEventArgs e)
        {
            Clog.V("END" + e.ToString());
        }

        #endregion
        private void cmbDPI_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (bOnLoad)
            {
                return;
            }
            // Index 0 gives 203 dpi, index 1 gives 300, and any other index gives 600. An index of
            // -1, meaning no selection, is ignored.
            int idx = this.VDpi.SelectedIndex;
            if (idx >= 0)
            {
                switch (idx)
                {
                    case 0:
                        this.MDpi = 203;
                        break;
                    case 1:
                        this.MDpi = 300;
                        break;
                    default:
                        this.MDpi = 600;
                        break;
                }
                this.ApplyPreview();
            }
        }
        private void BtnZoomIn_Click(object sender, EventArgs e)
        {
        }
        private void BtnZoomOut_Click(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Writes the same PRINTMNG keys that Window_Loaded reads; nothing is stored until Commit
        /// runs.
        /// </summary>
        private void OnSaveConfig(object sender, RoutedEventArgs e)
        {
            var ini = IMJini.GetInstance();
            ini.PutFloat("PRINTMNG", "WIDTH", MWidth);
            ini.PutFloat("PRINTMNG", "HEIGHT", MHeight);
            ini.PutFloat("PRINTMNG", "LEFT", MMarginLeft);
            ini.PutFloat("PRINTMNG", "TOP", MMarginTop);
            ini.PutFloat("PRINTMNG", "RIGHT", MMarginRight);
            ini.PutFloat("PRINTMNG", "BOTTOM", MMarginBottom);
            ini.PutInt("PRINTMNG", "PAGENUM", MPageNum);
            ini.PutString("PRINTMNG", "PATH", MSrcPath);
            ini.PutInt("PRINTMNG", "DPI", MDpi);
            ini.PutFloat("PRINTMNG", "ZOOM", MZoom);
            ini.Commit();
        }

        private void OnApplyConfig(object sender, RoutedEventArgs e)
        {
        }
    }
}
