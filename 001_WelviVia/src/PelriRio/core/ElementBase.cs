using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using System.Xml;
using WelviVia.gl;
using PelriRio.Bean;
using PelriRio.Utils;
using iTextSharp.text.pdf;

#pragma warning disable S2365 // 改变属性类型，使其不引用额外的类型。

namespace PelriRio.core
{
    /// <summary>
    /// Base of every label element: keeps its geometry in millimetres, says where its value comes
    /// from (DataType with Binding, Formula and related fields), caches the last evaluated text in
    /// data and a bitmap in normalBmp, and turns millimetres into view pixels through scale and the
    /// m_px/m_py offsets. Eval_do sets the text and flags the bitmap as stale. BuildBitmap and the
    /// Draw methods then work from that state.
    /// </summary>
    public class ElementBase : Property
    {
        /// <summary>
        /// Last evaluated text. Eval_do compares each new result with it, and only a change marks
        /// the bitmap dirty.
        /// </summary>
        public string data;
        /// <summary>
        /// Owning label. It supplies the current data row, the dataset, the serial set, element
        /// lookup by id and selection notification. Most methods dereference it without a null
        /// check.
        /// </summary>
        public LabelModel m_owner;
        private const string PS_PREFIX = "SERIAL.";
        [BRAVATIXField(Name = "ID")] public string ID { get; set; }
        [BRAVATIXField(Name = "Name")] public string Name { get; set; }
        [BRAVATIXField(Name = "Title")] public string Title { get; set; }
        [BRAVATIXField(Name = "Index", Type = "Integer")] public Int32 Index { get; set; }
        public ELEMENTTYPE Type { get; set; }
        [BRAVATIXField(Name = "parentID")] public string ParentID { get; set; }         // 父对象id
        [BRAVATIXField(Name = "parentRow", Type = "Integer")] public Int32 ParentRow { get; set; }   // 父表格的行
        [BRAVATIXField(Name = "parentCol", Type = "Integer")] public Int32 ParentCol { get; set; }   // 父表格的列
        [BRAVATIXField(Name = "parentAlign", Type = "Integer")] public Int32 ParentAlign { get; set; }
        /// <summary>
        /// The initialisers here and on BkgColor, IsPrint and SerialStep match the Default strings
        /// in their attributes.
        /// </summary>
        [BRAVATIXField(Name = "sizeascell", Type = "Boolean", Default = "true")] public bool SizeAsCell { get; set; } = true;

