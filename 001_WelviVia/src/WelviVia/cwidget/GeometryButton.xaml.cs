/*
 * Bordered button face that draws vector path markup next to a caption. It is its own DataContext,
 * and the notifying CLR properties feed the XAML: CusWidth and CusThickness size the border,
 * PathStr, PathWidth and PathHeight give the icon, CusMargin spaces it, and Angle and ScaleX
 * rotate and mirror it about its centre. Text is a dependency property whose change callback
 * copies the value into the tb label.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace WelviVia.cwidget {
	/// <summary>
	/// GeometryButton.xaml 的交互逻辑
	/// </summary>
	public partial class GeometryButton : UserControl, INotifyPropertyChanged {
		public GeometryButton () {
			this.InitializeComponent ();
			this.DataContext = this;
		}

		private double _btnWidth = 60;
		/// <summary>
		/// Defaults: a one-unit border on all sides and an eight-unit gap to the left of the icon.
		/// </summary>
		private Thickness _btnBorder = new Thickness (1, 1, 1, 1);
		private Thickness _btnMargin = new Thickness (8, 0, 0, 0);
		private double _pathWidth = 13;
		private double _pathHeight = 13;
		/// <summary>
		/// The icon starts rotated a quarter turn; a ScaleX of -1 would mirror it horizontally, and
		/// both act around the icon's centre because RenderTransformOrigin is 0.5,0.5.
		/// </summary>
		private double _angle = 90;
		private double _scaleX = 1;

		public double CusWidth {
			get { return _btnWidth; }
			set {
				if (_btnWidth == value) {
					return;
				}
				_btnWidth = value;
				// 执行属性变化绑定
				this.OnPropertyChanged (nameof (CusWidth));
			}
		}

		public Thickness CusThickness {
			get { return _btnBorder; }
			set {
				if (_btnBorder == value) {
					return;
				}
				_btnBorder = value;
				// 执行属性变化绑定
				this.OnPropertyChanged (nameof (CusThickness));
			}
		}

		public Thickness CusMargin {
			get { return _btnMargin; }
			set {
				if (_btnMargin == value) {
					return;
				}
				_btnMargin = value;
				this.OnPropertyChanged (nameof (CusMargin));
			}
		}

		public double PathWidth {
			get { return _pathWidth; }
			set {
				if (_pathWidth == value) {
					return;
				}
				_pathWidth = value;
				this.OnPropertyChanged (nameof (PathWidth));
			}
		}

		public double PathHeight {
			get { return _pathHeight; }
			set {
				if (_pathHeight == value) {
					return;
				}
				_pathHeight = value;
				this.OnPropertyChanged (nameof (PathHeight));
			}
		}

		/// <summary>
		/// Path markup string that the binding converts to Geometry; while it is null the path
		/// draws nothing.
		/// </summary>
		private String pathStr;
		public String PathStr {
			get { return pathStr; }
			set {
				if (Equals (pathStr, value)) {
					return;
				}
				pathStr = value;
				this.OnPropertyChanged (nameof (PathStr));
			}
		}

		public double Angle {
			get { return _angle; }
			set {
				if (_angle == value) {
					return;
				}
				_angle = value;
				// 执行属性变化绑定
				this.OnPropertyChanged (nameof (Angle));
			}
		}

		public double ScaleX {
			get { return _scaleX; }
			set {
				if (_scaleX == value) {
					return;
				}
				_scaleX = value;
				// 执行属性变化绑定
				this.OnPropertyChanged (nameof (ScaleX));
			}
		}

		/// <summary>
		/// The callback runs only on a real change, so tb stays empty until Text is set to
		/// something other than the default; XAML and bindings call SetValue directly, bypassing
		/// the setter's PropertyChanged call.
		/// </summary>
		public static readonly DependencyProperty TextProperty = DependencyProperty.
			Register ("Text", typeof (string), typeof (GeometryButton), new PropertyMetadata ("TextBox", OnChangeTextValue));

		public string Text {
			get { return (string)GetValue (TextProperty); }
			set {
				if (Equals (this.Text, value)) {
					return;
				}
				SetValue (TextProperty, value);
				this.OnPropertyChanged (nameof (Text));
			}
		}

		// 为属性值更改的回调函数 修改控件内部的值
		private static void OnChangeTextValue (DependencyObject sender, DependencyPropertyChangedEventArgs args) {
			GeometryButton edit = (GeometryButton)sender;
			// 处理属性值更改的事件
			edit.OnChangeTextValue (args);
		}

		protected void OnChangeTextValue (DependencyPropertyChangedEventArgs e) {
			this.tb.Text = e.NewValue?.ToString ();
		}

		private bool _isback = false;
		public bool IsBack {
			get { return _isback; }
			set {
				if (_isback == value) {
					return;
				}
				_isback = value;
				this.OnPropertyChanged (nameof (IsBack));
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
