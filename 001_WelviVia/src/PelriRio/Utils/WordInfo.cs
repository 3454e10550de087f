namespace PelriRio.Utils
{
    //排版用的词：一个汉字、符号、空格、换行，或一串字母数字
    public class WordInfo
    {
        public string wstr;
        public WordType type;
    }
}
