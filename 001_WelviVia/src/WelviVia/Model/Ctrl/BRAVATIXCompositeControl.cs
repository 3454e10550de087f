/*
 * Draws a composite element, such as a table, in the label editor. It rebuilds the element's
 * bitmap only when the control or the element's bitmap is marked dirty, then hands off to
 * DrawControlLast.
 */
using System.Windows;
using System.Windows.Media;
using WelviVia.Model.Attr;
using WelviVia.Page.P_LabelEdit;
using PelriRio.core;
using PelriRio.Utils;

namespace WelviVia.Model.Ctrl
{
    public class BRAVATIXCompositeControl : BRAVATIXBaseControl
    {
        public AttrTable m_tableAttr;
        /// <summary>
        /// Callers set this before a redraw so that only the changed table cells are rebuilt.
        /// DrawControl clears it after every draw, whether or not anything was rebuilt.
        /// </summary>
        public bool OnlyChangeCell;

        public BRAVATIXCompositeControl(ElementBase e, LabelEditViewModel owner, BRAVATIXBaseControl parent) : base(e, owner, parent)
        {
            LastAction();
        }

        /// <summary>
        /// 绘制复合图元
        /// </summary>
        protected override void DrawControl(DrawingContext dc)
        {
            Clog.D("复合图元更改");
            if (m_ele != null)
            {
                if (IsDirty() || m_ele.BmpIsDirty)
                {
                    m_ele.Eval_edit();

                    if (m_ele.ElementWidth < 400f)
                    {
                        // Narrow elements are rebuilt with the owner's PageDpi temporarily set to
                        // 600. The previous value is then put back, so other elements keep their
                        // DPI.
                        var oldDpi = m_ele.m_owner.PageDpi;
                        m_ele.m_owner.PageDpi = 600;

                        // A partial rebuild applies only to ElementTable; any other composite
                        // falls back to a full build.
                        if (OnlyChangeCell && m_ele is ElementTable et)
                        {
                            et.BuildBitmapPart();
                        }
                        else
                        {
                            m_ele.BuildBitmap(false);
                        }

                        m_ele.m_owner.PageDpi = oldDpi;
                    }
                    else
                    {
                        if (OnlyChangeCell && m_ele is ElementTable et)
                        {
                            et.BuildBitmapPart();
                        }
                        else
                        {
                            m_ele.BuildBitmap(false);
                        }
                    }
                }

                OnlyChangeCell = false;
                DrawControlLast(dc);
            }
        }
    }
}
