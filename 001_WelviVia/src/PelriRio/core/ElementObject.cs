/*
 * Object element that stores an object type string and an embed flag; its bitmap is drawn by
 * DrawsObject from the page DPI, the element size and the bound data.
 */
using System;
using PelriRio.draws;

namespace PelriRio.core
{
    public class ElementObject : ElementBase
    {
        [BRAVATIXField(Name ="objType", Type = "String")]
        public string ObjType { get; set; }

        [BRAVATIXField(Name ="objEmbed", Type = "Boolean")]
        public bool ObjEmbed { get; set; }

        public ElementObject(LabelModel lb)
            : base(lb, ELEMENTTYPE.OBJECT, "", 0, 0, 1f, 1f, false)
        {
        }

        /// <summary>
        /// Passes true for the last base flag and stores the given type.
        /// </summary>
        public ElementObject(LabelModel lb, float x, float y, float w, float h, string type)
            : base(lb, ELEMENTTYPE.OBJECT, "", x, y, w, h, true)
        {
            this.ObjType = type;
        }

        /// <summary>
        /// Returns false when the base build fails; m_owner must be set, because PageDpi is read
        /// from it.
        /// </summary>
        public override bool BuildBitmap(bool buseDisplay = false)
        {
            if (!base.BuildBitmap(false))
            {
                return false;
            }
            DrawsObject drawsObject = new DrawsObject(this.BkgColor, this.m_owner.PageDpi,
                this.ElementWidth, this.ElementHeight, this.data);
            drawsObject.BuildBitmap();
            this.normalBmp = drawsObject.originBmp;
            return true;
        }
    }
}
