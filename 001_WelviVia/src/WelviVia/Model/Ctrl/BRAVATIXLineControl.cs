/*
 * Shows a line element on the canvas. The constructor binds an AttrLineFormat panel to the
 * element, and DrawControl re-evaluates and rebuilds the bitmap on every render before
 * DrawControlLast paints it.
 */
using System.Windows;
using System.Windows.Media;
using PelriRio.Utils;
using WelviVia.Model.Attr;
using PelriRio.core;
using WelviVia.Page.P_LabelEdit;
using PelriRio;

namespace WelviVia.Model.Ctrl
{
    /// <summary>
    /// 用于在编辑界面显示的 -- 线条
    /// </summary>
    public class BRAVATIXLineControl : BRAVATIXBaseControl
    {
        private AttrLineFormat LineFormatAttr = new AttrLineFormat();
        /// <summary>
        /// 构造函数：初始化常见数据和属性
        /// </summary>
        /// <param name="e"></param>
        public BRAVATIXLineControl(ElementBase e, LabelEditViewModel owner, BRAVATIXBaseControl parent)
            : base(e, owner, parent)
        {
            //--线属性
            this.Attrs.Add(LineFormatAttr);
            // Only the view event is wired; unlike the table and text controls, no AttrToAttr
            // handler is attached.
            LineFormatAttr.AttrToViewEvent += AttrToViewChanged;
            LineFormatAttr.SetAttrs(e, Notified: false);
            LastAction();//父控件中
        }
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
            // There is no dirty check here, so each render pays for a full evaluation and bitmap
            // build.
            m_ele.Eval_edit();
            m_ele.BuildBitmap();

            DrawControlLast(dc);
        }

    }



}
