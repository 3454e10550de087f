/*
 * WPF tile control that shows an image and raises OnClick on a left mouse press. Setting
 * EntityImageBmp or EntityImagePath updates EntityImageSrc, the source the XAML shows. A path
 * starting with pack is loaded as an absolute URI, and any other non-http path as a relative URI.
 * An http path is looked up in a local cache file named by the URL's MD5. On a cache miss, the
 * remote image is shown directly while a thread downloads it to the cache and then swaps it in on
 * the UI thread.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PelriRio.net;
using PelriRio.Utils;

namespace WelviVia.Page.P_PkgUse
{
    public partial class PkgEntityItem : UserControl
    {
        public static readonly DependencyProperty EntityImageBmpProperty =
            DependencyProperty.Register("EntityImageBmp", typeof(BitmapImage), typeof(PkgEntityItem),
                new PropertyMetadata(null, OnChangedImageBmp));

        public BitmapImage EntityImageBmp
        {
            get => (BitmapImage)GetValue(EntityImageBmpProperty);
            set => SetValue(EntityImageBmpProperty, value);
        }

        private static void OnChangedImageBmp(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((PkgEntityItem)sender).OnImageBmpChanged(e);
        }

        protected void OnImageBmpChanged(DependencyPropertyChangedEventArgs e)
        {
            // A null bitmap leaves the current image source unchanged.
            if (EntityImageBmp != null)
                EntityImageSrc = EntityImageBmp;
        }

        //IMG 作为控件自己的属性
        public ImageSource EntityImageSrc
        {
            get => (ImageSource)GetValue(EntityImageSrcProperty);
            set => SetValue(EntityImageSrcProperty, value);
        }

        public static readonly DependencyProperty EntityImageSrcProperty =
            DependencyProperty.Register("EntityImageSrc", typeof(ImageSource), typeof(PkgEntityItem),
                new PropertyMetadata(null));

        public string EntityImagePath
        {
            get => (string)GetValue(EntityImagePathProperty);
            set => SetValue(EntityImagePathProperty, value);
        }

        public static readonly DependencyProperty EntityImagePathProperty =
            DependencyProperty.Register("EntityImagePath", typeof(string), typeof(PkgEntityItem),
                new PropertyMetadata("图像路径", OnImagePathChanged));

        private static void OnImagePathChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((PkgEntityItem)sender).OnImgPathChanged(e);
        }

        public event RoutedEventHandler OnClick;

        protected void OnImgPathChanged(DependencyPropertyChangedEventArgs e)
        {
            // The placeholder default value does not raise this callback; only explicit
            // assignments reach here, and null is ignored.
            if (EntityImagePath == null)
                return;
            if (EntityImagePath.StartsWith("pack"))
            {
                EntityImageSrc = new BitmapImage(new Uri(EntityImagePath, UriKind.Absolute));
                return;
            }

            if (!EntityImagePath.StartsWith("http"))
            {
                EntityImageSrc = new BitmapImage(new Uri(EntityImagePath, UriKind.Relative));
                return;
            }

            //一个网址
            var mdpath = BRAVATIXString.GetMD5(EntityImagePath);
            // The cache key is the MD5 of the full URL, so the same URL maps to the same file; the
            // path is relative to the working directory.
            string path = $"cache/{mdpath}.prv";
            if (File.Exists(path))
            {
                // The loaded bitmap is disposed once it has been converted to a BitmapImage.
                using (var snapBmp2 = BRAVATIXBitmap.LoadBmpFromFile(path))
                {
                    EntityImageSrc = BRAVATIXBitmapImage.BitmapToBitmapImage(snapBmp2);
                }
                return;
            }

            // Until the download finishes, the image is shown from the URL directly.
            EntityImageSrc = new BitmapImage(new Uri(EntityImagePath, UriKind.Absolute));


            // The URL is captured here so the callback can tell whether the path changed during
            // the download.
            string url = EntityImagePath;
            Thread thread = new Thread(() =>
            {
                Clog.V("下载图片=" + url);
                if (!Directory.Exists("cache")) Directory.CreateDirectory("cache");
                if (HttpSyncUtils.DnldFileFromUrl(path, url))
                {
                    Dispatcher.Invoke(() =>
                    {
                        // If the control was given another path while downloading, the stale
                        // result is dropped and not shown.
                        if (EntityImagePath != url)
                            return;
                        using (var snapBmp = BRAVATIXBitmap.LoadBmpFromFile(path))
                        {
                            EntityImageSrc = BRAVATIXBitmapImage.BitmapToBitmapImage(snapBmp);
                        }
                    });
                }
            });
            thread.Start();
        }

        public PkgEntityItem()
        {
            InitializeComponent();
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a pressed left button raises OnClick; other buttons are ignored.
            if (e.LeftButton == MouseButtonState.Pressed) OnClick?.Invoke(this, e);
        }
    }
}
