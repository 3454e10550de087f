/*
 * Hotspot element that stores a spot type and a URL; its bitmap is drawn by DrawsHotspot from the
 * page DPI, the element size and the bound data.
 */
using PelriRio.draws;
using PelriRio.Utils;

namespace PelriRio.core
{
    public class ElementHotspot : ElementBase
    {
        private int _spottype;
        [BRAVATIXField(Name = "spottype", Type = "Integer")]
        public int SpotType
        {
            get { return _spottype; }
            set { _spottype = value; }
        }

        [BRAVATIXField(Name = "url", Type = "String")]
        public string Url { get; set; }

        /// <summary>
        /// A 1×1 element at the origin, passing false for the last base flag, used when an element
        /// is created before its fields are filled in.
        /// </summary>
        public ElementHotspot(LabelModel lb)
            : base(lb, ELEMENTTYPE.HOTSPOT, "", 0, 0, 1f, 1f, false)
        {
        }
        public ElementHotspot(LabelModel lb, float x, float y, float w, float h, int type)
            : base(lb, ELEMENTTYPE.HOTSPOT, "", x, y, w, h, true)
        {
            _spottype = type;
        }

        /// <summary>
        /// Returns false without drawing when the base build fails; m_owner must be set, because
        /// PageDpi is read from it.
        /// </summary>
        public override bool BuildBitmap(bool buseDisplay = false)
        {
            if (!base.BuildBitmap(false))
            {
                return false;
            }
            DrawsHotspot drawsHotspot = new DrawsHotspot(this.BkgColor, this.m_owner.PageDpi,
                this.ElementWidth, this.ElementHeight, this.data);
            drawsHotspot.BuildBitmap();
            this.normalBmp = drawsHotspot.originBmp;
            return true;
        }
    }
}
