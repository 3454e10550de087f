/*
 * Runs the print dialog. Window_Load fills the bindable properties from the task's label, loads
 * the printer list and only then sets IsLoaded, so the setters that fire while it fills them store
 * values without saving or drawing. After that, every change hook goes through DoChangeConfig. It
 * writes the settings back into both the original label and the task's label, rebuilds the task's
 * page list and summary text, tells the editor, and redraws the preview. Preview navigation keeps
 * a page number and a sub-page index for labels that span several sheets. GoPrint saves the
 * settings, matches the label DPI to the printer, closes this screen and hands the task to a modal
 * progress window.
 */
using Stylet;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing.Printing;
using System.Windows;
using System.Windows.Input;
using WelviVia.Page.P_LabelEdit;
using WelviVia.Page.W_PrintView;
using PelriRio.Bean;
using PelriRio.core;
using PelriRio.Print;
using PelriRio.Print.Channel;
using PelriRio.Utils;
using static PelriRio.Utils.UnitConvert;

namespace WelviVia.Page.Print
{
    /// <summary>
    /// Stylet screen whose view is only known after Window_Load, so every member that touches SView
    /// assumes Window_Load has already run.
    /// </summary>
    public class PrintViewModel : Screen
    {
        #region 字段
        /// <summary>
        /// The dialog's view, cast from base.View in Window_Load; it is null before that.
        /// </summary>
        private PrintView SView
        {
            get => yn;
            set
            {
                if (Equals(yn, value)) return;
                yn = value;
                OnPropertyChanged(nameof(SView));
            }
        }
        private PrintView yn;

        /// <summary>
        /// The task that is previewed and printed. Its m_label may or may not be the same object as
        /// m_OriginalLabel, which is why settings are saved to both.
        /// </summary>
        private readonly BRAVATIXPrintTask m_KPTask;
        private readonly LabelModel m_OriginalLabel;
        /// <summary>
        /// Editor screen to notify of configuration changes; it may be null, and every use checks
        /// for that.
        /// </summary>
        private readonly LabelEditViewModel m_callFrm = null;
        /// <summary>
        /// Stays false while Window_Load fills in the properties, so the change hooks, the
        /// selection handlers and the page-list build do nothing until loading ends.
        /// </summary>
        private bool IsLoaded = false;
        /// <summary>
        /// Index into PrinterList for the selected printer; -1 means none, and readers check it
        /// before indexing.
        /// </summary>
        private int idxPrinter = -1;

        /// <summary>
        /// Reuses the caller's task unchanged when one is given. Otherwise it builds a task from
        /// the label and data table, set to one copy per page in by-page mode.
        /// </summary>
        public PrintViewModel(LabelEditViewModel viewmodel, LabelModel label, DataTable dataSet, BRAVATIXPrintTask KMP = null)
        {
            m_callFrm = viewmodel;
            m_OriginalLabel = label;
            BRAVATIXPrintTask task = KMP;
            if (KMP == null)
            {
                task = new BRAVATIXPrintTask(label, dataSet, null);
                task.NumPageCopy = 1;
                task.printByPage = true;
            }
            m_KPTask = task;
        }

        //标签页
        //条件
        public int MRecordStart
        {
            get => yo;
            set
            {
                if (yo == value) return;
                yo = value;
                // The hook runs before the change notification, so the page list already reflects
                // the new start record when bindings refresh.
                OnMRecordStartChanged();
                OnPropertyChanged(nameof(MRecordStart));
            }
        }
        private int yo = 0;
        public int MRecordEnd
        {
            get => yp;
            set
            {
                if (yp == value) return;
                yp = value;
                OnMRecordEndChanged();
                OnPropertyChanged(nameof(MRecordEnd));
            }
        }
        private int yp = 0;
        /// <summary>
        /// Has no hook because BuildPageListAndShowPageMsg computes it from start and end, so
        /// setting it there cannot start another rebuild.
        /// </summary>
        public int MRecordNum
        {
            get => yq;
            set
            {
                if (yq == value) return;
                yq = value;
                OnPropertyChanged(nameof(MRecordNum));
            }
        }
        private int yq = 0;

        /// <summary>
        /// Picks how records are selected in the page-list build: 0 takes MRecordStart through
        /// MRecordEnd, 1 only MRecordStart, and 2 the text scope in MPrintRange.
        /// </summary>
        public int MPrintRangeMode
        {
            get => yr;
            set
            {
                if (yr == value) return;
                yr = value;
                OnMPrintRangeModeChanged();
                OnPropertyChanged(nameof(MPrintRangeMode));
            }
        }
        private int yr = 0;
        public string MPrintRange
        {
            get => ys;
            set
            {
                if (string.Equals(ys, value, StringComparison.Ordinal)) return;
                ys = value;
                OnMPrintRangeChanged();
                OnPropertyChanged(nameof(MPrintRange));
            }
        }
        private string ys;

