using Newtonsoft.Json;

namespace PelriRio.core
{
    /// <summary>
    /// 数据类型
    /// </summary>
    public enum DATATYPE
    {
        /// <summary>
        /// 常量
        /// </summary>
        CONSTANT,
        /// <summary>
        /// 流水号
        /// </summary>
        SERIAL,
        /// <summary>
        /// 数据源
        /// </summary>
        DATASOURCE,
        /// <summary>
        /// 日期时间
        /// </summary>
        DATETIME,
        /// <summary>
        /// 用户信息
        /// </summary>
        USERINFO,
        /// <summary>
        /// 设备信息
        /// </summary>
        DEVICEINFO,
        /// <summary>
        /// 云参数
        /// </summary>
        CLOUD,
        /// <summary>
        /// 输入值
        /// </summary>
        INPUT,
    }
}
