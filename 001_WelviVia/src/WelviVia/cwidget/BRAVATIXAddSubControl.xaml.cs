/*
 * Percentage stepper whose plus and minus areas scale Num by ten percent, with direct editing in
 * the text box. Every assignment to Num is clamped into MinNum..MaxNum, announced through
 * PropertyChanged and then the bubbling ChangeValueF routed event. LastValidStr is shared by the
 * Num setter and the TextChanged handler so invalid typing rolls back to the last accepted text.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WelviVia.cwidget {
	/// <summary>
	/// BRAVATIXAddSubControl.xaml 的交互逻辑
	/// </summary>
	public partial class BRAVATIXAddSubControl : UserControl, INotifyPropertyChanged {
		public BRAVATIXAddSubControl () {
			this.InitializeComponent ();
			// Lets the XAML bindings resolve against this control's own notifying properties.
			this.DataContext = this;
		}
		private string _img;
		private bool _isLock;
		private Visibility _titleVisibility;
		private double _btnWidth = 50;
		private double _btnHeight = 50;
		private int _Num = 100;
		private string _unit = "%";
		private int _maxNum = 300;
		private int _minNum = 10;

		// 按钮图标路径
		public String Img {
			get { return _img; }
			set {
				if (Equals (_img, value)) {
					return;
				}
				_img = value;
				// 执行属性变化绑定
				this.OnPropertyChanged (nameof (Img));
			}
		}

		// 按钮宽度
		public double BtnWidth {
			get { return _btnWidth; }
			set {
				if (_btnWidth == value) {
					return;
				}
				_btnWidth = value;
				this.OnPropertyChanged (nameof (BtnWidth));
			}
		}

		// 按钮高度
		public double BtnHeight {
			get { return _btnHeight; }
			set {
				if (_btnHeight == value) {
					return;
				}
				_btnHeight = value;
				this.OnPropertyChanged (nameof (BtnHeight));
			}
		}

		public Boolean IsLock {
			get { return _isLock; }
			set {
				if (_isLock == value) {
					return;
				}
				_isLock = value;
				this.OnPropertyChanged (nameof (IsLock));
			}
		}

		// 标题框是否可见
		public Visibility TitleVisibility {
			get { return _titleVisibility; }
			set {
				if (_titleVisibility == value) {
					return;
				}
				_titleVisibility = value;
				this.OnPropertyChanged (nameof (TitleVisibility));
			}
		}

		// 尺寸单位
		public string Unit {
			get { return _unit; }
			set {
				if (Equals (_unit, value)) {
					return;
				}
				_unit = value;
				// 执行属性变化绑定
				this.OnPropertyChanged (nameof (Unit));
			}
		}

		private string LastValidStr;
		// 尺寸数值
		public int Num {
			get { return _Num; }
			set {
				// Out-of-range values are replaced, not rejected: with the defaults 500 becomes
				// 300 and 3 becomes 10. PropertyChanged is raised even when nothing changed,
				// pushing the clamped value back into the text box.
				if (value < MinNum) {
					this._Num = MinNum;
					this.OnPropertyChanged (nameof (Num));
				} else if (value > MaxNum) {
					this._Num = MaxNum;
					this.OnPropertyChanged (nameof (Num));
				} else {
					this._Num = value;
					this.OnPropertyChanged (nameof (Num));
				}

				this.LastValidStr = _Num.ToString ();
				// Fires on every assignment, including clamped or repeated values.
				this.OnNumChangedEvent ();
			}
		}

		// 尺寸数值的最大数
		public int MaxNum {
			get { return _maxNum; }
			set {
				if (_maxNum == value) {
					return;
				}
				_maxNum = value;
				this.OnPropertyChanged (nameof (MaxNum));
			}
		}

		// 尺寸数值的最小数
		public int MinNum {
			get { return _minNum; }
			set {
				if (_minNum == value) {
					return;
				}
				_minNum = value;
				this.OnPropertyChanged (nameof (MinNum));
			}
		}

		public void OnNumChangedEvent () {
			RoutedEventArgs arg = new RoutedEventArgs (changeValueEvent, this);
			this.RaiseEvent (arg);
		}

		/// <summary>
		/// The callback runs only on a change, so tb stays empty until Title gets a value other
		/// than the default; XAML and bindings call SetValue directly, so this callback, not the
		/// setter, is what updates tb.
		/// </summary>
		public static readonly DependencyProperty TitleProperty = DependencyProperty
			.Register ("Title", typeof (string), typeof (BRAVATIXAddSubControl), new PropertyMetadata ("Text", OnChangeTitle));

		public string Title {
			get { return (string)GetValue (TitleProperty); }
			set {
				if (Equals (this.Title, value)) {
					return;
				}
				SetValue (TitleProperty, value);
				this.OnPropertyChanged (nameof (Title));
			}
		}
		// 为属性值更改的回调函数 修改控件内部的值
		private static void OnChangeTitle (DependencyObject sender, DependencyPropertyChangedEventArgs args) {
			BRAVATIXAddSubControl edit = (BRAVATIXAddSubControl)sender;
			// 处理属性值更改的事件
			edit.OnChangeTextValue (args);
		}
		protected void OnChangeTextValue (DependencyPropertyChangedEventArgs e) {
			this.tb.Text = e.NewValue?.ToString ();
		}
		private void Add (object sender, MouseButtonEventArgs e) {
			// Ten percent growth, truncated: 100 gives 110, 15 gives 16 (16.5 truncated).
			int addNum = (int)(Num * 1.1);
			// 两个值 最小值
			Num = Math.Min (addNum, this.MaxNum);
		}

		private void Sub (object sender, MouseButtonEventArgs e) {
			// 100 gives 90; at 10 the result 9 is lifted back to MinNum.
			int addNum = (int)(Num * 0.9);
			// 最大值
			Num = Math.Max (addNum, this.MinNum);
		}

		// 自定义路由事件
		public static readonly RoutedEvent changeValueEvent = EventManager.RegisterRoutedEvent ("ChangeValueF",
			RoutingStrategy.Bubble, typeof (RoutedEventHandler), typeof (BRAVATIXAddSubControl));
		/// <summary>
		/// Bubbles, so a parent element can handle changes from the steppers it contains.
		/// </summary>
		public event RoutedEventHandler ChangeValueF {
			add { this.AddHandler (changeValueEvent, value); }
			remove { this.RemoveHandler (changeValueEvent, value); }
		}

		/// <summary>
		/// Runs on each keystroke and each programmatic text change; an assignment below that
		/// alters the text raises it again. The Num binding writes back only when the box loses
		/// focus, the WPF default for TextBox.Text, so clamping happens then.
		/// </summary>
		private void OnChangeText (object sender, TextChangedEventArgs e) {
			TextBox textBox = sender as TextBox;
			try {
				int now;
				if (!Int32.TryParse (textBox.Text, out now)) {
					textBox.Text = this.LastValidStr;
					e.Handled = true;
				} else if (textBox.Text.Length > 6) {
					// Keeps the first six characters, e.g. 1234567 becomes 123456, which is also
					// the new fallback.
					textBox.Text = this.LastValidStr = textBox.Text.Substring (0, 6);
					e.Handled = true;
				} else {
					this.LastValidStr = textBox.Text;
				}
			} catch {
				textBox.Text = this.LastValidStr;
				e.Handled = true;
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged ([CallerMemberName] string propertyName = null) {
			this.OnPropertyChanged (new PropertyChangedEventArgs (propertyName));
		}

		protected virtual void OnPropertyChanged (PropertyChangedEventArgs eventArgs) {
			PropertyChanged?.Invoke (this, eventArgs);
		}
	}
}
