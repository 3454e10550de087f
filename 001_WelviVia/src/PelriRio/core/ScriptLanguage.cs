/*
 * Declares parameterless error and timeout callback delegates, and an enum with three script
 * languages: JScript, VBscript and Javascript.
 */
namespace PelriRio.core
{
    /// <summary>
    /// 错误事件
    /// </summary>
    public delegate void RunErrorHandler();

    /// <summary>
    /// 超时事件
    /// </summary>
    public delegate void RunTimeoutHandler();

    /// <summary>
    /// 脚本语言
    /// </summary>
    public enum ScriptLanguage
    {
        JScript,

        VBscript,

        Javascript,
    }
}
