/*
 * Plain holder pairing a name with its menu item, tab header and page.
 */
namespace WelviVia.Model
{
    public class MenuPageItem
    {
        public string Name { get; set; }
        public object MenuItem { get; set; }
        public object TabHeaderItem { get; set; }
        public System.Windows.Controls.Page Page { get; set; }
    }
}
