/*
 * Stand-in for HandyControl's ComboBox, written from the project's XAML: every property it sets
 * is a stock one, so this is the stock WPF ComboBox under HandyControl's name.
 */
using System.Windows.Markup;

[assembly: XmlnsDefinition("https://handyorg.github.io/handycontrol", "HandyControl.Controls")]
[assembly: XmlnsDefinition("https://handyorg.github.io/handycontrol", "HandyControl.Interactivity")]

namespace HandyControl.Controls
{
    public class ComboBox : System.Windows.Controls.ComboBox
    {
    }
}
