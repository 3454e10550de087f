/*
 * Shows an image element. The constructor adds an image-format panel wired both ways, and
 * LastAction adds the base position and info panels. DrawControl rebuilds the bitmap when the
 * control or element is dirty and draws the rotated bitmap stretched over the control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WelviVia.Model.Attr;
using PelriRio;
using PelriRio.core;
using PelriRio.Utils;

namespace WelviVia.Model.Ctrl
{
    public class BRAVATIXImageControl : BRAVATIXContentControl
    {
        readonly ImageFormatAttr imgAttr = new ImageFormatAttr();
        public BRAVATIXImageControl(ElementBase e, Page.P_LabelEdit.LabelEditViewModel owner,BRAVATIXBaseControl parent) : base(e, owner,parent)
        {
            Attrs.Add(imgAttr);
            imgAttr.AttrToViewEvent += AttrToViewChanged;
            imgAttr.AttrToAttrEvent += AttrToAttrChanged;
            imgAttr.SetAttrs((ElementImage)e);
            LastAction();
        }

 

        protected override void DrawControl(DrawingContext dc)
        {
            if (m_ele != null)
            {
                if (this.IsDirty() || m_ele.BmpIsDirty)
                {
                    m_ele.Eval_edit();
                    var e = m_ele as ElementImage;
                    // With KeepSize set, the bitmap is marked dirty again just before the build.
                    if (e != null && e.KeepSize == true) e.SetBmpDirty();
                    m_ele.BuildBitmap();
                    // When proportions are kept and the bitmap height in millimetres differs from
                    // ElementHeight, the control takes the element's rendered height and the
                    // rulers are refreshed.
                    if (m_ele.normalBmp != null && ((ElementImage)m_ele).KeepProporation && (float)PelriRio.Utils.UnitConvert.PrintPX2mm(m_ele.normalBmp.Height) != m_ele.ElementHeight)
                    {
                        this.Height = m_ele.RHeight;
                        this.PosSizeAttr.AttrToView("RulerChange", true);
                    }
                }
                ImageSource ims = BRAVATIXBitmapImage.BitmapToBitmapImage(m_ele.GetRotatedBmp());
                dc.DrawImage(ims, new Rect(0, 0, Width, Height));
            }
        }
    }

}