        /// <summary>
        /// 0 maps to printByPage true; any other value means printing by copy.
        /// </summary>
        public int MPrintMode
        {
            get => yt;
            set
            {
                if (yt == value) return;
                yt = value;
                OnMPrintModeChanged();
                OnPropertyChanged(nameof(MPrintMode));
            }
        }
        private int yt = 0;
        public int MPrintNumCopy
        {
            get => yu;
            set
            {
                if (yu == value) return;
                yu = value;
                OnMPrintNumCopyChanged();
                OnPropertyChanged(nameof(MPrintNumCopy));
            }
        }
        private int yu = 0;
        /// <summary>
        /// Has no hook, so a new value reaches NumPageNum only on the next page-list rebuild.
        /// </summary>
        public int MPrintNumPage
        {
            get => yv;
            set
            {
                if (yv == value) return;
                yv = value;
                OnPropertyChanged(nameof(MPrintNumPage));
            }
        }
        private int yv = 0;
        public int MPrintDirection
        {
            get => yw;
            set
            {
                if (yw == value) return;
                yw = value;
                OnMPrintDirectionChanged();
                OnPropertyChanged(nameof(MPrintDirection));
            }
        }
        private int yw = 0;
        /// <summary>
        /// Compared with exact float equality, so any numeric change, however small, saves the
        /// settings and redraws.
        /// </summary>
        public float MLeftMargin
        {
            get => yx;
            set
            {
                if (yx == value) return;
                yx = value;
                OnMLeftMarginChanged();
                OnPropertyChanged(nameof(MLeftMargin));
            }
        }
        private float yx = 0;
        public float MTopMargin
        {
            get => yz;
            set
            {
                if (yz == value) return;
                yz = value;
                OnMTopMarginChanged();
                OnPropertyChanged(nameof(MTopMargin));
            }
        }
        private float yz = 0;
        public int MPrintDensity
        {
            get => za;
            set
            {
                if (za == value) return;
                za = value;
                OnMPrintDensityChanged();
                OnPropertyChanged(nameof(MPrintDensity));
            }
        }
        private int za = 0;
        public int MPrintSpeed
        {
            get => zb;
            set
            {
                if (zb == value) return;
                zb = value;
                OnMPrintSpeedChanged();
                OnPropertyChanged(nameof(MPrintSpeed));
            }
        }
        private int zb = 0;
        /// <summary>
        /// Has no hook, so the label receives this value only when some other change or GoPrint
        /// calls SaveSetting.
        /// </summary>
        public int MPrintQuality
        {
            get => zc;
            set
            {
                if (zc == value) return;
                zc = value;
                OnPropertyChanged(nameof(MPrintQuality));
            }
        }
        private int zc = 0;
        public int MThreshold
        {
            get => zd;
            set
            {
                if (zd == value) return;
                zd = value;
                OnPropertyChanged(nameof(MThreshold));
            }
        }
        private int zd = 0;
        /// <summary>
        /// Holds a DPI index rather than a DPI; FromIdxToDpi converts it wherever an actual
        /// resolution is needed.
        /// </summary>
        public int MPrinterDpi
        {
            get => ze;
            set
            {
                if (ze == value) return;
                ze = value;
                OnPropertyChanged(nameof(MPrinterDpi));
            }
        }
        private int ze = 0;
        public int MPaperType
        {
            get => zf;
            set
            {
                if (zf == value) return;
                zf = value;
                OnPropertyChanged(nameof(MPaperType));
            }
        }
        private int zf = 0;
        public string MPrintMsg
        {
            get => zg;
            set
            {
                if (string.Equals(zg, value, StringComparison.Ordinal)) return;
                zg = value;
                OnPropertyChanged(nameof(MPrintMsg));
            }
        }
        private string zg;
        public string MPrintScript
        {
            get => zh;
            set
            {
                if (string.Equals(zh, value, StringComparison.Ordinal)) return;
                zh = value;
                OnPropertyChanged(nameof(MPrintScript));
            }
        }
        private string zh;
        /// <summary>
        /// Filled by ReloadPrinterList; selection code uses CB_Printers.SelectedIndex as an index
        /// into this list, assuming the two stay aligned.
        /// </summary>
        public BindableCollection<BeanPrinter> PrinterList
        {
            get => zi;
            set
            {
                if (Equals(zi, value)) return;
                zi = value;
                OnPropertyChanged(nameof(PrinterList));
            }
        }
        private BindableCollection<BeanPrinter> zi = new BindableCollection<BeanPrinter>();
        #endregion

        #region 方法
        //显示区
        //打印机列表
        public void OnChangePrinterSelect(object sender, RoutedEventArgs e)
        {
            // Takes the index from the combo box directly, because no bound property carries the
            // selected printer.
            if (IsLoaded) { idxPrinter = SView.CB_Printers.SelectedIndex; DoChangeConfig(); }
        }

