/*
 * Edits one table schema of a local package database, in a window that is its own binding source.
 * On load it reads the table's header row and its field list from the database passed to the
 * constructor. It shows the fields in VListBoxField and puts the selected field into VFieldInfo's
 * DataContext. The New, Save and Delete buttons write single fields through BeanUseField to that
 * same database. Import instead clears the schema's fields on the HTTP server and sends one string
 * field per column of a chosen data table. Moving a field up or down swaps it with its neighbour
 * and prepares new sequence numbers for both.
 */
using WelviVia.Page.P_PkgUse;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using WelviVia.db;
using PelriRio.net;
using PelriRio.Utils;

namespace WelviVia.Page.P_PkgUseView
{
    public partial class PkgUseSchema : Window, System.ComponentModel.INotifyPropertyChanged
    {
        #region 属性
        /// <summary>
        /// The local package database that every load and field operation uses. It is set once, in
        /// the constructor.
        /// </summary>
        YinIDDBPkg m_pkgdb = null;
        public string CurTableID { get { return MCurTableID; } set { if (!string.Equals(MCurTableID, value)) { MCurTableID = value; OnPropertyChanged(); } } }
        public string TableName { get { return MTableName; } set { if (!string.Equals(MTableName, value)) { MTableName = value; OnPropertyChanged(); } } }
        public string TableTitle { get { return MTableTitle; } set { if (!string.Equals(MTableTitle, value)) { MTableTitle = value; OnPropertyChanged(); } } }
        public string Description { get { return MDescription; } set { if (!string.Equals(MDescription, value)) { MDescription = value; OnPropertyChanged(); } } }
        public int RecordPos { get { return MRecordPos; } set { if (MRecordPos != value) { MRecordPos = value; OnPropertyChanged(); } } }
        private string MCurTableID;
        private string MTableName;
        private string MTableTitle;
        private string MDescription;
        private int MRecordPos;
        #endregion
        /// <summary>
        /// The same collection instance stays bound to VListBoxField, and loads clear and refill it
        /// instead of replacing it.
        /// </summary>
        public Stylet.BindableCollection<BeanUseField> MListFields { get { return mListFields; } set { if (!object.Equals(mListFields, value)) { mListFields = value; OnPropertyChanged(); } } }
        public BeanUseField MCurField { get { return mCurField; } set { if (!object.Equals(mCurField, value)) { mCurField = value; OnPropertyChanged(); } } }
        private Stylet.BindableCollection<BeanUseField> mListFields = new Stylet.BindableCollection<BeanUseField>();
        private BeanUseField mCurField;
        /// <summary>
        /// Index of the selected field in MListFields, or -1 when nothing is selected. The up and
        /// down handlers use it as their starting position.
        /// </summary>
        private int MCurFieldIdx = -1;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CurTableID is set before InitializeComponent and before Window_Loaded, which queries
        /// with it. Making the window its own DataContext lets the XAML bind to TableTitle,
        /// Description and the other properties declared here.
        /// </summary>
        public PkgUseSchema(YinIDDBPkg pkgdb, string tableid)
        {
            m_pkgdb = pkgdb;
            CurTableID = tableid;
            InitializeComponent();
            DataContext = this;
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // LoadSchema also reloads the fields when the table row exists. LoadFields clears the
            // collection first, so the second load leaves no duplicates.
            LoadSchema();
            LoadFields(CurTableID);
        }

        private void OnBtnSaveSchema(object sender, RoutedEventArgs e)
        {
            BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
        }

        private void OnBtnRefreshSchema(object sender, RoutedEventArgs e)
        {
            LoadSchema();
        }

        private void OnBtnImportSchema(object sender, RoutedEventArgs e)
        {
            // 打开文件
            dialog.MngData.WpfDataImport dlg = new dialog.MngData.WpfDataImport();
            // ShowDialog returns a nullable bool, and the import runs only when the dialog closed
            // with true.
            if (dlg.ShowDialog().Value)
            {
                // 清空
                BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
                args.Put("schemaId", CurTableID);
                // The requests are synchronous, so the window waits for each response, and each
                // response is only written to the log.
                string response = HttpSyncUtils.RequestByGetWithToken(gl.BRAVATIXConfig.HttpServerUrl + "/pkgschema/schemaclear", args);
                Clog.V("{0}", response);
                DataTable dt = dlg.MResultDataTable;
                int seq = 0;
                // Each column becomes a String field named and titled after the column, with an
                // empty value, validation and input setting. fldseq counts up from 0 in column
                // order, so columns A, B, C get 0, 1, 2.
                foreach (DataColumn column in dt.Columns)
                {
                    args = new BRAVATIXHttpArgs();
                    args.Put("op", 0);
                    args.Put("schemaId", CurTableID);
                    args.Put("fieldId", BRAVATIXString.GenShortUuid());
                    args.Put("fldname", column.ColumnName);
                    args.Put("fldvalue", "");
                    args.Put("fldtype", "String");
                    args.Put("fldtitle", column.ColumnName);
                    args.Put("fldvalidate", "");
                    args.Put("fldinput", "");
                    args.Put("fldseq", seq++);
                    response = HttpSyncUtils.RequestByGetWithToken(gl.BRAVATIXConfig.HttpServerUrl + "/pkgschema/fieldsave", args);
                    Clog.V("{0}", response);
                }
            }
        }

