using PelriRio.core;
using System.Net.NetworkInformation;
using PelriRio.Bean;
using PelriRio.Utils;

namespace PelriRio.Print
{
    /// <summary>
    /// 打印工作状态
    /// </summary>
    public enum PrintWorkStatus
    {
        W_INIT,//初始
        W_READY,//就绪(打开通道)
        W_PRINT,//打印中
        W_TROUBLE,//打印机故障
        W_PAUSE,//打印暂停
        W_FINISHSEND,//打印数据发送完成
        W_FINISH,//完成(是否关闭通道)
    }

    /// <summary>
    /// 打印流程通知
    /// </summary>
    public enum PrintFlowctrl
    {
        CANCEL,
        STOP,
        PAUSE,
        READY,
    }
    /// <summary>
    /// 打印进度结果
    /// </summary>
    public enum PrintProgress
    {
        SUCCESS,
        FAILED,
        STOP,
    }
}
