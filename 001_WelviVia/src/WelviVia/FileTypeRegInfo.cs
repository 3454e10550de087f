/*
 * Plain holder for one file-type association: extension, description, icon path and the program
 * that opens it.
 */
namespace WelviVia
{
    public class FileTypeRegInfo
    {
        //文件拓展名
        public string ExtendName;
        //文件描述
        public string Description;
        //文件格式图标路径
       public string IconPath;
        //关联程序路径
       public string ExePath;
        public FileTypeRegInfo() { }
        public FileTypeRegInfo(string extendName) { ExtendName = extendName; }
    }
}
