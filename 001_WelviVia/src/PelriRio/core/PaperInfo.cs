/*
 * Holds the paper and label-grid layout: page size, four margins, how many labels fit as rows by
 * columns, the gaps between them, and a direction code. FromXml and ToXml move these values to and
 * from XML through the shared FieldValue helpers, using the BRAVATIXField attributes on the
 * properties. Rows and Cols start at 1, both in their initializers and in their attribute
 * defaults.
 */
using System;
using System.Xml;
using PelriRio.Utils;
using PelriRio.core;
using PelriRio.json;
using System.Drawing.Printing;
using System.Drawing.Drawing2D;

namespace PelriRio.core
{
    public class PaperInfo
    {
        [BRAVATIXField(Name = "PaperName")]
        public String PaperName { get; set; }
        [BRAVATIXField(Name = "MarginLeft", Type = "Float", Default = "0")]
        public float MarginLeft { get; set; }
        [BRAVATIXField(Name = "MarginTop", Type = "Float", Default = "0")]
        public float MarginTop { get; set; }
        [BRAVATIXField(Name = "MarginRight", Type = "Float", Default = "0")]
        public float MarginRight { get; set; }
        [BRAVATIXField(Name = "MarginBottom", Type = "Float", Default = "0")]
        public float MarginBottom { get; set; }
        [BRAVATIXField(Name = "PaperWidth", Type = "Float", Default = "0")]
        public float PaperWidth { get; set; }
        [BRAVATIXField(Name = "PaperHeight", Type = "Float", Default = "0")]
        public float PaperHeight { get; set; }
        [BRAVATIXField(Name = "Rows", Type = "Integer", Default = "1")]
        public int Rows { get; set; } = 1;
        [BRAVATIXField(Name = "Cols", Type = "Integer", Default = "1")]
        public int Cols { get; set; } = 1;
        [BRAVATIXField(Name = "RowSpace", Type = "Float", Default = "0")]
        public float RowSpace { get; set; }
        [BRAVATIXField(Name = "ColSpace", Type = "Float", Default = "0")]
        public float ColSpace { get; set; }
        [BRAVATIXField(Name = "LabelDirection", Type = "Integer", Default = "0")]
        public int LabelDirection { get; set; }
        public bool CreateFromYunTemplate { get; set; }
        /// <summary>
        /// Each child element is handled on its own, so their order does not matter. The child's
        /// element name picks the target and its inner text is the value, which is still a string
        /// here and is converted by FieldValue.SetValue.
        /// </summary>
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
        /// Appends an empty PaperInfo element to parent first, then lets FieldValue.Field2Xmldoc
        /// fill it from this object's attributed properties.
        /// </summary>
        public void ToXml(XmlDocument doc, XmlNode parent)
        {
            XmlElement itemRoot = doc.CreateElement("PaperInfo");
            parent.AppendChild(itemRoot);
            FieldValue.Field2Xmldoc(doc, itemRoot, this);
        }
    }
}
