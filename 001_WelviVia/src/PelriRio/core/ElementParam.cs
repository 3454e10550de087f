/*
 * Parameter element, tagged with table name 参数, holding a parameter type and name; it has no size
 * and paints nothing in the label.
 */
using System;
using System.Drawing;
using System.Xml;
using PelriRio.draws;
using PelriRio.Utils;

namespace PelriRio.core
{
    [BRAVATIXField(TableName="参数")]
    public class ElementParam : ElementBase
    {
        [BRAVATIXField(Name = "paramtype", Type = "Integer", Default = "0")]
        public int ParamType { get; set; }

        [BRAVATIXField(Name = "paramname")]
        public string ParamName { get; set; } = "";

        public ElementParam(LabelModel label)
            : base(label, ELEMENTTYPE.PARAMETER, "", 0, 0, 1f, 1f, false)
        {
        }

        /// <summary>
        /// A null name is replaced by an id generated with prefix "V"; an empty string is kept as
        /// it is.
        /// </summary>
        public ElementParam(LabelModel label, int ptype, string pdata)
            : base(label, ELEMENTTYPE.PARAMETER, "", 0, 0, 0, 0, true)
        {
            this.ParamType = ptype;
            this.ParamName = pdata;
            if (this.ParamName == null)
            {
                ParamName = BRAVATIXString.GenDigitID("V");
            }
        }

        /// <summary>
        /// Left empty, so a parameter is never painted by DrawInLabel.
        /// </summary>
        public override void DrawInLabel(Graphics g, BuildMode mode, bool bScreen)
        {
        }

        public override void FromXml(XmlNode mm)
        {
            base.FromXml(mm);
        }
    }
}