        /// <summary>
        /// Left, Top, Width and Height are in millimetres and describe the unrotated element.
        /// RWidth and RHeight swap width and height when IsVertical is true.
        /// </summary>
        [BRAVATIXField(Name = "ElementLeft", Name2 = "RectLabelLeft", Type = "Float")] public float ElementLeft { get; set; }
        [BRAVATIXField(Name = "ElementTop", Name2 = "RectLabelTop", Type = "Float")] public float ElementTop { get; set; }
        /// <summary>
        /// IsVertical treats every value except 0, 2 and 180 as vertical, so both small codes and
        /// degree values are handled here.
        /// </summary>
        [BRAVATIXField(Name = "rotation", Name2 = "rate", Type = "Integer")] public Int32 Rotation { get; set; }
        [BRAVATIXField(Name = "ElementWidth", Name2 = "tempWidth", Type = "Float")] public float ElementWidth { get; set; }
        [BRAVATIXField(Name = "ElementHeight", Name2 = "tempHeight", Type = "Float")] public float ElementHeight { get; set; }
        [BRAVATIXField(Name = "FollowPos")] public string FollowPos { get; set; }
        [BRAVATIXField(Name = "FollowFont")] public string FollowFont { get; set; }
        [BRAVATIXField(Name = "UseSvg", Type = "Boolean")] public bool UseSvg { get; set; }
        [BRAVATIXField(Name = "reverse", Type = "Boolean")] public bool Reverse { get; set; }
        /// <summary>
        /// Any value above zero mirrors the bitmap in GetRotatedBmp, and the value is passed on as
        /// the mirror mode.
        /// </summary>
        [BRAVATIXField(Name = "mirror", Type = "Integer")] public Int32 Mirror { get; set; }
        [BRAVATIXField(Name = "isLock", Type = "Boolean")] public bool IsLock { get; set; }
        [BRAVATIXField(Name = "isClosed", Type = "Boolean", Default = "false")] public bool IsClosed { get; set; }
        [BRAVATIXField(Name = "color", Type = "Integer")] public Int32 Color { get; set; }
        [BRAVATIXField(Name = "bkgcolor", Type = "Integer", Default = "1")] public Int32 BkgColor { get; set; } = 1;
        [BRAVATIXField(Name = "isPrint", Type = "Boolean", Default = "true")] public bool IsPrint { get; set; } = true;
        /// <summary>
        /// Selects the branch of Eval_do that produces the raw values.
        /// </summary>
        [BRAVATIXField(Name = "datatype", Type = "Integer")] public DATATYPE DataType { get; set; }
        [BRAVATIXField(Name = "relyon", Type = "Boolean")] public bool RelyOn { get; set; }
        [BRAVATIXField(Name = "relys", Type = "ListString")] public List<String> Relys { get; set; }
        [BRAVATIXField(Name = "content", Name2 = "_content", Type = "UTF8String")] public string Content { get; set; }
        /// <summary>
        /// Each entry is one of three kinds: "$" plus another element's id, a name with a "(...)"
        /// script suffix, or a serial name or column name.
        /// </summary>
        [BRAVATIXField(Name = "binding", Name2 = "dataSourceColName", Type = "ListString")] public List<String> Binding { get; set; }
        /// <summary>
        /// An empty formula concatenates the values. "fn:" calls an embedded function, "js:" runs a
        /// script, and anything else is a template with {{name}} placeholders.
        /// </summary>
        [BRAVATIXField(Name = "formula", Type = "UTF8String")] public string Formula { get; set; }
        /// <summary>
        /// When true, the Formula step also applies to data types other than DATASOURCE.
        /// </summary>
        [BRAVATIXField(Name = "formulaall", Type = "Boolean")] public bool FormulaAll { get; set; }
        /// <summary>
        /// Within this class, the serial fields are only read by FromXml when it converts an old
        /// serial element.
        /// </summary>
        [BRAVATIXField(Name = "serialName")] public string SerialName { get; set; }
        [BRAVATIXField(Name = "serialFormat")] public string SerialFormat { get; set; }
        [BRAVATIXField(Name = "serialPos")] public string SerialPos { get; set; }
        [BRAVATIXField(Name = "serialType", Type = "Integer")] public Int32 SerialType { get; set; }
        [BRAVATIXField(Name = "serialStep", Type = "Integer", Default = "1")] public Int32 SerialStep { get; set; } = 1;
        [BRAVATIXField(Name = "datetimeformat")] public string DatetimeFormat { get; set; }
        [BRAVATIXField(Name = "dateOffset")] public string DateOffset { get; set; }
        [BRAVATIXField(Name = "userattr", Type = "Integer")] public Int32 Userattr { get; set; }
        [BRAVATIXField(Name = "deviceattr", Type = "Integer")] public Int32 Deviceattr { get; set; }
        [BRAVATIXField(Name = "cloudRequest")] public string CloudRequest { get; set; }
        [BRAVATIXField(Name = "cloudRespond")] public string CloudRespond { get; set; }
        [BRAVATIXField(Name = "cloudParam")] public string CloudParam { get; set; }
        [BRAVATIXField(Name = "inputMethod", Type = "Integer")] public Int32 InputMethod { get; set; }
        [BRAVATIXField(Name = "inputArgs")] public string InputArgs { get; set; }
        [BRAVATIXField(Name = "inputPrompt")] public string InputPrompt { get; set; }
        [BRAVATIXField(Name = "inputTitle")] public string InputTitle { get; set; }

        /// <summary>
        /// Unrotated cached image. GetRotatedBmp derives the drawn image from it, and when it is
        /// null no bitmap is drawn.
        /// </summary>
        public Bitmap normalBmp = null;
        /// <summary>
        /// m_px and m_py are millimetre offsets, subtracted before converting to view pixels.
        /// </summary>
        public float m_px;
        public float m_py;
        /// <summary>
        /// Read by other elements while they evaluate in print mode: if it is false, a "$"
        /// reference to this element makes their Eval_do return false.
        /// </summary>
        public bool isevaluated = false;
        public bool sizeChanged = false;
        private bool _isselected = false;
        public bool isclicked = false;
        public bool isresize = false;
        public int zoomdirect = 0;
        public bool isselectedsave;
        public bool ismoving = false;
        /// <summary>
        /// DPI used by Px2MMByCurDpi.
        /// </summary>
        public float MCurDpi;
        public string SvgStr;
        /// <summary>
        /// Both dirty flags start as true so the first evaluation and the first build always run.
        /// </summary>
        private bool _BmpIsDirty = true;
        private bool _ValIsDirty = true;

        /// <summary>
        /// Applies the steps in a fixed order: rotate, then mirror if Mirror &gt; 0, then
        /// black/white reverse if Reverse is set. Returns null when there is no cached bitmap.
        /// </summary>
        public Bitmap GetRotatedBmp()
        {
            if (normalBmp == null)
                return null;
            Bitmap re_bmp = BRAVATIXBitmap.BmpRotate(normalBmp, Rotation);
            if (Mirror > 0)
                re_bmp = BRAVATIXBitmap.BmpMirror(re_bmp, Mirror);
            if (Reverse)
                re_bmp = BRAVATIXBitmap.ToBWReverseBmp(re_bmp);
            return re_bmp;
        }