        public void ChangeSetting(object sender, RoutedEventArgs e)
        {
            if (IsLoaded) { idxPrinter = SView.CB_Printers.SelectedIndex; DoChangeConfig(); }
        }
        //设置区
        public void OnChangePrintRangeMode_Selection(object sender, RoutedEventArgs e)
        {
            if (IsLoaded) { }
        }
        public void OnChangePrintMode_Selection(object sender, RoutedEventArgs e)
        {
            if (IsLoaded) { }
        }
        /// <summary>
        /// Saves the settings, rebuilds the page list and message, and notifies the editor, only
        /// once loading is done. The printer check at the end runs regardless, but while loading
        /// idxPrinter is still -1, so it does nothing.
        /// </summary>
        private void DoChangeConfig()
        {
            if (IsLoaded)
            {
                SaveSetting(m_OriginalLabel);
                // Reference comparison: when the task shares the original label, the second save
                // is skipped.
                if (m_KPTask.m_label != m_OriginalLabel) SaveSetting(m_KPTask.m_label);

                // This rebuild also ends by drawing the current page.
                BuildPageListAndShowPageMsg();
                if (m_callFrm != null)
                {
                    m_callFrm.UpdateLabelStatus();
                    m_callFrm.SetUpdate("改变配置");
                }
            }
            if (idxPrinter >= 0 && idxPrinter < PrinterList.Count)
            {
                BeanPrinter printer = PrinterList[idxPrinter];
                // The parameter panel is disabled for the SPP test channel and enabled for every
                // other channel type.
                SView.VPrintParam.IsEnabled = printer.ChannelType != PrintChannelType.CHANNEL_SPPTEST;
            }
        }
        private void DoChangeConfigAndDraw()
        {
            if (IsLoaded)
            {
                DoChangeConfig();
                DrawCurPage();
            }

        }
        /// <summary>
        /// Range, mode and copy changes only affect the page list. Record bounds, direction and
        /// margins change what a page looks like, so those also redraw.
        /// </summary>
        public void OnMPrintRangeModeChanged() => DoChangeConfig();
        public void OnMPrintRangeChanged() => DoChangeConfig();

        public void OnMPrintModeChanged() => DoChangeConfig();
        public void OnMPrintNumCopyChanged() => DoChangeConfig();

        public void OnMRecordStartChanged() => DoChangeConfigAndDraw();
        public void OnMRecordEndChanged() => DoChangeConfigAndDraw();

        public void OnMPrintDirectionChanged() => DoChangeConfigAndDraw();

        public void OnMLeftMarginChanged() => DoChangeConfigAndDraw();
        public void OnMTopMarginChanged() => DoChangeConfigAndDraw();
        public void OnMPrintDensityChanged() => DoChangeConfig();

        public void OnMPrintSpeedChanged() => DoChangeConfig();
        /// <summary>
        /// Copies the dialog values into a label. The printer entry, with its direction, margins
        /// and a fixed offset of 0, is added only when a printer is selected, and that branch also
        /// updates the task's PrinterName.
        /// </summary>
        private void SaveSetting(LabelModel label)
        {
            if (label == null) return;

            //修正纸张打印方向
            int dir = MPrintDirection;
            float left = MLeftMargin;
            float top = MTopMargin;
            int tt_offset = 0;
            if (idxPrinter >= 0 && idxPrinter < PrinterList.Count)
            {
                String name = PrinterList[idxPrinter].ToString();
                m_KPTask.PrinterName = name;
                String ptype = PrinterInfo.ToPrinterType(name);
                label.AddPrinter(ptype, name, dir, left, top, tt_offset);
            }
            label.PaperType = MPaperType;
            label.PrintDensity = MPrintDensity;
            label.PrintQuality = MPrintQuality;
            label.PrintSpeed = MPrintSpeed;
            label.ThreshHold = MThreshold;

            // The bitmap is rebuilt only when the DPI actually differs, so ordinary setting
            // changes do not redo the image conversion.
            float dpi = FromIdxToDpi(MPrinterDpi);
            //灰度图象和黑白图转换与DPI有关，所以必须做
            if (dpi != label.PageDpi)
            {
                label.PageDpi = dpi;
                label.RebuildBitmap();
            }
        }

        /// <summary>
        /// Preview toggles: background display, on by default, and the gray check, off by default.
        /// The view's checkboxes are set from these values on load.
        /// </summary>
        private bool bShowBkg = true;
        private bool bCheckGray = false;

