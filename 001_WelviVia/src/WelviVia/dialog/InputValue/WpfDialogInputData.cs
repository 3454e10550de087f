/*
 * Dialog that builds one editor per queued ElementBase, lists the editors in MListVars, and shows
 * the selected one in MEditPanel. Callers queue elements with AddField before the window loads,
 * and Window_Loaded then turns them into editors. OK saves every editor back into its element and
 * closes with true, while Cancel closes with false without saving. Preview fills MSummary with one
 * key=value line per editor.
 */
using GongSolutions.Wpf.DragDrop.Utilities;
using Microsoft.Win32;
using NPOI.SS.Formula.Functions;
using Stylet;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using PelriRio.core;

namespace WelviVia.dialog.InputValue
{
    /// <summary>
    /// WpfDialogInputData.xaml 的交互逻辑
    /// </summary>
    public partial class WpfDialogInputData : Window
    {
        /// <summary>
        /// Elements queued by AddField; only Window_Loaded reads them, so elements added after the
        /// window loads get no editor until the next load.
        /// </summary>
        private List<ElementBase> elementList = new List<ElementBase>();
        public BindableCollection<InputBase> MMListInput = new BindableCollection<InputBase>();
        
        public WpfDialogInputData()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 加入一个需要显示的元素，
        /// </summary>
        /// <param name="ele"></param>
        internal void AddField(ElementBase ele)
        {
            this.elementList.Add(ele);
        }
        public int FieldCount
        {
            get { return this.elementList.Count; }
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Clearing first means a repeated Loaded event rebuilds the editors instead of
            // duplicating them.
            this.MMListInput.Clear();
            foreach (var ele in this.elementList)
            {
                InputBase item = null;
                // Only the keyboard input method has an editor; elements with any other method are
                // skipped, so MMListInput can be shorter than elementList and the two lists'
                // indexes need not line up.
                if (ele.InputMethod == (int)InputMethod.keyboard)
                {
                    item = new WpfInputByKeyboardSimple(ele);
                }
                if (item != null)
                {
                    MMListInput.Add(item);
                }
            }
            if (this.MMListInput.Count>0)
            {
                // Selecting the first editor on open lets OnElementSelected place it in the edit
                // panel without a click.
                ItemsControlExtensions.SetSelectedItem(MListVars, MMListInput[0]);
            }
        }
        /// <summary>
        /// 拼接字符串，生成预览
        /// </summary>
        private void getSummary()
        {
            string content = "";
            foreach (var item in this.MMListInput)
            {
                string kv = item.GetKeyValue();
                // Each line is key=value followed by CRLF, so two fields give A=1\r\nB=2\r\n, with
                // a trailing break.
                content += kv + "\r\n";
            }
            this.MSummary.Text = content;
            
        }
        private void OnBtnOK(object sender, RoutedEventArgs e)
        {
            foreach (var item in this.MMListInput)
            {
                // Each editor writes its own value into its element, so callers read results from
                // the elements they passed to AddField.
                item.SaveValue();
            }
            this.DialogResult = true;
        }

        private void OnBtnCancel(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void OnBtnPreview(object sender, RoutedEventArgs e)
        {
            getSummary();
        }

        private void OnElementSelected(object sender, SelectionChangedEventArgs e)
        {
            int index = this.MListVars.SelectedIndex;
            if (index == -1)
            {
                return;
            }
            // The selected index is used directly on MMListInput, which relies on MListVars
            // listing that collection in the same order.
            var item = this.MMListInput[index];
            // The panel holds only one editor at a time, so the previous editor is removed before
            // the new one is added.
            this.MEditPanel.Children.Clear();
            this.MEditPanel.Children.Add(item);
        }
    }
}
