/*
 * Simple data holders for job arguments and operation prototypes; JobPrototype can render a
 * call-style signature from its argument list.
 */
using System.Collections.Generic;

namespace WelviVia.Job
{
    public class JobArgType
    {
        public JobArgType(string name, string typ, string val)
        {
            ArgName = name;
            ArgType = typ;
            ArgValue = val;
        }
        public string ArgName { get; set; }
        public string ArgType { get; set; }
        public string ArgValue { get; set; }
    }

    public class JobPrototype
    {
        public JobPrototype(string name, string op, List<JobStatementPrototypes.ArgPropotype> args)
        {
            Name = name;
            OP = op;
            Args = args;
        }

        public string Name { get; set; }
        public string OP { get; set; }
        public List<JobStatementPrototypes.ArgPropotype> Args { get; set; }

        public string Prototype
        {
            get
            {
                // Builds OP(name1,name2,...) with commas only between names: OP DrawText with args
                // x and y gives DrawText(x,y), and an empty list gives DrawText(). Args must not
                // be null.
                string p = OP + "(";
                int j = 0;
                foreach (var arg in Args)
                {
                    if (j++ > 0)
                        p = p + ",";
                    p = p + arg.ArgName;
                }
                p = p + ")";
                return p;
            }
        }
    }
}
