/*
 * Lets the user pick a font name from the installed fonts and hands it back through FontName once
 * OK closes the dialog with a true result. The window is its own data context: the text box binds
 * to AttrFontName and the list box to FontNameList. AttrFontName is the working value. On load it
 * is seeded from whatever FontName holds, a list selection overwrites it, and OK copies it into
 * FontName. If the dialog is closed any other way, FontName keeps the value it had on load.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using PelriRio.Utils;

namespace WelviVia.dialog
{
    /// <summary>
    /// WpfDialogFontSelect.xaml 的交互逻辑
    /// </summary>
    public partial class WpfFontSelectDialog : Window, INotifyPropertyChanged
    {
        private string fontName;
        private string attrFontName;
        private List<string> fontNameList = new List<string>();

        public event PropertyChangedEventHandler PropertyChanged;

        public string FontName
        {
            get => fontName;
            set
            {
                // The static string.Equals also accepts nulls, so PropertyChanged fires only on a
                // real change.
                if (string.Equals(fontName, value))
                {
                    return;
                }
                fontName = value;
                OnPropertyChanged(nameof(FontName));
            }
        }
        public string AttrFontName
        {
            get => attrFontName;
            set
            {
                if (string.Equals(attrFontName, value))
                {
                    return;
                }
                attrFontName = value;
                OnPropertyChanged(nameof(AttrFontName));
            }
        }
        public List<string> FontNameList
        {
            get => fontNameList;
            set
            {
                // For a List this compares references, so assigning the same instance raises no
                // notification.
                if (Equals(fontNameList, value))
                {
                    return;
                }
                fontNameList = value;
                OnPropertyChanged(nameof(FontNameList));
            }
        }
        public void ListBoxFontName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when the selection is cleared, and indexing with it would throw.
            if (List_FontName.SelectedIndex < 0)
            {
                return;
            }
            // The index maps straight into FontNameList because that list is the ListBox's
            // ItemsSource, so the two keep the same order.
            AttrFontName = FontNameList[List_FontName.SelectedIndex];
        }

        public WpfFontSelectDialog()
        {
            InitializeComponent();
            DataContext = this;
            // The list is filled in place, so the setter and its notification are not used here.
            FontNameList.Clear();
            FontNameList.AddRange(FontHelper.LoadFontNameList());
        }
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // The text box is bound to AttrFontName, so a name typed there is returned as well,
            // not just list entries.
            FontName = AttrFontName;
            Clog.V("FONT_SEL");
            // Setting DialogResult closes the window and makes ShowDialog return true.
            DialogResult = true;
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            AttrFontName = FontName;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
