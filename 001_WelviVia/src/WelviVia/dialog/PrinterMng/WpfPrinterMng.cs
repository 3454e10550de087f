/*
 * Lists the printers from PrinterHelper in a combo box, fills the bound detail fields for the
 * selected one and drives job listing, job monitoring, job cancel, paper size and model check. The
 * selected name and channel type (driver, USB, SPP, other) are the shared state: every info and
 * status query switches on the channel type and reads through it. Selection changes close any open
 * SPP channel before querying the new printer. A window-message hook reloads the list when the
 * USB-change or SPP-search-done message arrives, so the list follows device arrivals and Bluetooth
 * scans. The AddMsg and Change* overrides let print code report back into this window.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Stylet;
using WelviVia.gl;
using PelriRio.Bean;
using PelriRio.Print;
using PelriRio.Print.Channel;
using PelriRio.Print.Drv;
using PelriRio.Utils;

namespace WelviVia.dialog.PrinterMng
{
    public partial class WpfPrinterMng : BRAVATIXPrintWindow
    {
        /// <summary>
        /// Window message ids handled in WndProc; either one makes the printer list reload.
        /// </summary>
        private const int WM_USB_DEVICE_CHANGED = 2049;
        private const int WM_SPP_SEARCH_DONE = 2065;

        /// <summary>
        /// Backing lists for the combo box, the job list and the monitor log; the XAML binds to the
        /// public properties, and the setters notify so replacing a whole list updates the view.
        /// </summary>
        private BindableCollection<BeanPrinter> _mListPrinter = new BindableCollection<BeanPrinter>();
        private BindableCollection<PrintTask> _mListTask = new BindableCollection<PrintTask>();
        private BindableCollection<string> _mListJobStatus = new BindableCollection<string>();

        public BindableCollection<BeanPrinter> MListPrinter
        {
            get => _mListPrinter;
            set => SetAndNotify(ref _mListPrinter, value);
        }

        public BindableCollection<PrintTask> MListTask
        {
            get => _mListTask;
            set => SetAndNotify(ref _mListTask, value);
        }

        public BindableCollection<string> MListJobStatus
        {
            get => _mListJobStatus;
            set => SetAndNotify(ref _mListJobStatus, value);
        }

        private string _mCurPrinterName;
        public string MCurPrinterName
        {
            get => _mCurPrinterName;
            set => SetAndNotify(ref _mCurPrinterName, value);
        }

        private string _mCurPortAddr;
        public string MCurPortAddr
        {
            get => _mCurPortAddr;
            set => SetAndNotify(ref _mCurPortAddr, value);
        }

        private string _mPortName;
        public string MPortName
        {
            get => _mPortName;
            set => SetAndNotify(ref _mPortName, value);
        }

        private bool _mIsDefault;
        public bool MIsDefault
        {
            get => _mIsDefault;
            set => SetAndNotify(ref _mIsDefault, value);
        }

        private string _mWorkOffline;
        public string MWorkOffline
        {
            get => _mWorkOffline;
            set => SetAndNotify(ref _mWorkOffline, value);
        }

        private string _mWorkStatus;
        public string MWorkStatus
        {
            get => _mWorkStatus;
            set => SetAndNotify(ref _mWorkStatus, value);
        }

        private string _mWorkStatusStr;
        public string MWorkStatusStr
        {
            get => _mWorkStatusStr;
            set => SetAndNotify(ref _mWorkStatusStr, value);
        }

        private string _mPrinterStatus;
        /// <summary>
        /// 打印机状态。
        /// </summary>
        public string MPrinterStatus
        {
            get => _mPrinterStatus;
            set => SetAndNotify(ref _mPrinterStatus, value);
        }

        private string _mPrinterStatusStr;
        public string MPrinterStatusStr
        {
            get => _mPrinterStatusStr;
            set => SetAndNotify(ref _mPrinterStatusStr, value);
        }

        private string _mDriverName;
        public string MDriverName
        {
            get => _mDriverName;
            set => SetAndNotify(ref _mDriverName, value);
        }

        private string _mHorzR;
        /// <summary>
        /// 水平DPI
        /// </summary>
        public string MHorzR
        {
            get => _mHorzR;
            set => SetAndNotify(ref _mHorzR, value);
        }

        private string _mVertR;
        /// <summary>
        /// 垂直DPI
        /// </summary>
        public string MVertR
        {
            get => _mVertR;
            set => SetAndNotify(ref _mVertR, value);
        }

        private bool _mRfid;
        /// <summary>
        /// 是否有RFID功能
        /// </summary>
        public bool MRfid
        {
            get => _mRfid;
            set => SetAndNotify(ref _mRfid, value);
        }

        private bool _mCompress;
        /// <summary>
        /// 是否已压缩打印
        /// </summary>
        public bool MCompress
        {
            get => _mCompress;
            set => SetAndNotify(ref _mCompress, value);
        }

        private string _mMaxDot;
        /// <summary>
        /// 每行最大像素
        /// </summary>
        public string MMaxDot
        {
            get => _mMaxDot;
            set => SetAndNotify(ref _mMaxDot, value);
        }

        private string _mStyleName;
        /// <summary>
        /// 机器型号
        /// </summary>
        public string MStyleName
        {
            get => _mStyleName;
            set => SetAndNotify(ref _mStyleName, value);
        }

        private string _mBattery;
        public string MBattery
        {
            get => _mBattery;
            set => SetAndNotify(ref _mBattery, value);
        }

        private string _mPrintDensity;
        public string MPrintDensity
        {
            get => _mPrintDensity;
            set => SetAndNotify(ref _mPrintDensity, value);
        }

        private string _mPrintSpeed;
        /// <summary>
        /// 打印速度
        /// </summary>
        public string MPrintSpeed
        {
            get => _mPrintSpeed;
            set => SetAndNotify(ref _mPrintSpeed, value);
        }

        private string _mPrintQuality;
        /// <summary>
        /// 打印质量
        /// </summary>
        public string MPrintQuality
        {
            get => _mPrintQuality;
            set => SetAndNotify(ref _mPrintQuality, value);
        }

        private string _mPrintGap;
        public string MPrintGap
        {
            get => _mPrintGap;
            set => SetAndNotify(ref _mPrintGap, value);
        }

        /// <summary>
        /// Log shown at the bottom of the window; AddMsg keeps it bounded.
        /// </summary>
        private BindableCollection<string> _listMsg = new BindableCollection<string>();
        public BindableCollection<string> ListMsg
        {
            get => _listMsg;
            set => SetAndNotify(ref _listMsg, value);
        }

        /// <summary>
        /// -1 when ReloadPrinterList matched neither the current printer nor the system default.
        /// </summary>
        public int MCurPrinterIdx;
        private PrintChannelType MCurPrinterChanelType;
        /// <summary>
        /// Channel opened by the last status query; kept so a later selection change can close it
        /// if it is SPP.
        /// </summary>
        private BRAVATIXChannelBase MCurChannel;
        private PrintQueueMonitor pqm;
        private string curjob;
        private BRAVATIXChannelUsb m_usb;
        /// <summary>
        /// Native handle of this window, set in PrinterMng_SourceInitialized; it is zero until
        /// then, so an SPP search started earlier has no window to send its completion message to.
        /// </summary>
        public IntPtr MHandle;

        public WpfPrinterMng()
        {
            InitializeComponent();
            this.DataContext = this;
            // The handle only exists after SourceInitialized, so the message hook is installed
            // there and not here.
            SourceInitialized += PrinterMng_SourceInitialized;
        }

        /// <summary>
        /// Sets the field and raises PropertyChanged for the calling property when the value changes.
        /// </summary>
        private void SetAndNotify<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            OnPropertyChanged(propertyName);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ReloadPrinterList();
        }

        private void OnRefreshList(object sender, RoutedEventArgs e)
        {
            // Only starts a background Bluetooth search; the list itself is reloaded later in
            // WndProc when the search-done message arrives.
            if (Global.gl_useSPP)
            {
                BRAVATIXChannelSpp.SearchSppPrinterWithThread(MHandle, true);
            }
        }

        private void ReloadPrinterList()
        {
            // The bound collection is replaced rather than cleared, so the combo box gets a new
            // ItemsSource and loses its old selection.
            var list = PrinterHelper.GetPrinterList(false);
            MListPrinter = new BindableCollection<BeanPrinter>();
            foreach (var v in list)
            {
                MListPrinter.Add(v);
            }
            // A fresh PrintDocument's PrinterSettings name the system default printer, which is
            // used when the current printer is no longer listed.
            System.Drawing.Printing.PrintDocument fPrintDocument = new System.Drawing.Printing.PrintDocument();
            string sDefaultPrinter = fPrintDocument.PrinterSettings.PrinterName;

            MCurPrinterIdx = -1;
            for (int i = 0; i < MListPrinter.Count; ++i)
            {
                // A match on the printer already shown wins at once; since its name equals
                // MCurPrinterName, the selection change it raises does not query it again.
                if (MListPrinter[i].PrinterName.Equals(MCurPrinterName))
                {
                    VCmbPrinter.SelectedIndex = i;
                    MCurPrinterIdx = i;
                    return;
                }
                // No return here, so if the current printer appears later in the list it still
                // takes priority over the default.
                if (MListPrinter[i].PrinterName.Equals(sDefaultPrinter))
                {
                    MCurPrinterIdx = i;
                }
            }
            // With no match at all the combo box is left without a selection and the detail fields
            // keep their last values.
            if (MCurPrinterIdx >= 0)
            {
                VCmbPrinter.SelectedIndex = MCurPrinterIdx;
            }
        }

        private void OnChangePrinterSelection(object sender, SelectionChangedEventArgs e)
        {
            if (this.MListPrinter == null)
            {
                return;
            }
            // The comparison below uses ToString of the item, so that text is what MCurPrinterName
            // holds for every channel type.
            var p = VCmbPrinter.SelectedItem as BeanPrinter;
            if (p == null)
            {
                return;
            }
            var name = p.ToString();
            if (string.IsNullOrEmpty(name))
            {
                MessageBox.Show("未选择打印机！", "未选择打印机", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // Reselecting the same printer does nothing; queries only run on an actual change.
            if (!name.Equals(this.MCurPrinterName))
            {
                if (MCurChannel != null)
                {
                    // SPP and bulk-SPP channels are closed before switching; USB channels are only
                    // dropped by clearing the reference.
                    switch (MCurPrinterChanelType)
                    {
                        case PrintChannelType.CHANNEL_USB:
                            break;
                        case PrintChannelType.CHANNEL_SPP:
                        case PrintChannelType.CHANNEL_USB_BULK_SPP:
                            ((BRAVATIXChannelSpp)MCurChannel).ClosePrinter();
                            break;
                    }
                    MCurChannel = null;
                }
                MCurPrinterName = name;
                MCurPrinterChanelType = p.ChannelType;

                // Info runs before status so that fields reset by the info query are filled again
                // by the status query.
                this.DoGetPrinterInfo();
                this.DoGetPrinterStatus();
            }
        }

        private void OnQueryInfo(object sender, RoutedEventArgs e)
        {
            DoGetPrinterInfo();
        }

        private void DoGetPrinterInfo()
        {
            // CHANNEL_USB_BULK_SPP and any other type fall to ProcessOtherPrinter and only get the
            // fixed port label.
            switch (MCurPrinterChanelType)
            {
                case PrintChannelType.CHANNEL_DRIVER:
                    GetDriverPrinterInfo();
                    break;
                case PrintChannelType.CHANNEL_USB:
                    GetUSBPrinterInfo();
                    break;
                case PrintChannelType.CHANNEL_SPP:
                    GetSPPPrinterInfo();
                    break;
                default:
                    ProcessOtherPrinter();
                    break;
            }
            MChannelType = MCurPrinterChanelType.ToString();
        }

        private void GetSPPPrinterInfo()
        {
            MListTask.Clear();
            BRAVATIXChannelSpp ch = BRAVATIXChannelSpp.Get(MCurPrinterName);
            if (ch != null)
            {
                // The callback is set before OpenPrinter so it is in place for anything the
                // channel reports while connecting.
                ch.MCallback = new UsbSppTestCallback();
                if (!ch.Connected)
                {
                    ch.OpenPrinter(false);
                }
                // Fields are read after the open attempt, so the connection flag and status
                // reflect that attempt.
                MPortName = ch.MDeviceAddress.ToString();
                MWorkOffline = ch.Connected ? "已联机" : "断开";
                MPrinterStatus = ch.status.ToString();
                MPrinterStatusStr = BRAVATIXChannelBase.GetStatusStr(ch.status);
                // Both resolution fields come from the single m_DPI value.
                MHorzR = ch.m_DPI.ToString();
                MVertR = ch.m_DPI.ToString();
                MRfid = ch.m_RFID;
                MCompress = ch.m_COMPRESS;
                MMaxDot = ch.m_MAXDOT.ToString();
            }
            else
            {
                // Every field is reset when no channel exists, so values from the previously
                // selected printer do not remain on screen.
                MPortName = "";
                MWorkOffline = "Off";
                MPrinterStatus = "";
                MPrinterStatusStr = "";
                MHorzR = "";
                MVertR = "";
                MRfid = false;
                MCompress = false;
                MMaxDot = "";
            }
            MIsDefault = false;
            MDriverName = "SPP联接";
        }

        private void GetDriverPrinterInfo()
        {
            this.MPortName = MCurPrinterName;
            // The port name is first set to the printer name; DoQueryDrvPrinterInfo overwrites it
            // with the WMI PortName if the printer is found.
            this.MCurPortAddr = PrinterHelper.GetPrinterPort(MCurPrinterName);

            this.DoQueryDrvPrinterInfo();
            // The job list is reloaded on every info or status query for driver printers.
            var tasklist = PrintTaskHelper.GetPrinterJobs(MCurPrinterName);
            MListTask.Clear();
            MListTask.AddRange(tasklist);
        }

        private void GetUSBPrinterInfo()
        {
            MListTask.Clear();
            BRAVATIXChannelBase ch = BRAVATIXChannelUsb.Get(MCurPrinterName);
            if (ch != null)
            {
                MPortName = ((BRAVATIXChannelUsb)ch).DevPath.ToString();
            }
            else
            {
                MPortName = "";
            }
            // Only the device path and the capability flags come from the USB channel; everything
            // else is blanked, and the null checks keep the flags false and MaxDot empty when no
            // channel exists.
            this.MIsDefault = false;
            this.MPrinterStatus = "";
            this.MPrinterStatusStr = "";
            this.MWorkOffline = "";
            this.MDriverName = "";
            this.MHorzR = "";
            this.MVertR = "";
            this.MRfid = ch != null && ch.m_RFID;
            this.MCompress = ch != null && ch.m_COMPRESS;
            this.MMaxDot = ch != null ? ch.m_MAXDOT.ToString() : "";
        }

        private void ProcessOtherPrinter()
        {
            MListTask.Clear();
            MPortName = "测试通道";
        }

        public void OnQueryStatus(Object Sender, RoutedEventArgs e)
        {
            DoGetPrinterStatus();
        }

        private void DoGetPrinterStatus()
        {
            switch (MCurPrinterChanelType)
            {
                // For driver printers, status is the same WMI query and job reload as
                // GetDriverPrinterInfo.
                case PrintChannelType.CHANNEL_DRIVER:
                    this.GetDriverPrinterInfo();
                    break;
                case PrintChannelType.CHANNEL_USB:
                    this.DoGetUSBPrinterStatus();
                    break;
                case PrintChannelType.CHANNEL_SPP:
                    this.DoGetSPPPrinterStatus();
                    break;
                default:
                    ProcessOtherPrinter();
                    break;
            }
        }

        private void DoGetSPPPrinterStatus()
        {
            // The channel is stored in MCurChannel so the next selection change can close it.
            this.MCurChannel = BRAVATIXChannelSpp.Get(MCurPrinterName);
            if (this.MCurChannel == null)
            {
                return;
            }

            if (!MCurChannel.Connected)
            {
                ((BRAVATIXChannelSpp)this.MCurChannel).OpenPrinter(false);
            }

            // Asks the channel for its printing status; ChangePrinterStatus below is the override
            // that turns a numeric status into the two status fields.
            this.MCurChannel.QueryPrintingStatus();
        }

        private void DoGetUSBPrinterStatus()
        {
            // Only opens the USB channel when needed; no status is requested here.
            this.MCurChannel = BRAVATIXChannelUsb.Get(MCurPrinterName);
            if (this.MCurChannel == null)
            {
                return;
            }

            if (!MCurChannel.Connected)
            {
                ((BRAVATIXChannelUsb)this.MCurChannel).OpenPrinter(false);
            }
        }

        private void OnQueryTask(object sender, RoutedEventArgs e)
        {
            MListTask.Clear();
            var tasklist = PrintTaskHelper.GetPrinterJobs(MCurPrinterName);
            MListTask.AddRange(tasklist);
        }

        private void OnPrintTestPage(object sender, RoutedEventArgs e)
        {
        }

        private void pqm_OnJobStatusChange(object Sender, PrintJobChangeEventArgs e)
        {
            // Builds "id - name - status", plus "-pages printed" when the event carries job
            // details; for example, job 12 named doc gives "12 - doc - " then its status, then
            // "-3" if three pages have printed.
            var s = e.JobID + " - " + e.JobName + " - " + e.JobStatus;
            if (e.JobInfo != null)
            {
                s += "-" + e.JobInfo.NumberOfPagesPrinted;
            }
            MListJobStatus.Add(s);
        }

        private void OnStartMonitor(object sender, RoutedEventArgs e)
        {
            // The enabled state of the printer combo box doubles as the monitor flag: enabled
            // means not monitoring. Locking it keeps the monitor on the queue it was started for.
            if (VCmbPrinter.IsEnabled)
            {
                if (this.MCurPrinterName == "")
                {
                    return;
                }
                pqm = new PrintQueueMonitor(this.MCurPrinterName);
                pqm.OnJobStatusChange += new PrintJobStatusChanged(pqm_OnJobStatusChange);
                VCmbPrinter.IsEnabled = false;
                VStartMonitor.Content = "停止监视";
            }
            else
            {
                // The monitor is stopped and released before the combo box is enabled again, so no
                // events from the old queue are logged afterwards.
                pqm?.Stop();
                pqm = null;
                VCmbPrinter.IsEnabled = true;
                VStartMonitor.Content = "开始监视";
            }
        }

        public void OnSetPaperSize(Object Sender, RoutedEventArgs e)
        {
            // Sets a form named MyPaper with a fixed 100 by 100 size on the current printer; the
            // size does not come from any input.
            PrinterPaperHelper.SetPrintForm(MCurPrinterName, "MyPaper", 100.0f, 100.0f);
        }

        private void OnCancelPrint(object sender, RoutedEventArgs e)
        {
            var idx = VListTask.SelectedIndex;
            if (idx < 0)
            {
                return;
            }
            // Needs the selected item's text to have at least three colon-separated fields, the
            // third being the job id; for text a:b:42 it cancels job 42.
            PrintTaskHelper.CancelPrintJob(BRAVATIXString.ParseStringToInt(VListTask.Items[idx].ToString().Split(':')[2]));
        }

        private void DoQueryDrvPrinterInfo()
        {
            // Backslashes are doubled and single quotes escaped so the name fits inside the quoted
            // WQL string; a name \\srv\lbl becomes \\\\srv\\lbl.
            var safeName = (MCurPrinterName ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
            using (var objScope = new System.Management.ManagementObjectSearcher("SELECT * from Win32_Printer where Name='" + safeName + "'"))
            using (var objSearchResult = objScope.Get())
            {
            
                //判断是否找到了打印机
                if (objSearchResult.Count == 0)
                {
                    return;
                }

                // Only the first matching printer is read; the break leaves any further matches
                // unread.
                foreach (var queryObj in objSearchResult)
                {
                    this.MPortName = Convert.ToString(queryObj.Properties["PortName"].Value);
                    // A Boolean property converts to the text True or False, so this compares against
                    // that text.
                    this.MIsDefault = "True".Equals(Convert.ToString(queryObj.Properties["Default"].Value));
                    this.MWorkStatus = Convert.ToString(queryObj.Properties["PrinterStatus"].Value);
                    this.MPrinterStatus = Convert.ToString(queryObj.Properties["PrinterState"].Value);
                    this.MWorkOffline = Convert.ToString(queryObj.Properties["WorkOffline"].Value);
                    this.MDriverName = Convert.ToString(queryObj.Properties["DriverName"].Value);
                    this.MHorzR = Convert.ToString(queryObj.Properties["HorizontalResolution"].Value);
                    this.MVertR = Convert.ToString(queryObj.Properties["VerticalResolution"].Value);
                    break;
                }
            }
            // Enum.TryParse also accepts a numeric string, so a raw value like 3 becomes the name
            // of the DrvPrintStatus member with that value, or stays the number if none is
            // defined.
            if (Enum.TryParse(MWorkStatus, true, out DrvPrintStatus ds))
            {
                MWorkStatusStr = ds.ToString();
            }
            
            // PrintQueueStatus is a flags enum, so a combined value prints as a comma-separated
            // list of names.
            if (Enum.TryParse(this.MPrinterStatus, true, out System.Printing.PrintQueueStatus qs))
            {
                MPrinterStatusStr = qs.ToString();
            }
        }

        public void OnJobSelectChange(Object Sender, RoutedEventArgs e)
        {
            // The list box is bound to MListTask, so its selected index is also the index into
            // MListTask.
            var idx = VListTask.SelectedIndex;
            if (idx < 0)
            {
                return;
            }
            this.curjob = MListTask[idx].JobName;
        }
        private void OnPrinterTypes(object sender, RoutedEventArgs e)
        {
            new WelviVia.dialog.MngPrinter.WpfPrinterType { Owner = this }.ShowDialog();
        }

        public void OnCheckValid(Object Sender, RoutedEventArgs e)
        {
            var devname = @"\\?\usb#vid_0483&pid_5720#11101800002#{28d78fad-5a12-11d1-ae5b-0000f803a8c2}";
            // Opens a USB channel on one fixed device path with the open flag set to true,
            // independent of the printer selected in the combo box.
            m_usb = new BRAVATIXChannelUsb(devname);
            m_usb.OpenPrinter(true);

            // The model is read on a separate thread after a fixed 3000 ms wait, not on a
            // completion signal; if the printer has not answered by then, whatever m_Style holds
            // is shown.
            new System.Threading.Thread(() =>
            {
                System.Threading.Thread.Sleep(3000);
                Clog.V("打印机型号=" + m_usb.m_Style);
                this.MStyleName = m_usb.PrinterName + m_usb.m_Style;
            }).Start();
        }

        public override void AddMsg(string msg)
        {
            Clog.V(msg);
            // Trimming starts only above 1000 entries and removes the oldest down to 300, so at
            // 1001 entries 701 are removed and the new message makes 301.
            if (this.ListMsg.Count > 1000)
            {
                while (this.ListMsg.Count > 300)
                {
                    this.ListMsg.RemoveAt(0);
                }
            }
            // Each line is prefixed with the local time in brackets as hours, minutes and seconds.
            msg = "[" + DateTime.Now.ToString("HH:mm:ss") + "]" + msg;
            try
            {
                // A failed add is logged as a warning instead of propagating to the caller.
                this.ListMsg.Add(msg);
            }
            catch (Exception ex)
            {
                Clog.W("AddMsg:" + ex.Message);
            }
        }

        public override void AddMsgDelay(string v)
        {
            this.AddMsg(v);
            // Blocks the calling thread for 800 ms after each message.
            BRAVATIXTask.Sleep(800);
        }

        public override void ChangeWorkStatus(PrintWorkStatus status)
        {
        }

        public override void ChangePrinterStatus(UInt32 status)
        {
            // Keeps the raw number and its text from BRAVATIXChannelBase.GetStatusStr side by side, as
            // the XAML shows both in one line.
            MPrinterStatus = status.ToString();
            MPrinterStatusStr = BRAVATIXChannelBase.GetStatusStr(status);
        }

        public override void ImShowCurPageBitmap()
        {
        }

        public override void SetRecordIdx(int pageNo, int recordIdx)
        {
        }

        private void PrinterMng_SourceInitialized(object sender, EventArgs e)
        {
            MHandle = new WindowInteropHelper(this).Handle;

            HwndSource source = HwndSource.FromHwnd(MHandle);
            // Hooks into this window's message loop so the USB and SPP messages reach WndProc.
            source.AddHook(new HwndSourceHook(WndProc));
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref Boolean handled)
        {
            switch (msg)
            {
                case WM_USB_DEVICE_CHANGED:
                    Clog.V("USB 设备变动");
                    ReloadPrinterList();
                    break;
                case WM_SPP_SEARCH_DONE:
                    Clog.V("SPP 搜索完成:" + BRAVATIXChannelSpp.BluePrinterList.Count);
                    ReloadPrinterList();
                    break;
            }
            // Returning zero and leaving handled false lets every message, including these two,
            // continue to normal window processing.
            return IntPtr.Zero;
        }
    }
}
