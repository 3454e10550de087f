using PelriRio.core;

namespace PelriRio.Print
{
    /// <summary>
    /// 打印方式
    /// </summary>
    public enum PRINTMODE
    {
        PRINT_PARALLEL,//并行
        PRINT_SEQUENCE,//顺序
    }

    /// <summary>
    /// 页面图像数据来源
    /// </summary>
    public enum PageSourceMode
    {
        SrcBuilding,
        SrcComplete,
        SrcDataModel,
    }
}
