/*
 * Fills a data object's public properties from a database row or a JSON object by reflection, and
 * raises change notifications for data binding. FromDataRow reads properties marked with
 * IMJDBField and converts each column's text according to the attribute's Type. FromJson reads
 * properties marked with BRAVATIXNetField and falls back to the attribute's Name2 key when Name is
 * absent. The table name is set either by SetTableName or, on the first GetTableName call, from
 * the IMJDBTable attribute on the runtime type, which also fills MOrderField. A failed conversion
 * is logged and skipped, and the loop continues with the next property.
 */
using System;
using System.Reflection;
using PelriRio.Utils;
using PelriRio.core;
using System.Data;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Drawing.Imaging;

namespace WelviVia.db {
    /// <summary>
    /// 基本数据库项目
    /// </summary>
    public class BeanBase : ICloneable, INotifyPropertyChanged {
        private string MTableName;
        protected string MOrderField;
        /// <summary>
        /// Marks the table name as resolved, so the attribute lookup in GetTableName runs at most
        /// once per instance, including when SetTableName was called with an empty name.
        /// </summary>
        bool tableNameSet = false;
        /// <summary>
        /// 设置表名
        /// </summary>
        /// <param name="name"></param>
        public void SetTableName(string name) {
            MTableName = name;
            tableNameSet = true;
        }
        /// <summary>
        /// 获取表名,从表名属性获取
        /// </summary>
        /// <returns></returns>
        public string GetTableName() {
            // The attribute is looked up only when no name has been set and no earlier lookup ran;
            // the inherit flag lets a subclass pick up a base class's table attribute.
            if (BRAVATIXString.IsNullOrEmpty(MTableName) && !tableNameSet) {
                this.tableNameSet = true;
                var attr =( IMJDBTable)this.GetType().GetCustomAttribute(typeof(IMJDBTable), true);
                if (attr == null) {
                    return "";
                }
                MTableName = attr.TableName;
                // MOrderField is filled only here, so it stays unset until a GetTableName call
                // resolves the name from the attribute.
                MOrderField = attr.OrderField;
            }
            return MTableName;
        }
        /// <summary>
        /// When false, FromDataRow skips the uuid column; nothing shown here changes it from true.
        /// </summary>
        bool useUUID = true;
    
