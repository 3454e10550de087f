/*
 * Plain data types for a data transform. TTransForm names a transform, pairs a source and a
 * destination TSchemaTable, and holds a list of TTrans entries.
 */
using System.Collections.Generic;

namespace WelviVia.Page.W_DataTransform
{
    public class TTrans
    {
        /// <summary>
        /// Starts as an empty list, while TTransForm.TransList stays null until it is assigned.
        /// </summary>
        List<string> SrcField { get; set; } = new List<string>();
        string DstField { get; set; }
        string TransFunc { get; set; }
    }

    public class TTransForm
    {
        public string TransID { get; set; }
        public string TransName { get; set; }
        public TSchemaTable SrcSchema { get; set; }
        public TSchemaTable DstSchema { get; set; }
        public List<TTrans> TransList { get; set; }
    }
}
