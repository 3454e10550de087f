/*
 * Shows a table element on the editing canvas and re-renders its bitmap when the control or the
 * element is dirty. The constructor wires an AttrTable into the base attribute list and its two
 * events, loads it from the element, then calls LastAction. DrawControl evaluates the element,
 * then builds either the full bitmap or only the changed cells, depending on OnlyChangeCell. It
 * then hands the painting to DrawControlLast.
 */
using System.Windows;
using System.Windows.Media;
using PelriRio.core;
using WelviVia.Model.Attr;
using PelriRio;
using PelriRio.Utils;
using WelviVia.Page.P_LabelEdit;

namespace WelviVia.Model.Ctrl
{
    /// <summary>
    /// 用于在编辑界面显示的-表图元
    /// </summary>
    public class BRAVATIXTableControl : BRAVATIXBaseControl
    {
        public AttrTable m_tableAttr = null;

        /// <summary>
        /// Callers set this before a redraw. DrawControl reads it once and always clears it, so it
        /// affects only the next render.
        /// </summary>
        public bool OnlyChangeCell = false;//是否仅更新单元格（初始化时全部更新）

        #region 构造函数

        public BRAVATIXTableControl(ElementBase e, LabelEditViewModel owner, BRAVATIXBaseControl parent)
            : base(e, owner, parent)
        {
            //--表格属性
            m_tableAttr = new AttrTable();
            Attrs.Add(m_tableAttr);  //不加这一句，则表格属性的值的变化无法向图元传递
            m_tableAttr.AttrToViewEvent += AttrToViewChanged;
            m_tableAttr.AttrToAttrEvent += AttrToAttrChanged;
            // The cast requires the element to be an ElementTable; any other element type throws
            // here.
            m_tableAttr.SetAttrs((PelriRio.core.ElementTable)e, Notified: false);
            LastAction();//父控件中
        }

        #endregion

        #region 使传入我们的Buffer进行渲染再次渲染

        /// <summary>
        /// 表格内单元格发生了改变，进行更新
        /// </summary>
        /// <param name="dc"></param>
        protected override void DrawControl(DrawingContext dc)
        {
            Clog.D("表图元更改");

            if (m_ele == null)
                return;
            if (this.IsDirty() || m_ele.BmpIsDirty)
            {
                m_ele.Eval_edit();
                // Narrow tables, with ElementWidth below 400, are built with the owner's PageDpi
                // forced to 600 and then restored. For example, a 300 dpi label builds this bitmap
                // at 600 and goes back to 300 afterwards.
                if (m_ele.ElementWidth < 400)
                {
                    float Dpi = (m_ele.m_owner).PageDpi;
                    m_ele.m_owner.PageDpi = 600;
                    // BuildBitmapPart is only reachable for an ElementTable; other element types
                    // fall back to a full BuildBitmap.
                    if (this.OnlyChangeCell)
                    { ///如果仅更改单元格，则调用新函数操作
                        ElementTable tem_ET = m_ele as ElementTable;
                        if (tem_ET != null)
                        {
                            tem_ET.BuildBitmapPart();
                        }
                        else
                        {
                            m_ele.BuildBitmap();
                        }
                    }
                    else
                    {// 正常调用
                        m_ele.BuildBitmap();
                    }
                    m_ele.m_owner.PageDpi = Dpi;
                }
                else
                {
                    if (this.OnlyChangeCell)
                    {///如果仅更改单元格，则调用新函数操作
                        ElementTable tem_ET = m_ele as ElementTable;
                        if (tem_ET != null)
                        {
                            tem_ET.BuildBitmapPart();
                        }
                        else
                        {
                            m_ele.BuildBitmap();
                        }
                    }
                    else
                    {// 正常调用
                        m_ele.BuildBitmap();
                    }
                }

            }
            //重置
            this.OnlyChangeCell = false;
            DrawControlLast(dc);
        }
        #endregion

    }
}
