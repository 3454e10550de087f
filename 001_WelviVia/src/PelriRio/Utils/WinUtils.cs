/*
 * Sends Win32 window messages between the application's windows. SetMainHandle stores a handle
 * once, and that handle is the target of the refresh and print-control helpers. SendMessageToAll
 * finds other windows by title. The class also declares the User32 imports, the WM_COPYDATA
 * layout, device-change codes and the application's own message numbers built on USER.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PelriRio.Utils
{
    public class WinUtils
    {
        [DllImport("User32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, ref MsgAny lParam);
        /// <summary>
        /// PostMessage queues the message and returns at once, while SendMessage waits for the
        /// target window to handle it; in both, the MsgAny is passed by reference as lParam.
        /// </summary>
        [DllImport("User32.dll")]
        public static extern int PostMessage(IntPtr hWnd, int Msg, int wParam, ref MsgAny lParam);
        [DllImport("User32.dll")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("User32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int Msg,int wParam, ref COPYDATASTRUCT lParam);

        /// <summary>
        /// Layout for WM_COPYDATA: dwData is a caller tag, cbData the byte count, and lpData is
        /// marshalled as an ANSI null-terminated string.
        /// </summary>
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;

            public int cbData;
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpData;
        }
        public const int WM_COPYDATA = 0x4A;

		//usb msg  
		public const int WM_DEVICECHANGE = 0x0219;
		public const int DBT_DEVICEARRIVAL = 0x8000; // = 32768;              // system detected a new device  
		public const int DBT_DEVICEQUERYREMOVE = 0x8001;//=32769            // wants to remove, may fail  0x8001  
		public const int DBT_DEVICEQUERYREMOVEFAILED = 0x8002;//=32770     // removal aborted  
		public const int DBT_DEVICEREMOVEPENDING = 0x8003;//=32771         // about to remove, still available  
		public const int DBT_DEVICEREMOVECOMPLETE = 0x8004;//=32772         // device is gone  
		public const int DBT_DEVICETYPESPECIFIC = 0x8005;//=32773     // type specific event  
		public const int DBT_CUSTOMEVENT = 0x8006;//=32774  

		public const int DBT_DEVNODES_CHANGED = 0x0007;//=7  
		public const int DBT_QUERYCHANGECONFIG = 0X0017;//=23  
		public const int DBT_CONFIGCHANGED = 0X0018;//=24  
		public const int DBT_CONFIGCHANGECANCELED = 0X0019;//=25  
		public const int DBT_USERDEFINED = 0XFFFF;//=65535 

		/// <summary>
		/// The application's message numbers are USER plus an offset, for example MYMSG_NEWDEVICE
		/// is 0x0801.
		/// </summary>
		public const int USER = 0x0800;//2048
		public const int MYMSG_NEWDEVICE = USER + 0x0001;	
		public const int MYMSG_REFRESH_LANGUAGE = USER + 2;	
		public const int MYMSG_REFRESH_ATTRIBUTE = USER + 3;
		public const int MYMSG_REFRESH_SETTING = USER + 4;

		public const int MYMSG_BLUETOOTH_CHANGED = USER + 17;
		public const int MYMSG_BUILDPAGE = USER + 21;
		public const int MYMSG_BUILDLARGER = USER + 22;
		public const int MYMSG_OPENLABEL= USER + 30; //打开标签
		public const int MYMSG_JOBCHANNEL = USER + 31;
		public const int MYMSG_START_JOBPRINT = USER + 32; //作业通讯完成后会发消息识别
		public const int MYMSG_START_PARPRINT = USER + 33;
		public const int MYMSG_STOP_PARPRINT = USER + 34;

		/// <summary>
		/// Target of every helper below; it stays IntPtr.Zero until SetMainHandle is called.
		/// </summary>
		static IntPtr mainHandle;

		public static void SetMainHandle(IntPtr handle)
		{
			mainHandle = handle;
		}

		public static void Refresh_Attr_Window()
		{
			MsgAny nm = default(MsgAny);
			// SendMessage blocks until the main window has handled the refresh; the default MsgAny
			// only fills the lParam slot.
			SendMessage(mainHandle, MYMSG_REFRESH_ATTRIBUTE, 0,  ref nm);
		}
        public static void Refresh_JobChannel(int idx)
        {
            MsgAny nm = default(MsgAny);
            // Posted rather than sent, so this returns without waiting; the channel index travels
            // in wParam.
            PostMessage(mainHandle, MYMSG_JOBCHANNEL, idx, ref nm);
        }

        public static void Start_JobPrint()
        {
            MsgAny nm = default(MsgAny);
            SendMessage(mainHandle, MYMSG_START_JOBPRINT, 0, ref nm);
        }
        public static void Start_ParallelPrint()
		{
			MsgAny nm = default(MsgAny);
			SendMessage(mainHandle, MYMSG_START_PARPRINT, 0, ref nm);
		}
		public static void Stop_ParallelPrint()
		{
			MsgAny nm = default(MsgAny);
			SendMessage(mainHandle, MYMSG_STOP_PARPRINT, 0, ref nm);
		}

		public static void SendMessageToAll(List<string> windows,int wm,MsgAny msg)
		{
			for (int i = 0; i < windows.Count;i++)
			{
				// Each entry is matched by window title alone, with a null class name; titles with
				// no open window are skipped.
				IntPtr l_hWnd = WinUtils.FindWindow(null, windows[i]);
				if (l_hWnd != IntPtr.Zero)
				{
					Clog.V("通知:" + windows[i]);
					// The same msg is sent to each window found, in list order, with wParam 0, and
					// each send waits for that window.
					WinUtils.SendMessage(l_hWnd, wm, 0, ref msg);
				}
			}
		}
    }
}
