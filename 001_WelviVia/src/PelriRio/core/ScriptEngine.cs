using System;
using System.Collections.Generic;
using System.Globalization;
using Jint;
using Newtonsoft.Json;
using PelriRio.Utils;

namespace PelriRio.core
{
    /// <summary>
    /// JScript 脚本引擎，用 Jint 执行；Parse 得到的 ParsedScript 可按名调用脚本函数
    /// </summary>
    public class ScriptEngine : IDisposable
    {
        private readonly Engine m_engine = new Engine();

        public ScriptSite Site { get; } = new ScriptSite();

        public ScriptEngine(string language)
        {
            if (!"jscript".Equals(language, StringComparison.OrdinalIgnoreCase)
                && !"javascript".Equals(language, StringComparison.OrdinalIgnoreCase))
            {
                throw new ScriptException("Unsupported script language: " + language);
            }
        }

        /// <summary>
        /// 执行代码(定义函数等)，返回可调用其中函数的对象
        /// </summary>
        public ParsedScript Parse(string code)
        {
            try
            {
                m_engine.Execute(code);
            }
            catch (Exception ex)
            {
                Site.LastException = new ScriptException(ex.Message, ex);
                throw Site.LastException;
            }
            return new ParsedScript(this, m_engine);
        }

        internal object Invoke(string name, object[] args)
        {
            try
            {
                return m_engine.Invoke(name, args).ToObject();
            }
            catch (Exception ex)
            {
                Site.LastException = new ScriptException(ex.Message, ex);
                throw Site.LastException;
            }
        }

        /// <summary>
        /// 表达式中的 {{名字}} 换成参数值后求值，出错时返回 null
        /// </summary>
        public static object Eval(string language, string expression, params KeyValuePair<string, object>[] parameters)
        {
            foreach (var p in parameters)
            {
                expression = expression.Replace("{{" + p.Key + "}}", ToLiteral(p.Value));
            }
            return Eval(language, expression);
        }

        public static object Eval(string language, string expression, string[] names, string[] values)
        {
            for (int i = 0; i < names.Length && i < values.Length; i++)
            {
                expression = expression.Replace("{{" + names[i] + "}}", ToLiteral(values[i]));
            }
            return Eval(language, expression);
        }

        private static object Eval(string language, string expression)
        {
            if (expression.StartsWith("js:"))
            {
                expression = expression.Substring(3);
            }
            try
            {
                using (ScriptEngine engine = new ScriptEngine(language))
                {
                    return engine.m_engine.Evaluate(expression).ToObject();
                }
            }
            catch (Exception ex)
            {
                Clog.W("脚本错误:{0}:{1}", expression, ex.Message);
                return null;
            }
        }

        private static string ToLiteral(object value)
        {
            if (value is string s) return JsonConvert.ToString(s);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static void TestJS2()
        {
            using (ScriptEngine engine = new ScriptEngine("jscript"))
            {
                ParsedScript ps = engine.Parse("function MyFunc(x){return x*2}");
                BRAVATIXToast.Show("MyFunc(21)=" + ps.CallMethod("MyFunc", 21));
            }
        }

        public void Dispose()
        {
        }
    }

    public class ScriptSite
    {
        public ScriptException LastException { get; internal set; }
    }
}
