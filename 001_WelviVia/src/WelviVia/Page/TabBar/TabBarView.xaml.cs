using System.Windows.Controls;

namespace WelviVia.Page.TabBar
{
    public partial class TabBarView : UserControl
    {
    }
}
