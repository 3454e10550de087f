/*
 * Three sync kinds; SYNC_RECORD is zero, the default.
 */
namespace WelviVia.syncdata
{
    public enum SYNC_TYPE
    {
        SYNC_RECORD,//记录型
        SYNC_FILE,//文件类型
        SYNC_OTHER
    }
}
