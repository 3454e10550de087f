/*
 * Loads a source data file into MSrcDataSet and expands its rows into numbered tables in
 * MDstDataSet, which can be saved as an .xls workbook. LoadCurrentData picks a loader from
 * MFileMode: XML text is wrapped, parsed and converted to one table, while Excel files go through
 * BRAVATIXExcel, whose callback fills the sheet list through the dispatcher. The sheet combo
 * chooses the table shown in VGridSrc and used by BtnTransform_Click, which reads that table's
 * first three columns and fills two destination tables. BtnSave_Click writes MDstDataSet, so the
 * file has rows only after a transform.
 */
using HandyControl.Controls;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WelviVia.gl;

namespace WelviVia.dialog.MngData
{
    public partial class WpfDataTransform : System.Windows.Window
    {
        /// <summary>
        ///  0:Excel , 1:xml , 2:txt , 3:json
        /// </summary>
        public int MFileMode { get; set; }

        /// <summary>
        /// Tells the Excel loader whether the first row holds column names; toggling the checkbox
        /// reloads the source.
        /// </summary>
        public bool FirstLineCheck { get; set; }
        public string MSrcPath { get; set; }
        public DataSet MSrcDataSet { get; set; }
        public ObservableCollection<string> MSrcListSheet { get; set; }

        public string MDstPath { get; set; }
        public DataSet MDstDataSet { get; set; }
        public ObservableCollection<string> MDstListSheet { get; set; }

        /// <summary>
        /// Index of the visible tab, kept current by TabControl_SelectionChanged.
        /// </summary>
        private int MTabIdx { get; set; }

        /// <summary>
        /// TTT indexes this array by digit value; index 0 holds the character '0', so zero digits
        /// stay as '0' rather than becoming a numeral.
        /// </summary>
        private readonly char[] HZS = { '0', '一', '二', '三', '四', '五', '六', '七', '八', '九' };

        public WpfDataTransform()
        {
            InitializeComponent();
            DataContext = this;
            FirstLineCheck = true;
            MSrcDataSet = new DataSet();
            MSrcListSheet = new ObservableCollection<string>() { LangUse.Get("T_NOIMPORT") };
            MDstDataSet = new DataSet();
            MDstListSheet = new ObservableCollection<string>() { LangUse.Get("T_NOIMPORT") };
        }

        private void BtnSelSrc_Click(object sender, RoutedEventArgs e)
        {
            ClearMsg();
            // The filter follows MFileMode; mode 0 and any unlisted value show Excel files.
            string title = MFileMode switch
            {
                1 => "xml文件|*.xml",
                2 => "txt文件|*.txt",
                3 => "JSON文件|*.json",
                _ => "excel文件|*.xls;*.xlsx",
            };

            var _open = new System.Windows.Forms.OpenFileDialog
            {
                Multiselect = false,
                Filter = title
            };
            if (_open.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                MSrcPath = _open.FileName;
                // A chosen file is loaded at once, replacing the previous source tables.
                LoadCurrentData();
            }
        }

        private void BtnSelDst_Click(object sender, RoutedEventArgs e)
        {
            ClearMsg();
            string title = MFileMode switch
            {
                1 => "xml文件|*.xml",
                2 => "txt文件|*.txt",
                3 => "JSON文件|*.json",
                _ => "excel文件|*.xls;*.xlsx",
            };

            var _open = new System.Windows.Forms.SaveFileDialog
            {
                Filter = title
            };
            if (_open.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Only records the path; BtnSave_Click asks for its own path and overwrites
                // MDstPath.
                MDstPath = _open.FileName;
            }
        }
        // 清除提示消息
        private void ClearMsg()
        {
            StatusMsg.Background = Brushes.LightCoral;
            StatusMsg.Text = "";
        }

        // 首行提示
        private void CheckFirstLine_Unchecked(object sender, RoutedEventArgs e)
        {
            LoadCurrentData();
        }

