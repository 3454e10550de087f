/*
 * Copies values between text and an object's public properties, and writes those properties to
 * XML. Both directions use the name and type tag of the BRAVATIXFieldAttribute on each property.
 * SetValue takes one name and one string, finds the first tagged property whose Name or Name2
 * matches ignoring case, and converts the string by its type tag. Field2Xmldoc goes the other way
 * over all tagged properties, appending one element per value and skipping nulls, empty text and
 * default values. In both methods, conversion errors are logged per property rather than thrown.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using PelriRio.Utils;

namespace PelriRio.core
{
    /// <summary>
    /// Attribute carrying a name, an alternate name, a type tag and a no-compare flag for a class
    /// or property; derived types inherit it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, Inherited = true)]
    public class BRAVATIXNetField : Attribute
    {
        public string Name { set; get; }
        public string Name2 { set; get; }
        public string Type { set; get; }
        public bool NoCompare { set; get; }

        public BRAVATIXNetField()
        {
        }
    }

    public class FieldValue
    {
        /// <summary>
        /// Looks up a public field, not a property, by exact case-sensitive name and returns its
        /// text, or an empty string when the type has no such field.
        /// </summary>
        public static string GetValue(object obj, string nam)
        {
            System.Reflection.FieldInfo field = obj.GetType().GetField(nam);
            if (field == null)
            {
                return "";
            }

            object fval = field.GetValue(obj); //获取obj中的该字段的值
            return fval == null ? "" : fval.ToString();
        }

        //String转换为对象属性集合
        public static void SetValue(object obj, string nam, string val)
        {
            // Both sides are lowercased, so "Width" matches an attribute Name of "width" or
            // "WIDTH".
            nam = nam.ToLower();
            System.Reflection.PropertyInfo[] prop = obj.GetType().GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
            foreach (System.Reflection.PropertyInfo pInfo in prop)
            {
                // Only properties tagged with BRAVATIXFieldAttribute take part, inherited attributes
                // included, and only the first attribute found is used.
                object[] attrs = pInfo.GetCustomAttributes(typeof(BRAVATIXFieldAttribute), true);
                if (attrs == null || attrs.Length == 0)
                {
                    continue;
                }
                BRAVATIXFieldAttribute attr = attrs[0] as BRAVATIXFieldAttribute;
                // The first matching property wins; Name2 lets one property answer to a second
                // name.
                if (attr.Name.ToLower().Equals(nam) || (attr.Name2 != null && attr.Name2.ToLower().Equals(nam)))
                {
                    try
                    {
                        switch (attr.Type)
                        {

                            case "String":
                                pInfo.SetValue(obj, val);
                                break;

                            case "UTF8String":
                                string str = BRAVATIXString.DecodeUTF8(val);
                                pInfo.SetValue(obj, str);
                                break;

                            case "Integer":
                                int ival;
                                // Integer also accepts "true" and "false" in any case, so "TRUE"
                                // stores 1 and "False" stores 0; any other text goes through
                                // ParseStringToInt.
                                if ("true".Equals(val, StringComparison.CurrentCultureIgnoreCase))
                                {
                                    //兼容布尔值
                                    ival = 1;
                                }
                                else if ("false".Equals(val, StringComparison.CurrentCultureIgnoreCase))
                                {
                                    ival = 0;
                                }
                                else
                                {
                                    ival = BRAVATIXString.ParseStringToInt(val);
                                }
                                pInfo.SetValue(obj, ival);
                                break;

                            case "Float":
                                // float.Parse uses the current culture's number format, and
                                // bool.Parse accepts only "true" or "false" in any case; bad text
                                // such as "1" for a Boolean throws, is logged below, and leaves
                                // the property as it was.
                                float fval = float.Parse(val);
                                pInfo.SetValue(obj, fval);
                                break;

                            case "Boolean":
                                bool bval = bool.Parse(val);
                                pInfo.SetValue(obj, bval);
                                break;

                            case "Image":
                                // A null image leaves the property untouched.
                                if (val == null)
                                {
                                    break;
                                }
                                val = val.Trim();
                                // Text beginning with "iV" is stored as given; any other text is
                                // first passed through FromBase64.
                                if (!val.StartsWith("iV"))
                                {
                                    val = BRAVATIXString.FromBase64(val);
                                }
                                pInfo.SetValue(obj, val);
                                break;

                            case "ListString":
                                List<string> lval = BRAVATIXString.StrToListStr(val, null);
                                pInfo.SetValue(obj, lval);
                                break;

                            case "ListInt":
                                List<int> ilst = BRAVATIXString.StrToListInt(val);
                                pInfo.SetValue(obj, ilst);
                                break;

                            case "ListFloat":
                                List<float> flst = BRAVATIXString.StrToListFloat(val);
                                pInfo.SetValue(obj, flst);
                                break;

                            // ListPoint and KMCellArray values are read as JSON text; invalid JSON
                            // throws and is logged.
                            case "ListPoint":
                                // 反序列化List<PointF> 类型
                                List<PointF> pst = JsonConvert.DeserializeObject<List<PointF>>(val);
                                pInfo.SetValue(obj, pst);
                                break;

                            case "KMCellArray":
                                // 反序列化KMCellArray 类型
                                KMCellArray pcs = JsonConvert.DeserializeObject<KMCellArray>(val);
                                pInfo.SetValue(obj, pcs);
                                break;

                            default:
                                // Unknown type tags store the raw string, which throws and is
                                // logged when the property is not a string.
                                pInfo.SetValue(obj, val);
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures are logged with the lowercased name and not rethrown.
                        Clog.V("解析对象：" + nam + ":" + ex.Message);
                    }
                    // Returns after the first match even when conversion failed, so later
                    // properties with the same name are never tried.
                    return;
                }
            }
        }

        //Object对象转换为XML
        public static void Field2Xmldoc(XmlDocument doc, XmlNode parent, object obj)
        {
            // Every public instance property tagged with BRAVATIXFieldAttribute becomes at most one
            // child element of parent, named by the attribute's Name; Name2 plays no part here.
            System.Reflection.PropertyInfo[] prop = obj.GetType().GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
            foreach (System.Reflection.PropertyInfo pInfo in prop)
            {
                object[] attrs = pInfo.GetCustomAttributes(typeof(BRAVATIXFieldAttribute), true);
                if (attrs == null || attrs.Length == 0)
                {
                    continue;
                }
                BRAVATIXFieldAttribute attr = attrs[0] as BRAVATIXFieldAttribute;
                string name = attr.Name;
                string type = attr.Type;
                // Default may be null; when it is, Boolean, Integer and Float fill in "false", "0"
                // and "0", so those zero values produce no element.
                string def = attr.Default;
                try
                {
                    object val = pInfo.GetValue(obj, null);
                    if (val == null)
                    {
                        continue;
                    }
                    string valStr = "";
                    switch (type)
                    {
                        case "String":
                            valStr = (String)val;
                            break;

                        case "UTF8String":
                            valStr = BRAVATIXString.EncodeUTF8((String)val);
                            break;

                        case "Boolean":
                            // Written in lowercase, so true becomes "true", which bool.Parse reads
                            // back.
                            valStr = ((bool)val).ToString().ToLower();
                            if (def == null) {
                                def = "false";
                            }
                            break;

                        case "Integer":
                            valStr = ((int)val).ToString();
                            if (def == null)
                            {
                                def = "0";
                            }
                            break;

                        case "Float":
                            // Uses the current culture, the same format that float.Parse in
                            // SetValue expects on the same machine.
                            valStr = ((float)val).ToString();
                            if (def == null)
                            {
                                def = "0";
                            }
                            break;

                        case "Image":
                            valStr = (String)val;
                            // Image text beginning with "<" is Base64-encoded before writing;
                            // other text is written as it is.
                            if (valStr.StartsWith("<"))
                            {
                                valStr = BRAVATIXString.ToBase64(valStr); // 图片格式，转化为Base64
                            }
                            break;

                        case "ListInt":
                            valStr = BRAVATIXString.ListIntToStr((List<int>)val);
                            // A "{}" result counts as empty and drops the element.
                            if ("{}".Equals(valStr))
                            {
                                valStr = null;
                            }
                            break;

                        case "ListFloat":
                            valStr = BRAVATIXString.ListFloatToStr((List<float>)val);
                            if ("{}".Equals(valStr))
                            {
                                valStr = null;
                            }
                            break;

                        case "ListString":
                            valStr = BRAVATIXString.ListStrToStr((List<String>)val, "|");
                            if ("{}".Equals(valStr))
                            {
                                valStr = null;
                            }
                            break;

                        case "ListPoint":
                            // Points are written as JSON, the form SetValue reads back for
                            // ListPoint.
                            valStr = JsonConvert.SerializeObject(val);
                            if ("{}".Equals(valStr))
                            {
                                valStr = null;
                            }
                            break;

                        case "KMCellArray":
                            valStr = JsonConvert.SerializeObject(val);
                            if ("{}".Equals(valStr))
                            {
                                valStr = null;
                            }
                            break;

                        default:
                            // Unknown type tags are skipped; continue here moves the foreach on to
                            // the next property.
                            continue;
                    }
                    if (BRAVATIXString.IsNullOrEmpty(valStr))
                    {
                        continue;
                    }
                    // For example, an Integer property of 0 with no Default gives "0", which
                    // equals the filled-in default "0", so it is omitted; a value of 5 gives "5"
                    // and is written.
                    if (def != null && def.Equals(valStr))
                    {
                        continue;
                    }

                    // CreateElement throws when Name is not a valid XML name; the catch logs it
                    // and the loop goes on to the next property.
                    XmlElement elem = doc.CreateElement(name);
                    elem.InnerText = valStr;
                    parent.AppendChild(elem);
                }
                catch (Exception ex)
                {
                    Clog.V("保存：" + name + "->" + ex.Message);
                }
            }
        }
    }

    /// <summary>
    /// Attribute carrying a name, a type tag, default text, and auto and no-compare flags for a
    /// class or property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, Inherited = true)]
    public class IMJDBField : Attribute
    {
        public string Name { set; get; }
        public string Type { set; get; }
        public string Default { set; get; }
        public bool Auto { set; get; }
        public bool NoCompare { set; get; }
    }
}
