/*
 * Plain data types that describe a table by its name and its list of fields, each with a name, a
 * type and a default value.
 */
using System.Collections.Generic;

namespace WelviVia.Page.W_DataTransform
{
    public class TSchemaField
    {
        public string FldName { get; set; }
        public string FldType { get; set; }
        public string DefValue { get; set; }
    }

    public class TSchemaTable
    {
        public string TableName { get; set; }
        public List<TSchemaField> Fields { get; set; }
    }
}
