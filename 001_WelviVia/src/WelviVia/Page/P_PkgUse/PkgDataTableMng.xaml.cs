/*
 * Manages one print project's data table in the local database. ChangeTable reads the field list
 * from tblschema, creates the table when it is missing, builds one labelled text box per field and
 * loads every row into the list. The text boxes bind to the selected row, so edits stay in memory
 * until the update button writes them back with SQL, while insert writes only a fresh uuid.
 * MListFlds gives the field order shared by the form, table creation and update. ChangeTable must
 * run before any button handler, because every handler uses m_pkgdb and M_pkgtable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using PropertyChanged;
using WelviVia.db;
using PelriRio.Utils;

namespace WelviVia.Page.P_PkgUse
{
    /// <summary>
    /// PkgDataTableMng.xaml 的交互逻辑
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public partial class PkgDataTableMng : UserControl
    {
        /// <summary>
        /// Field definitions in tblschema order. The list is rebuilt on each table change and read
        /// by BuildForm, BuildCreateTable and BtnUpdate_Click.
        /// </summary>
        private readonly List<BeanUseField> MListFlds = [];
        private YinIDDBPkg m_pkgdb;
        /// <summary>
        /// Set when an insert, delete or update happens here, and nothing in this control clears
        /// it.
        /// </summary>
        public bool DataHasUpdated = false;

        private BeanPkgBindBase? mPkgTable = null;
        private DataTable? mData = null;
        /// <summary>
        /// Print position as a list index, copied from the table bean when a table is loaded.
        /// </summary>
        private int mPos = 0;

        //// 绑定当前在使用的 包装表 类型
        public BeanPkgBindBase? M_pkgtable { get => mPkgTable; set => mPkgTable = value; }

        //// 绑定当前在使用的 数据表 类型
        public DataTable? M_data { get => mData; set => mData = value; }

        //// 绑定当前工作表的记录位置
        public int M_Pos { get => mPos; set => mPos = value; }

        public PkgDataTableMng()
        {
            InitializeComponent();
            // MEditGrid overrides this with the list's selected item, so the generated text boxes
            // bind to row columns rather than to this control.
            DataContext = this;
        }

        /// <summary>
        /// Order matters: fields must be read before the table is created or the form is built, and
        /// the form must exist before rows load so that the first selection fills it.
        /// </summary>
        public void ChangeTable(YinIDDBPkg pkgdb, BeanPkgBindTable pkgtable)
        {
            m_pkgdb = pkgdb;
            M_pkgtable = pkgtable;
            M_Pos = pkgtable.RecordPos;
            GetColumnsFromTable();
            if (!m_pkgdb.CheckExist(M_pkgtable.TableName))
            {
                BuildCreateTable();
            }
            BuildForm();
            GetData();
        }

        /**
         * 取出用户自定义的数据属性列（字段）
         * */
        private void GetColumnsFromTable()
        {
            // Single quotes in the table name are doubled so the name stays one SQL string
            // literal, and fldseq sets the field order on screen and in updates.
            string selsql = "select fldname,fldtitle,fldinput from tblschema where tablename='" +
                    M_pkgtable.TableName?.Replace("'", "''") + "' order by fldseq";
            DataRowCollection drs = m_pkgdb.QueryDataRows(selsql);
            MListFlds.Clear();
            if (drs != null)
                foreach (DataRow dr in drs)
                {
                    // The fldinput text is parsed to an integer input method code.
                    BeanUseField fld = new BeanUseField
                    {
                        FldName = dr[0].ToString(),
                        FldTitle = dr[1].ToString(),
                        einputmethod = BRAVATIXString.ParseStringToInt(dr[2].ToString()),
                    };
                    MListFlds.Add(fld);
                }
        }

        /**
         * 从数据文件中获取（字典）类型的字段定义
         * */
        private void GetColumnsFromFile()
        {
            MListFlds.Clear();
            // Fields are taken straight from the loaded data columns, each name doubling as its
            // title, with input method 0, so M_data must be loaded first.
            foreach (DataColumn column in M_data.Columns)
            {
                BeanUseField fld = new BeanUseField
                {
                    FldName = column.ColumnName,
                    FldTitle = column.ColumnName,
                    einputmethod = 0,
                };
                MListFlds.Add(fld);
            }
        }

        private void BuildForm()
        {
            Grid MgrdEdit = MEditGrid;
            MgrdEdit.ColumnDefinitions.Clear();
            MgrdEdit.RowDefinitions.Clear();
            MgrdEdit.Children.Clear();

            // Column 0 is a fixed 120-unit label column, and column 1 takes the remaining width.
            ColumnDefinition MgrdEditcol0 = new ColumnDefinition() { Width = new GridLength(120) };
            ColumnDefinition MgrdEditcol1 = new ColumnDefinition();
            MgrdEdit.ColumnDefinitions.Add(MgrdEditcol0);
            MgrdEdit.ColumnDefinitions.Add(MgrdEditcol1);
            int j = 0;
            foreach (var fld in MListFlds)
            {
                RowDefinition rowDefinition = new RowDefinition() { Height = new GridLength(40) };
                MgrdEdit.RowDefinitions.Add(rowDefinition);
                // The label shows the title and then the name, so title Code and name code give
                // Code(code).
                TextBlock label = new TextBlock()
                {
                    Text = fld.FldTitle + "(" + fld.FldName + ")",
                    HorizontalAlignment = HorizontalAlignment.Right,
                    Margin = new Thickness(5, 5, 4, 5),
                };
                MgrdEdit.Children.Add(label);
                Grid.SetColumn(label, 0);
                Grid.SetRow(label, j);
                TextBox txt = new TextBox()
                {
                    Height = 20,
                    VerticalAlignment = VerticalAlignment.Top,
                    Margin = new Thickness(5, 5, 15, 5),
                };
                // The path is the field name, resolved against the grid's DataContext (the
                // selected DataRowView), so typing changes that row's column in memory only.
                Binding binding = new Binding() { Path = new PropertyPath(fld.FldName) };
                _ = txt.SetBinding(TextBox.TextProperty, binding);
                MgrdEdit.Children.Add(txt);
                Grid.SetColumn(txt, 1);
                Grid.SetRow(txt, j);
                j += 1;
            }
        }

        private void BuildCreateTable()
        {
            // Example with fields uuid and code on table T: create table "T"(uuid
            // varchar(100),"code" varchar(255),_createtime ...). Because uuid is always written
            // first and skipped in the loop case-insensitively, it is never declared twice.
            string createsql = "create table " + QuoteIdent(M_pkgtable.TableName) + "(";
            createsql += "uuid varchar(100),";
            foreach (var fld in MListFlds)
            {
                if (!fld.FldName.Equals("uuid", StringComparison.OrdinalIgnoreCase))
                    createsql += QuoteIdent(fld.FldName) + " varchar(255),";
            }
            // The bookkeeping columns close the list, so the statement never ends with a dangling
            // comma.
            createsql += "_createtime varchar(255),_userid varchar(255),_action varchar(255),_print char(1), __submit char(1),__sync char(1),__updtime varchar(255));";
            _ = m_pkgdb.ExecSQL(createsql);
        }

        private void GetData()
        {
            DataTable data = m_pkgdb.QueryDataTable("select * from " + QuoteIdent(M_pkgtable.TableName));
            M_data = data;
            // On a null result the list keeps whatever it showed before.
            if (data != null)
            {
                VpkgDataList.ItemsSource = data.DefaultView;
                VpkgDataList.SelectedIndex = 0;
            }
        }

        private void BtnInsert_Click(object sender, RoutedEventArgs e)
        {
            // The row goes into the in-memory table, and the same uuid in column 0 goes into the
            // database, with all other columns left empty.
            DataRow dr = M_data.Rows.Add();
            dr[0] = BRAVATIXString.GenUID();
            string insert = "insert into " + QuoteIdent(M_pkgtable.TableName) + " (uuid) values ('" + dr[0].ToString().Replace("'", "''") + "')";
            _ = m_pkgdb.ExecSQL(insert);

            // A new row is last in the view, since the view is unsorted; rows deleted earlier stay
            // in Rows but not in the view, so the view's count gives its index.
            VpkgDataList.SelectedIndex = VpkgDataList.Items.Count - 1;
            DataRowView drv = (DataRowView)VpkgDataList.SelectedItem;
            VpkgDataList.ScrollIntoView(drv);
            SendDataUpdated();
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            DataRowView drv = (DataRowView)VpkgDataList.SelectedItem;
            _ = m_pkgdb.ExecSQL("delete from " + QuoteIdent(M_pkgtable.TableName) + " where uuid=?", drv[0].ToString());
            drv.Row.Delete();
            SendDataUpdated();
        }

        private void BtnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // A row must be selected, because both the cast and drv[0] depend on it.
            DataRowView drv = (DataRowView)VpkgDataList.SelectedItem;
            string update = "update " + QuoteIdent(M_pkgtable.TableName) + " set ";
            // Each field is read from the row column of its name. The uuid field is skipped, as
            // BuildCreateTable does, because uuid selects the row in the where clause.
            foreach (var fld in MListFlds)
            {
                if (!fld.FldName.Equals("uuid", StringComparison.OrdinalIgnoreCase))
                { update += QuoteIdent(fld.FldName) + " = '" + drv[fld.FldName]?.ToString().Replace("'", "''") + "',"; }
            }
            // Every set clause ends in a comma and __submit='0' closes the list, for example:
            // update "T" set "code" = 'a', __submit='0' where uuid='x'.
            update += " __submit='0' where uuid='" + drv[0]?.ToString().Replace("'", "''") + "'";
            _ = m_pkgdb.ExecSQL(update);
            SendDataUpdated();
        }

        private void BtnImport_Click(object sender, RoutedEventArgs e)
        {
            BRAVATIXToast.Show(gl.LangUse.Get("T_UNIMPLEMENT"), 2);
        }

        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            BRAVATIXToast.Show(gl.LangUse.Get("T_UNIMPLEMENT"), 2);
        }

        private void BtnClear_Click(object sender, RoutedEventArgs e)
        {
            BRAVATIXToast.Show(gl.LangUse.Get("T_UNIMPLEMENT"), 2);
        }

        private void BtnSetFlag_Click(object sender, RoutedEventArgs e)
        {
            BRAVATIXToast.Show(gl.LangUse.Get("T_UNIMPLEMENT"), 2);
        }

        private void BtnClrFlag_Click(object sender, RoutedEventArgs e)
        {
            BRAVATIXToast.Show(gl.LangUse.Get("T_UNIMPLEMENT"), 2);
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            bool all = (bool)RB_All.IsChecked, prt = (bool)RB_Printed.IsChecked;
        }

        private void BtnFirst_Click(object sender, RoutedEventArgs e)
        {
            VpkgDataList.SelectedIndex = 0;
            VpkgDataList.ScrollIntoView(VpkgDataList.SelectedItem);
        }

        private void BtnLast_Click(object sender, RoutedEventArgs e)
        {
            // On an empty list this sets -1, which clears the selection.
            VpkgDataList.SelectedIndex = VpkgDataList.Items.Count - 1;
            VpkgDataList.ScrollIntoView(VpkgDataList.SelectedItem);
        }

        private void BtnPrev_Click(object sender, RoutedEventArgs e)
        {
            if (VpkgDataList.SelectedIndex > 0)
            {
                VpkgDataList.SelectedIndex--;
                VpkgDataList.ScrollIntoView(VpkgDataList.SelectedItem);
            }
        }

        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            if (VpkgDataList.SelectedIndex < VpkgDataList.Items.Count - 1)
            {
                VpkgDataList.SelectedIndex++;
                VpkgDataList.ScrollIntoView(VpkgDataList.SelectedItem);
            }
        }

        //定位到工作表的记录位置
        private void BtnGoCur_Click(object sender, RoutedEventArgs e)
        {
            // Out-of-range positions, such as -1 or an index past the end of a shorter table,
            // leave the selection unchanged.
            if (M_Pos >= 0 && M_Pos < VpkgDataList.Items.Count)
            {
                VpkgDataList.SelectedIndex = M_Pos;
            }
        }

        private void BtnSetCur_Click(object sender, RoutedEventArgs e)
        {
            // The position is also stored on the table bean and in tblTable.curpos, so the next
            // ChangeTable with that bean, or the next load, starts from here. It is -1 when
            // nothing is selected.
            M_Pos = VpkgDataList.SelectedIndex;
            M_pkgtable.RecordPos = M_Pos;
            _ = m_pkgdb.ExecSQL("update tblTable set curpos=? where tablename=?", M_Pos, M_pkgtable.TableName);
        }

        private void SendDataUpdated()
        {
            DataHasUpdated = true;
        }

        private static string QuoteIdent(string? name)
        {
            // Wraps the name in double quotes and doubles any quotes inside it, so a"b becomes
            // "a""b".
            return "\"" + (name ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }
    }
}
