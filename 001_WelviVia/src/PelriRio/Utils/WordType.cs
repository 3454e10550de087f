/*
 * Five word categories, with implicit values starting at zero with HZ.
 */
namespace PelriRio.Utils
{
    //词语类型
    public enum WordType
    {
        HZ,
        ALPDIG,
        SYMBOL,
        SPACE,
        NEWLINE,
    }
}