        // 首行提示
        private void CheckFirstLine_Checked(object sender, RoutedEventArgs e)
        {
            LoadCurrentData();
        }

        private void SheetComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int _idx = SheetComboBox.SelectedIndex;
            // The index is -1 while the sheet list is cleared during a reload, and the grid is
            // then left as it is.
            if (_idx != -1)
            {
                VGridSrc.ItemsSource = MSrcDataSet.Tables[_idx].DefaultView;
            }
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MTabIdx = VTab.SelectedIndex;
        }
        //----------------------------------------------------
        //检验加载数据源...............................................................
        public void LoadFromFile(string srcPath, bool hasHeader)
        {
            MSrcPath = srcPath;
            FirstLineCheck = hasHeader;
            // The extension is lowercased, so "A.XML" maps to mode 1; unknown extensions give 4,
            // which LoadCurrentData treats like Excel.
            string _ext = PelriRio.Utils.BRAVATIXFile.GetExtension(srcPath).ToLower();
            MFileMode = _ext switch
            {
                ".xml" => 1,
                ".txt" => 2,
                ".json" => 3,
                _ => 4,
            };
            LoadCurrentData();
        }

        private void chkFirstLine_CheckedChanged(object sender, EventArgs e)
        {
            LoadCurrentData();
        }

        private void LoadCurrentData()
        {
            // The null check lets this run before VTab has been set; each reload switches to the
            // source tab.
            if (VTab != null) VTab.SelectedIndex = 0;
            switch (MFileMode)
            { 
                case 1: LoadXmlData(); break; 
                case 2: loadTxtData(); break; 
                case 3: loadJsonData(); break; 
                default: LoadExcelData(); break; 
            }
        }
        //============================================
        // xml数据
        private void LoadXmlData()
        {
            string _content = PelriRio.Utils.BRAVATIXFile.LoadStringFromFile(MSrcPath);
            // XML sources get an empty data set name.
            LoadXml("",  _content);
        }

        /// <summary>
        /// Rows without a &lt;Data&gt; root are wrapped in one, after the file's own XML declaration is dropped.
        /// </summary>
        internal static string WrapInData(string content)
        {
            // The search is case-insensitive and covers the whole text; e.g. "<?xml
            // version='1.0'?><Row/>" becomes the UTF-8 declaration followed by
            // "<Data><Row/></Data>".
            if (-1 != content.ToLower().IndexOf("<data>"))
            {
                return content;
            }
            string _body = content.TrimStart();
            // Everything up to and including the first "?>" is dropped, so only the added
            // declaration remains.
            if (_body.StartsWith("<?xml")) { _body = _body.Substring(_body.IndexOf("?>") + 2); }
            return "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><Data>" + _body + "</Data>";//数据首行以<data>尖括号为开始而结尾
        }

        public bool LoadXml(string dataname, string content)
        {
            MSrcDataSet.DataSetName = dataname;
            // Tables and sheet names are cleared before parsing, so a failed load leaves the
            // source empty.
            MSrcDataSet.Tables.Clear();
            MSrcListSheet.Clear();
            // 解析
            try
            {
                string xmldata = WrapInData(content);

                var serialXmlDoc = new System.Xml.XmlDocument();
                serialXmlDoc.XmlResolver = null;
                serialXmlDoc.LoadXml(xmldata);
                DataTable _backTbl = new PelriRio.core.xmlfilter.meltaToProtoType().FrmXml(serialXmlDoc);
                // A null table returns false without status text; parse errors reach the catch and
                // show their message.
                if (_backTbl == null)
                { // 如果转换失败
                    return false;
                }
                MSrcDataSet.Tables.Add(_backTbl);
                StatusMsg.Text = LangUse.Get("T_DataLoadSuccess");
                MSrcListSheet.Add(_backTbl.TableName);
                // Selecting index 0 raises SheetComboBox_SelectionChanged, which binds VGridSrc to
                // the single table.
                SheetComboBox.IsEnabled = true;
                SheetComboBox.SelectedIndex = 0;
                return true;
            }
            catch (Exception _e)
            {
                StatusMsg.Text = _e.Message;
                return false;
            }
        }

