/*
 * Keeps the label preview and the printer list in step with system messages, and decides whether
 * the preview may be zoomed. Once the window handle exists, a hook receives window messages: some
 * reload the view model's printer list, and one redraws the page on the UI thread. The zoom checks
 * compare the preview bitmap, multiplied by previewScale, with the preview border's size.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Drawing;
using System.Windows.Media;
using HandyControl.Controls;
using Newtonsoft.Json.Linq;
using PelriRio.Utils;
using Point = System.Windows.Point;
using PointF = System.Drawing.PointF;
using Size = System.Windows.Size;
using System.Windows.Interop;
using System.Printing;
using NPOI.SS.Formula.Functions;
using NPOI.HSSF.Extractor;
using Svg;
using InTheHand.Net.Sockets;
using WelviVia.Page.W_PrintView;

namespace WelviVia.Page.Print {
    /// <summary>
    /// PrintView.xaml 的交互逻辑
    /// </summary>
    public partial class PrintView : System.Windows.Window {
        /// <summary>
        /// Multiplier applied to the preview bitmap's pixel size in both zoom checks; 1 means one
        /// bitmap pixel per screen pixel.
        /// </summary>
        public float previewScale = 1f;
        public IntPtr MHandle;
        private bool beFirstShow = true;
        public PrintView() {
            InitializeComponent();
            // The window handle only exists after SourceInitialized, so the message hook cannot be
            // added in the constructor.
            SourceInitialized += PrintView_SourceInitialized;
        }
        /// <summary>
        /// 内存版预览准备完毕
        /// </summary>
        private void OnReceive_BuildPage() {
            // Invoke runs DoShowPage on the UI thread and blocks the calling thread until the page
            // is shown.
            this.Dispatcher.Invoke(() => {
                {
                    DoShowPage();
                }
            });
        }
        private void PrintView_SourceInitialized(object sender, EventArgs e) {
            MHandle = new WindowInteropHelper(this).Handle;
            HwndSource.FromHwnd(MHandle).AddHook(WndProc);
        }
        /// <summary>
        /// 设备变化时
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="msg"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <param name="handled"></param>
        /// <returns></returns>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) {
            // The reload cases cast DataContext to PrintViewModel, so any other DataContext throws
            // here.
            switch (msg) {
                case 2049: {
                        PelriRio.Utils.Clog.V("MYMSG_NEWDEVICE");
                        //设备改变打印机列表改变也要更新下
                        ((PrintViewModel)this.DataContext).ReloadPrinterList();
                        break;
                    }
                case 2065: {
                        //设备改变打印机列表改变也要更新下
                        ((PrintViewModel)this.DataContext).ReloadPrinterList();
                        break;
                    }
                case 2069:
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            {
                                DoShowPage();
                            }
                        });
                        break;
                    }
                // This value and any unlisted message leave handled false, so WPF still processes
                // them.
                case 2070: {
                        break;
                    }
            }
            return IntPtr.Zero;
        }
        /// <summary>
        /// Shows the built preview page at previewScale.
        /// </summary>
        public void DoShowPage() {
            Bitmap bmp = PreviewPage.resultPage?.m_bmp;
            if (bmp == null) return;
            PreviewImage.Source = BRAVATIXBitmapImage.BitmapToBitmapImage(bmp);
            PreviewImage.Width = PelriRio.Utils.UnitConvert.PxToWpfDpi(bmp.Width * previewScale);
            PreviewImage.Height = PelriRio.Utils.UnitConvert.PxToWpfDpi(bmp.Height * previewScale);
            MPageScale.Text = (int)Math.Round(previewScale * 100) + "%";
        }
        /// <summary>
        /// Fits the preview page into the preview border.
        /// </summary>
        public void DoShowWhole() {
            Bitmap bmp = PreviewPage.resultPage?.m_bmp;
            if (bmp == null) return;
            double sx = PelriRio.Utils.UnitConvert.WpfDpiToPx(BorderPreview.ActualWidth) / bmp.Width;
            double sy = PelriRio.Utils.UnitConvert.WpfDpiToPx(BorderPreview.ActualHeight) / bmp.Height;
            previewScale = (float)Math.Min(sx, sy);
            DoShowPage();
        }
        /// <summary>
        /// True when the scaled bitmap is larger than the border in either dimension, with the
        /// border converted to pixels; e.g. 800x600 at 0.5 gives 400x300, so a 500x350 border
        /// returns false.
        /// </summary>
        internal bool CanZoomOut() {
            Bitmap bmp = PreviewPage.resultPage.m_bmp;
            int width = (int)(bmp.Width * previewScale);
            int height = (int)(bmp.Height * previewScale);
            return width > (float)PelriRio.Utils.UnitConvert.WpfDpiToPx(BorderPreview.ActualWidth)
                || height > (float)PelriRio.Utils.UnitConvert.WpfDpiToPx(BorderPreview.ActualHeight);
        }
        /// <summary>
        /// Caps the scaled area below 4,000,000 pixels; e.g. 2000x1500 at 1.5 gives 3000x2250 =
        /// 6,750,000, so false.
        /// </summary>
        internal bool CanZoomIn() {
            Bitmap bmp = PreviewPage.resultPage.m_bmp;
            int width = (int)(bmp.Width * previewScale);
            int height = (int)(bmp.Height * previewScale);
            return width * height < 4000000L;
        }
    }
}
