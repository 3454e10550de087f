/*
 * Holds one label design (size, shape style, background and mask images, print settings, printer
 * profiles, serial nodes, a data table and two ordered element lists) and moves it between XML and
 * memory and into print output. Loading goes LoadFromStr or LoadFromFile, then FromXml, then
 * FromXmlNode: header children fill properties, printer profiles, paper and serial nodes, and
 * "elementsB" and "elements" become element lists whose composite members are linked to their
 * parent. ToXml writes the same structure back. For output, Eval_print fills element values from a
 * DataRow, BuildLabelPrintBitmap renders printable elements at the print DPI with optional mask
 * and background, and BuildPage pairs that bitmap with CPCL or RFID command bytes. Display helpers
 * turn millimetre sizes into screen pixels through scale and homex/homey, which SetScalePos also
 * pushes to every element.
 */
using iTextSharp.text.pdf;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Xml;
using PelriRio.Utils;

namespace PelriRio.core
{
    public partial class LabelModel
    {
        /// <summary>
        /// ToXml copies this into Version on every save, so a saved label always carries this value
        /// whatever version it was loaded with.
        /// </summary>
        private const int LastModelVersion = 2;
        /// <summary>
        /// Rows that feed previews and prints; GetDataRow indexes it and ClearDataSet sets it to
        /// null, after which GetDataNum returns 0 and GetDataRow returns null.
        /// </summary>
        public DataTable dataSet;
        /// <summary>
        /// Filled from SerialInfo header nodes, each stored under its own Name through Put.
        /// </summary>
        public SerialSet SerialSet;

        /// <summary>
        /// Cached mask; GetMaskBMP creates it lazily at display size, and BuildLabelPrintBitmap
        /// re-decodes it at print size when MaskContent is non-empty.
        /// </summary>
        private Bitmap MaskBmp;
        /// <summary>
        /// Cached background source image; BuildBackgroundBmp refreshes it when it is null or
        /// either dirty flag is set, and a PREVIEW build replaces it at print size.
        /// </summary>
        private Bitmap BkgBmp;

        /// <summary>
        /// Replaced by the last PaperInfo header node read on load; ToXml writes it back, so it
        /// must be non-null when saving.
        /// </summary>
        public PaperInfo paperInfo = null;
        /// <summary>
        /// The current profile; ChangePrinter and AddPrinter take it from PrintinfoList.
        /// </summary>
        public PrinterInfo printerInfo;
        /// <summary>
        /// Profiles keyed by printer type; on load a profile without a type is dropped and a later
        /// one with the same type replaces the earlier.
        /// </summary>
        public Dictionary<string, PrinterInfo> PrintinfoList = null;

        public int editflag;
        /// <summary>
        /// Origin offset in millimetres; DispLeft negates it before converting, so homex 5 at scale
        /// 1 gives a left of -MM2Px(5) truncated to int.
        /// </summary>
        public float homex;
        public float homey;
        /// <summary>
        /// Zoom applied after converting millimetres to pixels by every Display* helper.
        /// </summary>
        public float scale = 1;
        public bool g_bRealEffection = false;
        public String g_printer;
        public String g_printerType;

        /// <summary>
        /// When set, the BuildPage(mode) overload turns its m_args into a one-row table whose
        /// column names are the keys.
        /// </summary>
        public BRAVATIXArgs dataArgs = null;

        /// <summary>
        /// Either dirty flag makes RebuildBitmap and BuildBackgroundBmp rebuild the background;
        /// RebuildBitmap clears both afterwards.
        /// </summary>
        private bool BkgbmpDirty;
        private bool LabelSizeDirty;

        /// <summary>
        /// Set by ChangeSelect, UnSelectAll and UnselectAllExcept; nothing in this class clears it.
        /// </summary>
        public bool selectChanged;

        /// <summary>
        /// Result of the BuildPage(mode) overload that evaluates dataArgs before building.
        /// </summary>
        public PelriRio.Bean.BeanPage m_page;

        /// <summary>
        /// Sets print defaults equal to the Default values on the header attributes (203 dpi,
        /// threshold 192, quality 1, density 6, speed 3, paper type 2, gap 3) and creates empty
        /// collections, so a loaded label lacking those header nodes keeps these values.
        /// </summary>
        public LabelModel(String name, float w, float h)
        {
            this.LabelName = name;
            this.Nextid = 1;
            this.Width = w;
            this.Height = h;

            // Corner radius in millimetres used when drawing the paper outline.
            this.RoundRadius = 3;

            this.dataSet = new DataTable();
            this.SerialSet = new SerialSet();

            this.PageDpi = 203;
            this.ThreshHold = 192;
            this.PrintQuality = 1;
            this.PrintDensity = 6;
            this.PrintSpeed = 3;
            this.PaperType = 2;
            this.PageGap = 3;
            Elements = new List<ElementBase>();
            ElementsInner = new List<ElementBase>();
            paperInfo = new PaperInfo();
            this.printerInfo = new PrinterInfo();
            PrintinfoList = new Dictionary<string, PrinterInfo>();
            scale = 1;
        }

        /// <summary>
        /// FromXmlHead passes each header node it does not handle itself, by name and text, to
        /// FieldValue.SetValue, and ToXml writes the header fields through FieldValue.Field2Xmldoc.
        /// </summary>
        [BRAVATIXField(Name = "ModelId", Name2 = "LabelId")]
        public string ModelId { get; set; }

        [BRAVATIXField(Name = "ParentId")]
        public string ParentId { get; set; }

        /// <summary>
        /// Overwritten with LastModelVersion whenever ToXml runs.
        /// </summary>
        [BRAVATIXField(Name = "version", Type = "Integer")]
        public int Version { get; set; }

        //所属分类
        [BRAVATIXField(Name = "Category")]
        public string Category { get; set; }

        //标签名称
        [BRAVATIXField(Name = "LabelName")]
        public string LabelName { get; set; }

        [BRAVATIXField(Name = "LabelAuthor")]
        public string LabelAuthor { get; set; }

        //标签备注
        [BRAVATIXField(Name = "Description", Type = "UTF8String")]
        public string Description { get; set; }

        [BRAVATIXField(Name = "CreateTime")]
        public string CreateTime { get; set; }

        [BRAVATIXField(Name = "UpdateTime")]
        public string UpdateTime { get; set; }

        [BRAVATIXField(Name = "UpdatePos")]
        public string UpdatePos { get; set; }

        //控件自动生成ID
        [BRAVATIXField(Name = "nextid", Type = "Integer")]
        public int Nextid { get; set; }

        //标签宽度，单位MM
        [BRAVATIXField(Name = "Width", Type = "Float")]
        public float Width { get; set; }

