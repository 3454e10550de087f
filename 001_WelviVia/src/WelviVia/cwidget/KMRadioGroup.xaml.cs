/*
 * A radio group whose XAML binds to the list of KMRadioItem entries through the control's own
 * DataContext. Each entry pairs a displayed title with a value.
 */
namespace WelviVia.cwidget {
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;

    /// <summary>
    /// KMRadioGroup.xaml 的交互逻辑
    /// </summary>
    public partial class KMRadioGroup : UserControl {
        /// <summary>
        /// A plain List raises no change notifications, so entries added after a binding has read
        /// it do not appear.
        /// </summary>
        public List<KMRadioItem> m_RadioItems { get; set; } = new List<KMRadioItem>();
        public KMRadioGroup() {
            InitializeComponent();
            this.DataContext = this;
            // Three fixed entries are added, each as a title followed by a value, for example
            // title "AAA" with value "A".
            m_RadioItems.Add(new KMRadioItem("AAA","A"));
            m_RadioItems.Add(new KMRadioItem("BBB","B"));
            m_RadioItems.Add(new KMRadioItem("CCC","C"));
        }

        private void SelectionChanged(object sender, SelectionChangedEventArgs e) {

        }

    }

    public class KMRadioItem {
        public string RadioTitle { get; set; }
        public string RadioValue { get; set; }

        /// <summary>
        /// v1 becomes the title and v2 becomes the value.
        /// </summary>
        public KMRadioItem(string v1, string v2) {
            this.RadioTitle = v1;
            this.RadioValue = v2;
        }
    }
}
