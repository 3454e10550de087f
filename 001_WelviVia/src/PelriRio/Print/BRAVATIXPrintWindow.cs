/*
 * Base WPF window that shows how far a print job has got in three stages: pages prepared, pages
 * sent and pages confirmed finished. Each stage has an int counter whose setter rewrites a display
 * string fetched by key through Clang.Get. Those strings, like the printer name, channel, battery
 * and status, raise PropertyChanged only when the value changes, so bindings update. Callers run
 * the Init methods with page totals before the Inc methods. Derived windows override the empty
 * virtual hooks such as AddMsg.
 */
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows;
using PelriRio.Bean;
using PelriRio.Utils;

namespace PelriRio.Print
{
    public class BRAVATIXPrintWindow : Window, INotifyPropertyChanged
    {
		public BeanPrinter M_printer;
		public bool M_userControl;

		//作业推进方向 0 正向 1 逆向 2 正向非最大宽度 3逆向非最大宽度
		public int M_paperDirection;

		private string _mPrinterName;
		private string _mChannelType;
		private string _mPrinterBattery;
		private string _MPrinterStatus;
		private PrintWorkStatus _WorkStatus;
		private string _PrepareTotal;
		private string _PreparePageNo;
		private string _PrintTotal;
		private string _PrintPageNo;
		private string _CompleteTotal;
		private string _CompletePageNo;

		public string MPrinterName
		{
			get => _mPrinterName;
			set
			{
				// string.Equals skips the notification when the text is unchanged, including null
				// to null.
				if (string.Equals(_mPrinterName, value)) return;
				_mPrinterName = value;
				OnPropertyChanged(nameof(MPrinterName));
			}
		}

		public string MChannelType
		{
			get => _mChannelType;
			set
			{
				if (string.Equals(_mChannelType, value)) return;
				_mChannelType = value;
				OnPropertyChanged(nameof(MChannelType));
			}
		}

		public string MPrinterBattery
		{
			get => _mPrinterBattery;
			set
			{
				if (string.Equals(_mPrinterBattery, value)) return;
				_mPrinterBattery = value;
				OnPropertyChanged(nameof(MPrinterBattery));
			}
		}
		public string MPrinterStatus
		{
			get => _MPrinterStatus;
			set
			{
				if (string.Equals(_MPrinterStatus, value)) return;
				_MPrinterStatus = value;
				OnPropertyChanged(nameof(MPrinterStatus));
			}
		}

		public PrintWorkStatus WorkStatus
		{
			get => _WorkStatus;
			set
			{
				if (_WorkStatus == value) return;
				_WorkStatus = value;
				OnPropertyChanged(nameof(WorkStatus));
			}
		}
		public Bitmap MCurPrintPageBmp; //当前打印成功的要显示的标签

		public int[] printPages;

		public string PrepareTotal
		{
			get => _PrepareTotal;
			set
			{
				if (string.Equals(_PrepareTotal, value)) return;
				_PrepareTotal = value;
				OnPropertyChanged(nameof(PrepareTotal));
			}
		}

		public string PreparePageNo
		{
			get => _PreparePageNo;
			set
			{
				if (string.Equals(_PreparePageNo, value)) return;
				_PreparePageNo = value;
				OnPropertyChanged(nameof(PreparePageNo));
			}
		}

		public int CurBuildPageNo
		{
			get => _buildPageCurNo;
			set
			{
				if (_buildPageCurNo == value) return;
				_buildPageCurNo = value;
				OnPropertyChanged(nameof(CurBuildPageNo));
				// Zero or below shows the not-started text, a number past the total shows the
				// complete text, and anything else shows the page number; for example, with a
				// total of 5, page 6 reads as complete.
				if (_buildPageCurNo <= 0)
				{
					PreparePageNo = PelriRio.Utils.Clang.Get("P_NOTSTART");
				}
				else if (_buildPageCurNo > _buildPageTotal)
				{
					PreparePageNo = PelriRio.Utils.Clang.Get("P_COMPLETE");
				}
				else
				{
					PreparePageNo = _buildPageCurNo.ToString();
				}
			}
		}
		private int _buildPageCurNo = 0;		//当前生成页码/测试也是改状态
		private int _buildPageTotal = 0;		//总页数

		/// <summary>
		/// The total is stored before the counter is reset because the setter compares against it;
		/// if the counter is already 0, the setter returns early, so PreparePageNo is also set
		/// here.
		/// </summary>
		public void InitBuildPageNo(int npage)
		{
			_buildPageTotal = npage;
			this.CurBuildPageNo = 0;
			PreparePageNo = PelriRio.Utils.Clang.Get("P_NOTSTART");
			PrepareTotal = npage.ToString();
		}
		public void IncBuildPageNo()
		{
			// The sixth call after InitBuildPageNo(5) exceeds the total, so the text switches to
			// complete.
			CurBuildPageNo++;
		}
		public string PrintTotal
		{
			get => _PrintTotal;
			set
			{
				if (string.Equals(_PrintTotal, value)) return;
				_PrintTotal = value;
				OnPropertyChanged(nameof(PrintTotal));
			}
		}

