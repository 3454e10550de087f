/*
 * A dialog that lists the label's other text elements so the user can pick one for the given
 * element to follow. The chosen element's ID is kept in MFollow, which starts as the follow value
 * passed in. Window_Loaded builds the list after m_label.CheckDataFields, leaving out the edited
 * element itself and every element that is not an ElementText. Selecting a row or pressing reset
 * updates MFollow and then calls RedrawBinds.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Stylet;
using PelriRio.core;

namespace WelviVia.dialog
{
    /// <summary>
    /// 选择文本进行绑定
    /// </summary>
    public partial class WpfDialogSelectElement : Window, INotifyPropertyChanged
    {
        public BindableCollection<IDandName> MListElement { get => _mListElement; set { if (Equals(_mListElement, value)) { return; } _mListElement = value; OnPropertyChanged(nameof(MListElement)); } }
 

        //当前的关联项
        public string MFollow { get => _mFollow; set { if (string.Equals(_mFollow, value, System.StringComparison.Ordinal)) { return; } _mFollow = value; OnPropertyChanged(nameof(MFollow)); } }

        /// <summary>
        /// Both fields are set only by the three-argument constructor; Window_Loaded reads them.
        /// </summary>
        private readonly LabelModel m_label;
        private readonly ElementBase m_ele;
        private BindableCollection<IDandName> _mListElement;
        private string _mFollow;

        /// <summary>
        /// Leaves m_label and m_ele unset.
        /// </summary>
        public WpfDialogSelectElement()
        {
            InitializeComponent();
        }
        public WpfDialogSelectElement(LabelModel model,ElementBase ele,string follow)
        {
            InitializeComponent();
            this.Owner = Application.Current.MainWindow;
            DataContext = this;
            m_label = model;
            m_ele = ele;
            MFollow = follow;
        }

        private void Window_Loaded(object sender, RoutedEventArgs ev)
        {
            //读取所有的文本内容
            m_label.CheckDataFields();
            MListElement = new BindableCollection<IDandName>();
            foreach (ElementBase ele in m_label.Elements)
            {
                // Skips the element being edited and any element that is not an ElementText.
                if(ele!=m_ele && ele is ElementText)
                {
                    IDandName item = new IDandName()
                    {
                        ID = ele.ID,
                        Name = ele.Name
                    };
                    MListElement.Add(item);
                }
            }
            RedrawBinds();//重绘
        }

        /// <summary>
        /// 重绘显示关联文本
        /// </summary>
        private void RedrawBinds()
        {
        }

        private void OnBtnOK(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void OnBtnCancel(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Uses the selected index directly on MListElement, relying on the list showing
        /// MListElement in its own order. An index of -1, with nothing selected, leaves MFollow
        /// unchanged.
        /// </summary>
        private void ListField_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            int idx = this.VListElement.SelectedIndex;
            if (idx < 0) return;
            MFollow = MListElement[idx].ID;
            RedrawBinds();
        }

        private void OnResetClick(object sender, RoutedEventArgs e)
        {
            // Sets MFollow to an empty string.
            MFollow = "";
            RedrawBinds();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }



    /// <summary>
    /// Holds one element's ID and Name for display and selection in the list.
    /// </summary>
    public class IDandName
    {
        public string ID { get; set; }
        public string Name { get; set; }
    }
}
