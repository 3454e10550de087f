/*
 * Parses a textual job statement of the form name:args into an operation type and an argument
 * string, and renders it back with ToString. The name is resolved first against each
 * JobStatementType's JobOpName text (or member name when it has none), then by case-insensitive
 * enum name through JobHelper. When no arguments are given, several statement types receive
 * built-in sample argument strings. EnumExtensions supplies the attribute lookups that the
 * description match uses.
 */
using PelriRio.core;

namespace WelviVia.Job
{
    public class JobStatement
    {
        public JobStatementType OpType { get; set; }
        public string OpName { get; set; }
        public string Args { get; set; }

        public JobStatement(string str)
        {
            // Splits at the first colon only, so DrawText:a,b:c gives OpName DrawText and Args
            // a,b:c; nothing after the colon gives an empty Args, not null.
            if (str != null && str.Contains(":"))
            {
                int seperator = str.IndexOf(':');
                OpName = str.Substring(0, seperator);
                Args = str.Substring(seperator + 1);
            }
            else
            {
                // With no colon Args stays null, which is what lets the default switch below run.
                OpName = str;
            }

            // Matches the operation name first, then the enum name case-insensitively. An unknown
            // or null name gives None.
            OpType = OpName == null ? JobStatementType.None : JobHelper.GetEnumFromDescription(OpName);
            if (OpType == JobStatementType.None)
            {
                OpType = JobHelper.FromName(OpName);
            }
            // Defaults apply only when the text had no colon; unlisted types, and listed cases
            // without an assignment, keep Args null.
            if (Args == null)
            {
                switch (OpType)
                {
                    case JobStatementType.JobStart: Args = ""; break;
                    case JobStatementType.JobPrintStart: break;
                    case JobStatementType.JobFinish: Args = ""; break;
                    case JobStatementType.JobPrintStop: break;
                    case JobStatementType.PageStart: Args = "60,40,0,0,0,300"; break;
                    case JobStatementType.PageFinish: break;
                    //画条形码 DrawBarcode 一维条形码 模式0， 数据、条码类型、 X, Y, W, H, [BarCodeType, hasClear]
                    case JobStatementType.DrawBarcode1D:
                        Args = "'1234567,jjjjj890', 0, 0, 40, 20, 0, 0"; break;
                    //画二维条码 DrawBarcode 二维码 模式0 数据、条码类型、 X, Y, W ，  [['H' 若未提供 则与W等比例] ，BarCodeType]
                    case JobStatementType.DrawBarcode2D:
                        Args = "'1234567890', 10, 10, 40, 0"; break;
                    case JobStatementType.DrawImage: Args = "'kkkkk','IMG-...',0,0,10,10"; break;
                    case JobStatementType.DrawTable: break;
                    case JobStatementType.DrawText: Args = "name,data,0,0,10,10"; break;
                    case JobStatementType.DrawLine: Args = ""; break;
                    case JobStatementType.DrawShape: Args = ""; break;
                    case JobStatementType.SetTextFormat: Args = ""; break;
                    case JobStatementType.SetLineFormat: Args = ""; break;
                    case JobStatementType.SetShapeFormat: Args = ""; break;
                    case JobStatementType.SetImageFormat: Args = ""; break;
                }
            }
        }

        public override string ToString()
        {
            // Null and empty Args both render as OpName:, so reparsing the output of a
            // JobPrintStart statement gives an empty Args instead of null, and a PageStart parsed
            // without a colon renders as PageStart:60,40,0,0,0,300.
            if (Args == null)
            {
                return OpName + ":";
            }

            return OpName + ":" + Args;
        }
    }

    public class JobHelper
    {
        public static JobStatementType FromName(string str)
        {
            // TryParse ignores case here, so jobstart maps to JobStart; it also accepts numeric
            // text and returns that number as the enum value.
            if (System.Enum.TryParse(str, true, out JobStatementType outOp))
            {
                return outOp;
            }

            return JobStatementType.None;
        }

        public static JobStatementType GetEnumFromDescription(string description)
        {
            // Walks the enum values in declaration order and returns the first whose description
            // equals the text exactly, case included; description must not be null.
            foreach (var op in System.Enum.GetValues(typeof(JobStatementType)))
            {
                if (description.Equals(((JobStatementType)op).GetDescription()))
                {
                        return (JobStatementType)op;
                }
            }
            return JobStatementType.None;
        }
    }

    static class EnumExtensions
    {
        public static string GetName(this JobStatementType val)
        {
            return val.ToString();
        }
        public static string GetDescription(this JobStatementType val)
        {
            // Reads the JobOpName attribute from the enum field named by the value and falls back
            // to the member name, so undecorated members match by their own name.
            var attribute = System.Attribute.GetCustomAttribute(val.GetType().GetField(val.ToString()),
                typeof(JobOpName)) as JobOpName;

            if (attribute != null)
            {
                return attribute.Data;
            }
            else
            {
                return val.ToString();
            }
        }

        public static string GetDataTest(this JobStatementType val)
        {
            // Same lookup as GetDescription, but it reads the standard DescriptionAttribute
            // instead of JobOpName.
            var attribute = System.Attribute.GetCustomAttribute(val.GetType().GetField(val.ToString()),
                typeof(System.ComponentModel.DescriptionAttribute)) as System.ComponentModel.DescriptionAttribute;

            if (attribute != null)
            {
                return attribute.Description;
            }
            else
            {
                return val.ToString();
            }
        }

    }

    public class JobOpName : System.Attribute
    {
        public JobOpName(string op)
        {
            Data = op;
        }

        public string Data { get; set; }
    }

}
