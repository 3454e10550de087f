/*
 * Extends the WPF menu item with dependency properties for a normal icon, a hover icon, and the
 * icon's width, height and margin, so a style or template can bind to them. The class only stores
 * these values and never switches icons itself, so any swap on hover has to come from whatever
 * reads them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace WelviVia.cwidget
{
    public class BRAVATIXMenuItem : MenuItem
    {
        /// <summary>
        /// Both icon properties default to null, so anything bound to them must cope with a missing
        /// image.
        /// </summary>
        public static readonly DependencyProperty NormalIconProperty =
            DependencyProperty.Register("NormalIcon", typeof(BitmapSource), typeof(BRAVATIXMenuItem),
               new PropertyMetadata(null));

        public static readonly DependencyProperty HoverIconProperty =
            DependencyProperty.Register("HoverIcon", typeof(BitmapSource), typeof(BRAVATIXMenuItem),
               new PropertyMetadata(null));

        /// <summary>
        /// Width and height both default to 20.0 device-independent units, so an item that sets
        /// neither gets a 20 by 20 icon area wherever these values are bound.
        /// </summary>
        public static readonly DependencyProperty IconWidthProperty =
           DependencyProperty.Register("IconWidth", typeof(double), typeof(BRAVATIXMenuItem),
              new PropertyMetadata(20.0));

        public static readonly DependencyProperty IconHeightProperty =
           DependencyProperty.Register("IconHeight", typeof(double), typeof(BRAVATIXMenuItem),
              new PropertyMetadata(20.0));

        /// <summary>
        /// The default margin is zero on all four sides.
        /// </summary>
        public static readonly DependencyProperty IconMarginProperty =
           DependencyProperty.Register("IconMargin", typeof(Thickness), typeof(BRAVATIXMenuItem),
              new PropertyMetadata(new Thickness()));


        public BitmapSource NormalIcon
        {
            get { return (BitmapSource)GetValue(NormalIconProperty); }
            set { SetValue(NormalIconProperty, value); }
        }

        public BitmapSource HoverIcon
        {
            get { return (BitmapSource)GetValue(HoverIconProperty); }
            set { SetValue(HoverIconProperty, value); }
        }

        public double IconWidth
        {
            get { return (double)GetValue(IconWidthProperty); }
            set { SetValue(IconWidthProperty, value); }
        }

        public double IconHeight
        {
            get { return (double)GetValue(IconHeightProperty); }
            set { SetValue(IconHeightProperty, value); }
        }

        public Thickness IconMargin
        {
            get { return (Thickness)GetValue(IconMarginProperty); }
            set { SetValue(IconMarginProperty, value); }
        }
    }
}
