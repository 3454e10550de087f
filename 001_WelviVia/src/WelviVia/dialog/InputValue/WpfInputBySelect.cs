/*
 * Modal picker that fills MListItem from the list named by listname through LangUse.SetList,
 * preselects the entry equal to lastselection, and returns the chosen string in lastSelection.
 * Confirming or double-clicking an item stores the selection and closes with true. Cancel closes
 * with false and leaves lastSelection as it was passed in.
 */
using NPOI.SS.Formula.Functions;
using Stylet;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WelviVia.gl;

namespace WelviVia.dialog.InputValue
{
    /// <summary>
    /// WpfInputBySelect.xaml 的交互逻辑
    /// </summary>
    public partial class WpfInputBySelect : Window
    {
        public string lastSelection;
        public BindableCollection<string> MListItem { get; set; }
        public WpfInputBySelect(string listname, string lastselection)
        {
            InitializeComponent();
            MListItem = new BindableCollection<string>();
            LangUse.SetList(this.MListItem, listname);
            lastSelection = lastselection;
            // With the window as its own DataContext, XAML bindings resolve against MListItem and
            // the window's other public members.
            this.DataContext = this;
        }

        private void OnBtnConfirm(object sender, RoutedEventArgs e)
        {
            int index = this.VlistBox.SelectedIndex;
            // With nothing selected, Confirm still returns true and keeps the previous
            // lastSelection.
            if (index!=-1)
            {
                lastSelection = this.MListItem[index];
            }
            this.DialogResult = true;
        }
        private void OnBtnCancel(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void VlistBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            int index = this.VlistBox.SelectedIndex;
            // A double-click that leaves nothing selected does nothing and keeps the window open.
            if (index != -1)
            {
                lastSelection = this.MListItem[index];
                this.DialogResult = true;
            }
        }

        /// <summary>
        /// 窗口加载完成，选中指定的选项
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // IndexOf uses string equality, so if the previous choice is no longer in the list, or
            // is null, it returns -1 and nothing is preselected.
            int index = this.MListItem.IndexOf(lastSelection);
            if (index>=0)
            {
                this.VlistBox.SelectedIndex = index;
            }
        }
    }
}