		public string PrintPageNo
		{
			get => _PrintPageNo;
			set
			{
				if (string.Equals(_PrintPageNo, value)) return;
				_PrintPageNo = value;
				OnPropertyChanged(nameof(PrintPageNo));
			}
		}

		public int CurPrintPageNo
		{
			get => _curPrintPageNo;
			set
			{
				if (_curPrintPageNo == value) return;
				// Negative values are clamped to 0 before being stored, so the not-started text
				// follows.
				_curPrintPageNo = value <= 0 ? 0 : value;//发送成功或撕纸后开始打印有值
				OnPropertyChanged(nameof(CurPrintPageNo));
				if (_curPrintPageNo <= 0)
				{
					PrintPageNo = PelriRio.Utils.Clang.Get("P_NOTSTART");
				}
				else if (_curPrintPageNo > _printPageTotal)
				{
					PrintPageNo = PelriRio.Utils.Clang.Get("P_COMPLETE");
				}
				else
				{
					PrintPageNo = _curPrintPageNo.ToString();
				}
			}
		}
		private int _curPrintPageNo = 0;
		private int _printPageTotal = 0;
		 
		/// <summary>
		/// CompleteTotal receives the same total as PrintTotal; as in InitBuildPageNo, the total is
		/// stored before the counter is reset.
		/// </summary>
		public void InitPrintPageNo(int ntotal)
		{
			_printPageTotal = ntotal;
			PrintTotal = ntotal.ToString();

			CompleteTotal = ntotal.ToString();
			this.CurPrintPageNo = 0;
			PrintPageNo = PelriRio.Utils.Clang.Get("P_NOTSTART");
		}
		public void IncPrintPageNo( int nCopy)
		{
			// Advances by copies; with a total of 10 and nCopy 3, the fourth call reaches 12 and
			// shows complete.
			this.CurPrintPageNo += nCopy;
		}

		/// <summary>
		/// Read-only view of the total set by InitPrintPageNo.
		/// </summary>
		public int PrintTotalPageNum => _printPageTotal;

		public string CompleteTotal
		{
			get => _CompleteTotal;
			set
			{
				if (string.Equals(_CompleteTotal, value)) return;
				_CompleteTotal = value;
				OnPropertyChanged(nameof(CompleteTotal));
			}
		}

		public string CompletePageNo
		{
			get => _CompletePageNo;
			set
			{
				if (string.Equals(_CompletePageNo, value)) return;
				_CompletePageNo = value;
				OnPropertyChanged(nameof(CompletePageNo));
			}
		}

		public int CurFinishPageNo
		{
			get => _curFinishPageNo;
			set
			{
				if (_curFinishPageNo == value) return;
				_curFinishPageNo = value <= 0 ? 0 : value;
				OnPropertyChanged(nameof(CurFinishPageNo));
				// Unlike the other counters there is no complete state: any positive count is
				// formatted into the T_PageNo text.
				if (_curFinishPageNo <= 0)
				{
                    CompletePageNo = PelriRio.Utils.Clang.Get("T_NoRespond");
				}
				else
				{
                    CompletePageNo = string.Format(PelriRio.Utils.Clang.Get("T_PageNo"), _curFinishPageNo);
				}
			}
		}
		private int _curFinishPageNo = 0;
		public void IncFinishedPageNo()
		{
			CurFinishPageNo++;
		}
		public void InitFinishPageNo()
		{
			CurFinishPageNo = 0;
		}

		//适用于 第1页  第2页 的情况
		public void SetFinishPageNo(int p)
		{
			// Logs the success message first, then sets the counter straight to p instead of
			// incrementing it.
			AddMsg(string.Format(PelriRio.Utils.Clang.Get("T_SuccessPage"), p));
			this.CurFinishPageNo = p;
		}

		/// <summary>
		/// Empty hooks for derived windows; the base class does nothing with these calls.
		/// </summary>
		public virtual void AddMsg(string msg) { }
		public virtual void AddMsgDelay(string v) { }
		public virtual void ChangeWorkStatus(PrintWorkStatus status) { }
		public virtual void ChangePrinterStatus(uint status) { }
		public virtual void ImShowCurPageBitmap() { }
		public virtual void SetRecordIdx(int pageNo,int recordIdx) { }

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// CallerMemberName fills in the calling member's name when none is passed; the setters
		/// above pass nameof explicitly.
		/// </summary>
		protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}

		protected virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
		{
			// The null-conditional invoke drops changes raised before anything subscribes.
			PropertyChanged?.Invoke(this, eventArgs);
		}

		/// <summary>
		/// Sets the field and raises PropertyChanged when the value differs; returns whether it
		/// changed.
		/// </summary>
		protected bool SetAndNotify<T>(ref T field, T value, [CallerMemberName] string propertyName = "")
		{
			if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(field, value)) return false;
			field = value;
			OnPropertyChanged(propertyName);
			return true;
		}
	}
}
