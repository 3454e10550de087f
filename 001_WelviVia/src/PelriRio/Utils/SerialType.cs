using System;

namespace PelriRio.Utils
{
    //序列号类型
    public enum SerialType
    {
        Decimal,//整数
        Alphabet,//字母表
        Binary,//二进制
        Octal,//八进制
        Hexadecimal,//十六进制
        RomanNumerals,//罗马数字
        ChineseDigit,//中文数位
    }
}
