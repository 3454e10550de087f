/*
 * Runs the borderless main window's title bar and its native message handling. Once the window
 * handle exists, a hook receives window messages. Device-change notices go to DoOnChangeDevice,
 * which may start a USB printer search. The custom messages are passed to the view model found in
 * DataContext, and WM_COPYDATA is passed to the global main view. The title-bar handlers toggle
 * maximise by button or by two clicks within 300 ms, minimise, show the log form, and drag the
 * window with resizing suspended during the move.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using WelviVia.gl;
using PelriRio.Utils;

namespace WelviVia.Page.Main
{
    /// <summary>
    /// MainView.xaml 
    /// </summary>
    public partial class MainView : Window
    {
        /// <summary>
        /// Set in MainWindow_SourceInitialized, and stays IntPtr.Zero until the native window
        /// exists.
        /// </summary>
        public IntPtr MHandle; // 用于保存窗口句柄
        private readonly bool isFull;
        /// <summary>
        /// Click counter for Border_MouseDown, reset to 0 when its timer ticks or when a double
        /// click is recognised.
        /// </summary>
        private int times = 0;
        public MainView()
        {
            this.InitializeComponent();
            // The native handle does not exist yet in the constructor, so the message hook is
            // installed from SourceInitialized.
            this.SourceInitialized += this.MainWindow_SourceInitialized;
            if (Global.gl_runAsDebug)
            {
                PelriRio.Utils.Clog.gDebugLevel = 9;

            }
            else
            {
                // Outside debug runs the log form cannot be opened from the title bar.
                LogBtn.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Compared with dbch_devicetype so that only device interface broadcasts are read with the
        /// longer layout.
        /// </summary>
        const int DBT_DEVTYP_DEVICEINTERFACE = 5;

        const int WM_COPYDATA = 0x004A;
        const int WM_DEVICECHANGE = 0x0219;
        const int DBT_DEVNODES_CHANGED = 0x0007;
        const int DBT_DEVICEARRIVAL = 0x8000;
        const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        const int MYMSG_NEWDEVICE = 2049;
        const int MYMSG_LANUAGE_CHANGED = 2050;
        const int MYMSG_REFRESH_ATTR_WINDOW = 2051;
        const int MYMSG_NET_CONNECTED = 2052;
        const int MYMSG_BLUETOOTH_CHANGED = 2065;
        const int MYMSG_OPENLABEL = 2078;

        /// <summary>
        /// Sequential classes mirror the native broadcast layouts so Marshal.PtrToStructure can
        /// fill an existing instance in place. The header is read on its own first because every
        /// broadcast starts with these three fields.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
        class DEV_BROADCAST_HDR
        {
            public int dbch_size;
            public int dbch_devicetype;
            public int dbch_reserved;
        }

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
        class DEV_BROADCAST_DEVICEINTERFACE
        {
            public int dbcc_size;
            public int dbcc_devicetype;
            public int dbcc_reserved;
            public Guid dbcc_classguid;
            public char dbcc_name;
        }

        private void MainWindow_SourceInitialized(object sender, EventArgs e)
        {

            MHandle = new System.Windows.Interop.WindowInteropHelper(this).Handle;   //获取当前窗口句柄
            WinUtils.SetMainHandle(MHandle);
            // The hook sees each message before WPF handles it.
            System.Windows.Interop.HwndSource.FromHwnd(MHandle).AddHook(new System.Windows.Interop.HwndSourceHook(WndProc));
        }

        private void WelviViaMain_Closed(object sender, EventArgs e)
        {
            Console.WriteLine("目印已关闭！");
        }

        private void Max(object sender, MouseButtonEventArgs e)
        {
            if (this.WindowState == WindowState.Maximized)
            {
                this.WindowState = WindowState.Normal;
                // Swaps the max button icon for the geometry that matches the restored state.
                this.PthMax.Data = Geometry.Parse("M450 75H150A75 75 0 0 0 75 150V450A75 75 0 0 0 150 525H450A75 75 0 0 0 525 450V150A75 75 0 0 0 450 75zM150 475A25 25 0 0 1 125 450V150A25 25 0 0 1 150 125H450A25 25 0 0 1 475 150V450A25 25 0 0 1 450 475z");
                MainBorder.Margin = new Thickness(0.0, 0.0, 0.0, 0.0);
            }
            else
            {
                // Caps the maximised size at the work area, which excludes the taskbar, plus 8.
                // For example, a 1040 by 1920 work area gives limits of 1048 by 1928.
                this.MaxHeight = SystemParameters.WorkArea.Height+8;
                this.MaxWidth = SystemParameters.WorkArea.Width+8;
                this.WindowState = WindowState.Maximized;
                
                this.PthMax.Data = Geometry.Parse("M597.342-0h-426.667c-22.866-0.794-45.036 7.94-61.214 24.119s-24.913 38.349-24.119 61.214v426.667c-0.794 22.866 7.941 45.036 24.119 61.214s38.348 24.914 61.214 24.119h170.667v170.667c-0.794 22.866 7.941 45.036 24.119 61.214s38.348 24.914 61.215 24.119h426.667c22.865 0.795 45.035-7.94 61.214-24.119s24.913-38.348 24.119-61.214v-426.666c0.781-22.861-7.957-45.026-24.132-61.201s-38.34-24.913-61.201-24.132h-170.667v-170.667c0.781-22.861-7.957-45.026-24.132-61.201s-38.34-24.913-61.201-24.132zM170.675 512v-426.667h426.667v170.667h-170.667c-22.863-0.781-45.025 7.957-61.201 24.132s-24.915 38.34-24.133 61.201v170.667h-170.667zM426.675 768v-426.666h426.667v426.666h-426.667z");
                MainBorder.Margin = new Thickness(0.0, 0.0, 0.0, 0.0);
            }
        }

        private void Min(object sender, MouseButtonEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }
        private void OnLogClick(object sender, EventArgs e)
        {
            WelviVia.dialog.WpfLogShow.ShowOrHide();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (isFull)
            {
                return;
            }
            // DragMove throws InvalidOperationException when the left button is not down, and the
            // catch keeps that from reaching WPF.
            // ResizeMode is switched to NoResize for the drag, then restored from this saved
            // value.
            ResizeMode resizeTemp = this.ResizeMode;
            try
            {
                if (this.ResizeMode != ResizeMode.NoResize)
                {
                    this.ResizeMode = ResizeMode.NoResize;
                }
                this.UpdateLayout();
                // DragMove returns only after the mouse button is released, so the restore below
                // runs once the move is over.
                this.DragMove();
                if (this.ResizeMode != resizeTemp)
                {
                    this.ResizeMode = resizeTemp;
                }
                this.UpdateLayout();
            }
            catch (Exception)
            {
                // 捕捉 DragMove 异常行为
                this.ResizeMode = resizeTemp;
            }
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {

            // Each click counts and starts its own 300 ms timer whose tick clears the count.
            // Clicks at 0 and 200 ms give times 1 then 2, which is even, so Max toggles. If the
            // first timer ticks before the second click, the count restarts at 1 and nothing
            // toggles.
            times++;
            var timer = new System.Windows.Threading.DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 0, 0, 300);
            timer.Tick += (s, e1) =>
            {
                timer.IsEnabled = false;
                times = 0;

            };
            timer.IsEnabled = true;
            if (times % 2 == 0)
            {
                timer.IsEnabled = false;
                times = 0;
                Max(null, null);
            }
        }
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr pHdr, ref bool handled)
        {
            // Every case ends with IntPtr.Zero and handled is never set, so WPF still processes
            // each message after the hook.
            switch (msg)
            {
                case WM_DEVICECHANGE:
                    return DoOnChangeDevice(wParam, pHdr);
                case MYMSG_NEWDEVICE:
                    Clog.V("MYMSG_NEWDEVICE");
                    // Each view model call is skipped when DataContext is not a MainViewModel.
                    MainViewModel vm = this.DataContext as MainViewModel;
                    vm?.ReloadPrinterList();
                    break;
                case MYMSG_BLUETOOTH_CHANGED:
                    Clog.V("MYMSG_BLUETOOTH_CHANGED");
                    MainViewModel vm2 = this.DataContext as MainViewModel;
                    vm2?.ReloadPrinterList();
                    break;

                case MYMSG_LANUAGE_CHANGED:
                    MainViewModel vml = this.DataContext as MainViewModel;
                    vml?.RefreshAllSubFormsLanguage();
                    break;
                case MYMSG_NET_CONNECTED:
                    MainViewModel vm1 = this.DataContext as MainViewModel;
                    vm1?.RefreshMainSetting();
                    break;
                case MYMSG_REFRESH_ATTR_WINDOW:
                    Clog.V("MYMSG_REFRESH_ATTR_WINDOW");
                    break;
                case WM_COPYDATA:

                    // lParam points to a COPYDATASTRUCT sent by another process, and the string
                    // form of its lpData is used as the path of the file to open.
                    string filename = System.Runtime.InteropServices.Marshal.PtrToStructure<PelriRio.Utils.WinUtils.COPYDATASTRUCT>(pHdr).lpData.ToString();

                    Global.G_mainView.DoOpenLocalModelWithPath(filename, null);

                    break;
                case MYMSG_OPENLABEL:

                    Clog.V("MYMSG_OPENLABEL");

                    break;
            }

            return IntPtr.Zero;
        }

        private IntPtr DoOnChangeDevice(IntPtr wParam, IntPtr pHdr)
        {
            // Only the removal, arrival and node-change codes go on. Any other code returns at
            // once without a printer search.
            int wParamInt = wParam.ToInt32();
            switch (wParamInt)
            {
                case DBT_DEVICEREMOVECOMPLETE:
                    break;
                case DBT_DEVICEARRIVAL:
                    break;
                case DBT_DEVNODES_CHANGED:
                    break;
                default:
                    return IntPtr.Zero;
            }
            // For node changes lParam carries no broadcast structure, so the header is read only
            // for arrival and removal.
            if (wParamInt != DBT_DEVNODES_CHANGED)
            {


                DEV_BROADCAST_HDR lpdb = new DEV_BROADCAST_HDR();
                System.Runtime.InteropServices.Marshal.PtrToStructure(pHdr, lpdb);

                // Other broadcast types have a different layout past the header, so they are
                // logged and return without a printer search.
                if (lpdb.dbch_devicetype != DBT_DEVTYP_DEVICEINTERFACE)
                {
                    Clog.V("未知USB拔出或插入");

                    return IntPtr.Zero;
                }
                DEV_BROADCAST_DEVICEINTERFACE devBroadcastDeviceInterface = new DEV_BROADCAST_DEVICEINTERFACE();
                System.Runtime.InteropServices.Marshal.PtrToStructure(pHdr, devBroadcastDeviceInterface);

                // The name is upper-cased only for the log line below.
                string deviceName = devBroadcastDeviceInterface.dbcc_name.ToString();


                deviceName = deviceName.ToUpper();

                Clog.V(deviceName + (wParamInt == DBT_DEVICEARRIVAL ? "USB插入" : "USB拔出"));
            }
            Clog.V("WM_DEVICECHANGE:" + wParamInt.ToString());
            // Reached for every node change and for each device interface arrival or removal.
            PelriRio.Print.Channel.BRAVATIXChannelUsb.SearchUsbPrinterWithThread();
            return IntPtr.Zero;
        }
    }
}