        /// <summary>
        /// The setter logs every change. SetBmpDirty writes the field directly and skips the log.
        /// </summary>
        public bool BmpIsDirty
        {
            get => _BmpIsDirty;
            set
            {
                if (value)
                    Clog.D("SetBmp Dirty:" + Type + ":" + ID);
                else
                    Clog.D("SetBmp Valid:" + Type + ":" + ID);
                _BmpIsDirty = value;
            }
        }
        /// <summary>
        /// Setting it to true also marks the bitmap dirty, because a new value needs a new image.
        /// Setting it to false leaves BmpIsDirty alone.
        /// </summary>
        public bool ValIsDirty
        {
            get => _ValIsDirty;
            set
            {
                if (value)
                {
                    Clog.D("SetValDirty");
                    BmpIsDirty = true;
                }
                else
                {
                    Clog.D("SetValValid");

                }
                _ValIsDirty = value;
            }
        }

        public void SetBmpDirty() => _BmpIsDirty = true;
        /// <summary>
        /// View zoom factor: MM2ViewPx multiplies millimetres by it and ViewPx2MM divides pixels by
        /// it.
        /// </summary>
        public float scale = 1;

        /// <summary>
        /// Sets only the owner and an empty Binding list; every other member keeps its default.
        /// </summary>
        public ElementBase(LabelModel lb)
        {
            this.m_owner = lb;
            this.Binding = new List<String>();

        }
        /// <summary>
        /// Stores the geometry as given and resets the view offsets to 0, keeping the current
        /// scale.
        /// </summary>
        public ElementBase(LabelModel lb, ELEMENTTYPE type, String content, float x, float y, float w, float h, bool needName)
        {
            this.m_owner = lb;
            Binding = new List<String>();
            Type = type;
            Content = content;
            ElementLeft = x;
            ElementTop = y;
            ElementWidth = w;
            ElementHeight = h;
            SetScalePos(scale, 0, 0);
        }

        /// <summary>
        /// Copies only the value-source settings and a null source is ignored. Relys and Binding
        /// are assigned by reference, so afterwards both elements share the same lists.
        /// </summary>
        public void CopyValue(ElementBase m_ele)
        {
            if (m_ele == null)
                return;
            this.data = m_ele.data;
            this.DataType = m_ele.DataType;
            this.RelyOn = m_ele.RelyOn;
            this.Relys = m_ele.Relys;
            this.Content = m_ele.Content;
            this.Binding = m_ele.Binding;
            this.Formula = m_ele.Formula;
            this.DatetimeFormat = m_ele.DatetimeFormat;
            this.DateOffset = m_ele.DateOffset;
            this.Userattr = m_ele.Userattr;
        }

        /// <summary>
        /// Edit mode (0), using the owner's current row. A null owner gives a null row, but the
        /// DATASOURCE branch still uses m_owner.
        /// </summary>
        public virtual bool Eval_edit()
        {
            DataRow dr = m_owner?.GetCurDataRow();

            bool isOk = this.Eval_do(dr, 0, 0);
            return isOk;
        }

        /// <summary>
        /// Preview mode (1). labelidx feeds the "#" in binding scripts.
        /// </summary>
        public virtual bool Eval_preview(DataRow dr, int labelidx)
        {
            bool isOk = this.Eval_do(dr, 1, labelidx);
            return isOk;
        }

        /// <summary>
        /// Print mode (2). It can return false when a referenced element has not been evaluated
        /// yet.
        /// </summary>
        public virtual bool Eval_print(DataRow dr, int labelidx)
        {
            bool isOk = this.Eval_do(dr, 2, labelidx);
            return isOk;
        }

