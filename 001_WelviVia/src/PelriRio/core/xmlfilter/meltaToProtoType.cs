/*
 * Converts between an XML sheet and a DataTable. FrmXml reads the first record as column headers
 * and each following sibling as a data row. ToXml writes a Data root holding a Head record and one
 * Print record per row. On output, a column named "code" keeps its element name and every other
 * column is written as a Text element.
 */
using PelriRio.json;
using PelriRio.Utils;
using System;
using System.Data;
using System.Linq;
using System.Xml;

namespace PelriRio.core.xmlfilter
{
    public class meltaToProtoType
    {
        public DataTable FrmXml(XmlDocument doc)
        {
            // The first node may have no children, as with an XML declaration, so the last node is
            // tried instead. The header record is then the first child of that root.
            XmlNode nodeSheetRoot = doc.FirstChild;
            if (nodeSheetRoot == null) { return null; }
            if (nodeSheetRoot.ChildNodes.Count <= 0) { nodeSheetRoot = doc.LastChild; }
            if (nodeSheetRoot.ChildNodes.Count <= 0) { return null; }
            nodeSheetRoot = nodeSheetRoot.FirstChild;
            if (nodeSheetRoot.ChildNodes.Count <= 0) { return null; }
            // Build columns
            DataTable dt = new DataTable();
            int iDupCol = 0;
            foreach (XmlNode itemhd in nodeSheetRoot.ChildNodes)
            {
                String column = itemhd.Name;
                if (BRAVATIXString.IsNullOrEmpty(column)) { continue; }
                String caption = itemhd.InnerText;
                if (!BRAVATIXString.IsNullOrEmpty(caption))
                {
                    column = caption;
                }
                // One counter is shared by all repeated names, so a second "Name" becomes "Name1"
                // and a later repeated "Code" becomes "Code2".
                if (dt.Columns.Contains(column))
                {
                    column = column + (++iDupCol).ToString();
                }
                DataColumn dc = new DataColumn(column);
                dc.Caption = caption;
                dt.Columns.Add(dc);
            }
            nodeSheetRoot = nodeSheetRoot.NextSibling;
            while (nodeSheetRoot != null)
            {
                DataRow dr = dt.NewRow();
                int i = 0;
                // Cells are matched to columns by position, not by element name.
                foreach (XmlNode item in nodeSheetRoot.ChildNodes)
                {
                    string col = dt.Columns[i++].ColumnName;
                    dr[col] = item.InnerText;
                }
                dt.Rows.Add(dr);
                nodeSheetRoot = nodeSheetRoot.NextSibling;
            }
            return (dt);
        }
        /// <summary>
        /// Example: with columns Code and Name, Head gets &lt;Code&gt; holding Code's caption and
        /// &lt;Text&gt;Name&lt;/Text&gt;, and each row becomes
        /// &lt;Print&gt;&lt;Code&gt;…&lt;/Code&gt;&lt;Text&gt;…&lt;/Text&gt;&lt;/Print&gt;. A null
        /// table gives just an empty Data root.
        /// </summary>
        public String ToXml(DataTable dt)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("", "Data", "");
            doc.AppendChild(root);
            if (dt == null) { return doc.InnerXml; }

            String[] column_name = new string[dt.Columns.Count];
            XmlElement head = doc.CreateElement("", "Head", "");
            root.AppendChild(head);
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                DataColumn dc = dt.Columns[i];
                string column = dc.ColumnName;
                string caption = dc.Caption;
                if (BRAVATIXString.IsNullOrEmpty(column))
                {
                    column = caption;
                }
                if (BRAVATIXString.IsNullOrEmpty(column)) { continue; }
                if (column.Equals("code", StringComparison.OrdinalIgnoreCase))
                {
                    column_name[i] = column;
                }
                else
                {
                    column_name[i] = "Text";
                    caption = column;
                }
                XmlElement xdc = doc.CreateElement(column_name[i]);
                xdc.InnerText = caption;
                head.AppendChild(xdc);
            }
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                XmlElement xdr = doc.CreateElement("", "Print", "");
                DataRow dr = dt.Rows[i];
                int dl = dr.ItemArray.Length;
                for (int j = 0; j < dt.Columns.Count; j++)
                {
                    string col = column_name[j];
                    XmlElement xdi = doc.CreateElement("", col, "");
                    xdi.InnerText = dr[j].ToString();
                    xdr.AppendChild(xdi);
                }
                root.AppendChild(xdr);
            }
            return (doc.InnerXml);
        }

    }
}
