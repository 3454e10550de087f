/*
 * Declares three callbacks. This AttrEventHandler is a separate type from the one in
 * WelviVia.Model.Attr.
 */
using System.Windows;
using System.Windows.Controls;

namespace WelviVia.dialog.InputValue
{
    public delegate void AttrEventHandler(string attrName, object attrValue);
    public delegate void LeaveEventHandler();
    public delegate void ValueChangeEventHandler(string newvalue);
}