        /// <summary>
        /// Builds two parallel lists, names (expArrays) and values (valArrays), according to
        /// DataType, combines them, and stores the result in data. isPrint is 0 for edit, 1 for
        /// preview and 2 for print. The only false result is a print-mode "$" reference to an
        /// unevaluated element, and in that case data is left unchanged.
        /// </summary>
        public bool Eval_do(DataRow dr, int isPrint, int labelidx)
        {
            List<String> expArrays = new List<String>();
            List<String> valArrays = new List<String>();
            String newContent;
            Int32 expcount;
            switch (DataType)
            {

                case DATATYPE.CONSTANT:

                    // A null Content adds no entry, so without the formula step the result is "".
                    if (Content != null)
                    {
                        expArrays.Add("V1");
                        valArrays.Add(Content);
                    }
                    break;
                case DATATYPE.DATASOURCE:
                    {
                        var temp = Binding.Count;
                        expcount = 0;
                        // With no bindings, Content stands in as the single value "V1". The break
                        // leaves the switch.
                        if (temp == 0)
                        {
                            expArrays.Add("V1");
                            valArrays.Add(Content);
                            break;
                        }
                        foreach (var bind in Binding)
                        {
                            var s = bind;
                            string expstr = "";
                            // A "$id" entry takes the referenced element's current data. An
                            // unknown id gives "".
                            if (s.StartsWith("$"))
                            {
                                var ps = m_owner.GetElementById(s.Substring(1));
                                if (ps != null && isPrint == 2 && !ps.isevaluated) return false;
                                if (ps != null) expstr = ps.data;
                            }
                            else
                            {
                                // Example: binding "ROW(#+1)" with labelidx 3 gives the script
                                // "({{A}}+1)" with A = 3. If that evaluates to 4.0, s becomes
                                // "ROW4". Only the text between the first and the second "(" is
                                // kept. The result must unbox as a double and is truncated to int.
                                if (s.Contains("("))
                                {
                                    var ss = s.Split('(');
                                    var sss = ("(" + ss[1]).Replace("#", "{{A}}");
                                    var val = ScriptEngine.Eval("jscript", sss,
                                        new KeyValuePair<string, object>("A", labelidx)
                                    );
                                    s = ss[0] + (int)((double)val);
                                }
                                // A serial with this name takes precedence over a data column with
                                // the same name.
                                SerialNode sn = m_owner.SerialSet.Get(s);
                                if (sn != null)
                                {
                                    expstr = sn.Value;
                                }
                                else
                                {

                                    // With no row supplied, the first dataset row is used. If the
                                    // column is missing, the value stays "".
                                    if (dr == null && m_owner.HasDataSet())
                                        dr = m_owner.dataSet.Rows[0];
                                    if (dr != null)
                                    {
                                        if (dr.Table.Columns[s] != null)
                                            expstr = dr[s].ToString();

                                    }
                                    else
                                        expstr = isPrint == 0 ? s : "";
                                }
                            }
                            // The recorded name is the rewritten one, so a template needs
                            // {{ROW4}}, not the script form.
                            expArrays.Add(s);
                            valArrays.Add(expstr);
                            expcount++;
                        }
                        break;
                    }
                case DATATYPE.DATETIME:
                    {
                        var fmt = DatetimeFormat;
                        // Wraps a bare pattern as an argument-0 format: "yyyy-MM-dd" becomes
                        // "{0:yyyy-MM-dd}", and null becomes "{0:}". Formats starting with "{" and
                        // the value "0" pass through unchanged.
                        if ((fmt == null) || (!fmt.StartsWith("{") && !"0".Equals(fmt)))
                            fmt = "{0:" + fmt + "}";
                        newContent = MkDateStr(fmt, DateOffset);
                        expArrays.Add("V1");
                        valArrays.Add(newContent);
                        break;
                    }
                case DATATYPE.USERINFO:
                    {
                        // Each of these produces one value named "V1", which is what a template
                        // refers to.
                        newContent = MkUserInfo(Userattr);
                        expArrays.Add("V1");
                        valArrays.Add(newContent);
                        break;
                    }
                case DATATYPE.DEVICEINFO:
                    {
                        newContent = MkDeviceInfo(Deviceattr);
                        expArrays.Add("V1");
                        valArrays.Add(newContent);
                        break;
                    }
                case DATATYPE.CLOUD:
                    {
                        newContent = MkCloudStr(isPrint);
                        expArrays.Add("V1");
                        valArrays.Add(newContent);
                        break;
                    }
                case DATATYPE.INPUT:
                    {
                        // INPUT takes the element's Name as its value.
                        newContent = Name;
                        expArrays.Add("V1");
                        valArrays.Add(newContent);
                        break;
                    }

            }
            // DATASOURCE always goes through the formula step, since it can have several values.
            // Other types only do so when FormulaAll is set.
            if (FormulaAll || DataType == DATATYPE.DATASOURCE)
            {
                StringBuilder destStr;
                if (BRAVATIXString.IsNullOrEmpty(Formula))
                {
                    // Example: values "A" and "12" give "A12".
                    destStr = new StringBuilder();
                    for (int i = 0; i < expArrays.Count; i++)
                    {
                        destStr.Append(valArrays[i]);
                    }
                }
                else if (Formula.StartsWith("fn:"))
                {
                    // The embedded function receives the values only, not their names.
                    destStr = new StringBuilder(BRAVATIXEmbedFunc.embed(Formula.Substring(3), valArrays.ToArray()));
                }
                else if (Formula.StartsWith("js:"))
                {
                    // The whole Formula, including its "js:" prefix, is passed along with the
                    // names and values. A null result gives "".
                    var re = ScriptEngine.Eval("jscript", Formula, expArrays.ToArray(), valArrays.ToArray());
                    if (re != null)
                        destStr = new StringBuilder(re.ToString());
                    else
                        destStr = new StringBuilder();
                }
                else
                {
                    destStr = new StringBuilder(Formula);
                    for (int i = 0; i < expArrays.Count; i++)
                    {
                        // Example: "No.{{V1}}" with V1 = "7" gives "No.7". Replacement runs in
                        // list order, so a value that contains a later placeholder is substituted
                        // as well.
                        destStr = new StringBuilder(destStr.ToString().Replace("{{" + expArrays[i] + "}}", valArrays[i]));
                    }
                }
                // In edit mode only, an empty text result is replaced by a localised placeholder
                // so the element stays visible.
                if (destStr.ToString().Equals("") && isPrint == 0 && Type == ELEMENTTYPE.TEXT)
                {
                    destStr = new StringBuilder(Clang.Get("NoData"));
                }

                newContent = destStr.ToString();
            }
            else
            {
                // Without the formula step only the first value counts, or "" when there is none.
                newContent = valArrays.Count > 0 ? valArrays[0] : "";
            }
            if (!newContent.Equals(data))
            {
                data = newContent;
                BmpIsDirty = true;
            }
            // Written directly, so no log line is produced. Types with no case above fall through
            // with no values.
            _ValIsDirty = false;
            return true;
        }

