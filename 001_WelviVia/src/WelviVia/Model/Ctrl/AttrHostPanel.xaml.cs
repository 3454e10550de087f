/*
 * Declares the same name-and-value callback signature under the name AttrEventHandler2.
 */
using System.Windows;
using System.Windows.Controls;
using WelviVia.Page.P_LabelEdit;
using PelriRio.core;

namespace WelviVia.Model.Ctrl
{
    public delegate void AttrEventHandler2(string attrName,object attrValue);
    
}
