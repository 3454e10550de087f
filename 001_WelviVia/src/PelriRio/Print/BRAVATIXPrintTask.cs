/*
 * Holds the settings for one label print job and turns them into page and record numbers for the
 * print loop. A job is built in one of three ways: from finished pages, from a planned page count
 * with copies, or from a label model plus a data table. The data path clones the label, selects
 * the records, sizes the paper and copies the label's printer parameters. Before printing,
 * BuildPageList fixes RealPageList and the page totals from the record count, the copies and the
 * labels per sheet. GetRecordStart, GetRecordIdx and GetDataRow then map each 1-based physical
 * page back to the record and slot it prints, so the label and the record selection must be set
 * before BuildPageList runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using PelriRio.Bean;
using PelriRio.core;
using PelriRio.Utils;

namespace PelriRio.Print
{
    /// <summary>
    /// 标签打印对象
    /// </summary>
    public class BRAVATIXPrintTask
    {

        /// <summary>
        /// 每条记录打印完成后的回调,这里和UI无关，仅是告诉上层我已打印完一个，做后续处理用，一般用在连续纸的延期后期裁剪
        /// </summary>
        public MyCallbackAfterEval OnAfterEvalLabel;
        /// <summary>
        /// Set by each constructor to say where pages come from; BuildPageList weighs the record
        /// and serial counts only for SrcDataModel and uses NumPageNum for the other modes.
        /// </summary>
        public PageSourceMode MSrcMode;
        /// <summary>
        /// Filled only by the constructor that takes finished pages, in the order they were given.
        /// </summary>
        public List<BeanPage> MSrcPages = null;
        /// <summary>
        /// 标签规格
        /// </summary>
        public LabelModel m_label = null;
        /// <summary>
        /// 数据记录表
        /// </summary>
        public DataTable m_dtable = null;
        public string PrinterName {
            get ;
            set ;
        }= "";
        public int RecordTotal { get; set; }//数据表记录总数
        public int RecordSelectNum//用于打印的数据表记录数
        {
            get
            {
                // With no table rows, a serial label prints NumPageNum instances and a plain label
                // prints one; with rows, the count is the range length or the number of listed
                // records, depending on which selection mode is active.
                if (!HasData)
                    return HasSerial ? NumPageNum : 1;
                return RecordSelectByRange ? RecordRangeNum : printRecords.Count;
            }
        }

        /// <summary>
        /// 是否按范围选择记录
        /// </summary>
        public bool RecordSelectByRange= true;

        /// <summary>
        /// 每张物理纸上排版的标签数
        /// </summary>
        public int NumLabelPerPage { get; set; }//每张物理纸打印的记录数
        
        /// <summary>
        /// 流水序列打印的页数
        /// </summary>
        public int NumPageNum = 1;
        
        /// <summary>
        /// 连续打印规则，按页打印还是按份打印
        /// </summary>
        public bool printByPage = true;

        /// <summary>
        /// Copies of each record; BuildPageList packs them onto one sheet when several labels fit
        /// on it.
        /// </summary>
        public int NumPageCopy = 1;


        /// <summary>
        /// These printer parameters are copied from the label by UseLabelParam; the page-based
        /// constructors set only the paper size.
        /// </summary>
        public int GapType;
        public float PageGap;
        public int PrintDensity;
        public int PrintSpeed;
        public float PaperWidth;
        public float PaperHeight;
        public float PrintDPI;

        /// <summary>
        /// 真实页对应记录
        /// </summary>
        public List<int> printRecords=new List<int>();//以上几条带表位置鲁棒性不太好，需要保证执行的顺序

        /// <summary>
        /// 本次打印的实际页数
        /// </summary>
        public int RealPageNum { get; set; }
        /// <summary>
        /// 每份的实际页数
        /// </summary>
        public int RealPageCopy { get; set; }
        /// <summary>
        /// 打印总页数
        /// </summary>
        public int RealPageTotal { get; set; }
        public PRINTMODE mPrintMode;
        /// <summary>
        /// 1-based physical page numbers; BuildPageList replaces whatever a constructor put here.
        /// </summary>
        public List<int> RealPageList = new List<int>();

        /// <summary>
        /// Takes ready pages: one record and one page per entry, numbered 1..n in RealPageList,
        /// with the given paper size on a new label model.
        /// </summary>
        public BRAVATIXPrintTask(List<BeanPage> pages, float paperw, float paperh) {

            RecordTotal = pages.Count;
            RealPageNum = pages.Count;
            NumPageNum = pages.Count;
            NumLabelPerPage = 1;
            MSrcMode = PageSourceMode.SrcComplete;
            MSrcPages = new List<BeanPage>();
            int i = 0;
            foreach (BeanPage page in pages)
            {
                MSrcPages.Add(page);
                RealPageList.Add(++i);
            }

            m_label = new LabelModel("BRAVATIX", paperw, paperh);
            PaperWidth = paperw;
            PaperHeight = paperh;
        }
        /// <summary>
        /// Takes only a planned page count, for pages still being built; copies go to NumPageCopy,
        /// and RealPageList stays 1..PlanPageNum until BuildPageList recomputes it.
        /// </summary>
        public BRAVATIXPrintTask(int PlanPageNum, float paperw, float paperh,int numCopy)
        {

            MSrcMode = PageSourceMode.SrcBuilding;
            mPrintMode = PRINTMODE.PRINT_PARALLEL;//双联折本打印为顺序打印，否则会串序
            printByPage = true;
            RecordTotal = PlanPageNum;
            NumPageNum = PlanPageNum;
            RealPageNum = PlanPageNum;
            NumPageCopy = numCopy;
            NumLabelPerPage = 1;
            RealPageList = new List<int>();
            NumLabelPerPage = 1;
            for (int i=1;i<= PlanPageNum; ++i) {
                RealPageList.Add(i);
            }


            m_label = new LabelModel("BRAVATIX", paperw, paperh);
            PaperWidth = paperw;
            PaperHeight = paperh;
        }
        /// <summary>
        /// SetLabelAndData must run before UseLabelParam, because UseLabelParam reads m_label and
        /// does nothing while it is null.
        /// </summary>
        public BRAVATIXPrintTask(LabelModel alabel, DataTable dtable,SerialSet serialSet=null) {
            MSrcMode = PageSourceMode.SrcDataModel;
            SetLabelAndData(alabel,dtable);
            UseLabelParam();
        }
        /*
         * 打印时固定使用Label中保存的参数
         */
        public void UseLabelParam() {

            if (m_label == null) return;
            PaperWidth = m_label.paperInfo.PaperWidth;
            PaperHeight = m_label.paperInfo.PaperHeight;
            GapType = m_label.PaperType;
            PageGap = m_label.PageGap;
            PrintDensity = m_label.PrintDensity;
            PrintSpeed = m_label.PrintSpeed;
            PrintDPI = m_label.PageDpi;
        }
        //初始设置时，如果知道标签规格和对应的数据，需要指定这两个参数，以正确的渲染和修改标签信息（如标签编号，何房间号等）
        public void SetLabelAndData(LabelModel alabel, DataTable dtable)
        {
            //第一步：设置数据和标签参数
            if (alabel == null) return;
            // Works on a clone, so the paper size written by CalcPaperSize and the table assigned
            // below do not touch the caller's label.
            m_label= alabel.Clone();
            if (dtable != null)
            {
                m_dtable = dtable;
                m_label.dataSet = dtable;
            }
            else m_dtable = alabel.dataSet;
            RecordTotal = HasData ? m_dtable.Rows.Count : 1;

            // Selects only the label's current record and turns off range selection, so the task
            // prints one record until SetRecordRange or SetRecordScope is called.
            SetCurRecord(alabel.Dataidx);//编辑窗口传入的当前记录号
            if (m_label.HasSerial())//只有在有流水号时记录数才做相应变动
                m_label.SerialSet.ReserveInit();//流水号参数雷同的处理方式
            //设置纸张大小
            CalcPaperSize();//按照标签大小重新计算纸张大小
            // Rows times columns gives the labels per sheet; a product below 1 is lifted to 1.
            NumLabelPerPage = m_label.paperInfo.Rows * m_label.paperInfo.Cols;
            if (NumLabelPerPage < 1) NumLabelPerPage = 1;
        }

        public bool HasData { get {
                if (m_dtable != null && m_dtable.Rows.Count > 0) return true;
                return false;
            }
        }
        public bool HasSerial
        {
            get
            {
                return m_label.SerialSet!=null && m_label.SerialSet.HasSerial();
            }
        }
        /// <summary>
        /// Rebuilds the paper size from the label grid only when the paper has no name or is named
        /// as a plain label; any other named paper keeps its size. Example: a 40 by 30 label in 2
        /// columns and 3 rows, with margins of 2, a column gap of 3 and a row gap of 2, gives width
        /// 2+80+3+2 = 87 and height 2+90+4+2 = 98.
        /// </summary>
        private void CalcPaperSize()
        {
            string paperName = m_label.paperInfo.PaperName;
            if (!BRAVATIXString.IsNullOrEmpty(paperName))
            {
                string normalLabel = Clang.Get("T_LABEL");
                if (!(paperName.Equals(normalLabel) || paperName.Equals("标签")))
                    return;
            }
            float width = (float)m_label.TWidth;
            float height = (float)m_label.Height;
            // A label without a positive size leaves the paper as it was.
            if (width <= 0 || height <= 0) return;

            // Directions 1 and 3 turn the label a quarter turn, so width and height swap before
            // tiling.
            if (m_label.paperInfo.LabelDirection == 1 || m_label.paperInfo.LabelDirection == 3) {
                float t = width;
                width = height;
                height = t;
            }
            
            float marginLeft = (float)m_label.paperInfo.MarginLeft;
            float marginTop = (float)m_label.paperInfo.MarginTop;
            float marginRight = (float)m_label.paperInfo.MarginRight;
            float marginBottom = (float)m_label.paperInfo.MarginBottom;
            float rowSpace = (float)m_label.paperInfo.RowSpace;
            float colSpace = (float)m_label.paperInfo.ColSpace;
            int rows = m_label.paperInfo.Rows;
            int cols = m_label.paperInfo.Cols;
            if (rows < 1) rows = 1;
            if (cols < 1) cols = 1;
            float paperWidth = marginLeft + width * cols + (cols - 1) * colSpace + marginRight;
            float paperHeight = marginTop + height * rows + (rows - 1) * rowSpace + marginBottom;
            m_label.paperInfo.PaperWidth = paperWidth;
            m_label.paperInfo.PaperHeight = paperHeight;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="start"></param>
        /// <param name="num"></param>
        public void SetRecordRange(int start, int num) {
            RecordSelectByRange = true;
            RecordRangeStart = start;
            // Keeps at least one record and no more than remain from start to the end. Example:
            // with 10 records, start 8 and num 5 gives min(5, 3) = 3; a start past the end still
            // yields 1.
            RecordRangeNum = Math.Max(1, Math.Min(num, RecordTotal - RecordRangeStart + 1));
        }

        public int RecordRangeNum { get; set; }
        public int RecordRangeStart { get; set; }

        public void SetCurRecord(int recordno)
        {
            RecordSelectByRange = false;
            printRecords.Clear();
            printRecords.Add(recordno);
        }

        public void SetRecordScope(string scope)
        {
            RecordSelectByRange = false;
            printRecords.Clear();
            printRecords.AddRange(AnalysisRangcopy(scope, RecordTotal));
            if (printRecords.Count == 0)
                System.Windows.Forms.MessageBox.Show("请输入记录号和/或记录范围(用逗号分隔,从打印开始号算起),例如：1,3,5 或 5-12",
                    "输入记录范围错误", MessageBoxButtons.OK, MessageBoxIcon.Information);

        }
        //分析hao可以是这样的(1,3-5,8,10-)
        private List<int> AnalysisRangcopy(string scopeText, int maxNum)
        {
            // Entries are comma-separated single numbers or "a-b" ranges, 1-based and limited to
            // 1..maxNum; "a-" runs to maxNum, and empty text means 1..maxNum. Example with maxNum
            // 12: "1,3-5,8,10-" gives 1,3,4,5,8,10,11,12. Order and duplicates are kept as typed,
            // and entries that fail to parse become 0 and are dropped.
            List<int> ret = new List<int>();
            if (BRAVATIXString.IsNullOrEmpty(scopeText))
                scopeText = "1-" + maxNum.ToString();
            scopeText = scopeText.Trim();
            string[] scopeArr = scopeText.Split(',');
            int l,u;
            foreach (string item in scopeArr)
            {
                if (BRAVATIXString.IsNullOrEmpty(item)) continue;
                string[] denArr = item.Split('-');
                // No dash means a single record number.
                if (denArr.Length < 2)
                {
                    int.TryParse(denArr[0], out l);
                    if (l >= 1 && l <= maxNum)
                        ret.Add(l);
                }
                else
                {
                    int.TryParse(denArr[0], out l);
                    if (l >= 1 && l <= maxNum)
                    {
                        if (BRAVATIXString.IsNullOrEmpty(denArr[1]))
                        {
                            //如果设置为 3-, 则一直打印到最后一条
                            for (int i=l; i<= maxNum; i++)
                            {
                                ret.Add(i);
                            }
                        }
                        else
                        {
                            int.TryParse(denArr[1], out u);
                            // A reversed range such as 5-3, or an end past maxNum, drops the whole
                            // entry; parts after a second dash are ignored.
                            if (u >= 1 && u <= maxNum && l <= u)
                            {
                                for (int i = l; i <= u; i++)
                                {
                                    ret.Add(i);
                                }
                            }
                        }
                    }
                }
            }
            // Invalid or out-of-range input still prints record 1, so the list never comes back
            // empty.
            if (ret.Count == 0) ret.Add(1);//如果输入无效，至少打印一次

            return ret;
        }


        /// <summary>
        /// 真实打印前根据情况重新计算页面列表
        /// </summary>
        public void BuildPageList() {

            // Number of logical instances: for a data job, the selected records, else the serial
            // page count, else one; for page-based jobs, the planned count.
            int numPage = MSrcMode == PageSourceMode.SrcDataModel ?//按照数据源决定打印个数
                    HasData ? RecordSelectNum :
                                HasSerial ? NumPageNum : 1
                : NumPageNum;//静态页面为预估页数
            RealPageList = new List<int>();
            if (printByPage)
            {
                //数值和真实数值不同：实际vue中提供的值是printStartPageNo + printAddManyMore + i,现在C#仅提供printAddManyMore
                //printStartPage, printEndPage 仅界面上的反映一种形式，实际采用的就是真实页数
                if (NumLabelPerPage > 1)
                {
                    // Several labels per sheet: the copies of one record sit side by side, so each
                    // record takes ceil(copies / labels per sheet) sheets and the copy count
                    // becomes 1. Example: 3 records, 5 copies and 4 labels per sheet give 2 sheets
                    // each, 6 pages in all.
                    int maxPageCopy = (int)Math.Ceiling((float)NumPageCopy / NumLabelPerPage);
                    RealPageNum = numPage * maxPageCopy;
                    RealPageCopy = 1;
                    RealPageTotal = RealPageNum;
                }
                else
                {
                    // One label per sheet: pages equal records, and the print flow repeats the set
                    // NumPageCopy times, so 3 records with 2 copies total 6.
                    RealPageNum = numPage;
                    RealPageCopy = NumPageCopy;
                    RealPageTotal = RealPageNum * NumPageCopy;
                }
            }
            else
            {
                // By copy: records fill the sheets in order, so 10 records at 4 per sheet need 3
                // sheets, repeated per copy; the mode switches to sequential.
                RealPageNum = (int)Math.Ceiling((float)numPage / NumLabelPerPage);
                RealPageCopy = NumPageCopy;
                RealPageTotal = RealPageNum * RealPageCopy;
                mPrintMode = PRINTMODE.PRINT_SEQUENCE;
            }
            for (int i = 1; i <= RealPageNum; i++) {
                RealPageList.Add(i);
            }
        }


        /// <summary>
        /// Maps a 1-based physical page to the 1-based selection position of its first record. The
        /// pageOffset output gives the copy slot the page starts at, using the same layout as
        /// BuildPageList.
        /// </summary>
        internal int GetRecordStart(int m_curPageNo, out int pageOffset)
        {
            int recordStart;
            if (HasData || HasSerial)
            {
                if (printByPage)//按页打印时
                {
                    // Example by page, where Ceiling rounds the quotient up as BuildPageList does:
                    // 5 copies at 4 per sheet give 2 sheets per record, so page 3 prints record 2
                    // from slot 0 and page 4 prints record 2 from slot 4.
                    int pageNumPerInstance = NumLabelPerPage > 1 ? BRAVATIXInteger.Ceiling(NumPageCopy, NumLabelPerPage) : 1;//每个实例（份）需要的物理页数（每页一个标签时份数由打印流程重复）
                    recordStart = BRAVATIXInteger.Ceiling(m_curPageNo, pageNumPerInstance);//当前数据记录：虽然此页和前NumLabelPerPage-1也都打印这批中的某条记录，但记录号不增加

                    pageOffset = ((m_curPageNo - 1) % pageNumPerInstance) * NumLabelPerPage;
                }
                else //按记录数打印
                {
                    int pageNumPerInstance0 = BRAVATIXInteger.Ceiling(RecordSelectNum, NumLabelPerPage);
                    // By copy, pages cycle through the selection once per copy. Example: 10
                    // records at 4 per sheet need 3 sheets, so page 2 starts at record 5 and page
                    // 4 begins the next copy at record 1.
                    int index = (m_curPageNo - 1) % pageNumPerInstance0;
                    recordStart = NumLabelPerPage * index + 1;
                    pageOffset = 0;
                }
            }
            else
            {
                // Plain label: every slot shows the same content, and the offset counts labels
                // already printed, so 4 per sheet gives 8 on page 3.
                recordStart = 1;
                pageOffset = NumLabelPerPage * (m_curPageNo - 1);
            }
            return recordStart;

        }

        /// <summary>
        /// zz is a 1-based position in the selection; the result is a 1-based record number, either
        /// offset from the range start or taken from the listed records.
        /// </summary>
        internal int GetRecordIdx(int zz)
        {
            if (RecordSelectByRange == true)
                return (int)(zz + RecordRangeStart - 1);
            else
                return printRecords[zz - 1];
        }

        internal DataRow GetDataRow(int zz)
        {
            int nRecordIdx = GetRecordIdx(zz);
            // Converts to the 0-based row index that the label model's GetDataRow takes.
            return m_label.GetDataRow((int)(nRecordIdx - 1));
        }

        /// <summary>
        /// 标签(按其方向)是否比纸张扣除页边距后的可用范围大，需要分多张纸打印
        /// </summary>
        public bool IsLargerLabel()
        {
            PaperInfo paper = m_label.paperInfo;
            float w = m_label.Width, h = m_label.Height;
            // After normalising, directions 1 and 3 swap width and height; the result is then
            // compared with the paper less its margins.
            int dir = UnitConvert.NormalDirection(paper.LabelDirection);
            if (dir == 1 || dir == 3) { (h, w) = (w, h); }
            return w > paper.PaperWidth - (paper.MarginLeft + paper.MarginRight)
                || h > paper.PaperHeight - (paper.MarginTop + paper.MarginBottom);
        }

        internal bool IsWholeSingleInstance()
        {
            return RecordSelectNum <= 1;
        }

        internal bool IsPageSingle()//单列 或 多列，但每列均为一份
        {
            // True for several records printed by page when there is one label per sheet or more
            // than one copy.
            return RecordSelectNum > 1 && printByPage && (NumLabelPerPage == 1 || NumPageCopy > 1);
        }
        internal bool IsPageMultiple()//多列，每列拷贝数也为并且多
        {
            return RecordSelectNum > 1 && (printByPage && NumPageCopy == 1);
        }

        /// <summary>
        /// Signature of OnAfterEvalLabel: the row just printed and the serial state for it.
        /// </summary>
        public delegate void MyCallbackAfterEval(DataRow dr, SerialSet serial);
    }
}