        //右侧控制按钮
        public void OnRefreshPrinter(object sender, RoutedEventArgs e)
        {
            // Starts a threaded SPP printer search only when the global SPP flag is on; it does
            // not reload PrinterList here.
            if (WelviVia.gl.Global.gl_useSPP)
                BRAVATIXChannelSpp.SearchSppPrinterWithThread(this.SView.MHandle, true);
        }
        public void OnCancelClick(object sender, RoutedEventArgs e)
        {
            RequestClose();
        }
        public void OnPrintClick(object sender, RoutedEventArgs e)
        {
            GoPrint();
        }
        /// <summary>
        /// Same as printing, but passes userControl true to the progress window; outside debug runs
        /// its button is hidden.
        /// </summary>
        public void OnPrintUIClick(object sender, RoutedEventArgs e)
        {
            GoPrint(true);
        }

        private void BtnPreview_Click(object sender, EventArgs e)
        {
            SaveSetting(m_KPTask.m_label);
        }

        //左侧预览区的
        //分页
        private int m_curPageNo = 1;
        /// <summary>
        /// Zero-based sheet index inside an oversized label, and the number of such sheets. A count
        /// of 0 or 1 means a normal single-sheet page.
        /// </summary>
        private int m_curSubpage = 0;
        private int m_numSubpageNum = 0;
        /// <summary>
        /// Page moves always go back to the first sheet of the new page.
        /// </summary>
        public void FirstPage(object sender, RoutedEventArgs e)
        {
            m_curPageNo = 1;
            m_curSubpage = 0;
            DrawCurPage();
        }
        public void LastPage(object sender, RoutedEventArgs e)
        {
            m_curPageNo = m_KPTask.RealPageNum;
            m_curSubpage = 0;
            DrawCurPage();
        }
        public void PrevPage(object sender, RoutedEventArgs e)
        {
            if (m_curPageNo <= 1) return;
            m_curPageNo--;
            m_curSubpage = 0;
            DrawCurPage();
        }
        public void NextPage(object sender, RoutedEventArgs e)
        {
            // Page moves stay within 1..RealPageNum; a request past either end returns without
            // redrawing.
            if (m_curPageNo >= m_KPTask.RealPageNum) return;
            m_curPageNo++;
            m_curSubpage = 0;
            DrawCurPage();
        }
        public void PrevSubPage(object sender, RoutedEventArgs e)
        {
            if (m_curSubpage > 0)
            {
                m_curSubpage--;
                DrawCurPage();
            }
        }
        public void NextSubPage(object sender, RoutedEventArgs e)
        {
            // Sheet moves stay within 0..m_numSubpageNum-1.
            if (m_curSubpage < m_numSubpageNum - 1)
            {
                m_curSubpage++;
                DrawCurPage();
            }
        }

        //查看
        public void OnBtnShowReal(object sender, RoutedEventArgs e)
        {
            SView.previewScale = 1.0f;
            SView.DoShowPage();
        }
        public void OnBtnShowWhole(object sender, RoutedEventArgs e)
        {
            SView.DoShowWhole();
        }
        public void OnBtnShowBkg(object sender, RoutedEventArgs e)
        {
            bShowBkg = !bShowBkg;
            DrawCurPage();
        }
        public void OnBtnChkGray(object sender, RoutedEventArgs e)
        {
            bCheckGray = !bCheckGray;
            DrawCurPage();
        }
        public void ZoomIn(object sender, RoutedEventArgs e)
        {
            // Zooms in 0.1 per click while below 5.0 and while the view allows it. The page is
            // reshown either way.
            if (SView.previewScale < 5.0f && SView.CanZoomIn()) SView.previewScale += 0.1f;
            SView.DoShowPage();
        }
        public void ZoomOut(object sender, RoutedEventArgs e)
        {
            if (SView.previewScale > 0.2f && SView.CanZoomOut()) SView.previewScale -= 0.1f;
            SView.DoShowPage();
        }

        //序列
        public void OnSerialPrev(object sender, RoutedEventArgs e)
        {
            // Resets the serial reserve, steps the committed serial back once, then re-initialises
            // the reserve before redrawing. OnSerialNext uses the same three-step bracket.
            m_KPTask.m_label.SerialSet.ReserveReset();
            m_KPTask.m_label.SerialSet.CommitSerialPrev();
            m_KPTask.m_label.SerialSet.ReserveInit();
            DrawCurPage();
        }
        public void OnSerialNext(object sender, RoutedEventArgs e)
        {
            m_KPTask.m_label.SerialSet.ReserveReset();
            m_KPTask.m_label.SerialSet.CommitSerialNext();
            m_KPTask.m_label.SerialSet.ReserveInit();
            DrawCurPage();
        }
        public void OnSerialConfig(object sender, RoutedEventArgs e)
        {
            // The modify dialog edits the label's SerialSet. Only on OK is the change committed
            // and the reserve re-initialised, and a cancel leaves the preview unchanged.
            WelviVia.dialog.DialogSerialModify modify = new WelviVia.dialog.DialogSerialModify(m_KPTask.m_label.SerialSet);
            if (modify.ShowDialog().Value)
            {
                m_KPTask.m_label.SerialSet.CommitSerial();
                m_KPTask.m_label.SerialSet.ReserveInit();
                DrawCurPage();
            }
        }
        #endregion
        #region BY CSHARP

