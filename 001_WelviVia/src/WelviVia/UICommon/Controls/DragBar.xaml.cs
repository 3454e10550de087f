/*
 * Declares a drag change callback in the sender-plus-arguments event form, with
 * DragChangedEventArgs as its argument type.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using WelviVia.Model.Attr;
using WelviVia.Page.P_LabelEdit;
using PelriRio.core;
using Image = System.Windows.Controls.Image;
using Line = System.Windows.Shapes.Line;
using Panel = System.Windows.Controls.Panel;

namespace WelviVia.UICommon.Controls
{
    public delegate void DragChangedEventHandler(object Sender, DragChangedEventArgs e);
}