        // excel数据
        private void LoadExcelData()
        {
            // Without a path nothing loads, e.g. when the first-line checkbox toggles before any
            // file is chosen.
            if (string.IsNullOrEmpty(MSrcPath)) { return; }

            MSrcListSheet ??= new ObservableCollection<string>();
            MSrcListSheet.Clear();
            // The combo stays disabled until DrawSrcSheet runs after a successful load.
            SheetComboBox.IsEnabled = false;

            string[] _path = MSrcPath.Split('\\');
            // Names the data set after the last backslash segment, e.g. "D:\in\list.xlsx" gives
            // "list.xlsx".
            MSrcDataSet.DataSetName = _path[_path.Length-1];
            MSrcDataSet.Tables.Clear();
            PelriRio.Utils.BRAVATIXExcel.DoLoadExcelData(
                MSrcDataSet,
                MSrcPath,
                BRAVATIXConfig.GetTempPath(),
                false,
                false,
                FirstLineCheck,
                LangUse.Get("T_Field"),
                LangUse.Get("T_HEADHASNULL"),
                MLoadExcelCallback);
        }

        private void MLoadExcelCallback(int backid, string msg)
        {
            // MLoadExcelCallback treats id 1 as reading started, 2 as success and 3 as failure
            // with a message. Ids 2 and 3 queue their UI work on the window's dispatcher with
            // BeginInvoke, id 1 sets StatusMsg directly, and any other id is ignored.
            switch (backid)
            {
                case 1:
                    // Excel信息初始化
                    StatusMsg.Background = Brushes.YellowGreen;
                    StatusMsg.Text = LangUse.Get("T_WaitToRead");
                    break;
                case 2:
                    this.Dispatcher.BeginInvoke(new Action(DrawSrcSheet));
                    break;
                case 3:
                    this.Dispatcher.BeginInvoke(new Action(() => {
                        StatusMsg.Text = LangUse.Get("T_DataLoadFail") + msg;
                        return;
                    }));
                    break;
            }
        }

        private void DrawSrcSheet()
        {
            StatusMsg.Text = LangUse.Get("T_DataLoadSuccess");
            // With no tables the success text still shows, but the sheet list is not refilled.
            if (MSrcDataSet.Tables.Count <= 0) return;
            MSrcListSheet.Clear();
            foreach (DataTable _tbl in MSrcDataSet.Tables)
            {
                MSrcListSheet.Add(_tbl.TableName);
            }
            SheetComboBox.IsEnabled = true;
            SheetComboBox.SelectedIndex = 0;
            VGridSrc.ItemsSource = MSrcDataSet.Tables[0].DefaultView;
        }

        // txt数据
        private void loadTxtData()
        {
        }

        // json数据
        private void loadJsonData()
        {
        }

        // 保存文件
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            int idx = SheetComboBox.SelectedIndex;
            // The guard checks the selected source sheet, while the file written is MDstDataSet.
            if (idx < 0 || MSrcDataSet.Tables.Count <= 0 || idx >= MSrcDataSet.Tables.Count) { return; }

            ClearMsg();
            string title = "excel文件|*.xls";

