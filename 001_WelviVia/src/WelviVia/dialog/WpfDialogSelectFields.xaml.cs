/*
 * Dialog for choosing an ordered list of field names to bind to one element of a LabelModel. The
 * result is kept in selectArr, a copy of the list passed in. On load it syncs the model's data
 * fields. It then fills MListField with serial node names, data field names and the "$"-prefixed
 * names of the other elements. Picking an entry appends it once to selectArr. RedrawBinds shows
 * the result as "|"-joined text in MBindFields, and Reset empties it. The caller reads selectArr
 * after the dialog closes with true.
 */
using PelriRio.core;
using Stylet;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using WelviVia.gl;

namespace WelviVia.dialog
{
    /// <summary>
    /// WpfDialogSelectFields.xaml 的交互逻辑
    /// </summary>
    public partial class WpfDialogSelectFields : Window, INotifyPropertyChanged
    {
        //绑定字段名称
        private readonly LabelModel m_label;
        //当前设置字段的元素
        private readonly string m_eself;
        //原始字段
        public List<string> selectArr;

        private BindableCollection<string> _mListField;

        public BindableCollection<string> MListField
        {
            get => _mListField;
            set
            {
                if (Equals(_mListField, value))
                    return;
                _mListField = value;
                OnPropertyChanged(nameof(MListField));
            }
        }

        private string _mBindFields;

        public string MBindFields
        {
            get => _mBindFields;
            set
            {
                if (string.Equals(_mBindFields, value, StringComparison.Ordinal))
                    return;
                _mBindFields = value;
                OnPropertyChanged(nameof(MBindFields));
            }
        }

        public WpfDialogSelectFields(LabelModel model, string eSelf, List<string> inlist)
        {
            InitializeComponent();
            // Points the XAML bindings at MListField and MBindFields on this window.
            DataContext = this;

            this.m_label = model;
            m_eself = eSelf;

            // ToList makes a new list, so edits made here change the caller's list only if the
            // caller reads selectArr back; a null input starts empty.
            if (inlist != null)
                selectArr = inlist.ToList();
            else
                selectArr = new List<string>();
        }

        //加载列表
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //同步字段
            m_label.CheckDataFields();

            // A fresh collection is assigned on each load, and the setter raises the change so the
            // list rebinds.
            MListField = new BindableCollection<string>();

            // The list order is serial node names first, then data field names, then element
            // references.
            foreach (SerialNode s in m_label.SerialSet.ToList())
            {
                MListField.Add(s.Name);
            }
            foreach (String key in m_label.DatafieldName)
            {
                MListField.Add(key);
            }

            if (m_label != null)
            {
                foreach (ElementBase ele in m_label.Elements)
                {
                    // The element named eSelf is left out of its own list; a null eSelf leaves out
                    // nothing.
                    if (m_eself != null && m_eself.Equals(ele.Name))
                        continue;
                    // Element references carry a "$" prefix; an element named "Text1", for
                    // example, is listed as "$Text1".
                    var em = "$" + ele.Name;
                    MListField.Add(em);
                }
            }
            RedrawBinds();
        }

        private void RedrawBinds()
        {
            //绘制字段名
            string binds = "";
            // Joins selections with "|", for example ["Name", "$Text1"] gives "Name|$Text1", and
            // an empty list gives "".
            foreach (string v in selectArr)
            {
                if (binds.Length > 0) binds += "|";
                binds += v;
            }
            MBindFields = binds;
        }

        //保存对话框
        private void OnBtnOK(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;   //真实实对话框保存
        }

        //取消对话框
        private void OnBtnCancel(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }


        //字段更改
        private void ListField_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when the selection is cleared, which the check below ignores.
            int nid = ListField.SelectedIndex;
            if (nid < 0)
                return;

            string value = MListField[nid].ToString();
            // A name already in selectArr is not added again, so each name appears once, in the
            // order it was first picked.
            if (selectArr.FindAll(key => key == value).Count <= 0)
            {
                selectArr.Add(value);
            }
            RedrawBinds();
        }

        //清空
        private void OnResetClick(object sender, RoutedEventArgs e)
        {
            // Clears only the chosen fields; the available list stays as loaded.
            selectArr.Clear();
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
}
