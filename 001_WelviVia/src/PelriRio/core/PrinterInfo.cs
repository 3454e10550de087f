/*
 * Describes the printer a label is sent to and reads and writes that description as XML through
 * FieldValue. Static helpers keep a process-wide list of PrinterStyle entries, loaded from the
 * PRINTER/TYPES entry in IMJini or from a built-in JSON default. Printer names are mapped to those
 * styles by substring match. GetDPI finds a printer's resolution from the installed Windows
 * printers or from a USB channel. LoadPrinterTypes must run before ToPrinterType and
 * FindPrinterStyle; until it does, the list is empty and both return their fallbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using PelriRio.Utils;
using PelriRio.core;
using PelriRio.json;
using PelriRio.Print.Channel;
using System.Drawing.Printing;
using System.Drawing.Drawing2D;

namespace PelriRio.core
{
    public class PrinterInfo
    {
        [BRAVATIXField(Name = "PrinterType")]
        public String PrinterType { get; set; }
        [BRAVATIXField(Name = "PrinterName")]
        public string PrinterName { get; set; } = "";

        [BRAVATIXField(Name = "PrintDirect", Type = "Integer")]
        public int PrintDirect { get; set; }
        [BRAVATIXField(Name = "PrinterFix", Type = "Integer")]
        public int PrinterFix { get; set; }
        [BRAVATIXField(Name = "leftMargin", Type = "Float")]
        public float LeftMargin { get; set; }
        [BRAVATIXField(Name = "topMargin", Type = "Float")]
        public float TopMargin { get; set; }
        public void FromXml(XmlNode node)
        {
            XmlNodeList nodeList = node.ChildNodes;
            for (int i = 0; i < nodeList.Count; i++)
            {
                XmlNode child = nodeList.Item(i);
                string fieldName = child.Name;
                string val = child.InnerText;
                FieldValue.SetValue(this, fieldName, val);
            }
        }
        /// <summary>
        /// Besides the attributed child fields, the element carries PrinterType as a "type"
        /// attribute.
        /// </summary>
        public void ToXml(XmlDocument doc, XmlNode parent)
        {
            XmlElement itemRoot = doc.CreateElement("PrinterInfo");
            parent.AppendChild(itemRoot);
            itemRoot.SetAttribute("type", this.PrinterType);
            FieldValue.Field2Xmldoc(doc, itemRoot, this);
        }


        /// <summary>
        /// Walks g_listPrinterTypes in list order and returns the Style of the first entry whose
        /// rexp occurs in the name. This is a plain substring test through Contains, so list order
        /// decides overlaps. Example: with the default list, "XP-900C" returns "900C". An empty
        /// name or no match returns the fixed fallback string.
        /// </summary>
        public static string ToPrinterType(String printName)
        {
            if (!BRAVATIXString.IsNullOrEmpty(printName))
            {
                foreach (PrinterStyle pt in g_listPrinterTypes)
                {
                    if (printName.Contains(pt.rexp))
                    {
                        return pt.Style;
                    }
                }
            }
            return "通用";
        }

        /// <summary>
        /// Filled only by LoadPrinterTypes, which clears it first, so each load replaces the list
        /// rather than adding to it.
        /// </summary>
        public static List<PrinterStyle> g_listPrinterTypes = new List<PrinterStyle>();
        /// <summary>
        /// Used when the ini entry is empty or a default is asked for. It gives six styles, and
        /// only T20 sets Fix to 1.
        /// </summary>
        private static readonly string g_default = "[{'Style':'T10'},{'Style':'T20','Fix':1},{'Style':'600C'},{'Style':'800C'},{'Style':'900C'},{'Style':'C168'}]";

        /// <summary>
        /// Each JSON object becomes a PrinterStyle. When "rexp" is empty the Style text doubles as
        /// the match string, so the default entries match on their own names. Any parse error ends
        /// the loop silently and keeps the entries already added.
        /// </summary>
        public static void LoadPrinterTypes(bool UseDefault = false)
        {
            g_listPrinterTypes.Clear();
            string strTypes = IMJini.GetInstance().GetString("PRINTER", "TYPES", "");
            if (UseDefault || BRAVATIXString.IsNullOrEmpty(strTypes))
            {
                strTypes = g_default;
            }
            try
            {
                JSONArray jsonArr = new JSONArray(strTypes);
                for (int i = 0; i < jsonArr.Length(); i++)
                {
                    JSONObject json = jsonArr.GetJSONObject(i);
                    var ps = new PrinterStyle() { Style = json.GetString("Style") };
                    ps.rexp = json.GetString("rexp");
                    if (BRAVATIXString.IsNullOrEmpty(ps.rexp))
                    {
                        ps.rexp = ps.Style;
                    }
                    ps.fix = json.GetInt("Fix");
                    g_listPrinterTypes.Add(ps);
                }
            }
            catch { }
        }

        /// <summary>
        /// Case-sensitive exact match on Style. When nothing matches, it returns a new COMMON style
        /// with fix 0 that is not added to the list.
        /// </summary>
        public static PrinterStyle FindPrinterStyle(string ptype)
        {
            foreach (PrinterStyle pt in g_listPrinterTypes)
            {
                if (pt.Style.Equals(ptype)) { return pt; }
            }
            return new PrinterStyle() { Style = "COMMON" };
        }


        /// <summary>
        /// Returns 203 for an empty name. For an installed printer it takes the X of the largest
        /// resolution and caps it at 300, so 600x600 gives 300, and a printer that reports no
        /// resolutions gives -1.
        /// </summary>
        public static float GetDPI(string printerName)
        {
            if(BRAVATIXString.IsNullOrEmpty(printerName)) { return 203; }

            if (IsSystemPrinter(printerName))
            {
                PrintDocument pd = new PrintDocument();
                pd.PrinterSettings.DefaultPageSettings.PrinterSettings.PrinterName = printerName;
                PrinterResolution reso = GetMaxResolution(pd);
                if (reso == null) { return -1; }
                float fDPI = reso.X;
                if(fDPI >= 300) { fDPI = 300; }
                return fDPI;
            }
            else
            {
                // For a USB channel, a nonzero m_DPI is used as is. At 0 the DPI is guessed from
                // the name: the listed models give 300, any other name gives 203.
                BRAVATIXChannelUsb ch = BRAVATIXChannelUsb.Get(printerName);
                if (ch != null)
                {
                    if (ch.m_DPI == 0)
                    {
                        if (printerName.Contains("900C") || printerName.Contains("C168") || printerName.Contains("PC300")
                          || printerName.Contains("600B") || printerName.Contains("600b"))
                            { return 300; }
                        else
                            { return 203; }
                    }
                    else
                    { return ch.m_DPI; }

                }
            }
            // Reached only when the printer is neither installed nor a known USB channel. For
            // example, "LP-300" gives 300 and anything else gives -1.
            if (printerName.Contains("-300")) { return 300; }
            return -1;
        }

        /// <summary>
        /// Compares against every installed printer name without regard to case.
        /// </summary>
        public static bool IsSystemPrinter(string printerName)
        {
            foreach (String name in PrinterSettings.InstalledPrinters)
            {
                if (name.Equals(printerName, StringComparison.OrdinalIgnoreCase))
                { return true; }
            }
            return false;
        }
        public static PrinterResolution GetMaxResolution(PrintDocument pd)
        {
            return GetMaxResolution(pd.PrinterSettings);
        }
        /// <summary>
        /// Copies the resolutions into a list and sorts it by CompareResolutions, which puts the
        /// largest X*Y area first, then takes element 0. It returns null when the printer lists
        /// none.
        /// </summary>
        public static PrinterResolution GetMaxResolution(PrinterSettings ps)
        {
            PrinterResolution max = null;
            List<PrinterResolution> list = new List<PrinterResolution>();
            for (int i = 0; i < ps.PrinterResolutions.Count; ++i)
            {
                PrinterResolution reso = ps.PrinterResolutions[i];
                list.Add(reso);
            }
            list.Sort(CompareResolutions);
            if (list.Count > 0) { max = list[0]; }
            list.Clear();
            list = null;
            return max;
        }
        /// <summary>
        /// Sorts in descending order: it returns 1 when B covers more dots. Example: 203x203
        /// (41209) against 300x300 (90000) puts 300x300 first. Equal areas compare as 0, and
        /// List.Sort does not keep their original order.
        /// </summary>
        public static int CompareResolutions(PrinterResolution A, PrinterResolution B)
        {
            int Aarea = A.X * A.Y;
            int Barea = B.X * B.Y;
            if (Barea > Aarea) { return 1; }
            if (Barea < Aarea) { return -1; }
            return 0;
        }
    }
    /// <summary>
    /// One entry of the printer-type list: Style is the name shown and returned, rexp is the
    /// substring looked for in printer names, and fix is the Fix flag from the JSON.
    /// </summary>
    public class PrinterStyle
    {
        public String Type { get; set; }
        public String Style { get; set; }
        public string rexp;
        public int fix = 0;

        public override string ToString()
        {
            return Style;
        }
    }
}