            var _open = new System.Windows.Forms.SaveFileDialog
            {
                Filter = title
            };
            if (_open.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                MDstPath = _open.FileName;
                // HSSF is the legacy binary .xls format, which matches the dialog filter.
                PelriRio.Utils.BRAVATIXExcel.SaveExcelAsHSSF(MDstDataSet, MDstPath);
            }
        }

        private void BtnTransform_Click(object sender, RoutedEventArgs e)
        {
            // The result tab is shown even when the guard below returns.
            VTab.SelectedIndex = 1;
            int idx = SheetComboBox.SelectedIndex;
            if (idx < 0 || MSrcDataSet.Tables.Count <= 0 || idx >= MSrcDataSet.Tables.Count) { return; }

            var _srcTbl = MSrcDataSet.Tables[idx];
            // Source columns are read by position, whatever their names.
            var _ncode = _srcTbl.Columns[0].ColumnName; //任务名称
            var _nname = _srcTbl.Columns[1].ColumnName; //编号
            var _nnsum = _srcTbl.Columns[2].ColumnName; //数量

            // Clear empties rows and Tables.Clear removes the tables, so each transform rebuilds
            // both tables from scratch.
            MDstDataSet.Clear();
            MDstDataSet.Tables.Clear();
            DataTable _noTbl = new DataTable
            {
                TableName = "无间隔"
            };
            _noTbl.Columns.Add("任务名称");
            _noTbl.Columns.Add("编号");
            MDstDataSet.Tables.Add(_noTbl);

            DataTable _hasTbl = new DataTable
            {
                TableName = "有间隔"
            };
            _hasTbl.Columns.Add("任务名称1");
            _hasTbl.Columns.Add("任务名称2");
            _hasTbl.Columns.Add("编号");
            MDstDataSet.Tables.Add(_hasTbl);

            foreach (DataRow _row in _srcTbl.Rows)
            {
                string _c0 = _row[0].ToString();
                string _c1 = _row[1].ToString();
                string _c2 = _row[2].ToString();

                string _code;
                string _name = "";
                string _name1 = "";
                string _name2 = "";

                // A first column containing "至" is split into two names and its rows go to "有间隔";
                // otherwise the whole text is one name and its rows go to "无间隔". Only the first
                // two parts of the split are kept.
                if (_c0.Contains("至"))
                {
                    var _spl = _c0.Split('至');
                    _name1 = _spl[0];
                    _name2 = _spl[1];
                }
                else
                {
                    _name = _c0;
                }

                // Only the part before the first "-" is the start code, e.g. "12-30" starts at
                // "12".
                if (_c1.Contains("-"))
                {
                    var _spl = _c1.Split('-');
                    _code = _spl[0];
                    var _n200 = _spl[1];
                }
                else
                {
                    _code = _c1;
                }

                // The third column gives the row count; each row gets TTT of the current code, and
                // BRAVATIXSerial.NextID then advances the code as a decimal serial with step 1.
                int _n = PelriRio.Utils.BRAVATIXString.ParseStringToInt(_c2);
                string _aa = _code;
                for (int i = 0; i < _n; i++)
                {
                    var _ttt = TTT(_aa);
                    if ("".Equals(_name))
                    {
                        _hasTbl.Rows.Add(new object[] {_name1, _name2, _ttt });
                    }
                    else
                    {
                        _noTbl.Rows.Add(new object[] { _name, _ttt });
                    }

                    _aa = PelriRio.Utils.BRAVATIXSerial.NextID(_aa, 0, PelriRio.Utils.SerialType.Decimal, 1);
                }
            }

            // Only the "无间隔" table is shown in the result grid.
            VGridDst.ItemsSource = MDstDataSet.Tables[0].DefaultView;
        }

        /// <summary>
        /// Keeps the last three characters of the zero-padded code and maps each digit through HZS.
        /// For example, "123" gives "一二三". "12" becomes "012" and gives "0一二". "20" becomes "020",
        /// and its final 0 follows a nonzero tens digit, so it becomes "十", giving "0二十".
        /// </summary>
        private string TTT(string code)
        {
            code = "000" + code;
            if (code.Length > 3) { code = code.Substring(code.Length - 3); }
            string res = "";
            for (int i= 0; i < 3;i++)
            {
                if (code[i] != '0')
                {
                    res += HZS[code[i] - '0'];
                } 
                else if (i == 2 && code[1] != '0')
                {
                    res += "十";
                }
                else
                {
                    res += "0";
                }
            }
            return res;
        }
    }
}
