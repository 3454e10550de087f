/*
 * Page producer of a print job, one for the whole program. StartPreparePage starts a thread that
 * turns the task's page list into BeanPages (each sheet composed of Rows x Cols labels evaluated
 * with their record and serial number, rotated to the print direction) and holds them in order.
 * The flows take pages with TakePage; pages already taken stay held for a while, so that after a
 * pause the job can restart from an earlier page (SetCurPageNo). The producer keeps at most a few
 * pages ahead of the flow.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Threading;
using PelriRio.Bean;
using PelriRio.core;
using PelriRio.Utils;

namespace PelriRio.Print
{
    public class ThreadPreparePrintPages
    {
        private const int MAX_AHEAD = 5;   //未取走的页最多这么多
        private const int MAX_KEEP = 20;   //已取走的页保留这么多，可用于从某页重打

        private static readonly ThreadPreparePrintPages instance = new ThreadPreparePrintPages();

        private readonly List<BeanPage> m_pages = new List<BeanPage>();
        private int m_takeIdx;          //下一个要取的页在m_pages中的位置
        private int m_buildIdx;         //下一个要生成的页在RealPageList中的位置
        private BRAVATIXPrintTask m_task;
        private Action m_onPageBuilt;
        private Thread m_thread;
        private volatile bool m_stop;

        public static ThreadPreparePrintPages GetInstance()
        {
            return instance;
        }

        public void StartPreparePage(BRAVATIXPrintWindow window, BRAVATIXPrintTask task)
        {
            StartPrepare(task, window == null ? null : (Action)window.IncBuildPageNo);
        }

        /// <summary>
        /// 开始生成页面，每生成一页调用一次onPageBuilt
        /// </summary>
        public void StartPrepare(BRAVATIXPrintTask task, Action onPageBuilt)
        {
            StopPreparePrint();
            Reset();
            m_task = task;
            m_onPageBuilt = onPageBuilt;
            m_stop = false;
            m_thread = new Thread(DoPrepare) { IsBackground = true };
            m_thread.Start();
        }

        private void DoPrepare()
        {
            try
            {
                while (!m_stop && m_buildIdx < m_task.RealPageList.Count)
                {
                    lock (m_pages)
                    {
                        if (m_pages.Count - m_takeIdx >= MAX_AHEAD)
                        {
                            Monitor.Wait(m_pages, 200);
                            continue;
                        }
                    }
                    int pageNo = m_task.RealPageList[m_buildIdx];
                    BeanPage page = m_task.MSrcMode == PageSourceMode.SrcComplete ? m_task.MSrcPages[pageNo - 1] : BuildPage(m_task, pageNo);
                    page.pageNo = m_buildIdx + 1;
                    lock (m_pages)
                    {
                        m_pages.Add(page);
                        m_buildIdx++;
                    }
                    m_onPageBuilt?.Invoke();
                }
            }
            catch (Exception ex)
            {
                Clog.W("PreparePage:" + ex.Message);
            }
        }

        /// <summary>
        /// 组合一张纸：行列排放的标签，每个标签按记录和流水号计算后生成
        /// </summary>
        private static BeanPage BuildPage(BRAVATIXPrintTask kmp, int pageNo)
        {
            LabelModel label = kmp.m_label;
            UnitConvert.SetCurPrintDPI(label.PageDpi);
            PaperInfo paper = label.paperInfo;
            int pageWidth = Math.Max(40, UnitConvert.MM2PrintPX(paper.PaperWidth));
            int pageHeight = Math.Max(40, UnitConvert.MM2PrintPX(paper.PaperHeight));
            int lD = UnitConvert.NormalDirection(paper.LabelDirection);
            float labelWidth = (lD == 1 || lD == 3) ? label.Height : label.TWidth;
            float labelHeight = (lD == 1 || lD == 3) ? label.TWidth : label.Height;

            BeanPage page = new BeanPage { m_bmp = new Bitmap(pageWidth, pageHeight) };
            using (Graphics g = Graphics.FromImage(page.m_bmp))
            {
                g.Clear(Color.White);
                int from = kmp.GetRecordStart(pageNo, out int to);
                //只有一份数据，或按页打印多份时，一页上的标签都是同一条记录
                bool single = kmp.RecordSelectNum <= 1 || (kmp.printByPage && kmp.NumPageCopy > 1);
                if (single)
                {
                    page.RecordIdx = EvalLabel(kmp, from);
                }
                for (int row = 0; row < paper.Rows; row++)
                {
                    for (int col = 0; col < paper.Cols; col++)
                    {
                        int pIdx = row * paper.Cols + col;
                        if (single)
                        {
                            if (to + pIdx >= kmp.NumPageCopy) break;
                        }
                        else
                        {
                            pIdx += from;
                            if (pIdx > kmp.RecordSelectNum) break;
                            int r = EvalLabel(kmp, pIdx);
                            if (page.RecordIdx == 0) page.RecordIdx = r;
                        }
                        BeanPage labelPage = label.BuildPage(false, BuildMode.PRINT, 0, 0, 0, 0);
                        if (lD == 1) labelPage.m_bmp.RotateFlip(RotateFlipType.Rotate90FlipNone);
                        else if (lD == 2) labelPage.m_bmp.RotateFlip(RotateFlipType.Rotate180FlipNone);
                        else if (lD == 3) labelPage.m_bmp.RotateFlip(RotateFlipType.Rotate270FlipNone);
                        float px = UnitConvert.MM2PrintPX(paper.MarginLeft + col * (labelWidth + paper.ColSpace));
                        float py = UnitConvert.MM2PrintPX(paper.MarginTop + row * (labelHeight + paper.RowSpace));
                        g.DrawImage(labelPage.m_bmp, new RectangleF(px, py, UnitConvert.MM2PrintPX(labelWidth), UnitConvert.MM2PrintPX(labelHeight)));
                        page.m_cmds.AddRange(labelPage.m_cmds);
                        page.useCPCL = page.useCPCL || label.CpclMode == 1;
                    }
                }
            }
            page.m_bmp = BRAVATIXBitmap.BmpRotate(page.m_bmp, label.printerInfo.PrintDirect);
            return page;
        }

        //第idx个标签(从1起)：流水号步进到该位置，取对应记录计算标签，返回记录号
        private static int EvalLabel(BRAVATIXPrintTask kmp, int idx)
        {
            LabelModel label = kmp.m_label;
            int recordIdx = kmp.GetRecordIdx(idx);
            label.SerialSet?.PreviewGo(idx - 1);
            DataRow dr = label.GetDataRow(recordIdx - 1);
            label.Eval_print(dr, idx);
            kmp.OnAfterEvalLabel?.Invoke(dr, label.SerialSet);
            return recordIdx;
        }

        public int GetTotalPageNum()
        {
            return m_task == null ? 0 : m_task.RealPageList.Count;
        }

        public bool HasPage()
        {
            lock (m_pages)
            {
                return m_takeIdx < m_pages.Count;
            }
        }

        public BeanPage TakePage()
        {
            lock (m_pages)
            {
                if (m_takeIdx >= m_pages.Count)
                {
                    return null;
                }
                BeanPage page = m_pages[m_takeIdx++];
                //已取走的页过多时丢弃最早的
                while (m_takeIdx > MAX_KEEP)
                {
                    m_pages.RemoveAt(0);
                    m_takeIdx--;
                }
                Monitor.PulseAll(m_pages);
                return page;
            }
        }

        public bool IsRunning()
        {
            return m_thread != null && m_thread.IsAlive;
        }

        public void StopPreparePrint()
        {
            m_stop = true;
            if (m_thread != null && m_thread.IsAlive && m_thread != Thread.CurrentThread)
            {
                m_thread.Join();
            }
        }

        public void Reset()
        {
            lock (m_pages)
            {
                m_pages.Clear();
                m_takeIdx = 0;
                m_buildIdx = 0;
            }
            m_task = null;
            m_onPageBuilt = null;
        }

        /// <summary>
        /// 仍保留的第一页的页号
        /// </summary>
        public int GetHomePageNo()
        {
            lock (m_pages)
            {
                return m_pages.Count > 0 ? m_pages[0].pageNo : 1;
            }
        }

        /// <summary>
        /// 第一页之后仍保留的页数
        /// </summary>
        public int GetPageQueueSize()
        {
            lock (m_pages)
            {
                return Math.Max(0, m_pages.Count - 1);
            }
        }

        /// <summary>
        /// 从第pageNo页重新开始取页
        /// </summary>
        public void SetCurPageNo(int pageNo)
        {
            lock (m_pages)
            {
                int idx = m_pages.FindIndex(p => p.pageNo == pageNo);
                if (idx >= 0)
                {
                    m_takeIdx = idx;
                }
            }
        }
    }
}
