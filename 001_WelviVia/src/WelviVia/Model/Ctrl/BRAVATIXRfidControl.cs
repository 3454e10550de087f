/*
 * Editor control for an RFID element with no parent control. Its format attribute is wired to
 * AttrToViewChanged and filled first with the general attributes, then with the RFID-specific
 * ones, before LastAction runs.
 */
using WelviVia.Model.Attr;
using WelviVia.Page.P_LabelEdit;
using PelriRio.core;

namespace WelviVia.Model.Ctrl
{
    public class BRAVATIXRfidControl : BRAVATIXContentControl
    {
        private readonly AttrRfidFormat RfidFormatAttr;

        public BRAVATIXRfidControl(ElementRfid er, LabelModel label, LabelEditViewModel editor) : base(er, editor, null)
        {
            RfidFormatAttr = new AttrRfidFormat(er, label, editor);
            Attrs.Add(RfidFormatAttr);
            RfidFormatAttr.AttrToViewEvent += AttrToViewChanged;
            RfidFormatAttr.SetAttrs(er, true);
            RfidFormatAttr.SetRfidAttrs(er);
            LastAction();
        }
    }
}
