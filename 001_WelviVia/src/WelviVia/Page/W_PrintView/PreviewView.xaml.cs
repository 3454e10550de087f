/*
 * WPF window that shows the print preview of a label task and lets the user page through records,
 * zoom and choose to print. After the window handle exists, a hook routes PreviewPage's completion
 * message to DoShowPage. Window_Load works out the paging and whether the label exceeds the paper,
 * then DrawCurPage starts a background build. When message 2069 arrives, the shared bitmap is
 * converted into the image control at the current zoom. Navigation buttons change the page number
 * and rebuild; zoom buttons only rescale the existing bitmap. toPrint tells the caller whether the
 * user closed the window with Print.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using PelriRio.core;
using PelriRio.Print;
using PelriRio.Utils;

namespace WelviVia.Page.W_PrintView
{
    public partial class PreviewView : Window
    {
        /// <summary>
        /// The constructor builds a task from the label and data when none is passed in.
        /// </summary>
        private readonly BRAVATIXPrintTask m_KPTask;
        private readonly LabelModel m_OriginalLabel;
        private readonly System.Data.DataTable m_OriginalData;
        private float previewScale = 1f;
        public bool toPrint = false;
        private bool beFirstShow = true;
        public nint MHandle;
        /// <summary>
        /// m_curPageNo is one-based; m_curRecordNo is a zero-based record index.
        /// </summary>
        private int m_curPageNo = 0, m_curRecordNo;
        private int m_pageSize;//每页多少个编码record
        private int m_pageNum;//共多少页
        private bool m_chkGray;
        /// <summary>
        /// Stays 0 when the label fits the paper; DrawCurPage takes the large path only when this
        /// is above 1.
        /// </summary>
        private int m_numSubpageNum = 0;
        private int m_curSubpage = 0;
        public PreviewView(LabelModel previewLabel, System.Data.DataTable previewData, int didx,BRAVATIXPrintTask KMP)
        {
            this.InitializeComponent();//初始化窗体
            m_OriginalLabel = previewLabel;
            m_OriginalData = previewData;
            m_curRecordNo = didx;
            if (KMP == null)
            {
                m_KPTask = new BRAVATIXPrintTask(m_OriginalLabel, m_OriginalData, null);
            }
            else
            {
                m_KPTask = KMP;//直接使用主程序传来的任务
            }
            // The window handle exists only from SourceInitialized on, so the hook is added there
            // and MHandle stays 0 until then.
            this.SourceInitialized += PrintView_SourceInitialized;
        }

        private void Window_Load(object sender, EventArgs e)
        {
            MCheckGray.IsChecked = m_chkGray = IMJini.GetInstance().GetBoolean("PRINT", "CHECKGRAY", false);
            if (m_KPTask.m_label.HasDataSet())
            {
                MTSDataset.Text = "数据库共" + m_KPTask.RecordRangeNum.ToString() + "条记录";
                MBtnFirst.IsEnabled = true;
                MBtnLast.IsEnabled = true;
                MBtnPrev.IsEnabled = true;
                MBtnNext.IsEnabled = true;

                int num = m_KPTask.RecordRangeNum;
                m_pageSize = m_KPTask.m_label.paperInfo.Rows * m_KPTask.m_label.paperInfo.Cols;
                // Ceiling division: 25 records at 2 × 3 = 6 per page give 4 r 1, so 5 pages.
                m_pageNum = (num % m_pageSize == 0) ? (num / m_pageSize) : (num / m_pageSize + 1);
            }
            else
            {
                MTSDataset.Text = "未使用数据库";
            }
            MSubPagePanel.Visibility = Visibility.Hidden;
            // A label wider or taller than the paper switches to sub-page mode.
            if (m_KPTask.m_label.Width > m_KPTask.m_label.paperInfo.PaperWidth
                || m_KPTask.m_label.Height > m_KPTask.m_label.paperInfo.PaperHeight)
            {
                Clog.V("超过标签页");
                m_numSubpageNum = PreviewPage.calcLargePage(m_KPTask);
                m_curSubpage = 0;
                // With m_curRecordNo 13 and 6 per page this gives 13/6 + 1 = 3. m_pageSize is 0
                // without a dataset, and then the page is 1.
                m_curPageNo = m_pageSize > 0 ? m_curRecordNo / m_pageSize + 1 : 1;
                MSubPagePanel.Visibility = Visibility.Visible;
            }else
            //计算页码跟记录直接的关系
            {
                m_curPageNo = m_pageSize > 0 ? m_curRecordNo / m_pageSize + 1 : 1;

                MTSNotes.Text = m_KPTask.m_label.LabelName + " " + m_KPTask.m_label.Width.ToString() + " * " + m_KPTask.m_label.Height.ToString() + " 毫米";
                MTSPageNo.Text = "第" + m_curPageNo.ToString() + "/" + m_pageNum.ToString() + "页";
                MTSPrinter.Text = m_KPTask.m_label.printerInfo.PrinterName;
            }
            DrawCurPage();
        }
        private void DrawCurPage()
        {
            // The print DPI is set globally before the build, because PreviewPage's mm-to-pixel
            // conversions read it.
            UnitConvert.SetCurPrintDPI(m_KPTask.m_label.PageDpi);
            // If a build is still running, the call returns false and nothing is rendered for this
            // request.
            if (m_numSubpageNum > 1)
            {
                PreviewPage.BuildPreviewPage_Large(
                MHandle,
                    m_KPTask,
                    m_curPageNo, m_curSubpage,
                    true
                    );
            }else
            {
                PreviewPage.BuildPreviewPage(
                MHandle,
                    m_KPTask,
                    m_curPageNo,
                    true, m_chkGray
                    );
            }
            MPageNo.Text = m_curPageNo.ToString() + "/" + m_KPTask.RealPageTotal.ToString();
        }

        private void PrintView_SourceInitialized(object sender, EventArgs e)
        {
            nint handle = new WindowInteropHelper(this).Handle;
            MHandle = handle;
            HwndSource src = HwndSource.FromHwnd(handle);
            src.AddHook(new HwndSourceHook(WndProc));
        }

        /// <summary>
        /// Runs on the UI thread, so DoShowPage can touch controls; handled is left false so
        /// default processing continues.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg) 
            {
                case 2069://页面生成完成
                    OnReceive_BuildPage();
                    break;
                case 2070://生成出错，停止
                    break;
            }
            return IntPtr.Zero;
        }

        private void OnReceive_BuildPage()//接受完整图层消息后在主程序显示图片。
        {
            DoShowPage();
        }

        private void DoShowPage()
        {
            // Reads the shared static result and does nothing if no build has finished yet.
            System.Drawing.Bitmap bmp = PreviewPage.resultPage?.m_bmp;
            if (bmp == null) return;
            MImagePreview.Source = BRAVATIXBitmapImage.BitmapToBitmapImage(bmp);
            // Displayed size is bitmap pixels × zoom, converted to WPF units.
            MImagePreview.Width = UnitConvert.PxToWpfDpi(bmp.Width * previewScale);
            MImagePreview.Height = UnitConvert.PxToWpfDpi(bmp.Height * previewScale);
            MViewScale.Text = (int)Math.Round(previewScale * 100) + "%";
        }

        private void checkGray_Click(object sender, EventArgs e)
        {
            bool value = MCheckGray.IsChecked.GetValueOrDefault();
            m_chkGray = value;
            // Saves the choice under the same PRINT/CHECKGRAY key that Window_Load reads.
            IMJini.GetInstance().PutBoolean("PRINT", "CHECKGRAY", value).Commit();
            DrawCurPage();
        }

        private void btnFirst_Click(object sender, EventArgs e)
        {
            if (!m_KPTask.m_label.HasDataSet()) return;
            // Buttons are shown again as soon as DrawCurPage returns, which is before the
            // background build completes.
            setBtnVisable(Visibility.Hidden);
            m_curPageNo = 1;
            m_curRecordNo = 0;
            DrawCurPage();
            //当预览作业允许跳出关闭时访问MBtnPrint
            MBtnPrint.Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(() => { setBtnVisable(System.Windows.Visibility.Visible); }));
        }
        private void btnLast_Click(object sender, EventArgs e)
        {
            if (!m_KPTask.m_label.HasDataSet()) return;
            setBtnVisable(Visibility.Hidden);
            m_curPageNo = m_KPTask.RealPageTotal;
            m_curSubpage = 0;
            DrawCurPage();
            MBtnPrint.Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(() => { setBtnVisable(System.Windows.Visibility.Visible); }));
        }
        private void btnPrev_Click(object sender, EventArgs e)
        {
            if (!m_KPTask.m_label.HasDataSet()) return;
            if (m_curPageNo <= 1) return;
            setBtnVisable(Visibility.Hidden);
            m_curPageNo--;
            // Moves the record index to the first record of the new page.
            m_curRecordNo = (m_curPageNo - 1) * m_pageSize;
            DrawCurPage();
            MBtnPrint.Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(() => { setBtnVisable(System.Windows.Visibility.Visible); }));
        }
        private void btnNext_Click(object sender, EventArgs e)
        {
            if (!m_KPTask.m_label.HasDataSet()) return;
            if (m_curPageNo >= m_pageNum) return;
            setBtnVisable(Visibility.Hidden);
            m_curPageNo++;
            m_curRecordNo = (m_curPageNo - 1) * m_pageSize;
            DrawCurPage();
            MBtnPrint.Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(() => { setBtnVisable(System.Windows.Visibility.Visible); }));
        }
        private void btnZoomX_Click(object sender, EventArgs e)
        {
            // Steps of 0.1 between 0.5 and 4; only the displayed size changes, with no rebuild.
            if (this.previewScale <= 0.5f) return;// 控制预览比例0.5-4之间
            setBtnVisable(Visibility.Hidden);
            this.previewScale -= 0.1f;
            DoShowPage();
            MBtnPrint.Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(() => { setBtnVisable(System.Windows.Visibility.Visible); }));
        }
        private void btnZoomD_Click(object sender, EventArgs e)
        {
            if (this.previewScale >= 4) return;// 控制预览比例0.5-4之间
            setBtnVisable(Visibility.Hidden);
            this.previewScale += 0.1f;
            DoShowPage();
            MBtnPrint.Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(() => { setBtnVisable(System.Windows.Visibility.Visible); }));
        }


        private void setBtnVisable(Visibility isView)
        {
            MBtnPrint.Visibility = isView;
            MBtnFirst.Visibility = isView;
            MBtnPrev.Visibility = isView;
            MBtnNext.Visibility = isView;
            MBtnLast.Visibility = isView;
            MBtnZoomD.Visibility = isView;
        }
        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The caller reads toPrint after the window closes.
        /// </summary>
        private void btnPrint_Click(object sender, EventArgs e)
        {
            toPrint = true;
            Close();
        }
        
        private void btnPrevSubpage_Click(object sender, EventArgs e)
        {
            if (m_curSubpage > 0)
            {
                // The index is decremented before the call so the new sub-page is built; it stays
                // within 0..m_numSubpageNum-1.
                PreviewPage.BuildPreviewPage_Large(
                MHandle,
                    m_KPTask,
                    m_curPageNo, --m_curSubpage,
                    true
                    );
            }
        }

        private void btnNextSubpage_Click(object sender, EventArgs e)
        {
            if (m_curSubpage < m_numSubpageNum - 1)
            {
                PreviewPage.BuildPreviewPage_Large(
                MHandle,
                    m_KPTask,
                    m_curPageNo, ++m_curSubpage,
                    true
                    );
            }
        }

        private void OnBtnZoomWhole(object sender, RoutedEventArgs e)
        {

        }

        private void OnBtnShowBkg(object sender, RoutedEventArgs e)
        {

        }

        private void OnBtnZoomIn(object sender, RoutedEventArgs e)
        {

        }

        private void OnBtnZoomOut(object sender, RoutedEventArgs e)
        {

        }

        private void OnBtnZoomReal(object sender, RoutedEventArgs e)
        {

        }
    }
}
