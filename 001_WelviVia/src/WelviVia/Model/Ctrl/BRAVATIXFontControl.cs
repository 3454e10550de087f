/*
 * Adds a font panel to a content control; the panel is filled from the element only when the
 * element is an ElementFont, and ReshowAttr refreshes the content panel first, then the font
 * panel.
 */
using System.Windows;
using System.Windows.Controls;
using PelriRio.core;

namespace WelviVia.Model.Ctrl
{
    public class BRAVATIXFontControl : BRAVATIXContentControl
    {
        public BRAVATIXFontControl(ElementBase e, Page.P_LabelEdit.LabelEditViewModel owner, BRAVATIXBaseControl parent) : base(e, owner, parent)
        {

            Attrs.Add(FontAttr);
            FontAttr.AttrToViewEvent += AttrToViewChanged;
            if (e is ElementFont)
            {
                ElementFont eFont = e as ElementFont;
                FontAttr.SetAttrs(eFont);
            }
        }

        public override void ReshowAttr()
        {
            base.ReshowAttr();
            FontAttr?.SetAttrs(m_ele);
        }

        public Attr.FontAttr FontAttr
        {
            get;
            set;
        } = new Attr.FontAttr();
    }
}