        private void OnRespondCommon(Cjson json)
        {

        }
        // 加载Schema信息
        void LoadSchema()
        {
            // Matches tablename against CurTableID and reads the first row's columns by position
            // into TableName, TableTitle, Description and RecordPos, so the result depends on
            // tbltable's column order.
            DataRowCollection rows = m_pkgdb.QueryDataRows("select * from tbltable where tablename=@tablename", new System.Data.SQLite.SQLiteParameter("@tablename", CurTableID));
            // With no matching row, the header properties keep their previous values and the
            // fields are not loaded here.
            if (rows.Count>0)
            {
                DataRow row = rows[0];
                TableName = row[0].ToString();
                TableTitle = row[1].ToString();
                Description = row[2].ToString();
                // int.Parse throws FormatException when the fourth column's text is not an
                // integer, for example when it is empty, and then the fields are not loaded.
                RecordPos = int.Parse(row[3].ToString());
                LoadFields(CurTableID);
            }
        }
        void LoadFields(string schemaID)
        {
            Collection <BeanUseField> fieldList = BeanUseField.LoadFields(m_pkgdb, schemaID);
            // Clearing before adding makes a repeated load, such as a refresh, replace the list
            // instead of appending to it.
            MListFields.Clear();
            foreach (var item in fieldList)
            {
                MListFields.Add(item);
            }
            VListBoxField.ItemsSource = MListFields;
            if (MListFields.Count>0)
            {
                // Selecting the first field fires OnChangeListFieldSelection, which makes it the
                // current field in the detail panel.
                VListBoxField.SelectedIndex = 0;
            }
        }

        private void OnChangeListFieldSelection(object sender, SelectionChangedEventArgs e)
        {
            MCurFieldIdx = VListBoxField.SelectedIndex;
            // SelectedIndex is -1 when the selection is cleared, and then the previous MCurField
            // is left unchanged.
            if (MCurFieldIdx<0)
            {
                return;
            }
            MCurField = MListFields[MCurFieldIdx];
            VFieldInfo.DataContext = MCurField;
        }
        private void OnBtnNewField(object sender, RoutedEventArgs e)
        {
            BeanUseField field = new BeanUseField();
            field.UUID = BRAVATIXString.GenUID();
            field.TableName = CurTableID;
            // Inserts the new field with only its id and table name set. Selecting the last item
            // then makes it current through the selection handler.
            field.SaveNew(m_pkgdb);
            MListFields.Add(field);
            VListBoxField.SelectedIndex = VListBoxField.Items.Count - 1;
        }
        private void OnBtnSaveField(object sender, RoutedEventArgs e)
        {
            if (MCurField == null)
            {
                return;
            }
            MCurField.SaveUpdate(m_pkgdb);
        }
        private void OnBtnRemoveField(object sender, RoutedEventArgs e)
        {
            if (MCurField == null)
            {
                return;
            }
            // Asks for confirmation, naming the field. On yes, the field is deleted from the
            // database and then from the list. MCurField is cleared, so Save and Remove do nothing
            // until another field is selected.
            if (dialog.DialogAsk.Yes("删除字段"+MCurField.FldName+"吗"))
            {
                MCurField.DelFromDB(m_pkgdb);
                MListFields.Remove(MCurField);
                MCurField = null;
            }
        }
        private void OnFieldUp_Click(object sender, RoutedEventArgs e)
        {
            // Index 0 cannot move up. From index 2, the field moves to 1 and the field that was at
            // 1 moves to 2. Reselecting idx - 1 keeps the moved field selected, and both ids are
            // passed with their new positions.
            if (MCurFieldIdx > 0)
            {
                int idx = MCurFieldIdx;
                var st = MListFields[idx - 1];
                MListFields[idx - 1] = MListFields[idx];
                MListFields[idx] = st;
                VListBoxField.SelectedIndex = idx - 1;
                CloudFieldChangeSeq(MCurField.UUID, idx - 1, st.UUID, idx);
            }
        }
        private void OnFieldDown_Click(object sender, RoutedEventArgs e)
        {
            // Works like moving up. The last field, at Count - 1, and no selection, at -1, are
            // excluded, so idx + 1 is always a valid index.
            if (MCurFieldIdx >= 0 && MCurFieldIdx < MListFields.Count - 1)
            {
                int idx = MCurFieldIdx;
                var st = MListFields[idx + 1];
                MListFields[idx + 1] = MListFields[idx];
                MListFields[idx] = st;
                VListBoxField.SelectedIndex = idx + 1;
                CloudFieldChangeSeq(MCurField.UUID, idx + 1, st.UUID, idx);
            }
        }
        /// <summary>
        /// Packs the two field ids with their new sequence numbers into request arguments as
        /// fieldId1/seq1 and fieldId2/seq2.
        /// </summary>
        private void CloudFieldChangeSeq(string fieldID1, int fieldSeq1, string fieldID2, int fieldSeq2)
        {
            BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
            args.Put("fieldId1", fieldID1);
            args.Put("seq1", fieldSeq1);
            args.Put("fieldId2", fieldID2);
            args.Put("seq2", fieldSeq2);
        }

        /// <summary>
        /// CallerMemberName supplies the calling property's name. The call goes to the virtual
        /// overload, so a subclass can intercept every notification in one place.
        /// </summary>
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
