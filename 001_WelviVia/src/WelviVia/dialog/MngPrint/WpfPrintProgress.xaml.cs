/*
 * Drives a label print job from its window: on load it picks a print flow by the printer's channel
 * type, starts the page-preparation thread and sets the first work status, then reacts to status
 * callbacks by switching which buttons show and filling the restart-page spinner. ChangeWorkStatus
 * and ChangePrinterStatus form a small state machine over PrintWorkStatus, and the flow is
 * constructed with this window. A map from page number to record index, filled through
 * SetRecordIdx, lets OnClosed advance and commit the label's serial numbers up to the last
 * finished page. Closing stops the preparation thread and the flow before serials are committed
 * and the preparation singleton is reset.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Stylet;
using PelriRio.json;
using PelriRio.Bean;
using PelriRio.core;
using PelriRio.draws;
using PelriRio.Print;
using PelriRio.Print.Flow;
using PelriRio.Print.Channel;
using PelriRio.Utils;
using WelviVia.gl;
using WelviVia.Page.P_LabelEdit;

namespace WelviVia.dialog.MngPrint
{
    public partial class WpfPrintProgress : BRAVATIXPrintWindow
    {
        public LabelEditViewModel M_CallFrm;
        /// <summary>
        /// Job being printed; supplies the page list, copy count, print mode and the label whose
        /// serial set is committed on close, and StartPrint and OnClosed dereference it, so it must
        /// be set before the window loads.
        /// </summary>
        public BRAVATIXPrintTask M_KMP;
        /// <summary>
        /// Read once on load for the printer name and channel type; when null, m_ChannelType keeps
        /// its default and StartPrint chooses the flow from that.
        /// </summary>
        public BeanPrinter M_Printer;

        /// <summary>
        /// True until StartPrint, and again on automatic finish and on close; TimerStart does
        /// nothing while it is true.
        /// </summary>
        private bool MStopAnything = true;

        private BindableCollection<string> aus = new BindableCollection<string>();

        private PrintChannelType m_ChannelType;

        private BRAVATIXPrintFlow m_Process;

        /// <summary>
        /// Page number to record index; only the first index given for a page is kept.
        /// </summary>
        private readonly Map<int, int> MapPageRecord = new Map<int, int>();

        /// <summary>
        /// Polls the driver job status once a second after all pages are sent.
        /// </summary>
        private DispatcherTimer timer;

        public WpfPrintProgress()
        {
            InitializeComponent();
            DataContext = this;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (M_Printer != null)
            {
                MPrinterName = M_Printer.PrinterName;
                m_ChannelType = M_Printer.ChannelType;
                MChannelType = LangUse.Get(m_ChannelType.ToString());
            }

            // The Ready and Error buttons feed fake printer states and are hidden outside debug
            // runs.
            if (!Global.gl_runAsDebug) TestBtn.Visibility = Visibility.Collapsed;

            // Set before printing starts and cleared at the end of OnClosed.
            DrawsBase.ForPrint = true;
            StartPrint();
        }

        protected override void OnClosed(EventArgs e)
        {
            // Set first so TimerStart cannot start a new poll while closing.
            MStopAnything = true;
            base.OnClosed(e);
            // Errors while stopping are swallowed so the serial commit and reset below still run.
            try
            {
                ThreadPreparePrintPages.GetInstance().StopPreparePrint(); // 等待线程结束
                if (m_Process != null)
                {
                    m_Process.StopPrint();
                    // Driver flows stop their job monitor; otherwise, when the flow is a USB flow,
                    // its channel is closed.
                    var mjPrintFlowDrv = m_Process as BRAVATIXPrintFlowDRV;
                    if (mjPrintFlowDrv != null) mjPrintFlowDrv.StopMonitorFor();
                    else
                    {
                        var mjPrintFlowUsB = m_Process as BRAVATIXPrintFlowUSB;
                        mjPrintFlowUsB?.m_Channel?.ClosePrinter();
                    }
                }
            }
            catch
            {
            }

            Clog.V("进度窗关闭了");
            TimerStop();
            // A zero count asks the driver how many pages it printed; other flows keep zero.
            if (CurFinishPageNo == 0)
            {
                var mProcess = m_Process as BRAVATIXPrintFlowDRV;
                if (mProcess != null) CurFinishPageNo = mProcess.AskPrintedNum();
            }

            Clog.V("关闭打印进度窗-成功打印页数=" + CurFinishPageNo + "," + M_KMP.HasSerial);
            // Serials advance only when something printed: e.g. 3 finished pages with page 3
            // mapped to record 7 moves the preview to 7 and commits; an unmapped page uses its own
            // number.
            if (CurFinishPageNo > 0 && M_KMP.HasSerial)
            {
                var idx = GetRecordIdx(CurFinishPageNo);
                M_KMP.m_label.SerialSet.PreviewGo(idx);
                M_KMP.m_label.SerialSet.CommitSerial();
            }

            // Reset after the commit, leaving the shared preparation singleton ready for the next
            // job.
            ThreadPreparePrintPages.GetInstance().Reset();
            DrawsBase.ForPrint = false;
        }

        private void StartPrint()
        {
            // 开始打印流程
            MStopAnything = false;
            CurPrintPageNo = -1; // 开始打印页索引从0开始，0表示第一页
            // Both counters start at -1 before the Init calls below set their starting values.
            CurFinishPageNo = -1;
            // 记录当前中断页的条码索引-------------------------
            InitRecordIdx();
            // --------------------------------------->
            if (M_userControl)
            {
                // User-controlled jobs wait in W_READY for Start; otherwise USB channels wait in
                // W_INIT until the printer reports ready, while SPP and driver flows go straight
                // to W_PRINT.
                ChangeWorkStatus(PrintWorkStatus.W_READY);
            }
            else
                switch (m_ChannelType)
                {
                    case PrintChannelType.CHANNEL_USB:
                    case PrintChannelType.CHANNEL_USBTEST:
                        ChangeWorkStatus(PrintWorkStatus.W_INIT);
                        break;
                    case PrintChannelType.CHANNEL_SPP:
                    case PrintChannelType.CHANNEL_SPPTEST:
                        ChangeWorkStatus(PrintWorkStatus.W_PRINT);
                        break;
                    default:
                        ChangeWorkStatus(PrintWorkStatus.W_PRINT);
                        break;
                }

            // The TEST channel types pass true as the extra flow argument; anything that is not
            // USB or SPP gets the driver flow.
            switch (m_ChannelType)
            {
                case PrintChannelType.CHANNEL_USB:
                    m_Process = new BRAVATIXPrintFlowUSB(this, M_KMP, M_paperDirection);
                    break;
                case PrintChannelType.CHANNEL_USBTEST:
                    m_Process = new BRAVATIXPrintFlowUSB(this, M_KMP, M_paperDirection, true);
                    break;
                case PrintChannelType.CHANNEL_SPP:
                    m_Process = new BRAVATIXPrintFlowSPP(this, M_KMP, M_paperDirection);
                    break;
                case PrintChannelType.CHANNEL_SPPTEST:
                    m_Process = new BRAVATIXPrintFlowSPP(this, M_KMP, M_paperDirection, true);
                    break;
                default:
                    m_Process = new BRAVATIXPrintFlowDRV(this, M_KMP, M_paperDirection);
                    break;
            }

            if (m_Process.m_Channel != null)
            {
                var mSupportRFID = m_Process.m_Channel.m_RFID;
                var mSupportMulti = m_Process.m_Channel.m_COMPRESS;
                var mDpi = m_Process.m_Channel.m_DPI;
                var mMaxDot = m_Process.m_Channel.m_MAXDOT;
                float wdpi = mDpi;
                float ddpi = M_KMP.m_label.PageDpi;
            }

            // 总共多少贴
            InitBuildPageNo(M_KMP.RealPageList.Count);

            // 产生打印数据的线程
            var pPrepare = ThreadPreparePrintPages.GetInstance();
            // Started here, before the total page count is read from the same instance.
            pPrepare.StartPreparePage(this, M_KMP);

            // 取得总打印页数
            var mTotalPageNum = pPrepare.GetTotalPageNum();
            // E.g. 4 pages at 3 copies gives 12 to print.
            InitPrintPageNo(mTotalPageNum * M_KMP.RealPageCopy); // 总贴数量 = 总页数*份数
            // 将已经成功打印完成的页数设置为0
            InitFinishPageNo();

            // 当模式等于1 表示实时打印标签，且标签还在生成页面数据期间(位图)，就延迟打印，必须要等数据生成完成，才开始发送第一页到驱动
            if (M_KMP.mPrintMode == 0)
            {
                // Mode 0 sends at once; any other mode waits on a background thread, checking
                // every second until preparation stops or the flow terminates, then starts only if
                // not terminated.
                m_Process.StartPrint(); // 开始打印
            }
            else
            {
                // 需要的时候，才发送和打印
                new Thread(() =>
                {
                    // 等待打印页面位图生成，生成过程中界面不产生其他反映 
                    while (pPrepare.IsRunning() && !m_Process.Terminated()) BRAVATIXTask.Sleep(1000);
                    // 没有要求中断
                    if (!m_Process.Terminated()) m_Process.StartPrint(); // 开始打印
                }).Start();
            }
        }

        private void MBtnStart_Click(object sender, RoutedEventArgs e)
        {
            // Only changes status; in W_READY ChangePrinterStatus enables this button only for
            // state 0.
            ChangeWorkStatus(PrintWorkStatus.W_PRINT);
        }

        private void OnBtnReady(object sender, RoutedEventArgs e)
        {
            // State 0 is treated as ready.
            ChangePrinterStatus(0);
        }

        private void OnBtnError(object sender, RoutedEventArgs e)
        {
            const uint eFlag = 1;
            // Any nonzero state is treated as not ready.
            ChangePrinterStatus(eFlag);
        }

        // 暂停
        private void MBtnPause_Click(object sender, RoutedEventArgs e)
        {
            // Status is set before cancelling so the pause buttons show, then the restart spinner
            // is filled.
            ChangeWorkStatus(PrintWorkStatus.W_PAUSE);
            m_Process?.CancelPrint();
            SetUpNextPage();
        }

        // 设置下一个待打印页数
        private void SetUpNextPage()
        {
            var mThread = ThreadPreparePrintPages.GetInstance();
            MPageRestart.IsEnabled = true;
            // The range runs from the first page still held to that plus the queue size; e.g. home
            // 10 and queue 5 give 10..15, and 12 finished pages preset 13 while 17 would clamp to
            // 15.
            var homePageNo = mThread.GetHomePageNo();
            var pageTotal = homePageNo + mThread.GetPageQueueSize();
            var nextPageNo = CurFinishPageNo + 1;
            if (nextPageNo > pageTotal) nextPageNo = pageTotal;
            MPageRestart.Minimum = homePageNo;
            MPageRestart.Maximum = pageTotal;
            MPageRestart.Value = nextPageNo;
        }

        // 选择从某页开始打印
        private void MBtnRestart_Click(object sender, RoutedEventArgs e)
        {
            ChangeWorkStatus(PrintWorkStatus.W_PRINT);

            // The restart page is set on the preparation thread before the flow resumes.
            ThreadPreparePrintPages.GetInstance().SetCurPageNo((int)MPageRestart.Value);
            m_Process.ResumePrint();
        }

        private void MBtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Only user-controlled jobs ask for confirmation; declining keeps the window open.
            if (M_userControl)
            {
                var mRes = DialogAsk.Yes(this, LangUse.Get("T_AskStopPrint"));
                if (!mRes) return;
            }

            Close();
        }

        /// <summary>
        /// Title-bar X, with the same confirmation as the Close button.
        /// </summary>
        private void OnBtnClose(object sender, RoutedEventArgs e)
        {
            if (M_userControl)
            {
                var mRes = DialogAsk.Yes(this, LangUse.Get("T_AskStopPrint"));
                if (!mRes) return;
            }

            Close();
        }

        // 改变工作状态
        public override void ChangeWorkStatus(PrintWorkStatus status)
        {
            // 当前线程不是UI主线程，转UI主线程执行-----
            Clog.V("设置状态:" + status);
            // Invoke runs synchronously on the UI thread, so WorkStatus is already updated when
            // this returns, which the switch in ChangePrinterStatus depends on.
            Dispatcher.Invoke(() =>
            {
                WorkStatus = status;
                ShowControlButtons();
                // 如果是不是用户控制的，打印完成后，延迟2秒后关闭 -------------
                if (status == PrintWorkStatus.W_FINISH && !M_userControl)
                {
                    // Automatic jobs close themselves: Close is disabled and the window shuts two
                    // seconds later.
                    MStopAnything = true;
                    MBtnClose.IsEnabled = false; // 不允许关闭
                    AutoDelayHide();
                }
            });
        }

        private void ShowControlButtons()
        {
            // Status text is the localized name of the enum value; states not listed below, such
            // as W_INIT, leave the buttons as they were.
            MStatus.Text = LangUse.Get(WorkStatus.ToString());
            switch (WorkStatus)
            {
                case PrintWorkStatus.W_READY:
                    MBtnClose.Visibility = Visibility.Visible;
                    MBtnStart.Visibility = Visibility.Visible;
                    MBtnPause.Visibility = Visibility.Collapsed;
                    PanelRestartPage.Visibility = Visibility.Collapsed;
                    break;
                case PrintWorkStatus.W_PRINT:
                    MBtnPause.Visibility = Visibility.Visible;
                    PanelRestartPage.Visibility = Visibility.Collapsed;
                    MBtnStart.Visibility = Visibility.Collapsed;
                    MBtnClose.Visibility = Visibility.Collapsed;
                    break;
                case PrintWorkStatus.W_TROUBLE:
                    MBtnPause.Visibility = Visibility.Visible;
                    PanelRestartPage.Visibility = Visibility.Visible;
                    MBtnClose.Visibility = Visibility.Collapsed;
                    MBtnStart.Visibility = Visibility.Collapsed;
                    break;
                case PrintWorkStatus.W_PAUSE:
                    MBtnClose.Visibility = Visibility.Visible;
                    PanelRestartPage.Visibility = Visibility.Visible;
                    MBtnPause.Visibility = Visibility.Collapsed;
                    MBtnStart.Visibility = Visibility.Collapsed;
                    break;
                case PrintWorkStatus.W_FINISHSEND:
                    MBtnClose.Visibility = Visibility.Visible;
                    PanelRestartPage.Visibility = Visibility.Collapsed;
                    MBtnPause.Visibility = Visibility.Collapsed;
                    MBtnStart.Visibility = Visibility.Collapsed;
                    // Only the driver flow polls after all pages are sent, querying the job status
                    // each second.
                    if (m_Process is BRAVATIXPrintFlowDRV) TimerStart();
                    break;
                case PrintWorkStatus.W_FINISH:
                    MBtnClose.Visibility = Visibility.Visible;
                    PanelRestartPage.Visibility = Visibility.Collapsed;
                    MBtnPause.Visibility = Visibility.Collapsed;
                    MBtnStart.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        // 打印机状态改变了
        public override void ChangePrinterStatus(uint state)
        {
            // State 0 is the only ready state.
            var isReady = state == 0;
            var mStatusStr = BRAVATIXChannelBase.GetStatusStr(state);
            // Logged only when the status text changes, so repeated identical reports do not fill
            // the list.
            if (!mStatusStr.Equals(MPrinterStatus))
            {
                AddMsg(LangUse.Get("T_PrinterStatus") + ":" + mStatusStr);
                MPrinterStatus = mStatusStr;
            }

            // Bit 1024 forces W_TROUBLE before the switch, so the switch then takes the W_TROUBLE
            // branch.
            if ((state & 1024u) != 0) ChangeWorkStatus(PrintWorkStatus.W_TROUBLE);
            switch (WorkStatus)
            {
                // W_INIT is left only on a ready state.
                case PrintWorkStatus.W_INIT:
                    if (!isReady) break;
                    ChangeWorkStatus(PrintWorkStatus.W_PRINT);
                    break;

                case PrintWorkStatus.W_READY:
                    MBtnStart.IsEnabled = isReady;
                    break;
                // A fault while printing or after sending moves to W_TROUBLE and offers restart
                // from the next unfinished page.
                case PrintWorkStatus.W_PRINT:
                case PrintWorkStatus.W_FINISHSEND:
                    if (!isReady)
                    {
                        ChangeWorkStatus(PrintWorkStatus.W_TROUBLE);
                        SetUpNextPage();
                    }

                    break;
                // Restart is enabled only once the printer reports ready again.
                case PrintWorkStatus.W_TROUBLE:
                    ChangeWorkStatus(PrintWorkStatus.W_TROUBLE);
                    SetUpNextPage();
                    MBtnRestart.IsEnabled = isReady;
                    break;
                case PrintWorkStatus.W_PAUSE:
                    MBtnRestart.IsEnabled = isReady;
                    break;
                case PrintWorkStatus.W_FINISH:
                    break;
            }
        }

        /// <summary>
        /// 自动延迟隐藏，并实现关闭
        /// </summary>
        public void AutoDelayHide()
        {
            // Runs off the UI thread so the delay does not block it; Close goes through OnClosed,
            // which commits serials.
            Task.Run(async () =>
            {
                AddMsg(LangUse.Get("P_DELAYCLODE"));
                await Task.Delay(2000);
                Dispatcher.Invoke(() =>
                {
                    Hide();
                    Close();
                });
            });
        }

        public override void ImShowCurPageBitmap()
        {
            // Skipped when there is no bitmap; the conversion runs on the UI thread.
            if (MCurPrintPageBmp != null)
                MpreviewImg.Dispatcher.Invoke(() =>
                {
                    // 在UI线程中更新图片控件
                    MpreviewImg.Source = BRAVATIXBitmapImage.BitmapToBitmapImage(MCurPrintPageBmp);
                });
        }

        public BindableCollection<string> ListMsg
        {
            get => aus;
            set
            {
                if (Equals(aus, value)) return;
                aus = value;
                OnPropertyChanged(nameof(ListMsg));
            }
        }

        public override void AddMsgDelay(string v)
        {
            AddMsg(v);
            // Blocks the calling thread for 800 ms after adding.
            BRAVATIXTask.Sleep(800);
        }

        public override void AddMsg(string msg)
        {
            Clog.V(msg);
            // Past 1000 entries the oldest are dropped down to 300; e.g. at 1001 the first 701 go.
            if (ListMsg.Count > 1000)
                while (ListMsg.Count > 300)
                    ListMsg.RemoveAt(0);
            msg = "[" + DateTime.Now.ToString("HH:mm:ss") + "]" + msg;

            // A failed add is logged, not thrown.
            try
            {
                ListMsg.Add(msg);
            }
            catch (Exception ex)
            {
                Clog.W("AddMsg:" + ex.Message);
            }
        }

        // ---------------------------------------------------------------
        // 记录每一页打印对应的条码序号
        // ---------------------------------------------------------------
        private void InitRecordIdx()
        {
            MapPageRecord.Clear();
        }

        public override void SetRecordIdx(int pageNo, int recordIdx)
        {
            // Duplicates are ignored, so the first record index given for a page wins.
            if (!MapPageRecord.ContainsKey(pageNo)) MapPageRecord.Put(pageNo, recordIdx);
        }

        private int GetRecordIdx(int pageNo)
        {
            if (MapPageRecord.ContainsKey(pageNo)) return MapPageRecord.Get(pageNo);
            // Unmapped pages fall back to the page number itself.
            return pageNo;
        }

        private void TimerStart()
        {
            // 本次任务彻底完成
            if (MStopAnything) return;
            // Each call creates a new timer ticking every second.
            timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(1000)
            };
            timer.Tick += ProcessTimerEvent;
            timer.Start();
        }

        private void TimerStop()
        {
            timer?.Stop();
        }

        private void ProcessTimerEvent(object sender, EventArgs e)
        {
            // 每一秒查询 --驱动模式--------------
            var mProcess = m_Process as BRAVATIXPrintFlowDRV;
            // Only driver flows are polled; other flows ignore the tick.
            mProcess?.AskJobStatus();
        }
    }
}