        public void Close(object sender, MouseButtonEventArgs e)
        {
            RequestClose();
        }

        public void Window_Close()
        {
            // Frees the global memory when the window closes.
            WelviVia.gl.Global.GFreeMemory();
        }
        public void Window_Load()
        {
            // The view is available only once the window has loaded, so this cast has to happen
            // before anything else here.
            SView = base.View as PrintView;
            if (!WelviVia.gl.Global.gl_runAsDebug)
            {
                this.SView.MBtnPrintUI.Visibility = Visibility.Hidden;
            }
            //把LabelModel的内容传递给m_KPTask.
            LabelModel label = m_KPTask.m_label;
            PrinterInfo pinfoOri = label.printerInfo;
            // The task starts with the label's stored printer; ReloadPrinterList later falls back
            // to the system default if this is empty.
            m_KPTask.PrinterName = pinfoOri.PrinterName;
            //纸张打印方向
            MPrintDirection = UnitConvert.NormalDirection(pinfoOri.PrintDirect);
            MLeftMargin = pinfoOri.LeftMargin;
            MTopMargin = pinfoOri.TopMargin;
            MPrintDensity = m_KPTask.m_label.PrintDensity;
            MPrintQuality = m_KPTask.m_label.PrintQuality;
            MPrintSpeed = m_KPTask.m_label.PrintSpeed;
            MThreshold = m_KPTask.m_label.ThreshHold;
            // The label's DPI is turned into the index the DPI property holds, by way of its
            // string form.
            MPrinterDpi = UnitConvert.FromDpiToIdx(label.PageDpi.ToString());
            MPaperType = label.PaperType;

            MPrintNumCopy = m_KPTask.NumPageCopy;
            MPrintNumPage = m_KPTask.NumPageNum;
            MPrintMode = m_KPTask.printByPage ? 0 : 1;
            //条件
            if (m_KPTask.HasData)
            {
                // With data, both spinners allow 1..row count, and the range starts after the
                // label's current zero-based Dataidx. Example: 10 rows and Dataidx 3 give start 4,
                // end 10 and 7 records.
                int maxRecord = m_KPTask.m_label.dataSet.Rows.Count;
                SView.RecordStart.Minimum = 1;
                SView.RecordStart.Maximum = maxRecord;
                SView.RecordEnd.Minimum = 1;
                SView.RecordEnd.Maximum = maxRecord;
                int idxStart = m_KPTask.m_label.Dataidx + 1;
                m_KPTask.RecordRangeStart = idxStart;
                m_KPTask.RecordRangeNum = maxRecord - idxStart + 1;
                // These setters call DoChangeConfigAndDraw, but IsLoaded is still false, so they
                // only store values.
                MRecordStart = idxStart;
                MRecordEnd = maxRecord;
                MRecordNum = (maxRecord - idxStart + 1);
                SView.VPanelOnlyHasSerial.Visibility = Visibility.Hidden;
            }
            else if (m_KPTask.HasSerial)
            {
                // Serial-only labels hide the record panel and fix the range to the single record
                // 1.
                this.SView.VPanelHasRecord.Visibility = Visibility.Collapsed;
                MRecordStart = 1;
                MRecordNum = 1;
                //只有序列号
                SView.RecordStart.Maximum = 1;
                SView.RecordEnd.Maximum = 1;
            }
            else
            {
                // With neither data nor serial, the print-mode choice is hidden as well, since
                // there is nothing to print per record.
                this.SView.VPanelHasRecord.Visibility = Visibility.Collapsed;
                MRecordStart = 1;
                MRecordNum = 1;
                SView.RecordStart.Maximum = 1;
                SView.RecordEnd.Maximum = 1;
                SView.VPanelOnlyHasSerial.Visibility = Visibility.Hidden;
                SView.VPrintMode.Visibility = Visibility.Hidden;
            }
            if (!m_KPTask.HasSerial)
            {
                SView.VSerialConfig.Visibility = Visibility.Collapsed;
            }
            SView.PreviewScript.Visibility = Visibility.Collapsed;

            //其他
            SView.VChkBkg.IsChecked = bShowBkg;
            SView.VChkGray.IsChecked = bCheckGray;
            if (!WelviVia.gl.Global.gl_runAsDebug)
            {
                SView.VChkGray.Visibility = Visibility.Collapsed;
            }

            // The printer list is filled before IsLoaded is set, so selecting the combo item there
            // does not run the selection handlers' work. The first page list is then built with
            // everything in place.
            ReloadPrinterList();
            IsLoaded = true;
            // Counts the sheets of an oversized label, then builds the page list and draws.
            ReshowPreview(true);
        }

        //页面预览构建
        #region 控制

