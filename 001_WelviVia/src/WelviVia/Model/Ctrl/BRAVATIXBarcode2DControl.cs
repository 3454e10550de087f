/*
 * Shows a two-dimensional barcode element in the label editor: a format attribute is registered
 * and wired to AttrToViewChanged, and drawing goes through DrawControlLast once the element's
 * bitmap is rebuilt.
 */
using System.Windows;
using System.Windows.Media;
using WelviVia.Model.Attr;
using WelviVia.Page.P_LabelEdit;
using PelriRio.core;

namespace WelviVia.Model.Ctrl
{
    public class BRAVATIXBarcode2DControl : BRAVATIXContentControl
    {
        private readonly AttrBarcode2DFormat Barcode2DFormatAttr = new AttrBarcode2DFormat();

        public BRAVATIXBarcode2DControl(ElementBase e, LabelEditViewModel owner, BRAVATIXBaseControl parent) : base(e, owner, parent)
        {
            Attrs.Add(Barcode2DFormatAttr);
            Barcode2DFormatAttr.AttrToViewEvent += AttrToViewChanged;
            Barcode2DFormatAttr.SetAttrs(e, true);
            LastAction();
        }


        /// <summary>
        ///     绘制2维码
        /// </summary>

        protected override void DrawControl(DrawingContext dc)
        {
            if (m_ele != null)
            {
                m_ele.Eval_edit();
                m_ele.BuildBitmap(false);
                // For every type other than QR code, the height is forced to equal the width in
                // both size fields. This runs after BuildBitmap, so that bitmap was built from the
                // earlier sizes.
                if (m_ele is ElementBarcode2d bc2 && bc2.BarcodeType != (int) Barcode2DType.QrCode)
                {
                    bc2.ElementHeight = bc2.ElementWidth;
                    bc2.RHeight = bc2.RWidth;
                }

                DrawControlLast(dc);
            }
        }
    }
}
