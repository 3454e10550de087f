/*
 * A modal WPF dialog for editing the serial-number nodes of one LabelModel and the label elements
 * bound to them. LoadSerialList fills MSerialNodeList with clones of the label's SerialSet.
 * Picking a row in VListSerialNode loads that node into the MCur* properties while Notify is off.
 * Edits made later go through the On*Changed handlers into the list entry and set HasChanged.
 * OnConfirm copies Format, Pos and Step back onto the nodes in the SerialSet by name and commits
 * them, while element-adding buttons hand new bound elements to the parent view model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Stylet;
using WelviVia.dialog.InputValue;
using WelviVia.Model;
using WelviVia.Page.P_LabelEdit;
using PelriRio.core;
using PelriRio.Utils;

namespace WelviVia.dialog
{
    public partial class DialogSerialConfig : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Receives the new elements made by AddElement; null if the constructor returned early on
        /// a null label.
        /// </summary>
        readonly LabelEditViewModel mParent;
        readonly LabelModel mLabel;
        /// <summary>
        /// Set by LoadSerialList; OnConfirm writes the edited values back into this set, not into
        /// mLabel.SerialSet read afresh.
        /// </summary>
        SerialSet mSerialSet;
        /// <summary>
        /// Set by adding, deleting or editing a node; nothing in this class reads it.
        /// </summary>
        public bool HasChanged = false;
        /// <summary>
        /// Holds the entries returned by SerialNode.Clone for each node in the set, in the order of
        /// mSerialSet.ToList(); the edit handlers write to these entries, and LoadSerialList
        /// replaces the whole collection.
        /// </summary>
        public BindableCollection<SerialNode> MSerialNodeList
        {
            get => _mSerialNodeList;
            set
            {
                if (Equals(_mSerialNodeList, value)) return;
                _mSerialNodeList = value;
                OnPropertyChanged(nameof(MSerialNodeList));
            }
        }
        BindableCollection<SerialNode> _mSerialNodeList;

        /// <summary>
        /// Gate for the edit handlers: false while OnChangSerialSelection copies a node into the
        /// MCur* properties, so that loading a row is not written back or counted as a change. It
        /// starts false, so edits before the first selection are ignored.
        /// </summary>
        private bool Notify = false;

        /// <summary>
        /// Index into MSerialNodeList of the node being edited; set to -1 after a delete so the
        /// handlers skip until a row is picked again.
        /// </summary>
        public int MCurIdx;

        public BindableCollection<LayerItem> MListElement { get => _mListElement; set { if (Equals(_mListElement, value)) { return; } _mListElement = value; OnPropertyChanged(nameof(MListElement)); } }

        private BindableCollection<LayerItem> _mListElement = new BindableCollection<LayerItem>();

        public DialogSerialConfig(LabelEditViewModel labelEditViewModel, LabelModel label)
        {
            InitializeComponent();
            // With a null label the window is left without a DataContext, owner or list.
            if (label == null) return;
            mLabel = label;
            mParent = labelEditViewModel;
            LoadSerialList();

            DataContext = this;
            this.Owner = Application.Current.MainWindow;
            // With no serial nodes yet, the user is asked whether to create one; answering no
            // leaves the list empty.
            if (MSerialNodeList.Count == 0)
            {
                if (!DialogAsk.Yes("是否创建序列号")) return;
                DoAddSerial();
            }
        }

        /// <summary>
        /// Selecting row 0 on load triggers OnChangSerialSelection, so the fields show the first
        /// node at once.
        /// </summary>
        void WinLoaded(object sender, RoutedEventArgs e)
        {
            if (MSerialNodeList.Count > 0)
            {
                this.VListSerialNode.SelectedIndex = 0;
            }
        }

        public void Confirm()
        {
            this.DialogResult = true;
        }

        /// <summary>
        /// 当前选中的查询变量名
        /// </summary>
        public string MCurName
        {
            get => _mCurName;
            set
            {
                if (string.Equals(_mCurName, value, System.StringComparison.Ordinal)) return;
                _mCurName = value;
                OnMCurNameChanged();
                OnPropertyChanged(nameof(MCurName));
            }
        }
        string _mCurName;

        /// <summary>
        /// 条码位置
        /// </summary>
        public string MCurPos
        {
            get => _mCurPos;
            set
            {
                if (string.Equals(_mCurPos, value, System.StringComparison.Ordinal)) return;
                _mCurPos = value;
                OnMCurPosChanged();
                OnPropertyChanged(nameof(MCurPos));
            }
        }
        string _mCurPos;

        /// <summary>
        /// 格式
        /// </summary>
        public string MCurFormat
        {
            get => _mCurFormat;
            set
            {
                if (string.Equals(_mCurFormat, value, System.StringComparison.Ordinal)) return;
                _mCurFormat = value;
                OnMCurFormatChanged();
                OnPropertyChanged(nameof(MCurFormat));
            }
        }
        string _mCurFormat;

        public SerialType MCurType
        {
            get => _mCurType;
            set
            {
                if (_mCurType == value) return;
                _mCurType = value;
                OnPropertyChanged(nameof(MCurType));
            }
        }
        SerialType _mCurType;

        public string MCurValue
        {
            get => _mCurValue;
            set
            {
                if (string.Equals(_mCurValue, value, System.StringComparison.Ordinal)) return;
                _mCurValue = value;
                OnPropertyChanged(nameof(MCurValue));
            }
        }
        string _mCurValue;

        public int MCurStep
        {
            get => _mCurStep;
            set
            {
                if (_mCurStep == value) return;
                _mCurStep = value;
                OnMCurStepChanged();
                OnPropertyChanged(nameof(MCurStep));
            }
        }
        int _mCurStep;

        public void OnMCurNameChanged()
        {
            if (MCurIdx < 0) return;
            if (!Notify) return;
        }

        /// <summary>
        /// Writes the new position into the current list entry. Storing the same entry back at
        /// MCurIdx makes the collection report a change so the row redraws, and SelectedIndex is
        /// reset to keep that row selected. MCurValue is then reread from the node.
        /// </summary>
        public void OnMCurPosChanged()
        {
            if (MCurIdx < 0) return;
            if (!Notify) return;
            SerialNode node = MSerialNodeList[MCurIdx];
            node.Pos = MCurPos;
            MSerialNodeList[MCurIdx] = node;
            VListSerialNode.SelectedIndex = MCurIdx;
            MCurValue = node.Value;
            HasChanged = true;
        }

        /// <summary>
        /// Same write-back as OnMCurPosChanged, for the format string.
        /// </summary>
        public void OnMCurFormatChanged()
        {
            if (MCurIdx < 0) return;
            if (!Notify) return;
            SerialNode node = MSerialNodeList[MCurIdx];
            node.Format = MCurFormat;
            MSerialNodeList[MCurIdx] = node;
            VListSerialNode.SelectedIndex = MCurIdx;
            MCurValue = node.Value;
            HasChanged = true;
        }

        /// <summary>
        /// Same write-back as OnMCurPosChanged, for the step.
        /// </summary>
        public void OnMCurStepChanged()
        {
            if (MCurIdx < 0) return;
            if (!Notify) return;
            SerialNode node = MSerialNodeList[MCurIdx];
            node.Step = MCurStep;
            MSerialNodeList[MCurIdx] = node;
            VListSerialNode.SelectedIndex = MCurIdx;
            MCurValue = node.Value;
            HasChanged = true;
        }

        /// <summary>
        /// A selection of -1, as happens when the list is rebuilt, is ignored. Notify is turned off
        /// around the six assignments so their setters do not write the values back into the node
        /// they came from.
        /// </summary>
        private void OnChangSerialSelection(object sender, SelectionChangedEventArgs e)
        {
            int idx = this.VListSerialNode.SelectedIndex;
            if (idx == -1) return;

            MCurIdx = idx;
            this.Notify = false;
            MCurName = MSerialNodeList[idx].Name;
            MCurFormat = MSerialNodeList[idx].Format;
            MCurType = MSerialNodeList[idx].m_type;
            MCurPos = MSerialNodeList[idx].Pos;
            MCurValue = MSerialNodeList[idx].Value;
            MCurStep = MSerialNodeList[idx].Step;
            LoadElementList();
            this.Notify = true;
        }

        /// <summary>
        /// Works on the node in mLabel.SerialSet found by MCurName, not on the list entry. The new
        /// Pos is then put into MCurPos, which with Notify on also updates the list entry and sets
        /// HasChanged.
        /// </summary>
        public void OnSerialPrev(object sender, RoutedEventArgs e)
        {
            SerialNode node = mLabel.SerialSet.Get(MCurName);
            if (node == null) return;
            node.CommitSerialPrev();
            MCurPos = node.Pos;
        }
        /// <summary>
        /// Same as OnSerialPrev, using CommitSerialNext.
        /// </summary>
        public void OnSerialNext(object sender, RoutedEventArgs e)
        {
            SerialNode node = mLabel.SerialSet.Get(MCurName);
            if (node == null) return;
            node.CommitSerialNext();
            MCurPos = node.Pos;
        }

        /// <summary>
        /// Writes all edited fields straight onto the node in mLabel.SerialSet named MCurName, then
        /// refreshes MCurValue from it.
        /// </summary>
        void OnApply(object sender, EventArgs e)
        {
            if (this.VListSerialNode.SelectedIndex == -1) return;
            SerialNode node = mLabel.SerialSet.Get(MCurName);
            node.Name = MCurName;
            node.Format = MCurFormat;
            node.Pos = MCurPos;
            node.Step = MCurStep;
            MCurValue = node.Value;
        }

        /// <summary>
        /// The button's Tag picks the help text: "1" for the date format help and "2" for the
        /// serial format help. Any other tag shows nothing. The pointer position is turned into
        /// screen coordinates and then scaled by UnitConvert.PxToWpfDpi before being used to place
        /// the help window.
        /// </summary>
        private void OnShowHelp(object sender, RoutedEventArgs e)
        {
            System.Windows.Point p = Mouse.GetPosition(e.Source as FrameworkElement);
            System.Windows.Point p1 = (e.Source as FrameworkElement).PointToScreen(p);

            double mousex = UnitConvert.PxToWpfDpi(p1.X);
            double mousey = UnitConvert.PxToWpfDpi(p1.Y);
            string tag = (string)((Button)sender).Tag;
            string hKey = tag switch
            {
                "1" => "HelpDateFormat",
                "2" => "HelpSerialFormat",
                _ => null
            };
            if (hKey == null) return;
            WpfShowHelp.ShowHelpMsg(Clang.Get(hKey), mousex, mousey);
        }

        //格式选择
        private void OnSelSerialFormat(object sender, RoutedEventArgs e)
        {
            // Opens the format picker next to the pointer, with its right edge at the pointer and
            // its top 20 units below it. Owner ends up as this dialog. On OK, the choice goes into
            // MCurFormat, which writes it into the current list entry.
            if (this.VListSerialNode.SelectedIndex == -1) return;

            System.Windows.Point p = Mouse.GetPosition(e.Source as FrameworkElement);
            System.Windows.Point p1 = (e.Source as FrameworkElement).PointToScreen(p);
            double mousex = UnitConvert.PxToWpfDpi(p1.X);
            double mousey = UnitConvert.PxToWpfDpi(p1.Y);
            WpfInputBySelect dialog_Config = new WpfInputBySelect("EB_SerialFormatList", MCurFormat)
            {
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.Manual,
            };
            dialog_Config.Left = mousex - dialog_Config.Width;
            dialog_Config.Top = mousey + 20;
            dialog_Config.Owner = this;
            if (dialog_Config.ShowDialog() == true)
            {
                MCurFormat = dialog_Config.lastSelection;
            }
        }

        //添加序列
        void OnAddSerial(object sender, RoutedEventArgs e)
        {
            DoAddSerial();
        }

        /// <summary>
        /// The names of the listed nodes are handed to MKSingleName with "S" and 1 to build the new
        /// node's name. The node starts at step 1, format "####" and position "1". It is put into
        /// the label's SerialSet under that name, and the list is rebuilt from the set. Rebuilding
        /// replaces MSerialNodeList with fresh clones of the set's nodes.
        /// </summary>
        void DoAddSerial()
        {
            List<string> list = new List<string>();
            foreach (SerialNode node in MSerialNodeList)
            {
                list.Add(node.Name);
            }

            SerialNode newnode = new SerialNode
            {
                Name = PelriRio.Utils.BRAVATIXString.MKSingleName(list, "S", 1),  //条码号
                Step = 1,  //步长
                Format = "####",  //格式
                Type = 0,//条码号
                Pos = "1",  //位置
            };
            newnode.LoadPosValue(mLabel);
            mLabel.SerialSet.Put(newnode.Name, newnode);
            LoadSerialList();
            HasChanged = true;
        }
        void OnRefreshSerialList(object sender, RoutedEventArgs e)
        {
            LoadSerialList();
        }

        /// <summary>
        /// 删除序列号
        /// </summary>
        void OnDelSerial(object sender, RoutedEventArgs e)
        {
            // The node named MCurName is removed from the label's SerialSet. The list is then
            // rebuilt from the set, which clears the selection, so MCurIdx is set to -1.
            if (DialogAsk.Yes("删除该序列号"))
            {
                mLabel.SerialSet.Remove(MCurName);
                LoadSerialList();
                MCurIdx = -1;
                HasChanged = true;
            }
        }

        /// <summary>
        /// 加载序列号
        /// </summary>
        void LoadSerialList()
        {
            // Every call builds a new collection from the set, so entries from an earlier load are
            // no longer what the dialog edits.
            mSerialSet = mLabel.SerialSet;
            List<SerialNode> list = mSerialSet.ToList();
            MSerialNodeList = new BindableCollection<SerialNode>();
            foreach (SerialNode node in list)
            {
                SerialNode cloneNode = node.Clone();
                MSerialNodeList.Add(cloneNode);
            }
        }

        /// <summary>
        /// 加载序列号的引用列表
        /// </summary>
        void LoadElementList()
        {
            // Lists the label's elements whose DataType is DATASOURCE and whose Binding contains
            // MCurName, each wrapped as a LayerItem.
            MListElement.Clear();

            foreach (ElementBase element in mLabel.Elements)
            {
                if (element.DataType == DATATYPE.DATASOURCE)
                {
                    if (element.Binding.Contains(MCurName))
                    {
                        LayerItem item = new LayerItem(element.Type, null)
                        {
                            Name = element.Name,
                            Element = element
                        };
                        MListElement.Add(item);
                    }
                }
            }
        }

        private ElementBase MCurElement
        {
            get => _mCurElement;
            set
            {
                if (Equals(_mCurElement, value)) return;
                _mCurElement = value;
                OnPropertyChanged(nameof(MCurElement));
            }
        }
        ElementBase _mCurElement;

        /// <summary>
        /// Marks the clicked row's LayerItem as selected and keeps its element in MCurElement.
        /// </summary>
        private void OnSelSerialElement(object sender, RoutedEventArgs e)
        {
            LayerItem layerItem = ((FrameworkElement)sender).DataContext as LayerItem;
            layerItem.IsSelect = true;
            MCurElement = layerItem.Element;
        }
        void OnRefreshElementList(object sender, RoutedEventArgs e)
        {
            LoadElementList();
        }
        /// <summary>
        /// 删除选择的元素
        /// </summary>
        void OnDelElement(object sender, RoutedEventArgs e)
        {

            if (this.VListSerialNode.SelectedIndex == -1)
            {
                BRAVATIXToast.Show("NO CURR", 2);
                return;
            }
        }

 
        /// <summary>
        /// Each of the three add handlers makes an element at (0,0) with DataType DATASOURCE,
        /// placeholder content and MCurName in its Binding, so LoadElementList will list it after
        /// AddElement.
        /// </summary>
        private void OnAddTextElement(object sender, RoutedEventArgs e)
        {
            Point pos = new Point(0, 0);
            ElementBase text = ElementCreate.CreateElement(ELEMENTTYPE.TEXT, 0,pos, mLabel, "");
            text.DataType = DATATYPE.DATASOURCE;
            text.Content = "Text";
            text.Binding.Add(MCurName);
            AddElement(text);
        }
        private void OnAddBar1DElement(object sender, RoutedEventArgs e)
        {
            Point pos = new Point(0, 0);
            ElementBase text = ElementCreate.CreateElement(ELEMENTTYPE.BARCODE1D, 0,pos, mLabel, "");
            text.DataType = DATATYPE.DATASOURCE;
            text.Binding.Add(MCurName);
            text.Content = "1234567";
            AddElement(text);
        }
        private void OnAddBar2DElement(object sender, RoutedEventArgs e)
        {
            Point pos = new Point(0, 0);
            ElementBase text = ElementCreate.CreateElement(ELEMENTTYPE.BARCODE2D, 0, pos, mLabel, "");
            text.DataType = DATATYPE.DATASOURCE;
            text.Content = "1234567";
            text.Binding.Add(MCurName);
            AddElement(text);
        }

        /// <summary>
        /// Centres the element in its owner before handing it to the parent. For example, owner
        /// 400×300 and element 100×50 give Left (400−100)/2 = 150 and Top (300−50)/2 = 125. The
        /// list is then reloaded to show the new element.
        /// </summary>
        private void AddElement(ElementBase ele)
        {
            ele.ElementLeft = (ele.m_owner.Width - ele.ElementWidth) / 2;
            ele.ElementTop = (ele.m_owner.Height - ele.ElementHeight) / 2;
            mParent.AddElementInSerial(ele);
            LoadElementList();
        }

        /// <summary>
        /// Only Format, Pos and Step are copied back, matched by Name, and each matched node runs
        /// CommitSerialNow. A list entry whose name is not in mSerialSet is skipped.
        /// </summary>
        private void OnConfirm(object sender, EventArgs e)
        {
            foreach (SerialNode node in MSerialNodeList)
            {
                SerialNode snode = mSerialSet.Get(node.Name);
                if (snode != null)
                {
                    snode.Format = node.Format;
                    snode.Pos = node.Pos;
                    snode.Step = node.Step;
                    snode.CommitSerialNow();
                }
            }
            this.DialogResult = true;
        }

        private void OnCancel(object sender, EventArgs e)
        {
            this.DialogResult = false;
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
