/*
 * Shows a shape element on the canvas. The constructor binds an AttrShapeFormat panel to the
 * element, which must be an ElementShape or the cast throws. DrawControl re-evaluates and rebuilds
 * the bitmap on every render before DrawControlLast paints it.
 */
using System.Windows;
using System.Windows.Media;
using PelriRio.core;
using PelriRio;
using WelviVia.gl;
using PelriRio.Utils;
using WelviVia.Page.P_LabelEdit;

namespace WelviVia.Model.Ctrl
{
    /// <summary>
    /// 用于图形图形元素
    /// </summary>
    public class BRAVATIXShapeControl : BRAVATIXBaseControl
    {

        private readonly Model.Attr.AttrShapeFormat ShapeFormatAttr = new Model.Attr.AttrShapeFormat();
        /// <summary>
        /// 构造函数：初始化常见数据和属性
        /// </summary>
        /// <param name="e"></param>
        public BRAVATIXShapeControl(ElementBase e, LabelEditViewModel owner, BRAVATIXBaseControl parent)
            : base(e, owner, parent)
        {
            //--图形属性
            Attrs.Add(ShapeFormatAttr);
            ShapeFormatAttr.AttrToViewEvent += AttrToViewChanged;
            ShapeFormatAttr.SetAttrs((ElementShape)e, Notified: false);
            LastAction();//父控件中
        }
        /// <summary>
        /// 将图元绘制到TEMP控件上
        /// </summary>
        /// <param name="dc"></param>
        protected override void DrawControl(DrawingContext dc)
        {
            // With no element, nothing is drawn, not even DrawControlLast's output.
            if (m_ele != null)
            {
                m_ele.Eval_edit();
                m_ele.BuildBitmap();

                DrawControlLast(dc);
            }
        }


    }


}