        //构建输出使用的页码列表
        void BuildPageListAndShowPageMsg()
        {
            if (!IsLoaded) return;

            //打印机和纸张信息
            String msg = "";
            // Only the lower bound is checked here; the index is assumed to lie within
            // PrinterList.
            if (idxPrinter >= 0)
            {
                msg += WelviVia.gl.LangUse.Get("P_Printer") + ":" + PrinterList[idxPrinter].PrinterName + Environment.NewLine;
            }
            msg += "DPI=" + UnitConvert.FromIdxToDpi(MPrinterDpi) + ","
                + WelviVia.gl.LangUse.Get("T_PrintDirect") + "=" + MPrintDirection + ","
                + WelviVia.gl.LangUse.Get("P_Offset") + "=" + MLeftMargin + "," + MTopMargin + ","
                + WelviVia.gl.LangUse.Get("T_PrintDensity") + "=" + MPrintDensity + ","
                + WelviVia.gl.LangUse.Get("T_PrintSpeed") + "=" + MPrintSpeed
            + Environment.NewLine;

            m_KPTask.printByPage = (MPrintMode == 0);
            m_KPTask.NumPageCopy = MPrintNumCopy;
            m_KPTask.NumPageNum = MPrintNumPage;

            // An end before the start is clamped to one record. For example, start 5 and end 3
            // give -1, which becomes 1.
            MRecordNum = MRecordEnd - MRecordStart + 1;
            if (MRecordNum < 1) MRecordNum = 1;
            switch (MPrintRangeMode)
            {
                case 0:/*全部*/
                    m_KPTask.SetRecordRange(MRecordStart, MRecordNum);
                    break;
                case 1:/*当前*/
                    m_KPTask.SetCurRecord(MRecordStart);
                    break;
                case 2:/*手选*/
                    m_KPTask.SetRecordScope(MPrintRange);
                    break;
            }
            m_KPTask.BuildPageList();
            // Keeps the current page within 1..RealPageNum after the list changes size.
            if (m_curPageNo >= m_KPTask.RealPageNum) m_curPageNo = m_KPTask.RealPageNum;
            else if (m_curPageNo < 1) m_curPageNo = 1;
            if (m_KPTask.m_label.HasDataSet())
            {
                msg += string.Format(WelviVia.gl.LangUse.Get("P_TOTALSELRECORD"), m_KPTask.RecordSelectNum, m_KPTask.RecordTotal) + ","
                    + WelviVia.gl.LangUse.Get("P_PrintRange") + ":"
                    + (MPrintRangeMode == 0 ? WelviVia.gl.LangUse.Get("P_PageAll") : MPrintRangeMode == 1 ? WelviVia.gl.LangUse.Get("P_PageCur") : WelviVia.gl.LangUse.Get("P_PageRange") + "=" + MPrintRange)
                + Environment.NewLine;
            }
            else if (m_KPTask.HasSerial)
            {
                msg += WelviVia.gl.LangUse.Get("P_NumPage") + m_KPTask.NumPageNum + Environment.NewLine;
            }
            msg += (MPrintMode == 0 ? WelviVia.gl.LangUse.Get("P_PrintByPage") : WelviVia.gl.LangUse.Get("P_PrintByCopy")) + ","
                + string.Format(WelviVia.gl.LangUse.Get("P_REALSUM"), m_KPTask.RealPageNum, m_KPTask.RealPageCopy, m_KPTask.RealPageTotal)
            + Environment.NewLine;

            msg += WelviVia.gl.LangUse.Get("P_PAGELISTAS") + ": ";
            // Lists at most the first five entries, then an ellipsis and the last one. For eight
            // pages, entries one to five are shown, then "..." and entry eight.
            for (int i = 0; i < 5 && i < m_KPTask.RealPageNum; ++i) msg += m_KPTask.RealPageList[i] + ",";
            if (m_KPTask.RealPageNum > 5)
            {
                msg += "..." + m_KPTask.RealPageList[m_KPTask.RealPageNum - 1];
            }
            MPrintMsg = msg;

            //告诉预览打印机的参数
            if (m_KPTask.m_label.PageDpi != FromIdxToDpi(MPrinterDpi))
            {
                m_KPTask.m_label.PageDpi = FromIdxToDpi(MPrinterDpi);
            }
            m_KPTask.m_label.printerInfo.LeftMargin = MLeftMargin;
            m_KPTask.m_label.printerInfo.TopMargin = MTopMargin;
            m_KPTask.m_label.printerInfo.PrintDirect = MPrintDirection;
            SView.MPagePos.Text = m_curPageNo + "/" + m_KPTask.RealPageTotal;
            DrawCurPage();
        }

        #endregion
        #region 配置和界面处理

