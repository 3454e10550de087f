using System.Windows;

namespace WelviVia.cloud
{
    public enum BeanFileType
    {
        None,
        /// <summary>
        /// 从云模板下载的PNG文件
        /// </summary>
        CLOUD_MODEL_PNG,
        /// <summary>
        /// 从云模板下载的XLSD结构描述文件
        /// </summary>
        CLOUD_MODEL_XLSD,
        /// <summary>
        /// 本地模板的PNG文件
        /// </summary>
        LOCAL_MODEL_PNG,
        /// <summary>
        /// 本地模板的XLSD文件
        /// </summary>
        LOCAL_MODEL_XLSD,
        /// <summary>
        /// 私保模板XLED结构描述文件
        /// </summary>
        PRIVATE_LABEL,
        /// <summary>
        /// 文件夹中的模板文件
        /// </summary>
        LOCAL_FILE,
        /// <summary>
        /// 丛非文件中打开的临时文件
        /// </summary>
        EDIT_HISTORY,
        /// <summary>
        /// 工程部中的文件
        /// </summary>
        LOCAL_PROJECT,
        /// <summary>
        /// XML内存数据
        /// </summary>
        MEMORY_XML,
        /// <summary>
        /// 云打印机数据
        /// </summary>
        CLOUD_PRINT,
        /// <summary>
        /// 模板选择中的目录项与模板项
        /// </summary>
        T_FOLDER,
        T_MODEL,
    }
   
}
