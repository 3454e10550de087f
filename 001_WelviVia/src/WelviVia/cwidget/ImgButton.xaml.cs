/*
 * A clickable tile that shows an image with a text label. Setting Text or Img runs a change
 * callback that writes the new value straight into the named text block and image elements. The
 * size, status and lock properties are held only for the XAML to bind to. The control makes itself
 * its own DataContext so that XAML resolves against these properties, and a mouse press on its
 * border raises Click.
 */
namespace WelviVia.cwidget {
    using HandyControl.Tools;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;


    /// <summary>
    /// ImgButton.xaml 的交互逻辑
    /// </summary>
    public partial class ImgButton : UserControl {

        /// <summary>
        /// A default value never runs the change callback, so tb keeps the text it was given in
        /// XAML until Text is first set to a different value.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
               DependencyProperty.Register("Text", typeof(string), typeof(ImgButton),
               new PropertyMetadata("TextBox", new PropertyChangedCallback(OnChangeText)));

        /// <summary>
        /// As with Text, the default string does not reach the callback, so img has no source until
        /// Img is assigned.
        /// </summary>
        public static readonly DependencyProperty ImgProperty =
             DependencyProperty.Register("Img", typeof(string), typeof(ImgButton), new PropertyMetadata("初始化值", new PropertyChangedCallback(OnImgChanged)));

        public static readonly DependencyProperty ImgButtonStatusProperty =
            DependencyProperty.Register("ImgButtonStatus", typeof(int), typeof(ImgButton), new PropertyMetadata(1));


        /// <summary>
        /// BindsTwoWayByDefault lets a plain {Binding} on IsLock write changes back to the source
        /// without naming Mode=TwoWay.
        /// </summary>
        public static readonly DependencyProperty IsLockProperty =
            DependencyProperty.Register("IsLock", typeof(bool), typeof(ImgButton), new FrameworkPropertyMetadata { BindsTwoWayByDefault = true, DefaultValue = false });

        public static readonly DependencyProperty ImgWidthProperty =
            DependencyProperty.Register("ImgWidth", typeof(double), typeof(ImgButton), new PropertyMetadata(18d));

        public static readonly DependencyProperty ImgHeightProperty =
            DependencyProperty.Register("ImgHeight", typeof(double), typeof(ImgButton), new PropertyMetadata(18d));


        /// <summary>
        /// These are plain CLR properties with no change notification, so bindings read them once
        /// and do not see later assignments.
        /// </summary>
        public double BtnWidth { get; set; } = 48;
        public double BtnHeight { get; set; } = 45;
        public SolidColorBrush BtnForeground { get; set; } = new SolidColorBrush(Color.FromRgb(58, 59, 59));
        public ImgButton() {
            InitializeComponent();
            // This replaces any inherited DataContext. Bindings placed on this control from
            // outside with a bare path therefore resolve against the ImgButton itself, not the
            // parent's data.
            DataContext = this;
        }

        public string Text {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }


        private static void OnChangeText(DependencyObject sender, DependencyPropertyChangedEventArgs args) {
            (sender as ImgButton).OnChangeTextValue(args);
        }

        /// <summary>
        /// A null Text makes NewValue null, which clears tb.
        /// </summary>
        protected void OnChangeTextValue(DependencyPropertyChangedEventArgs e) {
            tb.Text = e.NewValue?.ToString();
        }

        public string Img {
            get { return (string)GetValue(ImgProperty); }
            set { SetValue(ImgProperty, value); }
        }


        private static void OnImgChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args) {
            (sender as ImgButton).OnImgValueChanged(args);
        }

        protected void OnImgValueChanged(DependencyPropertyChangedEventArgs e) {
            if (this.Img != null) {
                if (this.Img.StartsWith("pack")) {
                    this.img.Source = new BitmapImage(new Uri(this.Img, UriKind.Absolute));
                } else {
                    this.img.Source = new BitmapImage(new Uri(this.Img, UriKind.Relative));
                }
            }
        }

        public int ImgButtonStatus {
            get { return (int)GetValue(ImgButtonStatusProperty); }
            set { SetValue(ImgButtonStatusProperty, value); }
        }

        public bool IsLock {
            get { return (bool)GetValue(IsLockProperty); }
            set { SetValue(IsLockProperty, value); }
        }

        public double ImgWidth {
            get { return (double)GetValue(ImgWidthProperty); }
            set { SetValue(ImgWidthProperty, value); }
        }
        public double ImgHeight {
            get { return (double)GetValue(ImgHeightProperty); }
            set { SetValue(ImgHeightProperty, value); }
        }
        public Visibility TextVisibility { get; set; }

        public event RoutedEventHandler Click;

        /// <summary>
        /// Any mouse button raises Click, with the MouseButtonEventArgs passed on as the routed
        /// args. The event is not marked handled, so it keeps routing upward.
        /// </summary>
        private void Border_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            this.Click?.Invoke(this, e);
        }
    }
}
