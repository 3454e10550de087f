/*
 * Dialog that lists the controls handed to its constructor so the user can pick a reference for
 * alignment. Mode must be set before the window loads. In Mode 0 the dialog builds one radio
 * button per control, labelled with the element name. In any other mode it builds numbered
 * checkboxes, and cbox_Click keeps at most two of them checked. OK maps each checked item's Tag,
 * the element ID, back to its control and fills SelectedCtrl and, in checkbox mode, SelectedCtrls.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using PelriRio.core;
using Stylet;
using WelviVia.Model.Ctrl;
namespace WelviVia.dialog
{
    /// <summary>
    /// WpfDialogSelectAlign.xaml 的交互逻辑
    /// </summary>
    public partial class WpfDialogSelAlignBase : Window
    {
        /// <summary>
        /// Read by both Window_Loaded and OnBtnOK, so it must be set after construction and before
        /// the dialog is shown.
        /// </summary>
        public int Mode = 0;
        List<BRAVATIXBaseControl> listCtrls;
        /// <summary>
        /// Holds the checked boxes in the order they were checked, with the oldest at index 0.
        /// </summary>
        private List<CheckBox> cboxlist = new List<CheckBox>();
        public BRAVATIXBaseControl SelectedCtrl;
        // 非 0 模式下选中的全部基准元素（最多两个），SelectedCtrl 为其中最后一个
        public List<BRAVATIXBaseControl> SelectedCtrls = new List<BRAVATIXBaseControl>();
        public WpfDialogSelAlignBase(List<BRAVATIXBaseControl> sellst)
        {
            InitializeComponent();

            this.listCtrls = sellst;
        }

        private void OnBtnCancel(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void OnBtnOK(object sender, RoutedEventArgs e)
        {
            // DialogResult is set first; the returns below only end the search.
            this.DialogResult = true;
            if (Mode == 0)
            {
                // In Mode 0 every child of panel is treated as a radio button.
                foreach (Control ctrl in panel.Children)
                {
                    var rbtn = ctrl as RadioButton;
                    if (rbtn.IsChecked.Value) {
                        foreach (BRAVATIXBaseControl ctrl0 in listCtrls)
                        {
                            // Controls are matched by the element ID stored in the button's Tag,
                            // and the first control with an equal ID is taken.
                            if (ctrl0.m_ele.ID == rbtn.Tag.ToString()) {
                                SelectedCtrl = ctrl0;
                                return;
                            }
                        }
                        return;
                    }
                }
            }
            else {
                // Walks the boxes in click order, so SelectedCtrl ends as the last checked one;
                // for example, checking box 1 and then box 3 gives SelectedCtrls [1, 3] and
                // SelectedCtrl = 3.
                foreach (var cbox in cboxlist) {
                    if (cbox.IsChecked.Value) {
                        foreach (BRAVATIXBaseControl ctrl0 in listCtrls)
                        {
                            if (ctrl0.m_ele.ID == cbox.Tag.ToString())
                            {
                                SelectedCtrl = ctrl0;
                                SelectedCtrls.Add(ctrl0);
                                break;
                            }
                        }
                    }
                }
            }
        }

        //加载列表
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // cnt numbers the checkboxes from 1 in list order.
            int cnt = 0;
            foreach (BRAVATIXBaseControl ctrl0 in listCtrls)
            {
                cnt = cnt + 1;
                if (Mode == 0)
                {
                    RadioButton rbtn = new RadioButton
                    {
                        Tag = ctrl0.m_ele.ID,
                        Content = ctrl0.m_ele.Name
                    };
                    rbtn.Height = 30;
                    this.panel.Children.Add(rbtn);
                }
                else
                {
                    CheckBox rbtn = new CheckBox
                    {
                        Tag = ctrl0.m_ele.ID,
                    };
                    rbtn.Click += cbox_Click;
                    // Checkbox labels carry the position, not the element name; the third control,
                    // for example, is shown as "编号（3）".
                    rbtn.Content = "编号（" + cnt.ToString() + "）";
                    rbtn.Height = 30;
                    this.panel.Children.Add(rbtn);
                }

            }
        }

        private void cbox_Click(object sender, EventArgs e)
        {
            CheckBox itm = sender as CheckBox;
            if (itm.IsChecked.Value)
            {
                // Checking a third box unchecks and drops the oldest one. With boxes 1 and 2
                // checked, clicking 3 leaves [2, 3]. Setting IsChecked from code does not raise
                // Click, so this handler is not re-entered.
                if (cboxlist.Count >= 2)
                {
                    cboxlist[0].IsChecked = false;
                    cboxlist.RemoveAt(0);
                }
                cboxlist.Add(itm);
            }
            else {
                cboxlist.Remove(itm);
            }
            // The label is rebuilt from scratch each time, joined with a full-width comma, and
            // stays empty when no box is checked.
            label3.Text = "";
            foreach (CheckBox cbox in cboxlist) {
                if (label3.Text.Length > 0) label3.Text = label3.Text + "，";
                label3.Text = label3.Text + cbox.Content.ToString();
            }
            if (label3.Text.Length > 0)
            {
                label3.Text = "选中 " + label3.Text + " 元素作为基准。";
            }
        }
    }
}