        private string MkUserInfo(int userattr)
        {
            return userattr switch
            {
                0 => "USERID",
                1 => "USERNAME",
                2 => "GROUPID",
                3 => "ADDR",
                4 => "PHONE",
                _ => "EMAIL",
            };
        }
        private string MkDeviceInfo(int deviceattr)
        {
            return deviceattr switch
            {
                0 => "LONGITUDE",
                1 => "LATITUDE",
                2 => "POSITION",
                3 => "IPADDR",
                4 => "DEVICENO",
                _ => "CARDNO",
            };
        }
        /// <summary>
        /// Print mode gives a fixed text. Otherwise the result depends only on whether CloudRequest
        /// is set.
        /// </summary>
        String MkCloudStr(int isPrint) => isPrint == 2 ? "Not Implemented" : (BRAVATIXString.IsNullOrEmpty(CloudRequest) ? "NOURL" : "URL CALL()");
        /// <summary>
        /// Parses offsets such as "+3D-2H": "+" sets sign 1, the digits accumulate 3, "D" adds 3
        /// days and resets; then "-", 2 and "H" subtract 2 hours. "M" is months and "m" is minutes,
        /// "W" is 7 days, and spaces are ignored. Two signs in a row, or any other character, stop
        /// parsing and return only the units applied so far.
        /// </summary>
        System.DateTime GetTimeOffset(System.DateTime curTime, String dtoff)
        {
            if (BRAVATIXString.IsNullOrEmpty(dtoff)) return curTime;
            int q = 1;
            bool dir = true;
            int value = 0;
            foreach (var c in dtoff)
            {
                switch (c)
                {
                    case ' ':
                        break;
                    case '+':
                        if (dir)
                        {
                            q = 1;
                            dir = false;
                        }
                        else
                        {
                            return curTime;
                        }
                        break;
                    case '-':
                        if (dir)
                        {
                            q = -1;
                            dir = false;
                        }
                        else
                        {
                            return curTime;
                        }
                        break;
                    case 'D':
                    case 'H':
                    case 'M':
                    case 'S':
                    case 'W':
                    case 'Y':
                    case 'm':
                        switch (c)
                        {
                            case 'Y': curTime = curTime.AddYears(q * value); break;
                            case 'M': curTime = curTime.AddMonths(q * value); break;
                            case 'D': curTime = curTime.AddDays(q * value); break;
                            case 'W': curTime = curTime.AddDays(q * value * 7); break;
                            case 'H': curTime = curTime.AddHours(q * value); break;
                            case 'm': curTime = curTime.AddMinutes(q * value); break;
                            case 'S': curTime = curTime.AddSeconds(q * value); break;
                        }
                        dir = true;
                        q = 1;
                        value = 0;
                        break;
                    default:
                        if (c >= '0' && c <= '9')
                        {
                            value = value * 10 + (c - '0');
                        }
                        else
                        {
                            return curTime;
                        }
                        break;
                }
            }
            // Trailing digits with no unit are taken as days, so "5" adds 5 days.
            if (value > 0) curTime = curTime.AddDays(q * value);
            return curTime;

        }

        /// <summary>
        /// The offset is applied to local time now. An empty format or "0" gives the long date
        /// string; anything else is used as a string.Format pattern with the time as argument 0.
        /// </summary>
        string MkDateStr(String format, String dtoff)
        {
            var curTime = DateTime.Now;
            curTime = GetTimeOffset(curTime, dtoff);
            if (BRAVATIXString.IsNullOrEmpty(format) || ("0".Equals(format)))
                return curTime.ToLongDateString();
            else
                return string.Format(format, curTime);
        }