        //标签高度，单位MM
        [BRAVATIXField(Name = "Height", Type = "Float")]
        public float Height { get; set; }

        //是否动态高度
        [BRAVATIXField(Name = "AutoHeight", Type = "Boolean")]
        public bool AutoHeight { get; set; }

        //标签样式：0--普通，1--挂牌
        [BRAVATIXField(Name = "style", Type = "Integer")]
        public int Style { get; set; }

        //标子长度
        [BRAVATIXField(Name = "tailLength", Type = "Float")]
        public float TailLength { get; set; }

        //吊子位置，0--左，1--右
        [BRAVATIXField(Name = "tailPos", Type = "Integer")]
        public int TailPos { get; set; }

        //圆孔直径
        [BRAVATIXField(Name = "ringDepth", Type = "Float")]
        public float RingDepth { get; set; }

        /// <summary>
        /// Converted to pixels and passed to DrawBkg as the outline corner radius in both display
        /// and print builds.
        /// </summary>
        [BRAVATIXField(Name = "roundRadius", Type = "Float")]
        public float RoundRadius { get; set; }

        //背景(base64)
        [BRAVATIXField(Name = "backGroundBMP", Type = "Image")]
        public string BkgContent { get; set; }

        //背景文件路径
        [BRAVATIXField(Name = "backGroundBMPFile")]
        public string BkgPath { get; set; }

        //是否是原始尺寸背景图
        [BRAVATIXField(Name = "isOriginBMP", Type = "Boolean")]
        public bool IsOriginBMP { get; set; }

        //遮罩(base64)
        [BRAVATIXField(Name = "maskBMP", Type = "Image")]
        public string MaskContent { get; set; }

        /// <summary>
        /// Only when true does BuildLabelPrintBitmap cut the rendered label with the mask image.
        /// </summary>
        [BRAVATIXField(Name = "maskOn", Type = "Boolean")]
        public bool MaskOn { get; set; }

        [BRAVATIXField(Name = "MaskLeft", Type = "Float")]
        public float MaskLeft { get; set; }

        [BRAVATIXField(Name = "MaskTop", Type = "Float")]
        public float MaskTop { get; set; }

        [BRAVATIXField(Name = "MaskWidth", Type = "Float")]
        public float MaskWidth { get; set; }

        [BRAVATIXField(Name = "MaskHeight", Type = "Float")]
        public float MaskHeight { get; set; }

        //数据来源URL
        [BRAVATIXField(Name = "dataUrl")]
        public string DataUrl { get; set; }

        //数据源字段列表
        [BRAVATIXField(Name = "datafieldName", Type = "ListString")]
        public List<string> DatafieldName { get; set; }

        /// <summary>
        /// Row index used by GetCurDataRow; an out-of-range value yields null rather than an error,
        /// and ClearDataSet resets it to 0.
        /// </summary>
        [BRAVATIXField(Name = "dataidx", Type = "Integer")]
        public int Dataidx { get; set; }

        internal bool HasSerial()
        {
            // False when SerialSet is null, otherwise whatever the set reports.
            return SerialSet != null && SerialSet.HasSerial();
        }

        [BRAVATIXField(Name = "mirrorMode", Type = "Integer")]
        public int MirrorMode { get; set; }

        [BRAVATIXField(Name = "RfidUse", Type = "Boolean")]
        public bool RfidUse { get; set; }

        /// <summary>
        /// A value of 1 makes BuildPage produce CPCL commands even when the caller passes useCPCL
        /// false.
        /// </summary>
        [BRAVATIXField(Name = "cpclMode", Type = "Integer")]
        public int CpclMode { get; set; }

        /// <summary>
        /// Passed to UnitConvert.SetCurPrintDPI before every print build, so it controls the zoom
        /// used by BuildLabelPrintBitmap.
        /// </summary>
        [BRAVATIXField(Name = "pageDpi", Type = "Float", Default = "203")]
        public float PageDpi { get; set; }

        [BRAVATIXField(Name = "threshHold", Type = "Integer", Default = "192")]
        public int ThreshHold { get; set; }


        [BRAVATIXField(Name = "PrintQuality", Type = "Integer", Default = "1")]
        public int PrintQuality { get; set; }

        [BRAVATIXField(Name = "PrintDensity", Type = "Integer", Default = "6")]
        public int PrintDensity { get; set; }

        [BRAVATIXField(Name = "PrintSpeed", Type = "Integer", Default = "3")]
        public int PrintSpeed { get; set; }

        [BRAVATIXField(Name = "PaperType", Type = "Integer", Default = "2")]
        public int PaperType { get; set; }

        [BRAVATIXField(Name = "PageGap", Type = "Float", Default = "3")]
        public float PageGap { get; set; }

        [BRAVATIXField(Name = "PaperLength", Type = "Float")]
        public float PaperLength { get; set; }

        /// <summary>
        /// After loading, a non-empty value selects its profile through ChangePrinterByName;
        /// ChangePrinter and AddPrinter keep it in step with the current profile.
        /// </summary>
        [BRAVATIXField(Name = "printerName")]
        public string PrinterName { get; set; }


        /// <summary>
        /// Evaluated, drawn and saved in list order, so later elements are painted over earlier
        /// ones; SetLayer reorders by replacing the list and ToXml renumbers each element's Index
        /// to its position.
        /// </summary>
        public List<ElementBase> Elements { get; set; }

        //画在底层的元素
        public List<ElementBase> ElementsInner { get; set; }

        /// <summary>
        /// Total width including the tail for hang-tag style: Width 50 and TailLength 10 give 60
        /// when Style is 1, otherwise 50.
        /// </summary>
        public float TWidth { get { return Style != 1 ? Width : Width + TailLength; } }
        public float THeight { get { return Height; } }

        /// <summary>
        /// Width and height joined with "*", for example "50*30", using the current culture's
        /// number format.
        /// </summary>
        public string LabelSpec { get { return Width.ToString() + "*" + Height.ToString(); } }

        /// <summary>
        /// Style 1 appends the tail length: name "A", 50 by 30 with tail 10 gives "A 50 x 30+10".
        /// </summary>
        public string GetLabelSpec()
        {
            string spec = LabelName + " " + Width.ToString() + " x " + Height.ToString();
            if (Style == 1)
                spec += "+" + TailLength.ToString();
            return spec;
        }

        /// <summary>
        /// Same shape as GetLabelSpec but with the name passed through GetShortStr(10) and the
        /// sizes in parentheses, for example "(50 x 30+10)" after the name.
        /// </summary>
        public string GetLabelShortSpec()
        {
            string spec = (LabelName.GetShortStr(10)) + "(" + Width.ToString() + " x " + Height.ToString();
            if (Style == 1)
                spec += "+" + TailLength.ToString();
            spec += ")";
            return spec;
        }

