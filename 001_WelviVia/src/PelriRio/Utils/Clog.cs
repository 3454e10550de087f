/*
 * Static logger. It prefixes each message with a time-and-letter header and drops it if its
 * numeric level exceeds gDebugLevel. Otherwise it queues the message in memory, prints it to the
 * console and appends it to a day-of-month text file. Init should run first so the log directory
 * exists and the last written day is read from the ini store. Refresh later drains the queue into
 * a WinForms ListBox set by SetCtrl, or else into the gShowMsg callback; with neither, it only
 * trims the queue.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using PelriRio.Utils;



//--------------------------------------------
//	程序日志文件
//--------------------------------------------
namespace PelriRio.Utils
{
	public class Clog
	{
		/// <summary>
		/// Messages with a level above this value are dropped. Levels run E 1, W 2, N 3, I 4, V 6
		/// and D 8, so 9 keeps everything and 2 keeps only errors and warnings.
		/// </summary>
		public static int gDebugLevel = 9;

		//界面上的日志显示窗口(CListBox 接口)
		static ListBox mlogBox = null;
		//WPF 日志窗口：Refresh 时逐条交给它
		public static Action<string> gShowMsg = null;
		//日志写在的根目录.
		static string mlogDir = null;

		/// <summary>
		/// Holds the yy-MM-dd date of the last day a file was opened; a different current date
		/// makes the next write start a fresh file.
		/// </summary>
		static string mLastWriteDay = null;
		static string mLogFile = null;

		static readonly List<string> mlist = new List<string>();
		/// <summary>
		/// mlock guards mlist between writers and Refresh, and lockObj serializes file writes.
		/// DoLog takes lockObj before mlock, while Refresh takes only mlock.
		/// </summary>
		static readonly object mlock = new object();
		static readonly object lockObj = new object();

		public static void Init()
		{
			mLastWriteDay = IMJini.GetInstance().IniReadValue("LOG", "LASTDAY");
			SetDirAndLogFile();
		}
		private static void SetDirAndLogFile()
		{
			// System.IO.Directory.GetCurrentDirectory()与Application.StartupPath是有区别的
			// 第一个是以路径变化而变化的，而StartupPath则是主应用程序启动的目录
			mlogDir = AppDomain.CurrentDomain.BaseDirectory + "\\Log";
			// Files are named by day of month, so there are at most 31 of them and each name comes
			// back every month.
			mLogFile = mlogDir + "\\" + DateTime.Now.ToString("dd") + ".txt";
			if (!Directory.Exists(mlogDir))
			{
				Directory.CreateDirectory(mlogDir);
			}
		}

		public static string GetLogDir()
		{
			return mlogDir;
		}

		/// <summary>
		/// 功能：设置日志输出界面，用于调出日志窗口。
		/// </summary>
		public static void SetCtrl(ListBox listBox)
		{
			Clog.mlogBox = listBox;
		}

		/// <summary>
		/// 非文件日志，输出堆栈
		/// </summary>
		public static void Vstack(string format, params object[] arg)
		{
			string logheader = LogHeader("E") + string.Format(format, arg);
			DoLog(1, logheader);

			StackTrace trace = new StackTrace(true);
			// Starts at frame 1 to skip Vstack itself and logs at most seven callers. File names
			// and line numbers depend on debug symbols being available.
			for (int i = 1; i < trace.FrameCount && i < 8; i++)
			{
				System.Diagnostics.StackFrame frame = trace.GetFrame(i);
				logheader = frame.GetFileName() + "." + frame.GetMethod().Name + ":" + frame.GetFileLineNumber();
				DoLog(1, logheader);
			}
		}


		public static void E(System.Exception exception, string format, params object[] arg)
		{
			string logheader = LogHeader("E") + string.Format(format, arg) ;

			DoLog(1, logheader);

			// The exception's stack trace goes on a separate line; its message appears only if the
			// caller puts it in format.
			logheader = exception.StackTrace;

			DoLog(1, logheader);
		}

		public static void W(string format, params object[] arg)
		{
			string logheader = LogHeader("W") + string.Format(format, arg);

			Clog.DoLog(2, logheader);
		}

		public static void N(string format, params object[] arg)
		{
			string logheader = Clog.LogHeader("N") + string.Format(format, arg);
			Clog.DoLog(3, logheader);
		}

		public static void I(string format, params object[] arg)
		{
			string logheader = Clog.LogHeader("I") + string.Format(format, arg);
			Clog.DoLog(4, logheader);
		}

		public static void V(string format, params object[] arg)
		{
			string logheader = Clog.LogHeader("V") + string.Format(format, arg);
			Clog.DoLog(6, logheader);
		}

		public static void D(string format, params object[] arg)
		{
			string logheader = Clog.LogHeader("D") + string.Format(format, arg);
			Clog.DoLog(8, logheader);
		}

		/// <summary>
		/// 加入时间戳
		/// </summary>

		private static string LogHeader(string Level)
		{
			// For example, "[14:03:22W]" for a warning.
			return "[" + DateTime.Now.ToString("HH:mm:ss") + Level + "]";
		}


		/// <summary>
		/// 真正写日志的位置函数
		/// </summary>

		private static void DoLog(int level, string ss)
		{
			if (level > gDebugLevel)
				return;

			lock (lockObj)
			{
				Add(ss);

				//写到调试控制面板 
				Console.WriteLine(ss);
				//写到日志文件中
				try
				{
					string today = DateTime.Now.ToString("yy-MM-dd");
					StreamWriter fileWriter;
					// On the first write of a new day, CreateText truncates the file, replacing
					// the one from the same day of the previous month. Later writes that day
					// append.
					if (!today.Equals(mLastWriteDay))
					{
						//到了新的一天的时候

						if (BRAVATIXString.IsNullOrEmpty(mlogDir))
						{
							// Used when Init never set a directory: the TMP folder plus "Log" and
							// the executable's name, so C:\Temp\LogApp for App.exe when TMP is
							// C:\Temp.
							mlogDir = Environment.GetEnvironmentVariable("TMP") + "\\Log"
								+ Path.GetFileNameWithoutExtension(Application.ExecutablePath);
						}
						mLogFile = mlogDir + "\\" + DateTime.Now.ToString("dd") + ".txt";
						mLastWriteDay = today;

						// Because Init reloads LASTDAY, a restart later the same day appends
						// instead of truncating.
						IMJini ini = IMJini.GetInstance();
						ini.IniWriteValue("LOG", "LASTDAY", mLastWriteDay);
						ini.Commit();  
						//这里一定要加，不然意外关机，下次不知道从哪一天开始写

						
						fileWriter = File.CreateText(mLogFile);
					}
					else
					{
						fileWriter = File.AppendText(mLogFile);
					}


					fileWriter.WriteLine(ss);//随便写长度都可以
					fileWriter.Flush();
					fileWriter.Close();
					fileWriter.Dispose();
				}
				catch (IOException e)
				{
					// Only IOException is caught, which includes a missing directory or file; its
					// message goes to the in-memory list.
					Add(e.Message);
				}
			}
		}

		private static void Add(string msg)
		{
			lock (mlock)
			{
				mlist.Add(msg);
			}
		}

		public static void Refresh()
		{
			lock (mlock)
			{
				if (mlogBox != null)
				{
					//判断用户是否是翻看记录
					bool isAddr = false;

					// Auto-scrolls only if the box is not full or the view is within 10 rows of
					// the bottom. For example, a height of 200 and an item height of 20 give 10
					// rows, so with 100 items TopIndex must be at least 80.
					int maxRow = mlogBox.Height / mlogBox.ItemHeight;
					if (mlogBox.Items.Count < maxRow ||
						 mlogBox.TopIndex >= mlogBox.Items.Count - maxRow - 10)
					{
						isAddr = true;
					}

					//先只保留1000条记录
					int i = mlogBox.Items.Count - 1000;
					// The oldest entries are removed before the new batch is added, so the box can
					// hold 1000 lines plus the queued ones until the next Refresh.
					while (i-- > 0)
					{
						mlogBox.Items.RemoveAt(0);
					}


					for (int c = 0; c < mlist.Count; c++)
					{
						mlogBox.Items.Add(mlist[c]);
					}

					if (isAddr)
					{
						mlogBox.TopIndex = mlogBox.Items.Count - maxRow;
					}

					mlist.Clear();
				}
				else if (gShowMsg != null)
				{
					foreach (string m in mlist)
					{
						// gShowMsg receives each line in order, and the queue is then emptied.
						gShowMsg(m);
					}
					mlist.Clear();
				}
				else
				{
					// With no display attached, the queue keeps only its newest 1000 lines.
					int i = mlist.Count - 1000;
					while (i-- > 0)
					{
						mlist.RemoveAt(0);
					}
				}
			}
		}



		/// <summary>
		/// 功能：输出堆栈信息来
		/// </summary>
		public static void PTrace()
		{
			// 获取调用堆栈
			StackTrace stackTrace = new StackTrace(true);
			// 获取当前堆栈帧
			StackFrame[] stackFrames = stackTrace.GetFrames();

			// Every frame, including PTrace itself, produces four lines at level 1.
			foreach (StackFrame frame in stackFrames)
			{
				string methodName = frame.GetMethod().Name;
				string fileName = frame.GetFileName();
				int lineNumber = frame.GetFileLineNumber();
				int columnNumber = frame.GetFileColumnNumber();

				DoLog(1, $"Method: {methodName}");
				DoLog(1, $"File: {fileName}");
				DoLog(1, $"Line: {lineNumber}");
				DoLog(1, $"Column: {columnNumber}");
			}
		}
	}
}