        /// <summary>
        /// Printing needs a selected combo entry. It then applies the configured printer-type
        /// override, saves the settings and reconciles the DPI with the printer. Last, it rebuilds
        /// the page list and opens the progress window.
        /// </summary>
        private void GoPrint(bool userControl = false)
        {
            int idx = SView.CB_Printers.SelectedIndex;
            if (idx < 0)
            {
                BRAVATIXToast.ShowWithConfirm("请选定打印机");
                return;
            }
            m_KPTask.PrinterName = PrinterList[idx].PrinterName;
            //软改标签机型
            BRAVATIXChannelBase KCB = PrinterHelper.GetSppOrUsb(WelviVia.gl.Global.gl_runAsDebug, m_KPTask.PrinterName);
            if (KCB != null)
            {
                // The PRINT/PRINTERTYPE setting picks the type: 0 restores the channel's default
                // type, 1 to 3 force a specific type, and any other value leaves the type as it
                // is.
                switch (IMJini.GetInstance().GetInt("PRINT", "PRINTERTYPE", 0))
                {
                    default:
                        break;

                    case 0:
                        KCB.MUsePrinterType = KCB.MDefPrinterType;
                        break;
                    case 1:
                        KCB.MUsePrinterType = PrinterType.T20;
                        break;
                    case 2:
                        KCB.MUsePrinterType = PrinterType.T10;
                        break;
                    case 3:
                        KCB.MUsePrinterType = PrinterType.DPrinter;
                        break;
                }
            }

            //强制修改适配分辨率
            SaveSetting(m_KPTask.m_label);
            // When GetDPI returns a real value that differs from the label's DPI, the user must
            // confirm a change; declining returns without printing and keeps the dialog open.
            float dpi = PrinterInfo.GetDPI(m_KPTask.PrinterName);
            if (dpi != -1 && dpi != m_KPTask.m_label.PageDpi)
            {
                //这里要改变打印机分辨率，需要提醒用户
                var dlg = new WpfDialogChangeDPI(dpi, m_KPTask.m_label.PageDpi);
                bool? result = dlg.ShowDialog();
                if (!result.Value) return;
                m_KPTask.m_label.PageDpi = dlg.MResultDPI;
                // When the user chooses to keep the new DPI, the original label receives it as
                // well and NeedSaveLabel is set.
                if (dlg.bSave)
                {
                    SaveSetting(m_OriginalLabel);
                    m_OriginalLabel.PageDpi = dlg.MResultDPI;
                    NeedSaveLabel = true;
                }
            }

            // The page list is rebuilt after UseLabelParam so that the task handed to the progress
            // window matches the final settings.
            m_KPTask.UseLabelParam();
            BuildPageListAndShowPageMsg();
            var wpfDialog = new WelviVia.dialog.MngPrint.WpfPrintProgress();
            wpfDialog.M_CallFrm = m_callFrm;
            wpfDialog.M_KMP = m_KPTask;
            wpfDialog.M_Printer = PrinterList[idx];
            wpfDialog.M_paperDirection = MPrintDirection;
            wpfDialog.M_userControl = userControl;
            wpfDialog.Owner = Application.Current.MainWindow;
            m_callFrm?.Refresh();
            // This screen is closed before the modal progress window, owned by the main window, is
            // shown.
            RequestClose();
            wpfDialog.ShowDialog();
        }
        #endregion

        #region 预览

        /// <summary>
        /// On the first pass it rebuilds the bitmap and, for an oversized label, counts the sheets
        /// needed. For a label rotated by direction 1 or 3, width and height are swapped first.
        /// Each usable paper side is the paper size minus its margins, with at least 10.
        /// </summary>
        private void ReshowPreview(bool bFirst = false)
        {
            if (bFirst)
            {
                //超大图处理
                m_KPTask.m_label.RebuildBitmap();
                if (m_KPTask.IsLargerLabel())
                {
                    Clog.V("超大标签");
                    LabelModel label = m_KPTask.m_label;
                    float w = label.Width, h = label.Height;
                    int dir = UnitConvert.NormalDirection(label.paperInfo.LabelDirection);
                    if (dir == 1 || dir == 3) { (h, w) = (w, h); }

                    int wid = (int)label.paperInfo.PaperWidth, hei = (int)label.paperInfo.PaperHeight;
                    float wid_eff = wid - (label.paperInfo.MarginLeft + label.paperInfo.MarginRight);
                    float hei_eff = hei - (label.paperInfo.MarginTop + label.paperInfo.MarginBottom);
                    if (wid_eff <= 10) wid_eff = 10;
                    if (hei_eff <= 10) hei_eff = 10;

                    //纸张剩余有效打印范围比纸张小，再除以纸张打印范围，看有几行几列
                    int subLineEx = (int)Math.Ceiling(w / wid_eff);
                    // Example: a label 250 wide and 100 high on paper 110 by 200 with margins of 5
                    // gives a usable area of 100 by 190. That is ceil(2.5)=3 columns by
                    // ceil(0.53)=1 row, so 3 sheets.
                    int subRowEx = (int)Math.Ceiling(h / hei_eff);
                    //需要显示几行几列
                    m_numSubpageNum = subLineEx * subRowEx;
                    m_curSubpage = 0;
                }
                else
                {
                    m_curPageNo = 1;
                    m_numSubpageNum = 1;
                }
            }
            BuildPageListAndShowPageMsg();
        }
        /// <summary>
        /// Set true in GoPrint when a confirmed DPI change is also kept on the original label.
        /// </summary>
        internal bool NeedSaveLabel;