        /// <summary>
        /// Element types whose Content is meaningful to the user.
        /// </summary>
        public bool NeedContent()
        {
            return (Type == ELEMENTTYPE.BARCODE1D || Type == ELEMENTTYPE.BARCODE2D || Type == ELEMENTTYPE.TEXT
                || Type == ELEMENTTYPE.RFID || Type == ELEMENTTYPE.PARAMETER || Type == ELEMENTTYPE.RING);
        }
        #region Property
        /// <summary>
        /// Example: ElementLeft 10, m_px 2 and scale 2 give MM2ViewPx(8), which is the pixel size
        /// of 16 mm. The setter applies the inverse.
        /// </summary>
        public float DispLeft
        {
            get { return MM2ViewPx(ElementLeft - m_px); }
            set { ElementLeft = (ViewPx2MM(value) + m_px); }
        }

        /// <summary>
        /// Setting the right edge changes the width and keeps the left edge.
        /// </summary>
        public float DispRight
        {
            get { return DispLeft + RWidth; }
            set { RWidth = (value - DispLeft); }
        }

        public float DispTop
        {
            get { return MM2ViewPx(ElementTop - m_py); }
            set { ElementTop = (ViewPx2MM(value) + m_py); }
        }

        public float DispBottom
        {
            get { return DispTop + RHeight; }
            set { RHeight = (value - DispTop); }
        }

        /// <summary>
        /// On-screen width. A 30 x 10 mm element that is vertical uses its 10 mm ElementHeight
        /// here.
        /// </summary>
        public float RWidth
        {
            get
            {
                return MM2ViewPx(IsVertical() ? ElementHeight : ElementWidth);
            }
            set
            {
                if (IsVertical())
                    ElementHeight = ViewPx2MM(value);
                else
                    ElementWidth = ViewPx2MM(value);
            }
        }

        public float RHeight
        {
            get
            {
                return MM2ViewPx(IsVertical() ? ElementWidth : ElementHeight);
            }
            set
            {
                if (IsVertical())
                    ElementWidth = ViewPx2MM(value);
                else
                    ElementHeight = ViewPx2MM(value);
            }
        }
        #endregion
        /// <summary>
        /// Clamps to MinWidth/MinHeight (3 x 1 mm in this class). Always returns true here.
        /// </summary>
        public virtual bool SetSize(float w, float h)
        {
            ElementWidth = w;
            ElementHeight = h;
            if (ElementWidth < MinWidth())
                ElementWidth = MinWidth();
            if (ElementHeight < MinHeight())
                ElementHeight = MinHeight();
            return true;
        }
        /// <summary>
        /// Swaps the pixel sizes back for vertical elements, converts them to millimetres and
        /// rounds to 0.1 mm before clamping.
        /// </summary>
        public bool SetDispSize(double newW, double newH)
        {
            float realW, realH;
            if (IsVertical())
            {
                realW = ViewPx2MM((float)newH);
                realH = ViewPx2MM((float)newW);
            }
            else
            {
                realW = ViewPx2MM((float)newW);
                realH = ViewPx2MM((float)newH);
            }
            return SetSize((float)Math.Round(realW, 1), (float)Math.Round(realH, 1));
        }

        public virtual void SetPosition(float x, float y)
        {
            ElementLeft = x;
            ElementTop = y;
        }


        /// <summary>
        /// The SVG is drawn first and the bitmap is drawn over it, so both can appear. On screen
        /// each image is scaled into the float display rectangle. Otherwise it is copied pixel for
        /// pixel, with the bitmap cropped to the smaller of its own size and the element size. The
        /// outline is drawn on screen only.
        /// </summary>
        public override void DrawInLabel(Graphics g, BuildMode style = BuildMode.PRINT, bool bScreen = true)
        {
            if (UseSvg && SvgStr != null)
            {
                // The SVG is rendered at the truncated view size and disposed after drawing.
                int width = (int)RWidth;
                int height = (int)RHeight;
                Bitmap Img = WelviVia.gl.Svg2Image.SVGContent2Bitmap(SvgStr, width, height);
                int dl = (int)DispLeft;
                int dt = (int)DispTop;
                if (bScreen)
                {
                    RectangleF rc = new RectangleF(dl, dt, RWidth, RHeight);
                    g.DrawImage(Img, rc);
                }
                else
                {
                    Rectangle rcSrc = new Rectangle(0, 0, width, height);
                    Rectangle rcDst = new Rectangle((int)dl, (int)dt, width, height);
                    g.DrawImage(Img, rcDst, rcSrc, GraphicsUnit.Pixel);
                }
                Img.Dispose();
            }
            Bitmap rotBmp = this.GetRotatedBmp();
            if (rotBmp != null)
            {
                int dl = (int)DispLeft;
                int dt = (int)DispTop;
                if (bScreen)
                {
                    RectangleF rc = new RectangleF(dl, dt, RWidth, RHeight);
                    g.DrawImage(rotBmp, rc);
                }
                else
                {
                    int width = (int)Math.Min(Math.Ceiling(RWidth), rotBmp.Width);
                    int height = (int)Math.Min(Math.Ceiling(RHeight), rotBmp.Height);
                    Rectangle rcSrc = new Rectangle(0, 0, width, height);
                    Rectangle rcDst = new Rectangle((int)dl, (int)dt, width, height);
                    g.DrawImage(rotBmp, rcDst, rcSrc, GraphicsUnit.Pixel);
                }
            }
            if (bScreen)
                Draw2(g, style);
        }

