/*
 * Shows a label's bound data table in a grid and its data field names in a list, and lets the user
 * import, export, clear or hand-edit the data as XML and edit the field names. Window_Loaded
 * copies the label's dataSet and DatafieldName into MDataSet and MListField. Import, clear and XML
 * edits write to the label's dataSet directly, while field edits stay in MListField until
 * OnCloseClick copies them back and marks the view updated. Owners can subscribe to m_onShowStatus
 * and M_onSetTotal to mirror the data state; both are raised only when someone listens.
 */
using System.Collections.ObjectModel;
using System.Data;
using System.Linq; // ToList()
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WelviVia.Page.P_LabelEdit;
using WelviVia.dialog.PkgMng;
using WelviVia.form;
using WelviVia.gl;
using PelriRio.core;
using PelriRio.core.xmlfilter;
using PelriRio.Utils;

namespace WelviVia.dialog.MngData
{
    // 在当前控件中集合输入数据
    public partial class WpfDataTrans
    {

        /// <summary>
        /// Raised with type "0" after an import and "1" after a clear; the text is a file name or a
        /// record-count caption, and the tip is the imported file's full path.
        /// </summary>
        public delegate void OnShowStatus(string _Type, string _Text, string _TipText);  //定义事件类型。
        public event OnShowStatus m_onShowStatus;
        protected virtual void showStatus(string _Type, string _Text, string _TipText)
        { m_onShowStatus?.Invoke(_Type, _Text, _TipText); }

        /// <summary>
        /// Receives a position caption such as "1/250" after importing 250 records, or "1/1" after
        /// a clear that leaves data bound.
        /// </summary>
        public delegate void OnSetTotal(string _Text);  //定义事件类型。
        public event OnSetTotal M_onSetTotal;
        protected virtual void SetTotal(string _Text) { M_onSetTotal?.Invoke(_Text); }

        /// <summary>
        /// Set true by import, clear, field edits and XML edits; nothing in this class resets it.
        /// </summary>
        internal bool Updated;
        private LabelModel m_curLabel;
        private LabelEditViewModel m_curView;
        private FrmEditXml frmXml;
        public string MDataName { get; set; }
        public DataTable MDataSet { get; set; }
        public ObservableCollection<string> MListField { get; set; }
        public ObservableCollection<BeanPkgDataTran> MListDataTrans { get; set; }

        public WpfDataTrans(LabelEditViewModel view , LabelModel label)
        {
            InitializeComponent();
            m_curLabel = label;
            m_curView = view;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Without a view the method stops before the field list is filled or the grid and list
            // are bound.
            if (m_curView == null)
            {
                MDataName = "无当前视图";
                return;
            }
            if (m_curLabel.HasDataSet())
            {
                MDataSet = m_curLabel.dataSet;
                MDataName = "绑定数据";
            }
            else
            {
                MDataSet = null;
                MDataName = "未设置数据";
            }
            // CheckDataFields runs before DatafieldName is read, so the names copied below are the
            // ones it leaves on the label.
            m_curLabel.CheckDataFields();
            // 数据项列表
            MListField ??= new ObservableCollection<string>();
            // MListField keeps any collection assigned before load, so names are appended to it
            // rather than replacing it.
            foreach (string _name in m_curLabel.DatafieldName)
            {
                 MListField.Add(_name);
            }
            if (MDataSet != null) DBVGrid.ItemsSource = MDataSet.DefaultView;
            ListBoxField.ItemsSource = MListField;
        }


        // 导入
        private void OnImportClick(object sender, RoutedEventArgs e)
        {
            var _wnd = new WpfDataImport();
            // The nullable result is true only when the import dialog was accepted; its table then
            // replaces the label's data and the record index goes back to the first row.
            if (_wnd.ShowDialog().Value)
            {
                m_curLabel.dataSet = _wnd.MResultDataTable;
                m_curLabel.Dataidx = 0;
                DoImportData();
            }
        }

        private void DoImportData()
        {
            // With data bound, the caption is T_RECNUMT formatted with the record count and the
            // import file name; otherwise it is just the file name.
            if (m_onShowStatus != null)
            {
                if (m_curLabel.HasDataSet())
                { // 当前任务已绑定数据
                    string _title = string.Format(LangUse.Get("T_RECNUMT"), m_curLabel.GetDataNum(), Global.ImportExcel_FileName);
                    showStatus("0", _title, Global.ImportExcel_FullPath);
                }
                else
                {
                    showStatus("0", Global.ImportExcel_FileName, Global.ImportExcel_FullPath);
                }
            }

            if (M_onSetTotal != null && m_curLabel.HasDataSet())
            {
                // Shows the first of N records, e.g. 250 rows give "1/250".
                SetTotal(("1/" + m_curLabel.GetDataNum()));
            }

            if (m_curLabel.HasDataSet())
            {
                MDataSet = m_curLabel.dataSet;
                MDataName = LangUse.Get("T_BindingData");
                DBVGrid.ItemsSource = MDataSet.DefaultView;
            }
            else
            {
                MDataSet = null;
                MDataName = "未设置数据";
                DBVGrid.ItemsSource = null;
            }

            Updated = true;
            // UseDataFields may then replace the field list with the new table's column names,
            // asking first unless the label uses its default fields.
            UseDataFields();
        }

        // 导出
        private void OnExportClick(object sender, RoutedEventArgs e)
        {
            var _save = new System.Windows.Forms.SaveFileDialog();
            _save.Filter = LangUse.Get("T_ExcelFilter");
            _save.RestoreDirectory = true;
            if (_save.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Writes the label's current table, not MDataSet, to the chosen file.
                BRAVATIXExcel.GenerateAttachment(_save.FileName, m_curLabel.dataSet);
            }
        }