        /// <summary>
        /// Copies by round-tripping through XML, so only what ToXml writes survives: dataSet,
        /// dataArgs, scale, origin and cached bitmaps start fresh. ToXml also stamps Version and
        /// element Index on this source label.
        /// </summary>
        public LabelModel Clone()
        {
            string str = this.ToXml();
            LabelModel label = new LabelModel("", 10, 10);
            return label.LoadFromStr(str);
        }

        /// <summary>
        /// The 100 by 100 size is only a placeholder that header Width and Height nodes overwrite.
        /// </summary>
        public static LabelModel LoadFromXml(String xmlContent)
        {
            LabelModel label = new LabelModel("", 100, 100);
            return label.LoadFromStr(xmlContent);
        }

        /// <summary>
        /// Parse and load errors are logged and swallowed, and the same object is returned either
        /// way, so a malformed string yields the label in whatever state loading had reached.
        /// </summary>
        public LabelModel LoadFromStr(String xmlContent)
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(xmlContent);
                FromXml(doc);
            }
            catch (Exception e)
            {
                Clog.V(e.Message);
            }
            return this;
        }

        /// <summary>
        /// Behaves like LoadFromStr but reads from a file; a missing or bad file is logged and the
        /// label is returned as it stands.
        /// </summary>
        public LabelModel LoadFromFile(String fname)
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(fname);
                FromXml(doc);
            }
            catch (Exception e)
            {
                Clog.W("LoadLabelFromXml:", e.Message);
            }
            return this;
        }

        /// <summary>
        /// Accepts either a root named "label" or any document containing a "label" element; if
        /// neither exists nothing is loaded. A parse exception returns early and skips the printer
        /// check, which otherwise runs last so PrintinfoList already holds the loaded profiles.
        /// </summary>
        private void FromXml(XmlDocument document)
        {
            try
            {
                //是否有旧版本
                var ndLabel = document.DocumentElement;
                if ("label".Equals(ndLabel.Name))
                {
                    FromXmlNode(ndLabel);
                }
                else
                {
                    // GetElementsByTagName searches descendants at every depth in document order,
                    // so only the first matching "label" is used.
                    var nds = ndLabel.GetElementsByTagName("label");
                    if (nds != null && nds.Count > 0)
                        FromXmlNode(nds.Item(0));
                }
            }
            catch
            {
                return;
            }
            //校验打印机
            if (!PrinterName.IsNullOrEmpty())
                ChangePrinterByName(PrinterName);
        }

        /// <summary>
        /// Nodes are handled in document order and unknown names are ignored. Order matters:
        /// composites in "elements" can resolve members in ElementsInner only if "elementsB" was
        /// read first, which is the order ToXml writes.
        /// </summary>
        private void FromXmlNode(XmlNode ndLabel)
        {
            if (ndLabel == null)
                return;
            XmlNodeList nds = ndLabel.ChildNodes;
            for (int i = 0; i < nds.Count; i++)
            {
                XmlNode nd = nds.Item(i);
                if (nd.NodeType != XmlNodeType.Text)
                {
                    string name = nd.Name;
                    switch (name)
                    {
                        case "header":
                            FromXmlHead(nd);
                            break;
                        case "elements":
                            Elements = LoadElements(nd);
                            break;
                        case "elementsB":
                            ElementsInner = LoadElements(nd);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Each header child is handled on its own, so one failing node is logged and the rest
        /// still load. The three structured node names compare case-insensitively; every other name
        /// goes to FieldValue as raw text.
        /// </summary>
        private void FromXmlHead(XmlNode ndHeader)
        {
            XmlNodeList nds = ndHeader.ChildNodes;
            for (int i = 0; i < nds.Count; i++)
            {
                XmlNode nd = nds.Item(i);
                if (nd.NodeType != XmlNodeType.Text)
                {
                    string name = nd.Name;
                    try
                    {
                        if (name.Equals("PrinterInfo", StringComparison.OrdinalIgnoreCase))
                        {
                            PrinterInfo newprinterInfo = new PrinterInfo();
                            newprinterInfo.FromXml(nd);
                            // Profiles without a type are dropped; a duplicate type replaces the
                            // earlier profile.
                            if (newprinterInfo.PrinterType != null)
                                PrintinfoList[newprinterInfo.PrinterType] = newprinterInfo;
                        }
                        else if (name.Equals("PaperInfo", StringComparison.OrdinalIgnoreCase))
                        {
                            PaperInfo paper = new PaperInfo();
                            paper.FromXml(nd);
                            paperInfo = paper;
                        }
                        else if (name.Equals("SerialInfo", StringComparison.OrdinalIgnoreCase))
                        {
                            SerialNode serial = new SerialNode();
                            serial.FromXml(nd);
                            // LoadPosValue receives this label before the node is stored in
                            // SerialSet.
                            serial.LoadPosValue(this);
                            SerialSet.Put(serial.Name, serial);
                        }
                        else
                        {
                            String content = nd.InnerText;
                            FieldValue.SetValue(this, name, content);
                        }
                    }
                    catch (Exception e)
                    {
                        Clog.V("解析头：" + e.Message);
                    }
                }
            }
            // Only a null BkgContent triggers loading from BkgPath; an empty string from the
            // header is left as is.
            if (this.BkgContent == null && !BkgPath.IsNullOrEmpty())
            {
                this.BkgContent = BRAVATIXBitmap.LoadBmpContentFromFile(BkgPath);
            }
        }

        /// <summary>
        /// The "type" attribute is parsed as an integer and cast to ELEMENTTYPE; a missing or
        /// non-numeric attribute throws out of this method, while unlisted type values just produce
        /// no element. An element whose own FromXml throws is logged and left out of the list.
        /// </summary>
        private List<ElementBase> LoadElements(XmlNode ndElements)
        {
            List<ElementBase> eles = new List<ElementBase>();
            XmlNodeList nds = ndElements.ChildNodes;
            for (int i = 0; i < nds.Count; i++)
            {
                XmlNode nd = nds.Item(i);
                if (nd.NodeType != XmlNodeType.Text)
                {
                    ELEMENTTYPE type = (ELEMENTTYPE)int.Parse(nd.Attributes.GetNamedItem("type").InnerText);
                    ElementBase e = null;
                    switch (type)
                    {
                        case ELEMENTTYPE.BARCODE1D:
                            e = new ElementBarcode1d(this);
                            break;
                        case ELEMENTTYPE.BARCODE2D:
                            e = new ElementBarcode2d(this);
                            break;
                        case ELEMENTTYPE.IMAGE:
                            e = new ElementImage(this);
                            break;
                        case ELEMENTTYPE.LINE:
                            e = new ElementLine(this);
                            break;
                        case ELEMENTTYPE.SHAPE:
                            e = new ElementShape(this);
                            break;
                        case ELEMENTTYPE.LOGO:
                            e = new ElementLogo(this);
                            break;
                        case ELEMENTTYPE.FREEDRAW:
                            e = new ElementFreeDraw(this);
                            break;
                        case ELEMENTTYPE.OBJECT:
                            e = new ElementObject(this);
                            break;
                        case ELEMENTTYPE.TEXT:
                            e = new ElementText(this);
                            break;
                        case ELEMENTTYPE.TABLE:
                            e = new ElementTable(this);
                            break;
                        case ELEMENTTYPE.RING:
                            e = new ElementRing(this);
                            break;
                        case ELEMENTTYPE.RFID:
                            e = new ElementRfid(this);
                            break;
                        case ELEMENTTYPE.PARAMETER:
                            e = new ElementParam(this);
                            break;
                        case ELEMENTTYPE.HOTSPOT:
                            e = new ElementHotspot(this);
                            break;
                        case ELEMENTTYPE.COMPOSITE:
                            e = new ElementComposite(this);
                            break;
                    }
                    if (e != null)
                    {
                        try
                        {
                            e.FromXml(nd);
                            eles.Add(e);
                        }
                        catch (Exception ex)
                        {
                            Clog.V("解析：" + e.Type + ":" + ex.Message);
                        }
                    }
                }
            }
            // Linking runs after every element is built so a composite can name members that
            // appear before or after it; IDs are looked up in this list first, then in
            // ElementsInner, and unmatched IDs are ignored.
            foreach (ElementBase item in eles)
            {
                if (item.Type == ELEMENTTYPE.COMPOSITE)
                {
                    ElementComposite ec = item as ElementComposite;
                    foreach (string fid in ec.Members)
                    {
                        ElementBase child = eles.Find(ccel => ccel.ID.Equals(fid)) ?? InnerElementFindById(fid);
                        if (child != null)
                        {
                            child.ParentID = ec.ID;
                        }
                    }
                }
            }

            return eles;
        }

        /// <summary>
        /// Maps the name to a printer type through PrinterInfo.ToPrinterType and then behaves like
        /// ChangePrinter.
        /// </summary>
        public void ChangePrinterByName(String printerName)
        {
            String ptype = PrinterInfo.ToPrinterType(printerName);
            ChangePrinter(ptype);
        }
        /// <summary>
        /// An unknown type leaves the current profile and PrinterName unchanged.
        /// </summary>
        public void ChangePrinter(string ptype)
        {
            if (this.PrintinfoList.ContainsKey(ptype))
            {
                this.PrintinfoList.TryGetValue(ptype, out this.printerInfo);
                this.PrinterName = printerInfo.PrinterName;
            }
        }
        /// <summary>
        /// Reuses the profile for ptype or creates and registers a new one, and makes it current.
        /// An empty printerName keeps the existing names, but direction, offsets and the fix value
        /// are always overwritten, so omitted offsets reset to 0.
        /// </summary>
        public void AddPrinter(string ptype, String printerName, int rotated, float hoffset = 0, float voffset = 0, int Fix = 0)
        {
            if (this.PrintinfoList.ContainsKey(ptype))
            {
                this.PrintinfoList.TryGetValue(ptype, out this.printerInfo);
            }
            else
            {
                this.printerInfo = new PrinterInfo();
                this.printerInfo.PrinterType = ptype;
                this.PrintinfoList.Add(ptype, printerInfo);
            }
            if (!printerName.Equals(""))
            {
                this.printerInfo.PrinterName = printerName;
                PrinterName = printerName;
            }
            this.printerInfo.PrintDirect = rotated;
            this.printerInfo.LeftMargin = hoffset;
            this.printerInfo.TopMargin = voffset;
            this.printerInfo.PrinterFix = Fix;
        }

        /// <summary>
        /// Writes the header (fields, every printer profile, paper, serial nodes), then
        /// "elementsB", then "elements"; that order lets LoadElements resolve composite members
        /// held in ElementsInner. Saving also sets Version and renumbers each element's Index.
        /// </summary>
        public string ToXml()
        {
            XmlDocument document = new XmlDocument();
            XmlElement eleLabel = document.CreateElement("label");
            document.AppendChild(eleLabel);

            XmlElement eleHeader = document.CreateElement("header");
            eleLabel.AppendChild(eleHeader);

            // 保存当前版本
            this.Version = LastModelVersion;
            FieldValue.Field2Xmldoc(document, eleHeader, this);

            foreach (PrinterInfo info in this.PrintinfoList.Values)
            {
                info.ToXml(document, eleHeader);
            }

            this.paperInfo.ToXml(document, eleHeader);
            foreach (var e in SerialSet.ToList())
            {
                e.ToXml(document, eleHeader);
            }

            {
                XmlElement eleElements = document.CreateElement("elementsB");
                eleLabel.AppendChild(eleElements);
                for (int i = 0; i < ElementsInner.Count; i++)
                {
                    ElementBase ce = ElementsInner[i];
                    ce.Index = i;
                    ce.ToXml(document, eleElements);
                }
            }

            {
                XmlElement eleElements = document.CreateElement("elements");
                eleLabel.AppendChild(eleElements);
                for (int i = 0; i < Elements.Count; i++)
                {
                    ElementBase ce = Elements[i];
                    ce.Index = i;
                    ce.ToXml(document, eleElements);
                }
            }

            return document.Xmldoc2Str();
        }

        /// <summary>
        /// Example: homex -2 at scale 2 gives MM2Px(2) times 2, truncated toward zero by the int
        /// cast.
        /// </summary>
        public int DispLeft()
        {
            return (int)(UnitConvert.MM2Px(-this.homex) * scale);
        }

        public int DispTop()
        {
            return (int)(UnitConvert.MM2Px(-this.homey) * scale);
        }

        //显示宽度
        public int DisplayTWidth()
        {
            // Uses TWidth, so the tail is included for Style 1, unlike DisplayWidth.
            return (int)(UnitConvert.MM2Px(TWidth) * scale);
        }

        public int DisplayWidth()
        {
            return (int)(UnitConvert.MM2Px(Width) * scale);
        }

        public int DisplayHeight()
        {
            return (int)(UnitConvert.MM2Px(Height) * scale);
        }

        /// <summary>
        /// Returns the larger of Height and the lowest bottom edge among printable elements, where
        /// the extent added to ElementTop is chosen by IsVertical: Height 30 with an element at top
        /// 25 and extent 10 gives 35.
        /// </summary>
        public float CalcLabelHeight()
        {
            float H = Height;
            foreach (var c in Elements)
            {
                if (c.IsPrint)
                {
                    float h = c.ElementTop + (c.IsVertical() ? c.ElementHeight : c.ElementWidth);
                    if (h > H)
                    {
                        H = h;
                    }
                }
            }
            return H;
        }

        /// <summary>
        /// Pushes the same scale and origin to each element in Elements (not ElementsInner) and
        /// clears each one's moving flag.
        /// </summary>
        public void SetScalePos(float scale, float px, float py, bool UseDisplay = false)
        {
            this.scale = scale;
            this.homex = px;
            this.homey = py;
            foreach (ElementBase ce in Elements)
            {
                ce.ismoving = false;
                ce.SetScalePos(scale, px, py);
            }
        }

        /// <summary>
        /// First match in list order on either ID or Name; ElementsInner is not searched and a null
        /// id returns null.
        /// </summary>
        public ElementBase GetElementById(string id)
        {
            if (id == null)
                return null;
            for (int i = 0; i < this.Elements.Count; i++)
            {
                ElementBase celement = this.Elements[i];
                if (id.Equals(celement.ID) || id.Equals(celement.Name))
                {
                    return celement;
                }
            }
            return null;
        }

        public void AddElement(ElementBase cel)
        {
            // Index is the position before appending, so the new element goes last and is painted
            // over the rest.
            cel.Index = this.Elements.Count;
            this.Elements.Add(cel);
        }

        /// <summary>
        /// Calls BuildBackgroundBmp only to refresh the cached BkgBmp; its returned bitmap is not
        /// used here. Clearing the flags afterwards means the next call skips the background unless
        /// something dirties it again.
        /// </summary>
        public void RebuildBitmap()
        {
            if (BkgbmpDirty || LabelSizeDirty)
            {
                BuildBackgroundBmp();
            }
            foreach (ElementBase cel in Elements)
            {
                cel.RebuildBitmap(false);
            }
            BkgbmpDirty = false;
            LabelSizeDirty = false;
        }

        /// <summary>
        /// Source priority is base64 content scaled to display size, then the file path, then
        /// GetBackGroundBMP. Each call then draws the paper outline into a new transparent bitmap
        /// TWidth wide that the caller must dispose, or returns null when CreateBitmap fails.
        /// </summary>
        public Bitmap BuildBackgroundBmp()
        {
            if (BkgBmp == null || BkgbmpDirty || LabelSizeDirty)
            {
                float ww = DisplayWidth();
                float hh = DisplayHeight();
                if (!BkgContent.IsNullOrEmpty())
                {
                    BkgBmp = BRAVATIXBitmap.GetImageFromContent(this.BkgContent, ww, hh, false);
                }
                else if (!BkgPath.IsNullOrEmpty())
                    BkgBmp = BRAVATIXBitmap.LoadBmpFromFile(BkgPath);
                else
                    BkgBmp = GetBackGroundBMP();
            }
            //绘制纸张
            int TW = DisplayTWidth();
            int w = DisplayWidth();
            int h = DisplayHeight();
            Bitmap bitmap = BRAVATIXBitmap.CreateBitmap(TW, h, PixelFormat.Format32bppArgb);
            if (bitmap == null) { return null; };
            Graphics gg = Graphics.FromImage(bitmap);
            gg.Clear(Color.Transparent);
            // Millimetre sizes become display pixels at the current scale, truncated to int.
            int depth = (int)(UnitConvert.MM2Px(RingDepth) * scale);
            int tail = (int)(UnitConvert.MM2Px(TailLength) * scale);
            int tpos = TailPos;
            int radius = (int)(UnitConvert.MM2Px(RoundRadius) * scale);
            int hoff = 0;
            int voff = 0;
            draws.DrawsBitmap.DrawBkg(gg, Style, hoff, voff, w, h, tail, tpos, depth, radius, BkgBmp, IsOriginBMP, RfidUse);
            gg.Dispose();
            return bitmap;
        }

        /// <summary>
        /// Draws a fresh background, rotated when labelrotate is positive, stretched into tw by th,
        /// then disposes what it created.
        /// </summary>
        public void DrawBkg(Graphics g, int labelrotate, int tw, int th)
        {
            Bitmap bmp = BuildBackgroundBmp();
            Bitmap srcBmp = bmp;
            if (labelrotate > 0)
            {
                bmp = BRAVATIXBitmap.BmpRotate(bmp, labelrotate);
            }
            g.DrawImage(bmp, new RectangleF(0, 0, tw, th), new RectangleF(0, 0, bmp.Width, bmp.Height), GraphicsUnit.Pixel);
            bmp.Dispose();
            // BmpRotate may return a new bitmap; the source is disposed separately only when it
            // differs, so a shared bitmap is not disposed twice.
            if (srcBmp != bmp)
                srcBmp.Dispose();
        }

        /// <summary>
        /// The bitmap is always built; CPCL takes precedence over RFID, and with neither the page
        /// keeps whatever m_cmds BeanPage starts with.
        /// </summary>
        public PelriRio.Bean.BeanPage BuildPage(Boolean useCPCL, BuildMode mode, float x, float y, float w, float h)
        {
            PelriRio.Bean.BeanPage page = new PelriRio.Bean.BeanPage();
            page.m_bmp = BuildLabelPrintBitmap(mode, x, y, w, h);
            if (useCPCL || this.CpclMode == 1)
            {
                page.m_cmds = BuildCPCLCmds();
            }
            else if (RfidUse)
            {
                page.m_cmds = BuildRFIDCmds();
            }
            return page;
        }

        /// <summary>
        /// Renders printable elements at print DPI. zoom is the print DPI over UnitConvert.m_dpi,
        /// so with a print DPI twice m_dpi a 50 mm width becomes Ceiling(MM2Px(50) * 2) pixels.
        /// SetScalePos leaves the label and every element at this zoom and origin afterwards. Zero
        /// w or h means the full label size.
        /// </summary>
        public Bitmap BuildLabelPrintBitmap(BuildMode mode, float left = 0, float top = 0, float w = 0, float h = 0)
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            UnitConvert.SetCurPrintDPI(PageDpi);
            float zoom = ((float)UnitConvert.m_curPrintDPI / (float)UnitConvert.m_dpi);
            SetScalePos(zoom, -(int)(UnitConvert.MM2Px(left * zoom)), -(int)(UnitConvert.MM2Px(top * zoom)));

            float ww = (w != 0 ? w : Width);
            int W = (int)(Math.Ceiling(UnitConvert.MM2Px(ww) * zoom));
            float hh = (h != 0 ? h : Height);
            int H = (int)(Math.Ceiling(UnitConvert.MM2Px(hh) * zoom));
            int depth = (int)(Math.Ceiling(UnitConvert.MM2Px(RingDepth) * zoom));
            int tail = (int)(Math.Ceiling(UnitConvert.MM2Px(TailLength) * zoom));
            int tpos = TailPos;
            int radius = (int)(UnitConvert.MM2Px(RoundRadius) * zoom);
            // Style 1 widens the canvas by the tail so tail content is not clipped.
            int TW = (Style != 1) ? W : (W + tail);
            Bitmap bitmap = new Bitmap(TW, H, PixelFormat.Format32bppArgb);
            Graphics gg = Graphics.FromImage(bitmap);

            gg.PixelOffsetMode = PixelOffsetMode.HighQuality;
            gg.SmoothingMode = SmoothingMode.None;
            // Print output gets a white ground; other modes stay transparent so a background can
            // be laid under them later.
            gg.Clear(mode != BuildMode.PRINT ? Color.Transparent : Color.White);
            foreach (ElementBase e in this.Elements)
            {
                if (!e.IsPrint) //不是打印元素
                    continue;
                // Selection is cleared before drawing so editor selection state does not reach the
                // output.
                e.UnSelect(true);
                //文本标签元素
                if (e is ElementText eleText)
                {
                    //如果设置跟输元素，则根据跟随元素自动设置自身位置
                    if (!eleText.FollowPos.IsNullOrEmpty())
                    {
                        ElementBase eleFollow = GetElementById(eleText.FollowPos);
                        if (eleFollow != null)
                        {
                            eleText.ElementLeft = eleFollow.ElementLeft;
                            // The following text is placed directly below the referenced element
                            // at the same left edge; the reference is found by ID or Name, and
                            // elements are processed in list order.
                            eleText.ElementTop = eleFollow.ElementTop + eleFollow.ElementHeight;
                        }
                    }
                    if (!eleText.FollowFont.IsNullOrEmpty())
                    {
                        ElementText eleFollow = GetElementById(eleText.FollowFont) as ElementText;
                        if (eleFollow != null)
                        {
                            eleText.FontName = eleFollow.FontName;
                            // Copies the referenced text's justified size rather than its nominal
                            // one and sets FontSizeStyle to 1.
                            eleText.FontSize = eleFollow.fontSizeJustified;
                            eleText.FontSizeStyle = 1;
                        }
                    }
                }
                e.BuildBitmap(false);
                e.DrawInLabel(gg, mode, false);
            }
            gg.Dispose();
            //遮罩
            if (this.MaskOn)
            {
                if (!this.MaskContent.IsNullOrEmpty())
                {
                    // With empty MaskContent the previously cached MaskBmp is used as is.
                    this.MaskBmp = BRAVATIXBitmap.GetImageFromContent(this.MaskContent, TW, H, true);
                }
                Bitmap masked = BRAVATIXBitmap.SubBitmap(bitmap, MaskBmp);
                // SubBitmap may return the same bitmap, so the original is disposed only when a
                // new one came back.
                if (masked != bitmap)
                    bitmap.Dispose();
                bitmap = masked;
            }
            if (mode == BuildMode.PREVIEW)
            {
                if (!this.BkgContent.IsNullOrEmpty())
                {
                    // Replaces the cached background with one sized for print, which later display
                    // calls then reuse until the cache is refreshed.
                    this.BkgBmp = BRAVATIXBitmap.GetImageFromContent(this.BkgContent, TW, H, false);
                }
                int W2 = (Style != 1) ? W : (W + tail);
                Bitmap bitmap2 = new Bitmap(W2, H, PixelFormat.Format32bppArgb);
                Graphics gg2 = Graphics.FromImage(bitmap2);
                gg2.PixelOffsetMode = PixelOffsetMode.HighQuality;
                gg2.SmoothingMode = SmoothingMode.HighQuality;
                gg2.Clear(Color.Transparent);
                // left and top are passed to DrawBkg as integer offsets without millimetre
                // conversion.
                int hoff = (int)left;
                int voff = (int)top;
                draws.DrawsBitmap.DrawBkg(gg2, Style, hoff, voff, W, H, tail, tpos, depth, radius, BkgBmp, IsOriginBMP, RfidUse);

                // The rendered label is drawn over the background, so the background stays
                // underneath every element.
                gg2.DrawImage(bitmap, 0, 0);
                gg2.Dispose();
                bitmap.Dispose();
                bitmap = bitmap2;
            }
            return bitmap;
        }

        public List<byte[]> BuildCPCLCmds()
        {
            PelriRio.Bean.BeanPage page = new PelriRio.Bean.BeanPage();
            // The area height is the label Height converted by MM2PrintPX; the other arguments are
            // fixed values.
            page.PrintAreaSize("0", "200", "200", UnitConvert.MM2PrintPX(this.Height) + "", "1");
            foreach (ElementBase ce in this.Elements)
            {
                // Each element appends its own commands to the shared page before Form and Print
                // close it.
                ce.BuildCPCL(page, "");
            }
            page.Form();
            page.Print(0);
            return page.m_cmds;
        }

        public List<byte[]> BuildRFIDCmds()
        {
            List<byte[]> cmds = new List<byte[]>();
            // Only the first RFID element in list order contributes; with none, or a null result
            // from it, the list is empty.
            ElementRfid eleRF = FindFirstRfidElement();
            if (eleRF != null)
            {
                List<byte[]> cs = eleRF.BuildRFIDCmd("");
                if (cs != null)
                    cmds.AddRange(cs);
            }
            return cmds;
        }

        public ElementRfid FindFirstRfidElement()
        {
            foreach (ElementBase ele in Elements)
            {
                if (ele.Type == ELEMENTTYPE.RFID)
                    return ele as ElementRfid;
            }
            return null;
        }

        public ElementParam FindParamElement(string iD)
        {
            foreach (ElementBase ele in Elements)
            {
                // Matches by ID only, unlike GetElementById, and string.Equals tolerates a null ID
                // on either side.
                if (ele.Type == ELEMENTTYPE.PARAMETER && string.Equals(ele.ID, iD))
                    return ele as ElementParam;
            }
            return null;
        }

        //预览赋值
        public void SetData(DataRow dr)
        {
            // Evaluates every element with index 0 in plain list order, without the dependency
            // passes of Eval_preview, then rebuilds each bitmap.
            foreach (var ele in Elements)
            {
                ele.UnSelect(true);
                ele.Eval_preview(dr, 0);
                ele.ismoving = false;
                ele.BuildBitmap(false);
            }
        }

        /// <summary>
        /// Elements with no dependencies are evaluated first; dependents follow in one list-order
        /// pass and only when RelysEvaluated reports their inputs ready.
        /// </summary>
        public void Eval_edit(bool bBuildBitmap)
        {
            foreach (var ele in Elements)
            {
                if (!ele.RelyOn)
                    ele.Eval_edit();
            }
            foreach (var ele in Elements)
            {
                if (ele.RelyOn && ele.RelysEvaluated())
                    ele.Eval_edit();
            }
            if (bBuildBitmap)
            {
                foreach (var ele in Elements)
                {
                    ele.BuildBitmap(false);
                }
            }
        }

        /// <summary>
        /// Same two-pass order as Eval_edit but evaluated against the row, always with index 0.
        /// </summary>
        public void Eval_preview(DataRow dr, bool bBuildBitmap, int instanceIDX)
        {
            foreach (var ele in Elements)
            {
                if (!ele.RelyOn)
                    ele.Eval_preview(dr, 0);
            }
            foreach (var ele in Elements)
            {
                if (ele.RelyOn && ele.RelysEvaluated())
                    ele.Eval_preview(dr, 0);
            }
            if (bBuildBitmap)
            {
                foreach (var ele in Elements)
                {
                    ele.BuildBitmap(false);
                }
            }
        }

        /// <summary>
        /// Evaluates everything once, then repeats passes over dependents not yet marked
        /// isevaluated whose inputs are ready. A pass that succeeds for an element marks it and
        /// asks for another pass, so each pass can unlock elements relying on ones marked in the
        /// previous pass; a pass that marks nothing ends the loop. Always returns true.
        /// </summary>
        public bool Eval_print(DataRow dr, int labelidx)
        {
            foreach (var ele in Elements)
            {
                ele.Eval_print(dr, labelidx);
            }
            bool first = true;
            while (first)
            {
                first = false;
                foreach (var ele in Elements)
                {
                    if (!ele.RelyOn || ele.isevaluated || !ele.RelysEvaluated()) continue;
                    if (ele.Eval_print(dr, labelidx))
                    {
                        ele.isevaluated = true;
                        first = true;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Outside preview only printable elements are drawn. A failing element is logged and the
        /// rest continue, and it still counts as drawn; when nothing was drawn, a 5 by 5
        /// ElementShape at 0,0 is drawn instead.
        /// </summary>
        public void BuildPdfPage(PdfContentByte cb, float WW, float HH, float XOff, float YOff, bool bPreview = false)
        {
            if (bPreview)
            {
                var rect = new iTextSharp.text.Rectangle(0, 0, WW, HH);
                rect.BackgroundColor = new iTextSharp.text.BaseColor(233, 200, 200);
            }
            bool drawed = false;
            foreach (ElementBase ce in Elements)
            {
                if (!bPreview && !ce.IsPrint)
                {
                    continue;
                }
                try
                {
                    ce.DrawPdf(cb, WW, HH, XOff, YOff);
                }
                catch (Exception ex)
                {
                    Clog.W("绘制PDF:" + ex.Message);
                }
                drawed = true;
            }
            if (!drawed)
            {
                ElementShape eleShape = new ElementShape(this, 0, 0, 5, 5, 0.2f, 0f);
                eleShape.DrawPdf(cb, WW, HH, XOff, YOff);
            }
        }

        public void ChangeSelect()
        {
            selectChanged = true;
        }

        /// <summary>
        /// Returned in layer order, the same order as Elements.
        /// </summary>
        public List<ElementBase> GetSelectList()
        {
            List<ElementBase> selectedEles = new List<ElementBase>();
            foreach (var ele in this.Elements)
            {
                if (ele.IsSelected)
                {
                    selectedEles.Add(ele);
                }
            }
            return selectedEles;
        }

        public void UnSelectAll()
        {
            foreach (var ele in this.Elements)
            {
                ele.UnSelect(false);
            }
            selectChanged = true;
        }
        /// <summary>
        /// Compares by reference, so passing null unselects every element.
        /// </summary>
        public void UnselectAllExcept(ElementBase ele)
        {
            foreach (var c in this.Elements)
            {
                if (ele != c)
                {
                    c.UnSelect(false);
                }
            }
            selectChanged = true;
        }

        public ElementBase FirstSelected()
        {
            foreach (ElementBase ele in this.Elements)
            {
                if (ele.IsSelected)
                {
                    return ele;
                }
            }
            return null;
        }
        /// <summary>
        /// Shows a toast and returns true when any selected element is locked; otherwise returns
        /// false without a message.
        /// </summary>
        public bool HasLockedElementWarning()
        {
            if (HasLockedElement())
            {
                BRAVATIXToast.Show("所选元素有被锁定，操作不允许", 2);
                return true;
            }
            return false;
        }
        public bool HasLockedElement()
        {
            foreach (var ele in Elements)
            {
                if (ele.IsSelected && ele.IsLock)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Replaces a null list with CreateDefaultFields, which is an empty list; an existing list
        /// is kept.
        /// </summary>
        public void CheckDataFields()
        {
            if (DatafieldName == null)
            {
                this.DatafieldName = CreateDefaultFields();
            }
        }

        public List<string> CreateDefaultFields()
        {
            return new List<string>();
        }

        /// <summary>
        /// Compares the "|"-joined current fields with the "|"-joined defaults.
        /// </summary>
        public bool IsDefaultFields()
        {
            string have = DatafieldName.ListStrToStr("|");
            string defa = CreateDefaultFields().ListStrToStr("|");
            return defa.Equals(have);
        }

        public int GetDataNum()
        {
            if (dataSet != null)
                return dataSet.Rows.Count;
            return 0;
        }

        /// <summary>
        /// With 3 rows, indexes 0 to 2 return rows and -1 or 3 return null; a null table also
        /// returns null.
        /// </summary>
        public DataRow GetDataRow(int idx)
        {
            if (dataSet == null || idx < 0 || idx > dataSet.Rows.Count - 1)
                return null;
            return dataSet.Rows[idx];
        }

        public DataRow GetCurDataRow()
        {
            return GetDataRow(Dataidx);
        }

        /// <summary>
        /// True only for a non-null table with at least one row.
        /// </summary>
        public bool HasDataSet()
        {
            return dataSet != null && dataSet.Rows != null && dataSet.Rows.Count > 0;
        }

        public void ClearDataSet()
        {
            if (dataSet == null)
                return;
            dataSet = null;
            Dataidx = 0;
        }

        /// <summary>
        /// Removes only the first element with a matching ID.
        /// </summary>
        public void InnerElementsRemoveById(string id)
        {
            for (int i = 0; i < ElementsInner.Count; i++)
            {
                if (ElementsInner[i].ID.Equals(id))
                {
                    ElementsInner.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// An element whose ID is already present is ignored, keeping IDs unique in ElementsInner;
        /// an empty ID always adds, since the lookup returns null for it.
        /// </summary>
        public void InnerElementsAdd(ElementBase cel)
        {
            if (InnerElementFindById(cel.ID) != null)
                return;
            ElementsInner.Add(cel);
        }

        /// <summary>
        /// Null or empty id returns null; otherwise the first element with that ID.
        /// </summary>
        public ElementBase InnerElementFindById(string id)
        {
            if (id.IsNullOrEmpty())
                return null;
            for (int i = 0; i < ElementsInner.Count; i++)
            {
                ElementBase ele = ElementsInner[i];
                if (ele.ID.Equals(id))
                {
                    return ele;
                }
            }
            return null;
        }

        /// <summary>
        /// Replaces the first match in place, keeping its position; no match leaves the list
        /// unchanged.
        /// </summary>
        internal void ReplaceElementsB(string id, ElementBase ee)
        {
            for (int i = 0; i < ElementsInner.Count; i++)
            {
                ElementBase ele = ElementsInner[i];
                if (id.Equals(ele.ID))
                {
                    ElementsInner[i] = ee;
                    break;
                }
            }
        }

        /// <summary>
        /// Same in-place replacement for Elements; the new element's Index is not updated here.
        /// </summary>
        internal void ReplaceElement(string id, ElementBase ee)
        {
            for (int i = 0; i < Elements.Count; i++)
            {
                ElementBase ele = Elements[i];
                if (id.Equals(ele.ID))
                {
                    Elements[i] = ee;
                    break;
                }
            }
        }

        /// <summary>
        /// Splits Elements into selected and unselected lists, each keeping its relative order, and
        /// rebuilds the list. Mode 0 puts the selected block after all unselected ones and mode 3
        /// before them. Modes 1 and 2 insert it among the unselected at a position derived from the
        /// highest selected index: with [A,B,C,D] and C selected, mode 1 gives idx 3 and [A,B,D,C],
        /// mode 2 gives idx 1 and [A,C,B,D].
        /// </summary>
        public void SetLayer(int layermode)
        {
            List<ElementBase> es = new List<ElementBase>();
            List<ElementBase> selected = new List<ElementBase>();
            List<ElementBase> uns = new List<ElementBase>();
            int idx = 0;
            int minidx = -1;
            int maxidx = -1;
            foreach (var ce in Elements)
            {
                if (ce.IsSelected)
                {
                    if (minidx != -1)
                        minidx = idx;
                    if (idx > maxidx)
                        maxidx = idx;
                    selected.Add(ce);
                }
                else
                {
                    uns.Add(ce);
                }
                idx++;
            }
            switch (layermode)
            {
                case 0://置底
                    foreach (var ce in uns)
                    {
                        es.Add(ce);
                    }
                    foreach (var ce in selected)
                    {
                        es.Add(ce);
                    }
                    break;
                case 1://上一层
                    idx = maxidx - selected.Count + 2;
                    for (int i = 0; i < uns.Count && i < idx; i++)
                    {
                        es.Add(uns[i]);
                    }
                    foreach (var ce in selected)
                    {
                        es.Add(ce);
                    }
                    for (int i = idx; i < uns.Count; i++)
                    {
                        es.Add(uns[i]);
                    }
                    break;
                case 2://下一层
                    idx = Math.Max(0, maxidx - selected.Count);
                    for (int i = 0; i < uns.Count && i < idx; i++)
                    {
                        es.Add(uns[i]);
                    }
                    foreach (var ce in selected)
                    {
                        es.Add(ce);
                    }
                    for (int i = idx; i < uns.Count; i++)
                    {
                        es.Add(uns[i]);
                    }
                    break;
                case 3://置顶
                    foreach (var ce in selected)
                    {
                        es.Add(ce);
                    }
                    foreach (var ce in uns)
                    {
                        es.Add(ce);
                    }
                    break;
            }
            this.Elements = es;
        }

        public void BuildPage(BuildMode mode = BuildMode.PRINT)
        {
            // Print DPI is set first so evaluation and rendering use the label's resolution.
            UnitConvert.SetCurPrintDPI(this.PageDpi);

            DataTable tdatas = new DataTable();
            DataRow dr = null;
            if (this.dataArgs != null)
            {
                foreach (string k in dataArgs.m_args.Keys)
                {
                    tdatas.Columns.Add(k);
                }
                // With no dataArgs the row stays null and elements are evaluated without data.
                dr = tdatas.Rows.Add(dataArgs.m_args.Values.Cast<object>().ToArray());
            }

            this.Eval_print(dr, 0);

            // Always renders the full label size and leaves CPCL to CpclMode.
            m_page = this.BuildPage(false, mode, 0, 0, Width, Height);
        }

        /// <summary>
        /// Density, speed and quality joined by commas: defaults give "6,3,1".
        /// </summary>
        public string BuildPrintParams()
        {
            return PrintDensity.ToString() + "," + PrintSpeed.ToString() + "," + PrintQuality.ToString();
        }

        /// <summary>
        /// Decodes once at the current display size; later scale changes keep that size until
        /// ResetBitmap or BuildBackgroundBmp replaces it.
        /// </summary>
        public Bitmap GetBackGroundBMP()
        {
            if (this.BkgBmp == null)
            {
                this.BkgBmp = BRAVATIXBitmap.GetImageFromContent(this.BkgContent, DisplayWidth(), DisplayHeight(), false);
            }
            return this.BkgBmp;
        }

        public Bitmap GetMaskBMP()
        {
            if (this.MaskBmp == null)
            {
                this.MaskBmp = BRAVATIXBitmap.GetImageFromContent(this.MaskContent, DisplayWidth(), DisplayHeight(), false);
            }
            return this.MaskBmp;
        }

        /// <summary>
        /// Re-decodes both images at the current display size regardless of what is cached.
        /// </summary>
        public void ResetBitmap()
        {
            this.BkgBmp = BRAVATIXBitmap.GetImageFromContent(this.BkgContent, DisplayWidth(), DisplayHeight(), false);
            this.MaskBmp = BRAVATIXBitmap.GetImageFromContent(this.MaskContent, DisplayWidth(), DisplayHeight(), false);
        }
    }

}
