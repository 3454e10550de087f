/*
 * Composite element that groups other elements by id, looking each id up on its owning label
 * through InnerElementFindById whenever it needs one and skipping ids that resolve to nothing.
 * Edit, preview and print evaluation, and RebuildBitmap, are passed on to each member that
 * resolves. Its own bitmap is drawn by DrawsComposite, which is given the label and the member id
 * list. SetSize scales member positions and sizes by the same ratios as the composite.
 * SetChildRotation turns each member a quarter turn about the composite's top-left corner and
 * rewrites both its display and logical coordinates.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml;
using PelriRio.draws;
using PelriRio.Utils;

namespace PelriRio.core
{
    public class ElementComposite : ElementBase
    {
        /// <summary>
        /// Holds ids rather than element references, so a member deleted from the label simply
        /// stops being found; a duplicated id is visited once per occurrence.
        /// </summary>
        [BRAVATIXField(Name = "members", Type = "ListString")]
        public List<string> Members { get; set; }

        /// <summary>
        /// Starts with zero size, empty content and an empty member list; members are added
        /// afterwards, or read back through FromXml.
        /// </summary>
        public ElementComposite(LabelModel lb)
            : base(lb, ELEMENTTYPE.COMPOSITE, "", 0, 0, 0, 0, false)
        {
            Members = new List<string>();
        }

        /// <summary>
        /// Returns true whatever the members return.
        /// </summary>
        public override bool Eval_edit()
        {
            foreach (string id in Members)
            {
                ElementBase e = m_owner.InnerElementFindById(id);
                if (e != null)
                {
                    e.Eval_edit();
                }
            }
            return true;
        }

        /// <summary>
        /// Each member receives the same data row and instance index.
        /// </summary>
        public override bool Eval_preview(DataRow dr, int instanceIDX)
        {
            foreach (string id in Members)
            {
                ElementBase e = m_owner.InnerElementFindById(id);
                if (e != null)
                {
                    e.Eval_preview(dr, instanceIDX);
                }
            }
            return true;
        }

        public override bool Eval_print(DataRow dr, int instanceIDX)
        {
            foreach (string id in Members)
            {
                ElementBase e = m_owner.InnerElementFindById(id);
                if (e != null)
                {
                    e.Eval_print(dr, instanceIDX);
                }
            }
            return true;
        }

        public override bool BuildBitmap(bool buseDisplay = false)
        {
            /*先计算各子元素的绘制，然后生成自己的画图*/
            if (!base.BuildBitmap())
            {
                return false;
            }
            // m_lb and members must be assigned before drawSelf.BuildBitmap, because the draw
            // object resolves the members through the label.
            DrawsComposite drawSelf = new DrawsComposite(this.BkgColor, m_owner.PageDpi,
                ElementWidth, ElementHeight);

            drawSelf.m_lb = m_owner;
            drawSelf.members = Members;

            drawSelf.BuildBitmap();
            normalBmp = drawSelf.originBmp;
            return true;
        }

        /// <summary>
        /// The bitmap is built lazily, either on the first draw or while a resize is in progress.
        /// </summary>
        public override void DrawInLabel(Graphics g, BuildMode mode, bool bScreen)
        {
            if (isresize || normalBmp == null)
            {
                BuildBitmap(false);
            }
            base.DrawInLabel(g, mode, bScreen);
        }

        /// <summary>
        /// The base rebuild runs first; with no owning label the member ids cannot be resolved, so
        /// only the composite itself is rebuilt.
        /// </summary>
        public override void RebuildBitmap(bool buseDisplay = false)
        {
            base.RebuildBitmap();
            if (m_owner == null)
            {
                return;
            }
            foreach (string id in Members)
            {
                ElementBase e = m_owner.InnerElementFindById(id);
                if (e != null)
                {
                    e.RebuildBitmap(buseDisplay);
                }
            }
        }

        /// <summary>
        /// Takes a size in view pixels and converts it to millimetres; for a vertical composite the
        /// two values are swapped, because the displayed width is the stored height.
        /// </summary>
        public void SetDisplaySize(float neww, float newh)
        {
            if (IsVertical())
            {
                SetSize(ViewPx2MM(newh), ViewPx2MM(neww));
            }
            else
            {
                SetSize(ViewPx2MM(neww), ViewPx2MM(newh));
            }
        }

        /// <summary>
        /// Both ratios are taken from the old size before it is overwritten; a zero old width or
        /// height gives an infinite or NaN ratio that is passed on to every child. Example: 20×10
        /// to 40×10 gives hscale 2 and vscale 1, so a child at left 5 and width 4 becomes left 10
        /// and width 8.
        /// </summary>
        public override bool SetSize(float neww, float newh)
        {
            Clog.V("********設置组合元素尺寸：" + neww.ToString() + "," + newh.ToString());
            var hscale = neww / this.ElementWidth;
            var vscale = newh / this.ElementHeight;
            this.ElementWidth = neww;
            this.ElementHeight = newh;
            foreach (ElementBase itm in GetChildList())
            {
                var eltLeft = itm.ElementLeft;
                var eltTop = itm.ElementTop;
                var newx = eltLeft * hscale;
                var newy = eltTop * vscale;
                itm.ElementLeft = newx;
                itm.ElementTop = newy;
                // A vertical child's stored width runs along the composite's vertical axis, so its
                // width takes vscale and its height takes hscale.
                if (itm.IsVertical())
                {
                    itm.ElementWidth = itm.ElementWidth * vscale;
                    itm.ElementHeight *= hscale;
                }
                else
                {
                    itm.ElementWidth *= hscale;
                    itm.ElementHeight *= vscale;
                }
            }
            return true;
        }

        /// <summary>
        /// Builds a new list on each call, in Members order, leaving out ids that do not resolve.
        /// </summary>
        public IEnumerable<ElementBase> GetChildList()
        {
            List<ElementBase> _children = new List<ElementBase>();
            //获取子元素列表
            foreach (string mId in this.Members)
            {
                ElementBase m = this.m_owner.InnerElementFindById(mId);
                if (m != null)
                {
                    _children.Add(m);
                }
            }
            return _children;
        }

        /// <summary>
        /// Rotates p1 a quarter turn about center, giving x' = cx − (py − cy) and y' = cy + (px −
        /// cx); with y pointing down this is clockwise on screen. Example: center (0,0) and point
        /// (10,0) give (0,10). Both results are truncated to int.
        /// </summary>
        private RotateHelper.Point PointRotateHalfPI(RotateHelper.Point center, RotateHelper.Point p1)
        {
            RotateHelper.Point rp;
            rp = new RotateHelper.Point();
            double newmx = center.my - p1.my + center.mx;
            double newmy = p1.mx - center.mx + center.my;
            rp.mx = (int)newmx;
            rp.my = (int)newmy;
            return rp;
        }

        /* 组合整体或里面子元素发生了旋转，重新设置子元素在组合中的位置 */
        public void SetChildRotation(int px, int py)
        {
            /* 获取组合旋转点 */
            RotateHelper.Point center = new RotateHelper.Point(this.ElementLeft * this.scale,
                this.ElementTop * this.scale);
            // h is the composite's scaled height, or its scaled width when the composite's
            // Rotation is 0 or 180; it is added to every rotated x so the turned children are
            // shifted back to the right of the pivot.
            float h = this.ElementHeight * this.scale;
            if (this.Rotation.Equals(0) || this.Rotation.Equals(180))
            {
                h = this.ElementWidth * this.scale;
            }

            foreach (ElementBase child in this.GetChildList())
            {
                float childHeight = child.ElementHeight;
                if (child.Type.Equals(6))
                {
                    childHeight = childHeight / child.scale;
                }
                // For a child at 0 or 180 the centre is left plus half its width and top plus half
                // its height, in scaled units; the 90/270 branch below swaps width and height,
                // because the stored sizes belong to the unrotated child.
                if (child.Rotation.Equals(0) || child.Rotation.Equals(180))
                {
                    /* 当子元素逆时针旋转90    */
                    /* 根据子元素旋转点旋转后并转换成组合未旋转前的坐标点 */
                    RotateHelper.Point childPos 
                        = new RotateHelper.Point(
                        child.ElementLeft * child.scale + child.ElementWidth * child.scale / 2,
                        child.ElementTop * child.scale + childHeight * child.scale / 2);
                    RotateHelper.Point rotatedPos2 
                        = PointRotateHalfPI(center, childPos);

                    
                    /* 子元素旋转后在组合中的逻辑绝对位置 */
                    child.Rotation = child.Rotation + 90;
                    // Wraps at 360: 270 becomes 360 and then 0, while 0 becomes 90.
                    child.Rotation = child.Rotation >= 360 ? 0 : child.Rotation;
                    
                    // After the turn the child's horizontal extent is its height, so half of it is
                    // subtracted to change the rotated centre back into a left edge; px and py
                    // offset only the display coordinates.
                    child.DispLeft = (float)rotatedPos2.mx + h
                        - childHeight * child.scale / 2 + px;
                    child.DispTop = (float)rotatedPos2.my
                        - child.ElementWidth * child.scale / 2 + py;
                    // The same position expressed in the child's own units, obtained by dividing
                    // the pixel values by child.scale, with no display offset.
                    child.ElementLeft = (float)rotatedPos2.mx / child.scale
                        + h / child.scale
                        - childHeight / 2;
                    child.ElementTop = (float)rotatedPos2.my / child.scale
                        - child.ElementWidth / 2;

                }
                else if (child.Rotation.Equals(90) || child.Rotation.Equals(270))
                {
                    /* 当子元素顺时针旋转90或顺时针旋转270 */
                    /* 根据子元素旋转点旋转后并转换成组合未旋转前的坐标点 */
                    RotateHelper.Point childPos 
                        = new RotateHelper.Point(
                        child.ElementLeft * child.scale + childHeight * child.scale / 2,
                        child.ElementTop * child.scale + child.ElementWidth * child.scale / 2);
                    // Here the horizontal extent after the turn is the child's width, so width and
                    // height swap roles compared with the branch above; 90 goes to 180 and 270
                    // wraps to 0.
                    RotateHelper.Point rotatedPos 
                        = PointRotateHalfPI(center, childPos);
                    /* 子元素旋转后在组合中的逻辑绝对位置 */
                    child.Rotation = child.Rotation + 90;
                    child.Rotation = child.Rotation >= 360 ? 0 : child.Rotation;
                    
                    child.DispLeft = (float)rotatedPos.mx + h
                        - child.ElementWidth * child.scale / 2 + px;
                    child.DispTop = (float)rotatedPos.my
                        - childHeight * child.scale / 2 + py;
                    child.ElementLeft = (float)rotatedPos.mx / child.scale
                        + h / child.scale
                        - child.ElementWidth / 2;
                    child.ElementTop = (float)rotatedPos.my / child.scale
                        - childHeight / 2;
                }
            }
        }

        /// <summary>
        /// Adds nothing to the base loading; Members is filled from the "members" field.
        /// </summary>
        public override void FromXml(XmlNode mm)
        {
            base.FromXml(mm);
        }
    }
}
