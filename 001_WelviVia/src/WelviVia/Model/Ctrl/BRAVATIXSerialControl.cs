/*
 * Editor control for a serial setting, built from the label and a name rather than from an
 * element. Its serial-format attribute is wired to AttrToViewChanged and loaded before LastAction
 * runs.
 */
using WelviVia.Model.Attr;
using WelviVia.Page.P_LabelEdit;
using PelriRio.core;

namespace WelviVia.Model.Ctrl
{
    public class BRAVATIXSerialControl : BRAVATIXBaseControl
    {
        private AttrSerialFormat SerialFormatAttr;

        public BRAVATIXSerialControl(LabelModel label, LabelEditViewModel view, string name)
        {
            SerialFormatAttr = new AttrSerialFormat(label, view);
            Attrs.Add(SerialFormatAttr);
            SerialFormatAttr.AttrToViewEvent += AttrToViewChanged;
            SerialFormatAttr.SetSerialAttrs(label, name);
            LastAction();
        }
    }
}
