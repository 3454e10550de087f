/*
 * Renders a one-dimensional barcode element in the label editor: the constructor registers a
 * barcode-format attribute in Attrs, routes its AttrToViewEvent to AttrToViewChanged and loads it
 * from the element, and DrawControl rebuilds the element's bitmap and paints it.
 */
using System.Windows;
using System.Windows.Media;
using WelviVia.Model.Attr;
using WelviVia.Page.P_LabelEdit;
using PelriRio.core;
using PelriRio.Utils;

namespace WelviVia.Model.Ctrl
{
    public class BRAVATIXBarcode1DControl : BRAVATIXFontControl
    {
        private readonly AttrBarcodeFormat barcodeFormatAttr;

        public BRAVATIXBarcode1DControl(ElementBase e, LabelEditViewModel owner, BRAVATIXBaseControl parent) : base(e, owner, parent)
        {
            barcodeFormatAttr = new AttrBarcodeFormat();
            Attrs.Add(barcodeFormatAttr);
            barcodeFormatAttr.AttrToViewEvent += AttrToViewChanged;
            barcodeFormatAttr.SetAttrs(e, true);
            LastAction();
        }

        /// <summary>
        ///     绘制一维码
        /// </summary>

        protected override void DrawControl(DrawingContext dc)
        {
            if (m_ele != null)
            {
                Clog.W("重绘一维码");
                m_ele.Eval_edit();
                // Elements narrower than 400 build with true and anything wider with false, so a
                // width of 399.5 takes the first branch.
                if (m_ele.ElementWidth < 400f)
                    m_ele.BuildBitmap(true);
                else
                    m_ele.BuildBitmap(false);
                // The rotated bitmap is scaled to the control's size truncated to int, so a width
                // of 120.7 becomes 120.
                var Source =
                    BRAVATIXBitmapImage.BitmapToBitmapImage(
                        BRAVATIXBitmap.ToScaleNoAntialias(m_ele.GetRotatedBmp(), (int) Width, (int) Height));
                dc.DrawImage(Source, new Rect(0, 0, (int) Width, (int) Height));
            }
        }
    }
}
