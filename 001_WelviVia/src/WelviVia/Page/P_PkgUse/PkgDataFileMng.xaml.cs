/*
 * Code-behind for a WPF panel that shows one package data table in a grid, edits it, and records
 * changes back through the package database. ChangeDataFile must run first: it stores the database
 * handle and the table, binds the grid and builds the field list that the update handler walks in
 * column order. Insert and update send SQL to the database while editing the bound DataTable.
 * Delete only edits the DataTable. Each selection change queries the print history for the
 * selected row's code and shows it in the second grid. Insert, delete and update set
 * DataHasUpdated, which nothing in this class clears.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using WelviVia.db;
using WelviVia.gl;
using PelriRio.Utils;

namespace WelviVia.Page.P_PkgUse
{
    public partial class PkgDataFileMng : UserControl, INotifyPropertyChanged
    {
        #region 属性(Attributes)

        public BeanPkgBindBase M_pkgtable
        {
            get => _mPkgtable;
            set
            {
                // Each bindable setter returns early on an equal value, so bindings only see
                // PropertyChanged when something really changed.
                if (Equals(_mPkgtable, value)) return;
                _mPkgtable = value;
                OnPropertyChanged();
            }
        }

        public string M_filePath
        {
            get => _mFilePath;
            set
            {
                if (string.Equals(_mFilePath, value, StringComparison.Ordinal)) return;
                _mFilePath = value;
                OnPropertyChanged();
            }
        }

        public string M_fileTitle
        {
            get => _mFileTitle;
            set
            {
                if (string.Equals(_mFileTitle, value, StringComparison.Ordinal)) return;
                _mFileTitle = value;
                OnPropertyChanged();
            }
        }

        public DataTable M_data
        {
            get => _mData;
            set
            {
                if (Equals(_mData, value)) return;
                _mData = value;
                OnPropertyChanged();
            }
        }

        public int M_Pos
        {
            get => _mPos;
            set
            {
                if (_mPos == value) return;
                _mPos = value;
                OnPropertyChanged();
            }
        }

        public DataTable M_printdata
        {
            get => _mPrintdata;
            set
            {
                if (Equals(_mPrintdata, value)) return;
                _mPrintdata = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// One entry per column of M_data, in the same order, built by GetColumnsFromFile;
        /// BtnUpdate relies on entry i matching column i of the selected row.
        /// </summary>
        private readonly List<BeanUseField> MListFlds = new List<BeanUseField>();
        #endregion
        private YinIDDBPkg m_pkgdb;
        /// <summary>
        /// Set to true by insert, delete and update; nothing here resets it.
        /// </summary>
        public bool DataHasUpdated = false;
        //构造函数
        public PkgDataFileMng()
        {
            InitializeComponent();
            // Makes the properties above the binding source for the XAML.
            DataContext = this;
        }

        public void ChangeDataFile(YinIDDBPkg pkgdb, BeanPkgBindFile pkgfile)
        {
            // The database handle is stored before the grid selection is set, because selecting
            // row 0 raises SelectionChanged, which queries m_pkgdb for print history.
            m_pkgdb = pkgdb;
            M_pkgtable = pkgfile;
            M_filePath = pkgfile.TableName;
            M_fileTitle = pkgfile.Description;
            // Falls back to the base name of the table path when the file has no description.
            if (BRAVATIXString.IsNullOrEmpty(M_fileTitle)) 
                M_fileTitle=BRAVATIXFile.GetBaseName(M_filePath);
            M_data = pkgfile.DataTable;
            // The grid shows the table's default view, so grid edits land in M_data directly.
            VDBGrid.ItemsSource = M_data.DefaultView;
            VDBGrid.SelectedIndex = 0;
            GetColumnsFromFile();
        }

        //从M_data获取列
        private void GetColumnsFromFile()
        {
            // Clearing first keeps the list from growing when another file is loaded into the same
            // panel.
            MListFlds.Clear();
            foreach (DataColumn col in M_data.Columns)
            {
                BeanUseField fld=new BeanUseField()
                {
                    FldName = col.ColumnName,
                    FldTitle = col.ColumnName,
                    einputmethod=(int)EInputMethod.IM_Normal
                };
                MListFlds.Add(fld);
            }
        }
        private void BtnInsert_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Rows.Add() with no values appends a row of defaults; column 0 is then treated as the
            // uuid key and is the only column written to the database.
            DataRow row = M_data.Rows.Add();
            row[0] = BRAVATIXString.GenUID();
            string sql = $"insert into {M_pkgtable.TableName} (uuid) values ('{row[0]}')";
            m_pkgdb.ExecSQL(sql);
            // Moves the selection to the last item, which is where the appended row appears while
            // the view is unsorted.
            VDBGrid.SelectedIndex = this.M_data.Rows.Count - 1;
            DataRowView view = (DataRowView)VDBGrid.SelectedItem;
            VDBGrid.ScrollIntoView(view);

            SendDataUpdated();
        }

        private void BtnDelete_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DataRowView view = (DataRowView)VDBGrid.SelectedItem;
            // Only the in-memory row is marked deleted (a row still in the Added state is removed
            // outright); no SQL is sent here.
            view.Row.Delete();
            SendDataUpdated();
        }

        private void BtnUpdate_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DataRowView view = (DataRowView)VDBGrid.SelectedItem;
            string sqlupdate = $"update {M_pkgtable.TableName} set ";
            // Column 0 is skipped because it holds the uuid used in the WHERE clause. For columns
            // uuid, code, name the text becomes update T set "code" = 'a',"name" = 'b',
            // __submit='0' where uuid='...'.
            int i = 0;
            foreach (var fld in MListFlds)
            {
                if (i != 0)
                {
                    // Double quotes in column names are doubled so the name stays one quoted
                    // identifier, and values go through SqlText; each assignment ends with a
                    // comma, which the __submit clause completes.
                    sqlupdate += $"\"{fld.FldName.Replace("\"", "\"\"")}\" = '{SqlText(view[i]?.ToString())}',";
                }
                i++;
            }
            // Every saved row also gets __submit set to '0'.
            sqlupdate += $" __submit='0' where uuid='{SqlText(view[0]?.ToString())}'";
            m_pkgdb.ExecSQL( sqlupdate);

            SendDataUpdated();
        }

        /// <summary>
        /// Doubles single quotes so a value stays inside one SQL string literal, e.g. O'Neil
        /// becomes O''Neil; a null input returns null, which interpolates as an empty string.
        /// </summary>
        private static string SqlText(string value)
        {
            return value?.Replace("'", "''");
        }

        private void BtnImport_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            BRAVATIXToast.Show(LangUse.Get("T_UNIMPLEMENT"), 2);
        }

        private void BtnExport_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            BRAVATIXToast.Show(LangUse.Get("T_UNIMPLEMENT"), 2);
        }

        private void BtnClear_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            BRAVATIXToast.Show(LangUse.Get("T_UNIMPLEMENT"), 2);
        }

        private void BtnSetFlag_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            BRAVATIXToast.Show(LangUse.Get("T_UNIMPLEMENT"), 2);
        }

        private void BtnClrFlag_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            BRAVATIXToast.Show(LangUse.Get("T_UNIMPLEMENT"), 2);
        }

        private void RadioButton_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            bool B_ALL = RB_All.IsChecked.Value;
            bool B_Printed = RB_Printed.IsChecked.Value;
        }

        private void BtnFirst_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            VDBGrid.SelectedIndex = 0;
            VDBGrid.ScrollIntoView(VDBGrid.SelectedItem);
        }

        private void BtnLast_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            VDBGrid.SelectedIndex = VDBGrid.Items.Count - 1;
            VDBGrid.ScrollIntoView(VDBGrid.SelectedItem);
        }

        private void BtnPrev_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Stops at the first row, and also when nothing is selected (index -1).
            if (VDBGrid.SelectedIndex <= 0)
                return;
            VDBGrid.SelectedIndex -= 1;
            VDBGrid.ScrollIntoView(VDBGrid.SelectedItem);
        }

        private void BtnNext_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Stops at the last row, so the index never runs past the item count.
            if (VDBGrid.SelectedIndex >= VDBGrid.Items.Count - 1)
                return;
            VDBGrid.SelectedIndex += 1;
            VDBGrid.ScrollIntoView(VDBGrid.SelectedItem);
        }

        private void BtnGoCur_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // A stored position outside the current rows (including -1 from an empty selection) is
            // ignored.
            if (M_Pos < 0 || M_Pos >= VDBGrid.Items.Count) return;
            VDBGrid.SelectedIndex = M_Pos;
        }

        private void BtnSetCur_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Remembers the current row both here and on the bound package table, so it can be
            // restored with BtnGoCur.
            M_Pos = VDBGrid.SelectedIndex;
            M_pkgtable.RecordPos = M_Pos;
        }
        private void SendDataUpdated()
        {
            DataHasUpdated = true;
        }
        
 
        #region Data Fields

        private BeanPkgBindBase _mPkgtable;
        private string _mFilePath;
        private string _mFileTitle;
        private DataTable _mData;
        private int _mPos;
        private DataTable _mPrintdata;
        #endregion

        private void VDBGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int pos = VDBGrid.SelectedIndex;
            // SelectedIndex is -1 while nothing is selected, e.g. when the view is cleared.
            if (pos < 0) return;
            DataRow row = ((DataRowView)VDBGrid.SelectedItem).Row;
            // Looks for a column named code in any letter case; if none exists, column 0 is used
            // as the lookup key.
            int posCode = 0;
            for (int i = 0; i < M_data.Columns.Count; i++)
            {
                if (M_data.Columns[i].ColumnName.Equals("code", StringComparison.OrdinalIgnoreCase))
                {
                    posCode = i;
                    break;
                }
            }
            string strCode = row[posCode].ToString();

            const string sqlPrintHis =
                "select keyid as 编码,printtime as 打印时间 from tblprinthis where keyid='{keyid}'";
            // The code value is quote-escaped before it replaces the {keyid} placeholder.
            string sql = sqlPrintHis.Replace("{keyid}", SqlText(strCode));
            DataTable dtPrintHis = m_pkgdb.QueryDataTable(sql);
            M_printdata = dtPrintHis;
            // If the query returns null, M_printdata becomes null but the print grid keeps its
            // previous rows.
            if (dtPrintHis != null)
            {
                VDBGridPrint.ItemsSource = dtPrintHis.DefaultView;
                if (dtPrintHis.Rows.Count > 0)
                    VDBGridPrint.SelectedIndex = 0;
            }
        }

        private void VDBGrid_LoadingRow(object sender, System.Windows.Controls.DataGridRowEventArgs e)
        {
            // Row headers show 1-based numbers, so the row at index 0 is labelled 1.
            e.Row.Header = (e.Row.GetIndex() + 1);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
