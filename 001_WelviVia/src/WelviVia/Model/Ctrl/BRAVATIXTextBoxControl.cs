/*
 * Shows text boxes and static images on the canvas. The constructor adds a TextFormatAttr to the
 * base attribute list and loads it from the element, and ReshowAttr reloads it after the base
 * refresh. DrawControl evaluates the element and builds its bitmap only when each is dirty. When
 * auto width or auto height is on, it resizes the element to the rendered bitmap. It then draws
 * either an SVG image or the rotated bitmap.
 */
using System.Windows;
using System.Windows.Media;
using PelriRio.core;
using WelviVia.Model.Attr;
using WelviVia.gl;
using PelriRio;
using PelriRio.Utils;
using WelviVia.Page.P_LabelEdit;

namespace WelviVia.Model.Ctrl
{
    /// <summary>
    /// 用于在编辑界面显示的-文本框和静态图片对象
    /// </summary>
    public class BRAVATIXTextBoxControl : BRAVATIXFontControl
    {

        /// <summary>
        /// 文本过滤相关属性
        /// </summary>
        public TextFormatAttr TextFormatAttr { get; set; } = new TextFormatAttr();

        #region 构造函数

        public BRAVATIXTextBoxControl(ElementBase e, LabelEditViewModel owner, BRAVATIXBaseControl parent = null)
            : base(e, owner, parent)
        {
            //--文本框
            Attrs.Add(TextFormatAttr);
            TextFormatAttr.AttrToViewEvent += AttrToViewChanged;
            TextFormatAttr.AttrToAttrEvent += AttrToAttrChanged;
            TextFormatAttr.SetAttrs(e, Notified: false);
            LastAction();//自动缩放必须放最后，否则迭起放大
        }


        #endregion 

        #region 覆写函数

        public override void ReshowAttr()
        {
            base.ReshowAttr();
            // The panel is reloaded with Notified false, matching the initial load in the
            // constructor.
            TextFormatAttr.SetAttrs(m_ele, Notified: false);
        }

        #endregion //end of 覆写函数

        #region 使传入我们的Buffer进行渲染
        /// <summary>
        /// 将图元绘制到TEMP控件上
        /// </summary>
        /// <param name="dc"></param>
        protected override void DrawControl(DrawingContext dc)
        {
            if (m_ele == null)
            {
                return;
            }

            if (m_ele.ValIsDirty)
            {
                m_ele.Eval_edit();
            }

            if (m_ele.BmpIsDirty)
            {
                m_ele.BuildBitmap(true);
                
            }
            //内容改变时同步更新视图大小
             if (this.m_ele is ElementText)
            {
                ElementText temp = this.m_ele as ElementText;
                // With auto sizing on, the element's size is derived from the bitmap's pixel size
                // through Px2MMByCurDpi. The control size, the text panel and the ruler are then
                // brought in line with it. Only the flagged dimension changes, so with AutoWidth
                // alone the height is kept.
                if(temp.AutoWidth||temp.AutoHeight)
                if (this.m_ele.normalBmp != null)
                {
                    if(temp.AutoWidth)
                    m_ele.ElementWidth = m_ele.Px2MMByCurDpi(this.m_ele.normalBmp.Width);
                    if(temp.AutoHeight)
                    m_ele.ElementHeight = m_ele.Px2MMByCurDpi(this.m_ele.normalBmp.Height);

                    this.Width = this.m_ele.RWidth;
                    this.Height = this.m_ele.RHeight;
                    this.TextFormatAttr.AttrToAttr("CONTENTCHANGED", null);
                    this.PosSizeAttr.AttrToView("RulerChange", null);
                }
            }

            ImageSource sVertDim=null;
            // SVG elements skip the bitmap and return early. The SVG string is rasterized at the
            // control's current size, truncated to whole pixels.
            if (this.m_ele.UseSvg == true)
            {
               sVertDim = Svg2Image.ConvertSvgStrToDrawingImage(this.m_ele.SvgStr,(int)this.Width,(int)this.Height);
               dc.DrawImage(sVertDim, new Rect(0, 0, Width, Height));
                return;               
            }
           
            sVertDim = BRAVATIXBitmapImage.BitmapToBitmapImage(m_ele.GetRotatedBmp());
            dc.DrawImage(sVertDim, new Rect(0, 0, Width, Height));
        }
        #endregion

    }

}