        // 确定并返回
        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            // ToList copies the names, so later changes to MListField do not reach the label's
            // list.
            var _list = MListField.ToList<string>();
            if (m_curLabel != null)
            {
                m_curLabel.DatafieldName = _list;
                m_curView.SetUpdate("数据转换");
            }
            Close();
        }

        private void OnClearData(object sender, RoutedEventArgs e)
        {
            m_curLabel.ClearDataSet();
            // MDataSet holds the table assigned on load or import, and clearing its rows empties
            // the grid bound to it.
            MDataSet?.Rows.Clear();
            StatusMsg.Content = LangUse.Get("T_ClearDataSuccess");
            StatusMsg.Background = Brushes.Green;

            if (m_onShowStatus != null)
            {
                if (m_curLabel.HasDataSet())
                { // 当前任务已绑定数据
                    showStatus("1", LangUse.Get("T_DataLine") + m_curLabel.GetDataNum()+")", Global.ImportExcel_FullPath);
                }
                else
                {
                    showStatus("1", Global.ImportExcel_FileName, Global.ImportExcel_FullPath);
                }
            }
            // "1/1" is only sent if the label still reports data after ClearDataSet.
            if (M_onSetTotal != null && m_curLabel.HasDataSet())
            {
                SetTotal(("1/1"));
            }
            Updated = true;
        }

        // 添加字段
        private void OnAddField(object sender, RoutedEventArgs e)
        {
            WpfDialogInputStr dialog = new WpfDialogInputStr(LangUse.Get("T_AskInputFieldName"), "", "");
            if (dialog.ShowDialog().Value)
            {
                string _key = dialog.MValue;
                MListField.Add(_key);
                Updated = true;
            }
        }

        // 删除字段
        private void OnRemoveField(object sender, RoutedEventArgs e)
        {
            var _idx = ListBoxField.SelectedIndex;
            if (_idx < 0) { return; }
            var _fld = MListField[_idx];
            if (DialogAsk.Yes(string.Format(LangUse.Get("T_AskDeleteField"), _fld)))
            {
                MListField.RemoveAt(_idx);
            }
            // Updated is set whether or not the deletion was confirmed.
            Updated = true;
        }

        // 使用对象默认字段
        private void OnUseDefaultFields(object sender, RoutedEventArgs e)
        {
            // Nothing happens when the label already uses default fields; otherwise the user is
            // asked only when the list has names, which CreateDefaultFields' names then replace.
            if (m_curLabel.IsDefaultFields()) { return; }
            if (MListField.Count != 0)
            {
                if (!DialogAsk.Yes(this, LangUse.Get("T_AskUseDefaultFields"))) { return; }
                MListField.Clear();
            }
            foreach (string _datafld in m_curLabel.CreateDefaultFields())
            {
                MListField.Add(_datafld);
            }
            Updated = true;
        }

        // 使用绑定数据字段
        private void OnUseDataFields(object sender, RoutedEventArgs e)
        {
            UseDataFields();
        }

        private void UseDataFields()
        {
            if (!m_curLabel.HasDataSet()) { return; }
            // Replacement goes ahead without asking when the label's own fields are the defaults;
            // otherwise the user must confirm. The new list is the bound table's column names in
            // column order.
            if (!(m_curLabel.IsDefaultFields() ||
                DialogAsk.Yes(this, LangUse.Get("T_AskReplaceFlds"))))
            { return; }
            MListField.Clear();
            foreach (var _datafld in m_curLabel.dataSet.Columns)
            {
                MListField.Add((_datafld as DataColumn).ColumnName);
            }
            Updated = true;
        }

        private void OnEditData(object sender, RoutedEventArgs e)
        {
            // The table is serialized to XML and edited in a modal form; xml_FormClosing checks
            // the text before the form may close, and the form is disposed once ShowDialog
            // returns.
            frmXml = new FrmEditXml();
            frmXml.FormClosing += new System.Windows.Forms.FormClosingEventHandler(xml_FormClosing);
            string _xml = new meltaToProtoType().ToXml(m_curLabel.dataSet);
            frmXml.xmlData = _xml;
            frmXml.ShowDialog();
            frmXml.Dispose();
            Updated = true;
        }

        // 打开xml编辑对话框后，当点击确定按钮后，解析xml
        private void xml_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            // Only an OK close is checked: empty text, or XML that LoadXml rejects, cancels the
            // close so the user stays in the editor.
            if (System.Windows.Forms.DialogResult.OK == frmXml.DialogResult)
            {
                string _xml = frmXml.xmlData;
                if (_xml.Length == 0)
                { // 如果没有输入任何数据，弹回
                    e.Cancel = true;
                    return;
                }
                if (!this.LoadXml(frmXml.xmlName + ".xml", _xml))
                { // 不能加载xml，弹回
                    e.Cancel = true;
                    return;
                }
            }
        }

        // 将报文xml数据转换为dataset数据集合
        public bool LoadXml(string xmlname, string xmldata)
        {
            System.Xml.XmlDocument _serialXmlDoc = new System.Xml.XmlDocument();
            // A null resolver keeps the parser from fetching external resources such as DTDs.
            _serialXmlDoc.XmlResolver = null;
            try
            {
                _serialXmlDoc.LoadXml(xmldata);
            }
            catch (System.Xml.XmlException)
            {
                // Malformed XML returns false and leaves the label's data unchanged.
                return false;
            }
            var _table = new meltaToProtoType().FrmXml(_serialXmlDoc);
            if (_table == null) { return false; }
            // Only a successful conversion replaces the label's data; the grid here is not
            // re-bound.
            m_curLabel.dataSet = _table;
            return true;
        }
    }
}
