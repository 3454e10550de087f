/*
 * File-path field: the button's open-file dialog writes a confirmed choice into the FileName
 * dependency property, which the text box shows through an ElementName binding. Any text change,
 * typed or from the dialog, raises the argument-less FileNameChanged, so handlers read FileName
 * themselves. Img loads the icon through its change callback; IsLock makes the text box read-only.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace WelviVia.cwidget {
	/// <summary>
	/// FileInputBox.xaml 的交互逻辑
	/// </summary>
	public partial class FileInputBox : UserControl {
		/// <summary>
		/// Plain properties without change notification, so the image size bindings see only the
		/// value present when they first read it.
		/// </summary>
		public int ImgWidth { get; set; } = 40;
		public int ImgHeight { get; set; } = 20;
		public FileInputBox () {
			this.InitializeComponent ();
			this.theTextBox.TextChanged += new TextChangedEventHandler (this.theTextBox_TextChanged);
		}

		private void theButton_Click (object sender, RoutedEventArgs e) {

			var dlg = new Microsoft.Win32.OpenFileDialog ();

			bool? affirm = dlg.ShowDialog ();

			// On cancel ShowDialog returns false or null and FileName keeps its old value.
			if (affirm == true) {
				this.FileName = dlg.FileName;
			}
		}

		public string FileName {
			get { return (string)this.GetValue (FileNameProperty); }
			set { this.SetValue (FileNameProperty, value); }
		}

		public event EventHandler<EventArgs> FileNameChanged;
		public static readonly DependencyProperty FileNameProperty =
			DependencyProperty.Register ("FileName", typeof (string), typeof (FileInputBox));

		private void theTextBox_TextChanged (object sender, TextChangedEventArgs e) {
			// Marks the routed TextChanged as handled so it does not bubble out of this control.
			e.Handled = true;
			if (FileNameChanged != null) {
				FileNameChanged (this, EventArgs.Empty);
			}
		}

		public string Img {
			get { return (string)this.GetValue (ImgProperty); }
			set { this.SetValue (ImgProperty, value); }
		}

		public static readonly DependencyProperty ImgProperty =
			DependencyProperty.Register ("Img", typeof (string), typeof (FileInputBox), new PropertyMetadata ("初始化值", OnImgChanged));

		private static void OnImgChanged (DependencyObject sender, DependencyPropertyChangedEventArgs args) {
			FileInputBox edit = (FileInputBox)sender;
			// 处理属性值更改的事件
			edit.OnImgValueChanged (args);
		}

		protected void OnImgValueChanged (DependencyPropertyChangedEventArgs e) {
			// Paths starting with pack become absolute URIs, anything else relative. The callback
			// runs only on a change, so the default string is never loaded.
			if (this.Img != null) {
				// 给封面控件的图片属性进行赋值
				if (this.Img.StartsWith ("pack")) {
					this.img.Source = new BitmapImage (new Uri (this.Img, UriKind.Absolute));
				} else {
					this.img.Source = new BitmapImage (new Uri (this.Img, UriKind.Relative));
				}
			}
		}

		public bool IsLock {
			get { return (bool)this.GetValue (IsLockProperty); }
			set { this.SetValue (IsLockProperty, value); }
		}

		public static readonly DependencyProperty IsLockProperty =
			DependencyProperty.Register ("IsLock", typeof (bool), typeof (FileInputBox), new PropertyMetadata (false));
	}
}
