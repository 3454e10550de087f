using PelriRio.Print.Channel;

namespace PelriRio.Print.Flow
{
    /// <summary>
    /// 打印流程基类：持有打印进度窗、打印任务和通道，USB/SPP/驱动流程由此派生
    /// </summary>
    public abstract class BRAVATIXPrintFlow
    {
        // 打印进度界面. Held as object: channels and devices refer to flows, and the flow's own
        // layout then needs no WPF window type where WPF can't load (the device logic under Mono).
        private object m_window;
        public BRAVATIXPrintWindow m_printWindow { get => (BRAVATIXPrintWindow)m_window; set => m_window = value; }
        // 打印任务
        public BRAVATIXPrintTask m_bravatixTask;
        // 打印方向
        protected int m_printDirect;
        // 是否测试打印
        protected bool m_bOnTest;

        public BRAVATIXChannelBase m_Channel;

        protected bool _bTerminated;

        public BRAVATIXPrintFlow(BRAVATIXPrintWindow printwindow, BRAVATIXPrintTask printTask, int printDirect, bool bTest = false)
        {
            m_printWindow = printwindow;
            m_bravatixTask = printTask;
            m_printDirect = printDirect;
            m_bOnTest = bTest;
        }

        /// <summary>
        /// 创建打印通道
        /// </summary>
        protected virtual void StartChannel()
        {
        }

        public virtual void StartPrint()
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

        /// <summary>
        /// 结束流程：打印循环在下一次检查时退出
        /// </summary>
        public void StopPrint()
        {
            _bTerminated = true;
        }

        public bool Terminated()
        {
            return _bTerminated;
        }
    }
}