        /// <summary>
        /// Only EFFECT mode draws an outline: a 1 px dashed rectangle, one pixel larger than the
        /// element.
        /// </summary>
        public void Draw2(Graphics g, BuildMode style)
        {
            if (style == BuildMode.EFFECT)
            {
                var pen = new Pen(System.Drawing.Brushes.Chocolate, 1)
                {
                    DashStyle = DashStyle.Custom,
                    DashPattern = new float[] { 2, 2 }
                } as Pen;
                g.DrawRectangle(pen, DispLeft, DispTop, DispRight - DispLeft + 1, DispBottom - DispTop + 1);
                pen.Dispose();
            }
        }

        #region BusinessPro
        public bool IsSelected
        {
            get { return _isselected; }
        }
        /// <summary>
        /// Notifies the owner so it can refresh its selection state.
        /// </summary>
        public void Select()
        {
            _isselected = true;
            m_owner.ChangeSelect();
        }

        /// <summary>
        /// For TABLE elements the cell selection is also cleared; this relies on those elements
        /// being ElementTable instances. Passing false skips the owner notification so the caller
        /// can batch changes. The move and resize flags are reset even when the element was not
        /// selected.
        /// </summary>
        public void UnSelect(bool bChangeOwned = true)
        {
            if (IsSelected)
            {
                if (Type == ELEMENTTYPE.TABLE)
                {
                    ((ElementTable)this).Cells.UnSelecedAll();
                }
                _isselected = false;
                if (bChangeOwned)
                    m_owner.ChangeSelect();
            }
            isresize = false;
            ismoving = false;
        }
        #endregion

        public void SetScalePos(float scale, float px = 0, float py = 0)
        {
            this.scale = scale;
            m_px = px;
            m_py = py;
        }

        public int NormalRotation()
        {
            return UnitConvert.NormalDirection(Rotation);
        }

        /// <summary>
        /// In this class "building" only drops the cached bitmap and marks it clean. It returns
        /// true when the cache was stale or missing, and false when it was already valid.
        /// </summary>
        public override bool BuildBitmap(bool bUseDisplay = false)
        {
            if (BmpIsDirty || normalBmp == null)
            {
                normalBmp = null;
                BmpIsDirty = false;                               // 不需要更新
                return true;
            }
            return false;
        }

        /// <summary>
        /// Forces the dirty flag first so BuildBitmap always takes its rebuild branch.
        /// </summary>
        public override void RebuildBitmap(bool useDisplay = false)
        {
            SetBmpDirty();
            BuildBitmap(useDisplay);
        }

        /// <summary>
        /// Writes an "element" node carrying the numeric type, then lets FieldValue add the fields.
        /// </summary>
        public virtual void ToXml(XmlDocument doc, XmlNode parent)
        {
            XmlElement tt = doc.CreateElement("element");
            parent.AppendChild(tt);
            tt.SetAttribute("type", ((Int32)Type).ToString());
            FieldValue.Field2Xmldoc(doc, tt, this);
        }

        public string DataSourceColToString()
        {
            return BRAVATIXString.ListStrToStr(Binding, "|");
        }

        /// <summary>
        /// Hands every child node's name and text to FieldValue.SetValue. Afterwards null Name and
        /// Content become "", sizes below 0.1 mm are raised to 0.1 mm, and the bitmap is marked
        /// dirty.
        /// </summary>
        public virtual void FromXml(XmlNode node)
        {
            XmlNodeList childs = node.ChildNodes;
            for (int i = 0; i < childs.Count; i++)
            {
                XmlNode child = childs.Item(i);
                String name = child.Name;
                string text = child.InnerText;
                FieldValue.SetValue(this, name, text);
            }
            if (Name == null)
                Name = "";
            if (Content == null)
                Content = "";
            if (ElementWidth < .1)
                ElementWidth = 0.1f;
            if (ElementHeight < .1)
                ElementHeight = 0.1f;
            // compatible with old version
            if (this.DataType == DATATYPE.SERIAL && m_owner.Version < 2)
            {
                // Old serial elements are converted: a serial name is generated if missing, a
                // SerialNode is registered in the owner's set, and the element becomes DATASOURCE
                // bound to that name, so Eval_do finds it through SerialSet.Get.
                if (BRAVATIXString.IsNullOrEmpty(this.SerialName))
                {
                    this.SerialName = BRAVATIXString.GenDigitID("S");
                }
                SerialNode sn = new SerialNode(m_owner, SerialName, SerialFormat, (SerialType)this.SerialType, SerialPos, SerialStep, true);
                if (sn != null)
                    m_owner.SerialSet.Put(SerialName, sn);
                this.DataType = DATATYPE.DATASOURCE;
                Binding = new List<string>(1) { SerialName };
            }
            SetBmpDirty();
        }

