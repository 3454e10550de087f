/*
 * Declares a callback that passes an attribute name and an untyped value.
 */
using System.Windows;
using System.Windows.Controls;
using WelviVia.Page.P_LabelEdit;
using PelriRio.core;

namespace WelviVia.Model.Attr
{
    public delegate void AttrEventHandler(string attrName, object attrValue);   
}