        /// <summary>
        /// Database column "uuid"; in JSON, "uuid" is tried first, then "id".
        /// </summary>
        [BRAVATIXNetField(Name = "uuid", Name2 = "id")]
        [IMJDBField(Name = "uuid")]
        public string UUID {
            get {
                return no;
            }
            set {
                // Ordinal comparison means assigning the same text raises no PropertyChanged;
                // CallerMemberName supplies "UUID" as the property name.
                if (string.Equals(no, value, StringComparison.Ordinal))
                    return;
                no = value;
                OnChangeProperty();
            }
        }
        private string no;
        /// <summary>
        /// 页大小
        /// </summary>
        public static int PageSize = 20;
        /// <summary>
        /// The column name is the attribute Name in lower case: a Name of "UUID" reads column
        /// "uuid". A missing column throws inside the try, is logged, and leaves the property
        /// unchanged.
        /// </summary>
        public void FromDataRow(DataRow rs) {
            foreach (PropertyInfo p in this.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public)) {
                // Only the first matching attribute is used.
                dynamic[] attrs = p.GetCustomAttributes(typeof(IMJDBField), true);
                if (attrs == null || attrs.Length == 0) {
                    continue;
                }
                IMJDBField attr = attrs[0] as IMJDBField;

                string fieldName = attr.Name.ToLower();
                if ("uuid".Equals(fieldName) && !useUUID) {
                    continue;
                }
                try {
                    object o = rs[fieldName];
                    // A DBNull cell turns into an empty string, so String properties receive ""
                    // while Integer, Float and Boolean parsing throws and is logged.
                    string oStr = o == null ? "" : o.ToString();
                    if (oStr == null) {
                        continue;
                    }
                    // Unknown or unset Type values fall through to the default case and are
                    // assigned as plain text; ListPoint columns are read but not assigned.
                    switch (attr.Type) {
                        case "UTF8String":
                            string str = BRAVATIXString.DecodeUTF8(oStr);
                            p.SetValue(this, str);
                            break;
                        case "Integer":
                            // Parsing uses the current culture: "12" gives 12, and "12.5" throws
                            // and is logged.
                            int iValue = int.Parse(oStr);
                            p.SetValue(this, iValue, null);
                            break;
                        case "Float":
                            float value = float.Parse(oStr);
                            p.SetValue(this, value, null);
                            break;
                        case "Boolean":
                            // bool.Parse accepts "True" or "false" in any case; "1" throws.
                            bool bValue = bool.Parse(oStr);
                            p.SetValue(this, bValue, null);
                            break;
                        case "Image":
                            Bitmap img = BRAVATIXBitmap.Base64ToBitmap(oStr);
                            p.SetValue(this, img, null);
                            break;
                        case "ListInt":
                            List<int> vallist = BRAVATIXString.StrToListInt(oStr);
                            p.SetValue(this, vallist, null); break;
                        case "ListString":
                            List<string> sTrs = BRAVATIXString.StrToListStr(oStr);
                            p.SetValue(this, sTrs, null); break;
                        case "ListFloat":
                            List<float> fls = BRAVATIXString.StrToListFloat(oStr);
                            p.SetValue(this, fls, null); break;
                        case "ListPoint":
                            break;
                        case "String":
                        default:
                            p.SetValue(this, oStr, null);
                            break;
                    }
                } catch (Exception ex) {
                    Clog.W("RS解析:" + MTableName + "." + fieldName + ":" + ex.Message);
                }
            }
        }
        /// <summary>
        /// Keys are used as given, without changing their case; the typed value is read again
        /// through the Cjson getter for whichever key matched.
        /// </summary>
        public void FromJson(Cjson js) {
            foreach (PropertyInfo p in this.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public)) {
                dynamic[] attrs = p.GetCustomAttributes(typeof(BRAVATIXNetField), true);
                if (attrs == null || attrs.Length == 0) {
                    continue;
                }
                BRAVATIXNetField attr = attrs[0] as BRAVATIXNetField;
                string fieldName = attr.Name;

                try {
                    object oStr = js.GetObject(fieldName);
                    string fieldName2 = attr.Name2;
                    // If Name is absent and Name2 is set, Name2 becomes the key for the typed read
                    // below; for UUID, "uuid" is tried first, then "id".
                    if (oStr == null&& fieldName2!=null) {
                        oStr = js.GetStr(fieldName2);
                        fieldName = fieldName2;
                    }

                    // If neither key is present, the property keeps its current value.
                    if (oStr == null) {
                        continue;
                    }
                    switch (attr.Type) {
                        case "DateString":
                            p.SetValue(this, js.GetDateString(fieldName), null);
                            break;
                        case "Integer":
                            p.SetValue(this, js.GetInt(fieldName), null);
                            break;                      
                        case "String":
                        default:
                            p.SetValue(this, js.GetStr(fieldName), null);
                            break;
                    }
                } catch (Exception ex) {
                    Clog.W("JS解析:" + fieldName + ":" + ex.Message);
                }
            }
        }

        // Declare the PropertyChanged event.
        public event PropertyChangedEventHandler PropertyChanged;

        // NOTE: The CallerMemberName attribute that is applied to the optional propertyName
        // parameter causes the property name of the caller to be substituted as an argument.
        void OnChangeProperty([CallerMemberName] string propertyName = null) {
            // An empty or null name is ignored instead of being sent as an all-properties
            // notification.
            if (string.IsNullOrEmpty(propertyName)) {
                return;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Subclasses call this from their own setters; passing the name through explicitly keeps
        /// the caller's property name rather than "OnPropertyChanged".
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            OnChangeProperty(propertyName);
        }

    
        /// <summary>
        /// The copy is shallow: lists, bitmaps and the PropertyChanged subscriber list are shared
        /// with the original.
        /// </summary>
        public object Clone() {
            return this.MemberwiseClone();
        }
    }
}
