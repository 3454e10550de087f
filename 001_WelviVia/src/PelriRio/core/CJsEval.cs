/*
 * Wraps a single shared MSScriptControl engine for evaluating script expressions and running named
 * functions. Eval adds code to the engine without resetting it, so code from earlier calls stays
 * loaded, while Run resets first and loads only the given body. JsEval is the static entry point:
 * it substitutes variable values into a formula as quoted string literals, then evaluates the
 * result on the shared instance. The remaining static methods are demonstrations that show their
 * results in message boxes.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;

namespace PelriRio.core
{
    public partial class CJsEval
    {
        /// <summary>
        /// Created lazily by GetInstance and reused by every later call, including each JsEval.
        /// </summary>
        static private CJsEval instance;
        private readonly MSScriptControl.ScriptControl msc;

        public static CJsEval GetInstance()
        {
            if (instance == null)
            {
                instance = new CJsEval();
            }

            return instance;
        }

        public event RunErrorHandler RunError;
        public event RunTimeoutHandler RunTimeout;

        // methods.
        public CJsEval() : this(ScriptLanguage.Javascript)
        {
        }

        /// <summary>
        /// Adds codeBody to whatever the engine already holds, then evaluates expression; any
        /// exception from either step is caught and yields null, so a null result means either a
        /// failure or a script that evaluated to null.
        /// </summary>
        public object Eval(string expression, string codeBody)
        {
            try
            {
                msc.AddCode(codeBody);
                return msc.Eval(expression);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public object Eval(ScriptLanguage language, string expression, string codeBody)
        {
            // Assigned only on change; each comparison goes through the getter, which parses the
            // engine's language string.
            if (Language != language)
            {
                Language = language;
            }

            return Eval(expression, codeBody);
        }

        /// <summary>
        /// Clears previously added code before loading codeBody, so the function runs against this
        /// body alone; unlike Eval, errors here reach the caller.
        /// </summary>
        public object Run(string mainFunctionName, object[] parameters, string codeBody)
        {
            msc.Reset();
            msc.AddCode(codeBody);
            return msc.Run(mainFunctionName, ref parameters);
        }

        public object Run(ScriptLanguage language, string mainFunctionName, object[] parameters, string codeBody)
        {
            if (Language != language)
            {
                Language = language;
            }

            return Run(mainFunctionName, parameters, codeBody);
        }

        public void Reset()
        {
            msc.Reset();
        }

        // properties.
        public ScriptLanguage Language
        {
            // Enum.Parse is case-sensitive here, so the engine's language string must spell an
            // enum member exactly or this throws ArgumentException.
            get => (ScriptLanguage)Enum.Parse(typeof(ScriptLanguage), msc.Language, false);
            set => msc.Language = value.ToString();
        }

        /// <summary>
        /// Fixed at 0, with no setter.
        /// </summary>
        public int Timeout => 0;

        public bool AllowUI
        {
            get => msc.AllowUI;
            set => msc.AllowUI = value;
        }

        public bool UseSafeSubset
        {
            get { return msc.UseSafeSubset; }
            set { msc.UseSafeSubset = value; }
        }

        // event support.
        private void OnError()
        {
            // The null-conditional call makes raising with no subscribers a no-op.
            RunError?.Invoke();
        }

        private void OnTimeout()
        {
            RunTimeout?.Invoke();
        }

        /// <summary>
        /// vars and vals are paired by index, so vals must be at least as long as vars. Each value
        /// becomes a double-quoted script string with backslash, quote, CR and LF escaped, so a
        /// value say "hi" becomes "say \"hi\"". Empty or null names are skipped, and a repeated
        /// name keeps its first value.
        /// </summary>
        public static object JsEval(string formula, string[] vars, object[] vals)
        {
            Dictionary<string, string> quotedByName = new Dictionary<string, string>();
            List<string> alternatives = new List<string>();
            for (int i = 0; i < vars.Length; i++)
            {
                string quoted = "\"" + vals[i].ToString().Replace("\\", "\\\\").Replace("\"", "\\\"")
                    .Replace("\r", "\\r").Replace("\n", "\\n") + "\"";
                if (string.IsNullOrEmpty(vars[i]))
                {
                    continue;
                }

                // Each name is matched two ways: as {{name}} anywhere, and bare only when not next
                // to a word character or $, so with var a the text ab or $a is left alone. Because
                // the regex scans left to right, {{a}} is consumed at its opening brace before the
                // bare a inside it is reached.
                string braced = "{{" + vars[i] + "}}";
                if (!quotedByName.ContainsKey(braced))
                {
                    quotedByName[braced] = quoted;
                    alternatives.Add(Regex.Escape(braced));
                }

                if (!quotedByName.ContainsKey(vars[i]))
                {
                    quotedByName[vars[i]] = quoted;
                    alternatives.Add("(?<![\\w$])" + Regex.Escape(vars[i]) + "(?![\\w$])");
                }
            }

            // Skipped when there are no names, since an empty pattern would match at every
            // position and the lookup of an empty match would fail.
            if (alternatives.Count > 0)
            {
                // substitute all names in one pass over the original formula
                formula = Regex.Replace(formula, string.Join("|", alternatives), m => quotedByName[m.Value]);
            }

            // With formula a+{{b}}, vars [a,b] and vals [1,2], the text becomes "1"+"2", which the
            // script evaluates as string concatenation to 12.
            CJsEval jev = GetInstance();
            // A null code body evaluates against whatever code earlier Eval calls left in the
            // shared engine.
            object obj = jev.Eval(formula, null);
            return obj;
        }

        public static void TestEval()
        {
            string fn = "add";
            string code = "function add(a,b){return parseInt(a) + parseInt(b);}";
            object[] parms = { "13", "27" };
            // Run resets the engine, loads add and calls it with 13 and 27; parseInt turns both
            // strings into numbers, so the box shows 40 after the prefix.
            string ret = GetInstance().Run(fn, parms, code).ToString();
            MessageBox.Show("RRESULLT=" + ret);
        }

        //TEST evel with object!!!
        public static void TestJsEvalWithObject()
        {
            // Uses its own ScriptControl created from its COM class id rather than the shared
            // instance, so the singleton's state is untouched.
            MSScriptControl.ScriptControl js =
                (MSScriptControl.ScriptControl)Activator.CreateInstance(
                    Type.GetTypeFromCLSID(new Guid("0E59F1D5-1FBE-11D0-8FF2-00A0D10038BC")));
            js.Language = "JavaScript";
            js.AllowUI = true;

            js.AddCode("function hello() {mClass.MyText='Hello';}");

            object[] paras = new object[0];

            MyTest test = new MyTest();
            // Exposes test to the script under the name mClass, so the assignment in hello calls
            // the MyText setter and shows Hello in a message box.
            js.AddObject("mClass", test, true);

            js.Run("hello", ref paras);
        }
    }

    public class MyTest
    {
        string text;

        public MyTest()
        {
            text = "";
        }

        public string MyText
        {
            get => text;
            // Every assignment, even of the same value, shows a message box, which makes script
            // writes to this object visible.
            set
            {
                text = value;
                MessageBox.Show(text);
            }
        }
    }
}