        public void MkElementId()
        {
            ID = BRAVATIXString.GenShortUuid();
        }

        /// <summary>
        /// Rotation 1 or 90 counts as vertical; 0, 2 and 180 do not.
        /// </summary>
        public bool IsVertical()
        {
            return Rotation != 0 && Rotation != 2 && Rotation != 180;
        }

        /// <summary>
        /// A scale of 2 halves the millimetres obtained from the pixel count.
        /// </summary>
        public float ViewPx2MM(float px)
        {
            return (float)(UnitConvert.Px2MM(px)) / scale;
        }

        public float MM2ViewPx(float mm)
        {
            return (float)UnitConvert.MM2Px((mm) * scale);
        }

        /// <summary>
        /// Shallow copy: the owner, lists and bitmap are shared with the copy.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        /// <summary>
        /// Copies identity and value-source settings but not position, size or rotation. The
        /// Binding list is shared.
        /// </summary>
        public void CloneElement(ElementBase to)
        {
            to.ID = ID;
            to.Name = Name;
            to.Index = Index;
            to.Type = Type;
            to.ParentID = ParentID;
            to.Content = Content;
            to.data = data;
            to.DataType = DataType;
            to.RelyOn = RelyOn;
            to.Binding = Binding;
            to.Formula = Formula;
            to.DatetimeFormat = DatetimeFormat;
            to.DateOffset = DateOffset;
            to.Userattr = Userattr;
            to.Deviceattr = Deviceattr;
            to.CloudRequest = CloudRequest;
            to.CloudRespond = CloudRespond;
            to.CloudParam = CloudParam;
            to.InputPrompt = InputPrompt;
            to.InputMethod = InputMethod;
            to.InputTitle = InputTitle;
            to.InputArgs = InputArgs;
        }

        public virtual float MinWidth()
        {
            return 3;
        }

        public virtual float MinHeight()
        {
            return 1;
        }

        public virtual void BuildCPCL(BeanPage prtPage, String printerType)
        {
        }

        /// <summary>
        /// Maps a position in the Enum.GetValues array to the enum value. An out-of-range idx
        /// throws.
        /// </summary>
        public DATATYPE Idx2DataType(int idx)
        {
            return (DATATYPE)System.Enum.GetValues(DataType.GetType()).GetValue(idx);
        }
        /// <summary>
        /// Returns -1 when DataType holds a value the enum does not define.
        /// </summary>
        public int DataTypeToIdx()
        {
            return Array.IndexOf(System.Enum.GetValues(DataType.GetType()), DataType);
        }

        public virtual void DrawPdf(PdfContentByte cb, float pdfPageWidth, float pdfPageHeight, float XOff, float YOff)
        {
        }

        /// <summary>
        /// True when the element has a parent id, which places it in the parent at
        /// ParentRow/ParentCol.
        /// </summary>
        public bool IsChild()
        {
            return !string.IsNullOrEmpty(ParentID);
        }
        public bool RelysEvaluated()
        {
            return true;
        }

        /// <summary>
        /// Offsets and scale are copied before DispLeft/DispTop, so the target converts with the
        /// same values and ends up with the same ElementLeft/ElementTop. Size is not copied.
        /// </summary>
        public void ElementBaseCopy(ElementBase te)
        {
            te.m_px = this.m_px;
            te.m_py = this.m_py;
            te.scale = this.scale;
            te.DispLeft = this.DispLeft;
            te.DispTop = this.DispTop;
            te.Rotation = this.Rotation;
            te.UseSvg = this.UseSvg;
            te.ParentCol = this.ParentCol;
            te.DataType = this.DataType;
            te.Content = this.Content;
            te.data = this.data;
            te.Binding = this.Binding;
            te.Formula = this.Formula;
            te.FormulaAll = this.FormulaAll;
            te.DateOffset = this.DateOffset;
            te.DatetimeFormat = this.DatetimeFormat;
            te.Deviceattr = this.Deviceattr;
            te.Userattr = this.Userattr;
            te.IsPrint = this.IsPrint;
        }

        /// <summary>
        /// Converts device pixels using MCurDpi rather than the view scale.
        /// </summary>
        internal float Px2MMByCurDpi(int val)
        {
            return (float)UnitConvert.Px2MMByDpi(val, MCurDpi);
        }
    }
}

#pragma warning restore S2365 // 改变属性类型，使其不引用额外的类型。
