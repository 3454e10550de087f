/*
 * Parses print-job statements of the form "Name:args" and calls the matching PrimitiveJob method
 * by reflection. PrimitiveStatement splits the text at the first colon and maps the name to
 * JobStatementType, filling default arguments for some types when none are given. BuildMethodList
 * scans PrimitiveJob for methods marked with JobMethod and records their operation name, alias and
 * parameters. CallStatement finds a method by name or alias, converts each argument string to the
 * parameter's type and invokes it, returning the result's text or "OK".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using PelriRio.core;
using static PelriRio.Primitive.PrimitivePrototypes;

namespace PelriRio.Primitive
{
    /// <summary>
    /// Wraps base64 text so CallStatement can tell an image argument from a plain string by its
    /// type name.
    /// </summary>
    public class ImageString
    {
        public string base64;

        public ImageString(string arg)
        {
            base64 = arg;
        }
    }



    public class PrimitiveStatement
    {


        public JobStatementType OpType { set; get; }
        public string OpName { set; get; }
        public string Args { set; get; }


        /// <summary>
        /// Splits at the first colon only, so "DrawText:a:b" gives OpName "DrawText" and Args
        /// "a:b". With no colon the whole text is the name and Args stays null.
        /// </summary>
        public PrimitiveStatement(String strStatement)
        {
            if (strStatement != null && strStatement.Contains(":"))
            {
                var idx = strStatement.IndexOf(':');
                this.OpName = strStatement.Substring(0, idx);
                this.Args = strStatement.Substring(idx + 1);
            }
            else
            {
                this.OpName = strStatement;
            }

            this.OpType = JobHelper.FromName(OpName);

            // Defaults apply only when there was no colon. "PageStart:" gives Args "" and skips
            // them, and the cases that only break leave Args null.
            if (Args == null)
            {
                switch (OpType)
                {
                    case JobStatementType.JobStart: Args = ""; break;
                    case JobStatementType.JobFinish: Args = ""; break;
                    case JobStatementType.JobPrintStart: break;
                    case JobStatementType.JobPrintStop: break;

                    case JobStatementType.PageStart: Args = "60,40,0,0,0,300"; break;
                    case JobStatementType.PageFinish: break;

                    case JobStatementType.DrawBarcode1D: Args = "'1234567,jjjjj890', 0, 0, 40, 20, 0, 0"; break;
                    case JobStatementType.DrawBarcode2D: Args = "'1234567890', 10, 10, 40, 0"; break;
                    case JobStatementType.DrawImage: Args = "'kkkkk','IMG-...',0,0,10,10"; break;
                    case JobStatementType.DrawText: Args = "name,data,0,0,10,10"; break;
                    case JobStatementType.DrawLine: Args = ""; break;
                    case JobStatementType.DrawShape: Args = ""; break;
                    case JobStatementType.DrawTable: break;

                    case JobStatementType.SetTextFormat: Args = ""; break;
                    case JobStatementType.SetLineFormat: Args = ""; break;
                    case JobStatementType.SetShapeFormat: Args = ""; break;
                    case JobStatementType.SetImageFormat: Args = ""; break;

                }

            }

        }

        //将对象转化为字符串
        public override string ToString()
        {
            if (Args == null)
            {
                // Null Args is written as "Op:", so parsing that text again yields Args "" rather
                // than null.
                return OpName + ":";
            }
            else
            {
                return OpName + ":" + Args;
            }
        }
    }


    public class JobHelper
    {

        //通过枚举的名字得到枚举类型：比如JobPrintStop->JobStatementType.JobPrintStop
        public static JobStatementType FromName(String str)
        {
            JobStatementType typ;
            // Name matching ignores case. Enum.TryParse also accepts a numeric string and returns
            // that value even if no member has it.
            if (Enum.TryParse<JobStatementType>(str, true, out typ))
            {
                return (typ);
            }
            else
            {
                return JobStatementType.None;
            }

        }



        /**
         * 根据description找到原语
         */
        public static JobStatementType GetEnumFromDescription(string description)
        {
            var enums = Enum.GetValues(typeof(JobStatementType));

            foreach (JobStatementType item in enums)
            {
                if (description.Equals(item.GetDescription()))
                {
                    return item;
                }
            }


            return JobStatementType.None;
        }
    }






    internal static class EnumExtensions
    {

        public static string GetName(this JobStatementType val)
        {
            return val.ToString();
        }

        /// <summary>
        /// Reads the JobOpName attribute, not DescriptionAttribute; GetDataTest reads
        /// DescriptionAttribute.
        /// </summary>
        public static string GetDescription(this JobStatementType val)
        {
            var attribute = Attribute.GetCustomAttribute(val.GetType().GetField(val.ToString()), typeof(JobOpName))
                as JobOpName;
            return attribute == null ? val.ToString() : attribute.Data;
        }

        public static string GetDataTest(this JobStatementType val)
        {
            var attribute = Attribute.GetCustomAttribute(val.GetType().GetField(val.ToString()), typeof(System.ComponentModel.DescriptionAttribute))
                as System.ComponentModel.DescriptionAttribute;
            return attribute == null ? val.ToString() : attribute.Description;
        }

    }

    public class JobOpName : Attribute
    {
        public JobOpName(string op)
        {
            Data = op;
        }

        public string Data { get; set; }

    }

    public class JobArgType
    {
        public JobArgType(string name, string typ, string val)
        {
            ArgName = name;
            ArgType = typ;
            ArgValue = val;
        }

        public string ArgName { set; get; }
        public String ArgType { set; get; }
        public String ArgValue { set; get; }
    }

    //每个方法的原型
    public class PrimitivePrototype
    {
        /// <summary>
        /// The argument order differs from the property order: BuildMethodList passes the
        /// attribute's Description as title and its Name as op.
        /// </summary>
        public PrimitivePrototype(MethodInfo method, String title, String op, String alias, List<PrimitivePrototypes.ArgPropotype> args)
        {

            this.Title = title;
            this.OP = op;
            this.Alias = alias;
            this.Args = args;
            this.Method = method;
        }

        public String Title { set; get; }
        public String OP { set; get; }
        public String Alias { set; get; }

        public List<PrimitivePrototypes.ArgPropotype> Args { set; get; }

        public MethodInfo Method { set; get; }

        /// <summary>
        /// Joins the op with the argument names, e.g. OP "DrawText" with arguments x and y gives
        /// "DrawText(x,y)".
        /// </summary>
        public String Prototype
        {
            get
            {
                var str = OP + "(";
                int i = 0;
                foreach (var arg in Args)
                {
                    if (i++ > 0) { str += ","; }
                    str += arg.ArgName;
                }
                str += ")";
                return str;
            }
        }

    }

    //将方法里面拿到的记录 形成一个PrimitivePrototype


    public class PrimitivePrototypes
    {



        //将所有方法的原型记录到一起 方便调用



        public class ArgPropotype
        {
            public ArgPropotype(String name, Type parameterType)
            {
                this.ArgName = name;
                // Type.ToString gives the full name, e.g. "System.Int32", not the short name
                // CallStatement switches on.
                this.ArgType = parameterType.ToString();
            }

            public string ArgName { set; get; }
            public string ArgType { set; get; }
        }

        public static List<PrimitivePrototype> MListPrimitive;

        /// <summary>
        /// Builds the method list on first use and keeps it. Each entry is checked by OP, then by
        /// Alias, both ignoring case, and the first hit in list order wins.
        /// </summary>
        public static PrimitivePrototype FindPrototype(String Op)
        {
            if (MListPrimitive == null)
            {
                MListPrimitive = BuildMethodList();
            }
            foreach (var method in MListPrimitive)
            {
                if (method.OP.Equals(Op, StringComparison.OrdinalIgnoreCase))
                {
                    return method;
                }
                if (method.Alias.Equals(Op, StringComparison.OrdinalIgnoreCase))
                {
                    return method;
                }
            }
            return null;
        }

        public static MethodInfo FindMethod(String Op)
        {
            var prototype = FindPrototype(Op);
            if (prototype == null)
            {
                return null;
            }
            return prototype.Method;
        }

        public static List<PrimitivePrototype> BuildMethodList()
        {
            var pClassType = typeof(PrimitiveJob);

            List<PrimitivePrototype> methodDic = new List<PrimitivePrototype>();

            // GetMethods returns only public methods, both instance and static and including
            // inherited ones; only those carrying JobMethod are recorded.
            foreach (var method in pClassType.GetMethods())
            {
                var customAttribute = method.GetCustomAttribute<JobMethod>();

                if (customAttribute != null)
                {
                    var attrName = customAttribute.Name;
                    var attrDesc = customAttribute.Description;
                    var attrAlias = customAttribute.Alias;

                    var paramters = method.GetParameters();
                    List<ArgPropotype> proArgs = new List<ArgPropotype>();
                    foreach (var param in paramters)
                    {
                        proArgs.Add(new ArgPropotype(param.Name, param.ParameterType));
                    }

                    methodDic.Add(new PrimitivePrototype(method, attrDesc, attrName, attrAlias, proArgs));
                }
            }

            return methodDic;
        }


        //根据name 查method 以及 多少个参数
        //调用具体的方法
        public static String CallStatement(PrimitiveJob pj, String stName, String Args)
        {
            if (Args == null)
            {
                return null;
            }
            var parraArgs = Utils.BRAVATIXString.SplitStrWithQuotaion(Args);
            var method = FindMethod(stName);
            if (method == null)
            {
                return "FAIL,NoMethod:" + stName;
            }
            var parameters = method.GetParameters();
            var parameter_values = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                var p = parameters[i];
                // Missing trailing arguments become "" before conversion. For example, three
                // parameters with two split pieces give the third one the value converted from "".
                var arg = i < parraArgs.Length ? parraArgs[i] : "";
                // Switches on the short type name; a parameter of any other type stays null in the
                // array passed to Invoke.
                switch (p.ParameterType.Name)
                {
                    case "String":
                        parameter_values[i] = arg;
                        break;

                    case "Int32":
                        parameter_values[i] = Utils.BRAVATIXString.ParseStringToInt(arg);
                        break;

                    case "Single":
                        parameter_values[i] = (float)Utils.BRAVATIXString.ParseStringToFloat(arg);
                        break;
                    case nameof(ImageString):
                        parameter_values[i] = new ImageString(arg);
                        break;

                }

            }

            // A void method returns null from Invoke, which is reported as "OK".
            Object ret = method.Invoke(pj, parameter_values);
            if (ret != null)
            {
                return ret.ToString();
            }
            return "OK";
        }
        /// <summary>
        /// Same as the overload above, but looks up each argument in Args by parameter name, so
        /// order does not matter and an absent name gives "".
        /// </summary>
        public static String CallStatement(PrimitiveJob pj, String stName, BRAVATIXArgs Args)
        {
            if (Args == null)
            {
                return null;
            }

            var method = FindMethod(stName);
            if (method == null)
            {
                return "FAIL;No Method:" + stName;
            }
            var parameters = method.GetParameters();
            var parameter_values = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                var p = parameters[i];
                var arg = Args.GetString(p.Name, "");
                // This overload has no ImageString case, so ImageString parameters are passed as
                // null.
                switch (p.ParameterType.Name)
                {
                    case "String":
                        parameter_values[i] = arg;
                        break;

                    case "Int32":
                        parameter_values[i] = Utils.BRAVATIXString.ParseStringToInt(arg);
                        break;

                    case "Single":
                        parameter_values[i] = (float)Utils.BRAVATIXString.ParseStringToFloat(arg);
                        break;

                }

            }

            Object ret = method.Invoke(pj, parameter_values);
            if (ret != null)
            {
                return ret.ToString();
            }
            return "OK";


        }
    }



}
