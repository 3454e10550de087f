/*
 * Editor control for a parameter element. It uses the parameterless base constructor and keeps
 * only a parameter-format attribute, which is built from the element, label and view and wired to
 * AttrToViewChanged.
 */
using WelviVia.Model.Attr;
using WelviVia.Page.P_LabelEdit;
using PelriRio.core;

namespace WelviVia.Model.Ctrl
{
    public class BRAVATIXParamControl : BRAVATIXBaseControl
    {
        private AttrParamFormat ParamFormatAttr;

        public BRAVATIXParamControl(ElementParam er, LabelModel label, LabelEditViewModel view)
        {
            ParamFormatAttr = new AttrParamFormat(er, label, view);
            Attrs.Add(ParamFormatAttr);
            ParamFormatAttr.AttrToViewEvent += AttrToViewChanged;
            ParamFormatAttr.SetParamAttrs(er);
            LastAction();
        }
    }
}
