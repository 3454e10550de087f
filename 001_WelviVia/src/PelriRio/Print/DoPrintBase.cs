/*
 * Base for one print run. The constructor stores the progress window, the task, the direction and
 * the test flag, then calls the virtual StartChannel. DoPrint, CancelPrint and ResumePrint are
 * empty hooks for subclasses. Terminate only sets bTerminated for running print code to check.
 */
using System.Drawing.Printing;
using System.Windows.Forms;
using PelriRio.Bean;
using PelriRio.core;
using PelriRio.Print.Drv;
using PelriRio.Utils;
using static PelriRio.Print.BRAVATIXChannelBase;

namespace PelriRio.Print
{
    /// <summary>
    /// 打印传给通道的总体处理
    /// </summary>
    public class DoPrintBase
    {
        // 打印进度界面
        protected BRAVATIXPrintWindow m_frmProgress;
        // 批量标记任务
        protected BRAVATIXPrintTask m_KMP;
        // 打印方向
        protected int m_printDirect;
        // 是否测试打印
        protected bool m_bOnTest;

        public BRAVATIXChannelBase m_Channel;

        /// <summary>
        /// Set only by Terminate; nothing in this class clears it.
        /// </summary>
        public bool bTerminated;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="parent">打印对话框句柄</param>
        /// <param name="KMP">打印数据信息</param>
        public DoPrintBase(BRAVATIXPrintWindow parent, BRAVATIXPrintTask KMP, int printDirect, bool bOnTest)
        {
            m_frmProgress = parent;
            m_KMP = KMP;
            m_printDirect = printDirect;
            m_bOnTest = bOnTest;
            // Runs last, so an override can read the four fields above. It still runs before a
            // subclass constructor's own body.
            StartChannel();
        }

        /// <summary>
        /// 创建打印通道
        /// </summary>
        protected virtual void StartChannel()
        {
           
        }

        public virtual void DoPrint()
        {
           
        }

        /// <summary>
        /// 取消当前打印--在硬件通道层处理
        /// </summary>
        public virtual void CancelPrint()
        {
            
        }

        public virtual void ResumePrint()
        {
           
        }

        public void Terminate()
        {
            this.bTerminated = true;
        }
    }
}
