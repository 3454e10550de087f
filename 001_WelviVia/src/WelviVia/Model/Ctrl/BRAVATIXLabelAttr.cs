/*
 * Represents the label sheet itself on the editing canvas. It positions and sizes the control from
 * the LabelModel, draws the label's background bitmap, and holds four attribute panels: name,
 * shape, spec and background image. Their changes arrive through AttrToViewChanged, which writes
 * each change into the LabelModel. The handler then resizes the control and, as needed, asks the
 * editor to update the label size, refresh the view and show the short spec. ChangeLabel swaps in
 * another LabelModel and reloads every panel through ShowAttrs.
 */
using System;
using PelriRio.core;
using WelviVia.Model.Attr;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using PelriRio;
using PelriRio.Utils;
using WelviVia.gl;
using WelviVia.Page.P_LabelEdit;
using PropertyChanged;

namespace WelviVia.Model.Ctrl
{
    /// <summary>
    /// 编辑界面中的标签图元：显示标签背景，并管理标签的各项属性。
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class BRAVATIXLabelAttr : BRAVATIXBaseControl
    {
        #region 属性定义

        #region --常用
        /// <summary>
        /// This is the label being edited. ChangeLabel replaces it, and every draw and attribute
        /// change reads it.
        /// </summary>
        private PelriRio.core.LabelModel m_label = null;

        #endregion

        #region --各个属性
        private readonly AttrLabel m_labelAttr = null;//标签
        private readonly AttrLabelShape m_labelShapeAttr = new AttrLabelShape();
        private readonly AttrLabelSpec m_labelSpecAttr = new AttrLabelSpec();
        private readonly AttrLabelBackImg m_labelBkgimgAttr = new AttrLabelBackImg();


        #endregion

        #endregion //属性定义结束

        #region 公用函数-开放

        /// <summary>
        /// 构造函数：初始化常见数据和属性
        /// </summary>
        /// <param name="label"></param>
        public BRAVATIXLabelAttr(PelriRio.core.LabelModel label, WelviVia.Page.P_LabelEdit.LabelEditViewModel owner)
        {
            m_label = label;
            m_editor = owner;

            //先初始化各个属性
            m_labelAttr = new AttrLabel(owner);
            // Clearing first leaves exactly these four panels in the base list, in name, shape,
            // spec, background order.
            Attrs.Clear();
            m_labelAttr.AttrToViewEvent += AttrToViewChanged;//双向
            Attrs.Add(m_labelAttr);

            m_labelShapeAttr.AttrToViewEvent += AttrToViewChanged;//双向
            Attrs.Add(m_labelShapeAttr);

            m_labelSpecAttr.AttrToViewEvent += AttrToViewChanged;//双向
            Attrs.Add(m_labelSpecAttr);

            m_labelBkgimgAttr.AttrToViewEvent += AttrToViewChanged;//双向
            Attrs.Add(m_labelBkgimgAttr);

            //再为控件赋值
            LayerItem = new LayerItem(ELEMENTTYPE.MODEL, this) { Name = LangUse.Get("T_LABEL") };
            // ShowAttrs uses all four panels created above, so it has to come after them.
            ShowAttrs(m_label);
        }

        /// <summary>
        /// 当图元替换时调用
        /// </summary>
        /// <param name="label"></param>
        public void ChangeLabel(PelriRio.core.LabelModel label)
        {
            m_label = label;
            ShowAttrs(m_label);
        }
        #endregion //公共函数-开放

        #region 私用函数--

        /// <summary>
        /// 再次显示属性
        /// </summary>
        internal void ShowAttrs(PelriRio.core.LabelModel m_label)
        {

            //重设显示大小和位置
            this.SetValue(Canvas.LeftProperty, (double)m_label.DispLeft());
            this.SetValue(Canvas.TopProperty, (double)m_label.DispTop());
            this.Width = m_label.DisplayTWidth();
            this.Height = m_label.DisplayHeight();

            m_labelAttr.ViewToAttr("AttrLabelName", m_label.LabelName, Notified: true);
            // Each panel reads its values straight from the model. The background-image panel is
            // flagged dirty before loading, so it clears the previous label's picture.
            m_labelSpecAttr.SetLabelAttrs(m_label);
            m_labelShapeAttr.SetLabelAttrs(m_label);

            //清除背景图片
            m_labelBkgimgAttr.BkgBmpIsDirty = true;
            //设置标签属性
            m_labelBkgimgAttr.SetLabelAttrs(m_label);
        }

        /// <summary>
        /// 将图元绘制到参数上
        /// </summary>
        /// <param name="dc"></param>
        protected override void DrawControl(DrawingContext dc)
        {
            //把Label类中创建的标签背景图显示出来
            ImageSource sVertDim = BRAVATIXBitmapImage.BitmapToBitmapImage(m_label.BuildBackgroundBmp());
            // The bitmap is stretched to the control's current Width and Height, which ShowAttrs
            // and AttrToViewChanged keep equal to the label's display size.
            dc.DrawImage(sVertDim, new Rect(0, 0, Width, Height));
        }

        /// <summary>
        /// 响应属性变化：属性-->视图
        /// </summary>
        /// <param name="attrName"></param>
        /// <param name="attrValue"></param>
        public override void AttrToViewChanged(string attrName, object attrValue)
        {

            // needComputeBounds marks outline changes (width, height, style, tail length, ring
            // depth) that need a new control size. NeedInvalidate marks image changes that need
            // the whole view refreshed.
            bool needComputeBounds = false;

            bool NeedInvalidate = false;//是否重绘背景

            switch (attrName)
            {
                case "LabelAttrWidth"://宽度有变换直接修改容器宽度
                    // Values arrive as object and go through Convert, so numeric strings and boxed
                    // numbers are both accepted; for example, "50" becomes Width 50f.
                    m_label.Width = (float)Convert.ToDouble(attrValue);
                    this.Width = m_label.DisplayTWidth();
                    needComputeBounds = true;
                    break;

                case "LabelAttrHeight"://高度有变换直接修改容器高度
                    m_label.Height = (float)Convert.ToDouble(attrValue);
                    this.Height = m_label.DisplayHeight();
                    needComputeBounds = true;
                    break;
                case "LabelAttrCornerRadius"://圆角
                    m_label.RoundRadius = (float)Convert.ToDouble(attrValue);
                    break;
                case "LabelStyle":
                    m_label.Style = (int)Convert.ToDouble(attrValue);
                    needComputeBounds = true;
                    break;

                // A new background clears BkgPath and stores the content, or null to remove it,
                // before ResetBitmap and a full view refresh.
                case "LabelBkgBmp":
                    m_label.BkgPath = null;
                    m_label.BkgContent = attrValue == null ? null : Convert.ToString(attrValue);
                    m_label.ResetBitmap();
                    NeedInvalidate = true;
                    break;
                case "LabelMaskBmp":
                    m_label.MaskContent = attrValue == null ? null : Convert.ToString(attrValue);
                    m_label.ResetBitmap();
                    NeedInvalidate = true;
                    break;
                case "LabelBkgMode":
                    // Any nonzero mode sets IsOriginBMP; 0 clears it.
                    m_label.IsOriginBMP = (int)Convert.ToInt16(attrValue) == 0 ? false : true;
                    break;
                case "LabelBkgMaskOn":
                    m_label.MaskOn = (bool)Convert.ToBoolean(attrValue);
                    // This returns at once, so the resize, spec and invalidate steps below are
                    // skipped in favour of the editor refresh.
                    m_editor.RefreshShowView();
                    return;
                case "LabelAttrTailLen":
                    m_label.TailLength = (float)Convert.ToDouble(attrValue);
                    needComputeBounds = true;
                    break;
                case "LabelAttrTailPos":
                    m_label.TailPos = (int)Convert.ToInt16(attrValue);
                    break;
                case "LabelAttrDepth":
                    m_label.RingDepth = (float)Convert.ToDouble(attrValue);
                    needComputeBounds = true;
                    break;
                case "AttrLabelName":
                    m_label.LabelName = Convert.ToString(attrValue);
                    m_editor?.Rename(m_label.LabelName);
                    break;
                case "AttrPageDpi":
                    m_label.PageDpi = (float)Convert.ToDouble(attrValue);
                    // Changing the resolution also updates the editor's label status and calls
                    // SetUpdate with a resolution-change message.
                    if(m_editor!=null)
                    {
                        m_editor.UpdateLabelStatus();
                        m_editor.SetUpdate("改变分辨率");
                    }
                    break;
                case "LabelAttrRotation":
                    m_label.printerInfo.PrintDirect = (int)Convert.ToInt16(attrValue);
                    break;

                default:
                    break;
            }

            // Width and Height are also compared, so any change that alters the display size
            // resizes the control even when it is not flagged. For example, a corner radius change
            // does so only if DisplayTWidth changes.
            if (needComputeBounds || Width != m_label.DisplayTWidth() || Height != m_label.DisplayHeight())
            {
                Width = m_label.DisplayTWidth();
                Height = m_label.DisplayHeight();
                m_editor.UpdateLabelSize(false);
            }

            if (NeedInvalidate)
            {
                m_editor.RefreshShowView();
            }
            
            // The editor's short spec is recomputed after every change except mask on/off.
            if (m_editor != null)
                m_editor.MLabelSpec = m_label.GetLabelShortSpec();

            InvalidateVisual();
        }
        #endregion

    }

}
