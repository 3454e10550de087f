/*
 * Dialog for choosing one embedded formula. The caller's current formula starts in MSelFormula. On
 * load the list is refilled with three fixed EmbedFormula entries: an empty formula that means
 * clear, fn:hidename and fn:hidephone, each with a localized name and description. Selecting an
 * entry copies its formula and description into the bound properties. The caller reads MSelFormula
 * after OK.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using PelriRio.core;
using Stylet;
using WelviVia.gl;

namespace WelviVia.dialog
{
    /// <summary>
    /// WpfDialogSelectFormula.xaml 的交互逻辑
    /// </summary>
    public partial class WpfDialogSelectFormula : Window, INotifyPropertyChanged
    {
        //绑定字段名称
        private readonly LabelModel m_label;

        private BindableCollection<EmbedFormula> _mListFormula;

        public BindableCollection<EmbedFormula> MListFormula
        {
            get => _mListFormula;
            set
            {
                if (Equals(_mListFormula, value))
                    return;
                _mListFormula = value;
                OnPropertyChanged(nameof(MListFormula));
            }
        }

        private string _mSelFormula;

        public string MSelFormula
        {
            get => _mSelFormula;
            set
            {
                if (string.Equals(_mSelFormula, value, StringComparison.Ordinal))
                    return;
                _mSelFormula = value;
                OnPropertyChanged(nameof(MSelFormula));
            }
        }

        private string _mFormulaDesp;

        public string MFormulaDesp
        {
            get => _mFormulaDesp;
            set
            {
                if (string.Equals(_mFormulaDesp, value, StringComparison.Ordinal))
                    return;
                _mFormulaDesp = value;
                OnPropertyChanged(nameof(MFormulaDesp));
            }
        }

        public WpfDialogSelectFormula(LabelModel model, string formula)
        {
            InitializeComponent();
            // Points the XAML bindings at the list, the selected formula and the description on
            // this window.
            DataContext = this;

            this.m_label = model;
            this.MSelFormula = formula;

            // The description starts as the "no formula selected" text even when a formula was
            // passed in; it changes only after the user picks an entry.
            MFormulaDesp = WelviVia.gl.LangUse.Get("EB_NoSelFormula");
            // Created here so Window_Loaded can Clear it; the Clear there keeps a repeated load
            // from duplicating the entries.
            MListFormula = new BindableCollection<EmbedFormula>();
        }

        //加载列表
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            MListFormula.Clear();

            // An empty formula string is the clear choice; picking it sets MSelFormula to "".
            EmbedFormula ef = new EmbedFormula("", WelviVia.gl.LangUse.Get("EB_Clear"), WelviVia.gl.LangUse.Get("EB_NoSelFormula"));
            MListFormula.Add(ef);

            ef = new EmbedFormula("fn:hidename", WelviVia.gl.LangUse.Get("EB_HideName"), WelviVia.gl.LangUse.Get("EB_HideNameDesp"));
            MListFormula.Add(ef);

            ef = new EmbedFormula("fn:hidephone", WelviVia.gl.LangUse.Get("EB_HidePhone"), WelviVia.gl.LangUse.Get("EB_HidePhoneDesp"));
            MListFormula.Add(ef);

        }

        //保存对话框
        private void OnBtnOK(object sender, RoutedEventArgs e)
        {
            // OK only sets DialogResult; the chosen value already sits in MSelFormula.
            this.DialogResult = true;   //真实实对话框保存
        }

        //取消对话框
        private void OnBtnCancel(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }


        //字段更改
        private void ListFormula_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int nid = ListFormula.SelectedIndex;
            if (nid < 0)
                return;

            // SelectedIndex is used as an index into MListFormula, which relies on the list
            // showing items in collection order.
            this.MSelFormula = MListFormula[nid].formula;
            this.MFormulaDesp = MListFormula[nid].formuladesp;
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
    /// One formula choice: the value written back to the caller, its display name and its
    /// description.
    /// </summary>
    public class EmbedFormula
    {
        /// <summary>
        /// Argument order is formula value, then display name, then description.
        /// </summary>
        public EmbedFormula(string v1, string v2, string v3)
        {
            this.formula = v1;
            formulaname = v2;
            formuladesp = v3;
        }

        //当前公式名称
        public string formulaname { get; set; }

        //当前公式描述
        public string formuladesp { get; set; }

        //当前公式值，需要自定义
        public string formula { get; set; }
    }
}
