/*
 * Declares enums for dynamic element properties: input control kinds, data binding kind, field
 * input method and number type.
 */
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
    // 字段输入方式(tblSchema.fldinput)
    public enum EInputMethod
    {
        /// <summary>
        /// IM_Normal is the only input method, with the value zero.
        /// </summary>
        IM_Normal,
    }
    public enum NumberType
    {
        Integer,
        Floating
    }
}
