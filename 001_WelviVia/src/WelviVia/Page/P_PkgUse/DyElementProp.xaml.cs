using Stylet;
using System.Data;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using PelriRio.core;
using Image = System.Windows.Controls.Image;

namespace WelviVia.Page.P_PkgUse
{
    public enum UIElementType
    {
        TextBox,
        NumberBoxInt,
        NumberBoxFloat,
        CheckBox,
        DropdownList,
        SlideBar,
        DatePicker,
    }
    public enum BindType
    {
        None,
        DataFile,
        DataTable,
    }
    public enum NumberType
    {
        Integer,
        Floating
    }
}
