/*
 * Loads an Excel workbook into a DataSet, lists its sheets, and builds a six-column work table of
 * numbered rows that can be saved as a new Excel file. Loading is asynchronous: LoadExcelData
 * starts BRAVATIXExcel.DoLoadExcelData, whose callback reports progress and, on success, calls
 * DrawSheet to fill the sheet list and grid. ClickGenNumber and ClickAddNumber both read the sheet
 * at MCurSheetIdx, turn counters into three-character numerals with TransCC2Str and wrap names
 * with DoSplitLine. ClickSaveDst then writes MWorkTbl to MDstPath. Paths and wrapping settings are
 * kept in IMJini under the section named by sec.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using WelviVia.gl;
using PelriRio.Utils;

namespace WelviVia.WelviViaUtils
{
    /// <summary>
    /// AppExcelAddNum.xaml 的交互逻辑
    /// </summary>
    public partial class AppExcelAddNum : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Section name under which every setting of this window is read and written in IMJini.
        /// </summary>
        const string sec = "APPEXCELTRANS";

        /// <summary>
        /// Each M property setter returns early when the value is unchanged, so PropertyChanged
        /// fires only on real changes.
        /// </summary>
        public string MSrcPath { get { return srcpath; } set { if (String.Equals(srcpath, value, StringComparison.Ordinal)) return; srcpath = value; OnPropertyChanged(); } }
        public string MDstPath { get { return dstpath; } set { if (String.Equals(dstpath, value, StringComparison.Ordinal)) return; dstpath = value; OnPropertyChanged(); } }
        public bool MFirstLineAsField { get { return firstlineasfield; } set { if (firstlineasfield == value) return; firstlineasfield = value; OnPropertyChanged(); } }
        public bool MUseImage { get { return useimage; } set { if (useimage == value) return; useimage = value; OnPropertyChanged(); } }
        public bool MUseBarcode { get { return usebarcode; } set { if (usebarcode == value) return; usebarcode = value; OnPropertyChanged(); } }
        public int MCurSheetIdx { get { return curSheetIdx; } set { if (curSheetIdx == value) return; curSheetIdx = value; OnPropertyChanged(); } }
        public ObservableCollection<string> MListSheet { get { return listsheet; } set { if (Object.Equals(listsheet, value)) return; listsheet = value; OnPropertyChanged(); } }
        public DataSet MDataSet { get { return dataset; } set { if (Object.Equals(dataset, value)) return; dataset = value; OnPropertyChanged(); } }
        public DataTable MWorkTbl { get { return worktbl; } set { if (Object.Equals(worktbl, value)) return; worktbl = value; OnPropertyChanged(); } }

        private string srcpath;
        private string dstpath;
        private bool firstlineasfield;
        private bool useimage;
        private bool usebarcode;
        private int curSheetIdx;
        private ObservableCollection<string> listsheet;
        private DataSet dataset;
        private DataTable worktbl;

        /// <summary>
        /// TransCC2Str indexes this array by digit: entries 0 to 9 stand for the digit values and
        /// entry 10 is used for the tens case. Every entry is one character, which keeps the
        /// converted string at exactly three characters.
        /// </summary>
        private string[] HzDigit = { "0", "一", "二", "三", "四", "五", "六", "七", "八", "九", "十", "百", "千", "万", "亿" };
        private string[] HzBDigit = { "零", "壹", "贰", "叁", "肆", "伍", "陆", "柒", "捌", "玖", "拾", "佰", "仟", "萬", "亿" };
        private string[] RomDigit = { "0", "壹", "贰", "叁", "肆", "伍", "陆", "柒", "捌", "玖", "拾", "佰", "仟", "萬", "亿" };
        /// <summary>
        /// Rows are decimal places, units first; entry 0 of each row is empty, so a zero digit adds
        /// nothing. The thousands row has only four entries, which is why Digits2Rom stops at 3999.
        /// </summary>
        private static readonly string[][] RomTable = new string[][]
       {
                new string[] { "","I", "II", "III", "IV", "V", "VI", "VII", "VIII", "IX"},
                new string[] { "","X", "XX", "XXX", "XL", "L", "LX", "LXX", "LXXX", "XC"},
                new string[] { "","C", "CC", "CCC", "CD", "D", "DC", "DCC", "DCCC", "CM"},
                new string[] { "","M", "MM", "MMM"},
       };

        public AppExcelAddNum()
        {
            InitializeComponent();
            // The window is its own binding source, so the XAML bindings resolve to the M
            // properties.
            this.DataContext = this;

            MDataSet = new DataSet();
            MWorkTbl = new DataTable();
            // The sheet list starts with one placeholder entry until a workbook is loaded;
            // LoadExcelData clears it.
            MListSheet = new ObservableCollection<String>() { LangUse.Get("T_NOIMPORT") };
            MFirstLineAsField = true;
            MUseImage = true;
            MUseBarcode = false;
        }

        /// <summary>
        /// Missing keys fall back to empty paths, a line length of 10 and text mode 1; that
        /// fallback overrides the field initializer of 2.
        /// </summary>
        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            IMJini jini = IMJini.GetInstance();
            MSrcPath = jini.GetString(sec, "SRCPATH", "");
            MDstPath = jini.GetString(sec, "DSTPATH", "");

            MMaxLineLength = jini.GetInt(sec, "MAXLINELENGTH", 10);
            MTextMode = jini.GetInt(sec, "TEXTMODE", 1);
        }

        /// <summary>
        /// Only the wrapping settings are saved here, because the two paths are already committed
        /// when they are picked in ClickSelSrc and ClickSelDst.
        /// </summary>
        private void OnWindowClosed(object sender, EventArgs e)
        {
            IMJini jini = IMJini.GetInstance();
            jini.PutInt(sec, "MAXLINELENGTH", MMaxLineLength);
            jini.PutInt(sec, "TEXTMODE", MTextMode);
            jini.Commit();
        }

        private void ClickSelSrc(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = LangUse.Get("T_ExcelFilter");

            if (openFileDialog.ShowDialog() == true)
            {
                MSrcPath = openFileDialog.FileName;
                IMJini.GetInstance().PutString(sec, "SRCPATH", MSrcPath).Commit();
            }

            // Runs whether or not a file was chosen, so cancelling the dialog reloads the workbook
            // at the current MSrcPath.
            LoadExcelData();
        }

        private void ClickOpenSrc(object sender, RoutedEventArgs e)
        {
            LoadExcelData();
        }

        private void OnChangeChkFirstLine_Checked(object sender, EventArgs e)
        {
            LoadExcelData();
        }

        /// <summary>
        /// MFirstLineAsField is one of the loader's inputs, so every change of the option rebuilds
        /// the DataSet.
        /// </summary>
        private void CheckFirstLine_Unchecked(object sender, RoutedEventArgs e)
        {
            LoadExcelData();
        }

        private void CheckFirstLine_Checked(object sender, RoutedEventArgs e)
        {
            LoadExcelData();
        }

        private void ClickSelDst(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = LangUse.Get("T_ExcelFilter");

            if (saveFileDialog.ShowDialog() == true)
            {
                MDstPath = saveFileDialog.FileName;
                IMJini.GetInstance().PutString(sec, "DSTPATH", MDstPath).Commit();
            }
        }

        private void ClickSaveDst(object sender, RoutedEventArgs e)
        {
            // A copy is added so MWorkTbl itself is not attached to the temporary DataSet, since a
            // DataTable can belong to only one DataSet.
            BRAVATIXExcel.SaveExcelAsHSSF(new DataSet() { Tables = { MWorkTbl.Copy() } }, MDstPath);
        }

        void LoadExcelData()
        {
            // Clearing the list and disabling the combo box first keeps stale sheet names from
            // being picked during the load; DrawSheet enables it again.
            if (MListSheet == null)
            {
                MListSheet = new ObservableCollection<string>();
            }
            MListSheet.Clear();

            SheetComboBox.IsEnabled = false;
            // The outcome arrives through MLoadExcelCallback rather than as a return value, and
            // DrawSheet then reads the tables from MDataSet.
            BRAVATIXExcel.DoLoadExcelData(MDataSet, MSrcPath, gl.BRAVATIXConfig.GetTempPath(), false, false, MFirstLineAsField, LangUse.Get("T_Field"), LangUse.Get("T_HEADHASNULL"), MLoadExcelCallback);
        }

        /// <summary>
        /// 回调函数来处理ExcelData的加载
        /// </summary>
        /// <param name="backid"></param>
        /// <param name="msg"></param>
        private void MLoadExcelCallback(int backid, string msg)
        {
            // Cases 2 and 3 run their UI work through Dispatcher.BeginInvoke, while case 1 writes
            // StatusMsg directly.
            switch (backid)
            {
                case 1:
                    //loadsheet begin 
                    StatusMsg.Text = LangUse.Get("T_WaitToRead");
                    break;
                case 2:
                    //load sheet finish
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        //表格载入成功
                        DrawSheet();
                    }));
                    break;
                case 3:
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        StatusMsg.Text = LangUse.Get("T_DataLoadFail") + msg;
                    }));
                    break;
            }
        }

        /// <summary>
        /// 绘制数据源中Index指向的Excel表
        /// </summary>
        void DrawSheet()
        {
            StatusMsg.Text = LangUse.Get("T_DataLoadSuccess");

            // With no tables the combo box stays disabled and the grid keeps its previous source,
            // even though the status already reports success.
            if (MDataSet.Tables.Count <= 0) return;

            MListSheet.Clear();
            foreach (DataTable tbl in MDataSet.Tables)
            {
                MListSheet.Add(tbl.TableName);
            }

            SheetComboBox.IsEnabled = true;
            SheetComboBox.SelectedIndex = 0;
            // Table 0 is shown directly here; MCurSheetIdx is changed only in
            // SheetComboBox_SelectionChanged.
            DBVGrid.ItemsSource = MDataSet.Tables[0].DefaultView;
        }

        private void ClickGenNumber(object sender, RoutedEventArgs e)
        {
            // Expects a loaded sheet with at least four columns, read by position rather than by
            // header: 1 holds the name, 2 the quantity and 3 the starting number.
            DataTable tbl = MDataSet.Tables[MCurSheetIdx];
            MWorkTbl = new DataTable();
            MWorkTbl.Columns.Add("序号");
            MWorkTbl.Columns.Add("杆牌名称");
            MWorkTbl.Columns.Add("数量");
            MWorkTbl.Columns.Add("编号1");
            MWorkTbl.Columns.Add("编号2");
            MWorkTbl.Columns.Add("编号3");

            int posName=1;
            int posQty = 2;
            int posFrom = 3;

            string lastName = "";
            int ctrlnum = 0;
            int qty = 0;
            int lastWorkFrom = 0;

            for(int i =0;i< tbl.Rows.Count;i++)
            {
                string name = tbl.Rows[i][posName].ToString();

                // A group starts whenever the name differs from the previous row's, and only then
                // are ctrlnum, qty and lastWorkFrom reset. A following row with the same name
                // reuses them and emits the same numbers again.
                if (!lastName.Equals(name))
                {
                    //控制批次递增
                    ctrlnum++;
                    //获取数量
                    qty = BRAVATIXString.GetIntFromString(tbl.Rows[i][posQty].ToString());
                    //获取开始批次
                    string strFrom = tbl.Rows[i][posFrom].ToString();
                    if (!BRAVATIXString.IsNullOrEmpty(strFrom))
                    {
                        // Only the text before the first '-' is parsed. For "5-20", numbering
                        // starts at 5; non-numeric or empty text starts at 1.
                        if (!Int32.TryParse(strFrom.Split('-')[0], out lastWorkFrom)) lastWorkFrom = 1;
                    }
                    else
                    {
                        lastWorkFrom = 1;
                    }
                    lastName = name;
                }

                for (int j = 0; j < qty; j++)
                {
                    DataRow newRow = MWorkTbl.Rows.Add();
                    int curnum = j + lastWorkFrom;

                    // Worked example: in the third group with start 5, j = 0 gives "03-005". The
                    // d2 and d3 formats pad with zeros but do not truncate larger values.
                    newRow[0] = String.Format("{0:d2}-{1:d3}", ctrlnum, (j + lastWorkFrom));
                    newRow[1] = DoSplitLine(tbl.Rows[i][posName].ToString());
                    newRow[2] = qty;
                    // The three characters from TransCC2Str fill the last three columns, one each:
                    // hundreds, tens, then units.
                    string strR = TransCC2Str(curnum);
                    newRow[3] = strR[0];
                    newRow[4] = strR[1];
                    newRow[5] = strR[2];
                }
            }

            DBVDstGrid.ItemsSource = null;
            DBVDstGrid.ItemsSource = MWorkTbl.DefaultView;
            // Switches the tab control to its second page so the generated table is visible.
            VTabPage.SelectedIndex = 1;
        }

        private void ClickAddNumber(object sender, RoutedEventArgs e)
        {
            MWorkTbl = new DataTable();
            MWorkTbl.Columns.Add("序号");
            MWorkTbl.Columns.Add("杆牌名称");
            MWorkTbl.Columns.Add("数量");
            MWorkTbl.Columns.Add("编号1");
            MWorkTbl.Columns.Add("编号2");
            MWorkTbl.Columns.Add("编号3");

            DataTable tbl = MDataSet.Tables[MCurSheetIdx];

            //插入编号检查列
            int idxCC = tbl.Columns.IndexOf("编号");
            // The numbering column is added to the source sheet itself if it is missing, so the
            // numbers written below stay in MDataSet.
            if (idxCC < 0)
            {
                tbl.Columns.Add("编号");
                idxCC = tbl.Columns.IndexOf("编号");
            }

            //遍历Tabl,检查序号如果有变化则将编号由一开始
            string lastName = "";
            int ctrlnum = 0;
            // Rows with equal column 0 values must be adjacent, because the counter restarts at 1
            // on every change: A, A, B, A numbers as 1, 2, 1, 1.
            for (int i=0;i< tbl.Rows.Count;i++)
            {
                //分类ID
                string curname = tbl.Rows[i][0].ToString();
                //当分类发生变化，编号从零开始
                if (!lastName.Equals(curname))
                {
                    ctrlnum = 0;
                    lastName = curname;
                }
                //将累计编号转换为三位字符
                string newcc = TransCC2Str(++ctrlnum);
                //将这一行的编号列替换为处理过的编号
                tbl.Rows[i][idxCC] =  newcc ;

                DataRow newRow = MWorkTbl.NewRow();
                // Unlike ClickGenNumber, the first column is left empty, each source row yields
                // exactly one output row, and column 2 is copied unchanged.
                newRow[0] = "";
                newRow[1] = DoSplitLine(tbl.Rows[i][1].ToString());
                newRow[2] = tbl.Rows[i][2];
                newRow[3] = newcc[0];
                newRow[4] = newcc[1];
                newRow[5] = newcc[2];
                MWorkTbl.Rows.Add(newRow);
            }

            DBVDstGrid.ItemsSource = null;
            DBVDstGrid.ItemsSource = MWorkTbl.DefaultView;
        }
        /// <summary>
        ///将整数的百位、十位、个位转换为三个字符
        /// </summary>
        /// <param name="ccGrp"></param>
        /// <returns></returns>
        private string TransCC2Str(int ccGrp)
        {
            // The % 10 drops every digit above the hundreds, so 1234 converts like 234.
            int C = ccGrp / 100 % 10;//百位
            int Y = ccGrp / 10 % 10;//十位
            int B = ccGrp % 10;//个位

            string ret = "";
            ret += HzDigit[C];
            // Worked example: 19 gives C = 0, Y = 1, B = 9, so the result is HzDigit[0] +
            // HzDigit[10] + HzDigit[9]. For 10 it is HzDigit[0] + HzDigit[0] + HzDigit[10], still
            // three characters.
            if (Y == 1)
            { //处理十位是1情况：1 - > 十
                if (B == 0)
                {//个位无数
                    ret += HzDigit[0];
                    ret += HzDigit[10];
                }
                else
                {//个位有数：19->十九
                    ret += HzDigit[10];
                    ret += HzDigit[B];
                }
            }
            else
            {
                // Other tens digits map one to one: 234 gives HzDigit[2] + HzDigit[3] +
                // HzDigit[4].
                ret += HzDigit[Y];
                ret += HzDigit[B];
            }
            return ret;
        }

        private void SheetComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = SheetComboBox.SelectedIndex;
            // SelectedIndex is -1 while the sheet list is empty, as it is right after
            // LoadExcelData clears it.
            if (index == -1) return;
            MCurSheetIdx = index;
            DBVGrid.ItemsSource = MDataSet.Tables[index].DefaultView;
        }

        private void ClickLoadTrans(object sender, RoutedEventArgs e)
        {

        }

        private void ClickSaveTrans(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// 将不大于3999的整数转换为罗马数值
        /// </summary>
        /// <param name="V"></param>
        /// <returns></returns>
        private string Digits2Rom(int V)
        {
            if (V > 3999) return "";
            // Worked example: 1994 gives RomTable[3][1] + RomTable[2][9] + RomTable[1][9] +
            // RomTable[0][4], that is M + CM + XC + IV.
            return "" + RomTable[3][(V / 1000) % 10] + RomTable[2][(V / 100) % 10] + RomTable[1][(V / 10) % 10] + RomTable[0][(V / 1) % 10];

        }

        /// <summary>
        /// Passed to SplitStrToWord together with MTextMode and MTrimLastSpace. It is not
        /// persisted, so it starts at 0 each time the window opens.
        /// </summary>
        public int MMaxTextNum { get { return maxTextNum; } set { if (maxTextNum == value) return; maxTextNum = value; OnPropertyChanged(); } }

        public int MTextMode { get { return textmode; } set { if (textmode == value) return; textmode = value; OnPropertyChanged(); } }

        public int MMaxLineLength { get { return maxlinelength; } set { if (maxlinelength == value) return; maxlinelength = value; OnPropertyChanged(); } }
        public bool MTrimLastSpace { get { return trimlastspace; } set { if (trimlastspace == value) return; trimlastspace = value; OnPropertyChanged(); } }

        /// <summary>
        /// These initial values apply only until OnWindowLoaded, which overwrites textmode and
        /// maxlinelength from IMJini.
        /// </summary>
        private int textmode = 2;
        private int maxlinelength = 10;
        private int maxTextNum;
        private bool trimlastspace = false;

        /// <summary>
        /// 将字符串转换为含有回车的字符串
        /// </summary>
        /// <returns></returns>
        private string DoSplitLine(string srcText)
        {
            // The text is first split into typed words. Wrapping below counts each HZ word as two
            // columns per character and any other word as one column per character.
            List<WordInfo> resultList = BRAVATIXString.SplitStrToWord(srcText, MTextMode, false, MMaxTextNum, MTrimLastSpace);
            StringBuilder result = new StringBuilder();
            int pos = 0;
            int len;
            for (int i = 0; i < resultList.Count; i++)
            {
                switch (resultList[i].type)
                {
                    case WordType.HZ:
                        len = resultList[i].wstr.Length * 2;
                        break;
                    // Line breaks reported by the splitter are kept and reset the column count.
                    case WordType.NEWLINE:
                        result.Append("\n");
                        pos = 0;
                        continue;
                    default:
                        len = resultList[i].wstr.Length;
                        break;
                }

                // A limit of 0 turns wrapping off. Otherwise a word that would cross the limit
                // moves to a new line and is never split. Example with limit 10: HZ words of 2
                // characters take 4 columns each, so positions go 0, 4, 8, and the third word (8 +
                // 4 = 12) moves to a new line.
                if (MMaxLineLength != 0 && pos + len > MMaxLineLength)
                {
                    result.Append("\n");
                    pos = 0;
                }
                result.Append(resultList[i].wstr);
                pos += len;
            }

            return result.ToString();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