        /// <summary>
        /// Sets the global print DPI first, so that unit conversions during the preview build use
        /// the label's resolution. With more than one sheet it uses the large-label builder, which
        /// takes no gray-check flag.
        /// </summary>
        private void DrawCurPage()
        {
            UnitConvert.SetCurPrintDPI(m_KPTask.m_label.PageDpi);
            if (m_numSubpageNum > 1)
            {
                PreviewPage.BuildPreviewPage_Large(SView.MHandle, m_KPTask, m_curPageNo, m_curSubpage, bShowBkg);
            }
            else
            {
                PreviewPage.BuildPreviewPage(SView.MHandle, m_KPTask, m_curPageNo, bShowBkg, bCheckGray);
            }
            SView.MPagePos.Text = m_curPageNo + "/" + (m_KPTask.RealPageNum);
        }
        #endregion
        #region 打印机选择界面处理

        //打印机选择界面处理
        public void ReloadPrinterList()
        {
            //打印机自动扫描
            PrinterList.Clear();
            bool bDebug = WelviVia.gl.Global.gl_runAsDebug;
            foreach (BeanPrinter printerItem in PrinterHelper.GetPrinterList(bDebug))
            {
                PrinterList.Add(printerItem);
            }
            PrintDocument pd = new PrintDocument();
            // A new PrintDocument's settings carry the system default printer's name.
            string systemDefaultPrinter = pd.PrinterSettings.PrinterName;
            if (string.IsNullOrEmpty(m_KPTask.PrinterName))
            {
                m_KPTask.PrinterName = systemDefaultPrinter;
            }
            idxPrinter = -1;
            for (int i = 0; i < PrinterList.Count; i++)
            {
                if (PrinterList[i].PrinterName.Equals(m_KPTask.PrinterName))
                {
                    idxPrinter = i;
                    break;
                }
                if (PrinterList[i].PrinterName.Equals(systemDefaultPrinter))
                {
                    idxPrinter = i;
                }
            }
            if (idxPrinter >= 0)
            {
                SView.CB_Printers.SelectedIndex = idxPrinter;

                BeanPrinter printer = PrinterList[idxPrinter];
                SView.VPrintParam.IsEnabled = printer.ChannelType != PrintChannelType.CHANNEL_SPPTEST;
            }
        }
        /// <summary>
        /// Opens the system printer settings only for a real system printer. Test channels and
        /// printers found in the online USB or SPP lists return without doing anything.
        /// </summary>
        public void OnBtnPrinterConfig(object sender, RoutedEventArgs e)
        {
            BeanPrinter select = (BeanPrinter)SView.CB_Printers.SelectedItem;
            if (select == null) return;

            if (select.ChannelType == PrintChannelType.CHANNEL_USBTEST || select.ChannelType == PrintChannelType.CHANNEL_SPPTEST) return;
            string name = select.PrinterName;
            if (string.IsNullOrEmpty(name))
            {
                System.Windows.MessageBox.Show("未选择打印机！", "未选择打印机", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            if (BRAVATIXChannelUsb.Get(name) != null) return;
            foreach (KeyValuePair<string, BRAVATIXChannelSpp> pair in BRAVATIXChannelSpp.BluePrinterList)
            {
                if (name.Equals(pair.Value.PrinterName)) return;
            }
            try
            {
                Process process = new Process();
                //设置要启动的文件名，可以为可执行文件也可以是txt等类型文件       
                process.StartInfo.FileName = "RUNDLL32.EXE";
                // The printer name is quoted so that names containing spaces reach PrintUIEntry as
                // one argument.
                process.StartInfo.Arguments = "PRINTUI.DLL,PrintUIEntry /e /n \"" + name + "\"";
                process.StartInfo.UseShellExecute = false;
                //可执行dos命令行，创建进程过程中，不能给进程的StandardInput重定向。
                process.StartInfo.RedirectStandardInput = true;
                process.StartInfo.RedirectStandardError = true;
                //不创建新窗口，但是当程序利用shell执行线程时，此属性无意义（false则无预览窗口）
                process.StartInfo.CreateNoWindow = true;
                // Any failure to start the process is caught and ignored, and no message is shown.
                process.Start();//启动进程
            }
            catch
            {
            }

        }
        #endregion
        #endregion
    }
}
