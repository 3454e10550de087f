/*
 * Four build modes; PRINT is zero and is the default.
 */
namespace PelriRio.core
{
    //描述构建方式
    public enum BuildMode
    {
        PRINT,
        PREVIEW,
        EFFECT,
        SEPERATOR
    }

}
