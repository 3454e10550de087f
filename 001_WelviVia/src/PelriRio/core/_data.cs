/*
 * Declares attributes that tag classes and properties with table, field and resource metadata, and
 * a reflection helper that prints that metadata. C# resolves the [BRAVATIXField(...)] tags on the
 * barcode element properties to BRAVATIXFieldAttribute, so its Name, Type and Default describe
 * each stored property, and TableName can label a class. The ShowAttribute methods read an
 * object's or type's public properties, pair each one with its attribute name and, where needed,
 * its current value, and write the lines to the console. The table name printed comes from the
 * first class-level attribute, or from the type name.
 */
using System;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Collections.Generic;
using PelriRio.Utils;
using System.Reflection;
using PelriRio.draws;
using System.Net.WebSockets;

namespace PelriRio.core
{
    /// <summary>
    /// Applies to classes and properties and is inherited by subclasses; OrderField and DBPath
    /// start as empty strings.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, Inherited = true)]
    public class IMJDBTable : Attribute
    {
        /// <summary>
        /// 表名称
        /// </summary>
        public string TableName { get; set; }

        /// <summary>
        /// orderby子句字段
        /// </summary>
        public string OrderField { get; set; } = "";

        /// <summary>
        /// 数据库路径
        /// </summary>
        public string DBPath { get; set; } = "";

    }

    /// <summary>
    /// Applies to classes and properties and is inherited; on a class only TableName is read by the
    /// helpers below, and on a property Name and Default are read.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, Inherited = true)]
    public class BRAVATIXFieldAttribute : Attribute
    {

        /// <summary>
        /// 表名
        /// </summary>
        public string TableName { get; set; }

        /// <summary>
        /// 字段名
        /// </summary>
        public string Name { get; set; }


        public string Name2 { get; set; }


        /// <summary>
        /// Type is "String" unless the attribute sets it, as LogoContent does with "Image".
        /// </summary>
        private string __fieldType = "String";

        /// <summary>
        /// 字段类型
        /// </summary>
        public string Type
        {
            get { return this.__fieldType; }
            set { this.__fieldType = value; }
        }

        /// <summary>
        /// Default stays null unless the attribute sets it; toNewXml compares each property's text
        /// against this value.
        /// </summary>
        private string defaultValue;
        /// <summary>
        /// 默认值
        /// </summary>
        public string Default
        {
            get { return this.defaultValue; }
            set { this.defaultValue = value; }
        }
    }

    /// <summary>
    /// 资源属性
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field, Inherited = true)]
    public class BRAVATIXResource : Attribute
    {
        /// <summary>
        /// 资源值
        /// </summary>
        public string Key { get; set; }
        /// <summary>
        /// 资源标题
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// 类型 I2 CT 2 FO
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// 默认值
        /// </summary>
        public string Default { get; set; }
    }

    /// <summary>
    /// Reflection helpers that print attribute metadata and property values to the console.
    /// </summary>
    internal class ShowAttribute
    {

        /// <summary>
        /// Prints the table name and the field names declared on type T without needing an
        /// instance; untagged properties are left out.
        /// </summary>
        private static void DisplaySelfAttribute<T>() where T : class, new()
        {
            string tableName = string.Empty;
            List<String> fieldList = new List<string>();


            Type mType = typeof(T);

            //- 获取属性的值
            foreach (var prop in mType.GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {

                // Only the first returned attribute on a property is used.
                var value = prop.GetCustomAttributes(typeof(BRAVATIXFieldAttribute), true);
                if (value.Length > 0)
                {

                    var item = value[0] as BRAVATIXFieldAttribute;
                    if (item != null)
                    {
                        fieldList.Add(item.Name);
                    }
                }

            }

            //- 获取entity对象上的TableName属性值，如果不存在 以当前类名称为表名称
            foreach (var item in mType.GetCustomAttributes(typeof(BRAVATIXFieldAttribute), true))
            {
                // The first class-level attribute supplies the table name, as ElementBarcode2d's
                // "二维码" does; a missing or empty TableName falls back to the type's simple name.
                var sugarTable = item as BRAVATIXFieldAttribute;
                if (sugarTable != null)
                {
                    tableName = sugarTable.TableName;
                    break;
                }

            }

            if (string.IsNullOrEmpty(tableName))
            {
                tableName = mType.Name;
            }



            Console.WriteLine(string.Format("The tablename of the entity is:{0} ", tableName));

            if (fieldList.Count > 0)
            {
                Console.WriteLine("The columns of the table are as follows:");
                foreach (var item in fieldList)
                {
                    Console.WriteLine(item);
                }

            }
        }



        /// <summary>
        /// Prints every public property of the object, tagged or not, reading each value through
        /// its getter.
        /// </summary>
        public static void DisplayObjAttribute(Object mobj)
        {
            string tableName = string.Empty;
            List<String> fieldList = new List<string>();


            // Uses the runtime type, so the properties of the actual subclass are included; a null
            // object throws here.
            Type mType = mobj.GetType();

            //- 获取属性的值
            foreach (var prop in mType.GetProperties())
            {

                var value = prop.GetCustomAttributes(typeof(BRAVATIXFieldAttribute), true);
                if (value.Length > 0)
                {
                    var item = value[0] as BRAVATIXFieldAttribute;
                    if (item != null)
                    {
                        // A tagged property prints as field name, property name and value, e.g.
                        // barcodeType:BarcodeType=0.
                        string fs = item.Name + ":" + prop.Name + "=" + prop.GetValue(mobj);
                        fieldList.Add(fs);
                    }
                }
                else
                {
                    // An untagged property prints as its own name and value only.
                    string fs = prop.Name + "=" + prop.GetValue(mobj);
                    fieldList.Add(fs);
                }


            }

            //- 获取entity对象上的TableName属性值，如果不存在 以当前类名称为表名称
            foreach (var item in mType.GetCustomAttributes(typeof(BRAVATIXFieldAttribute), true))
            {
                var sugarTable = item as BRAVATIXFieldAttribute;
                if (sugarTable != null)
                {
                    tableName = sugarTable.TableName;
                    break;
                }

            }

            if (string.IsNullOrEmpty(tableName))
            {
                tableName = mType.Name;
            }



            Console.WriteLine(string.Format("The tablename of the entity is:{0} ", tableName));

            if (fieldList.Count > 0)
            {
                Console.WriteLine("The columns of the table are as follows:");
                foreach (var item in fieldList)
                {
                    Console.WriteLine(item);
                }

            }
        }


        /// <summary>
        /// Builds one &lt;name&gt;value&lt;/name&gt; line per public property, keeping only values
        /// that differ from the declared default, and prints them under the table name.
        /// </summary>
        public static void toNewXml(Object mobj)
        {
            string tableName = string.Empty;
            List<String> fieldList = new List<string>();


            Type mType = mobj.GetType();

            //- 获取属性的值
            foreach (var prop in mType.GetProperties())
            {
                // An untagged property uses its own name and an empty default, so it is skipped
                // when its value is empty.
                string fieldName = prop.Name;
                string fieldDefault = "";
                var value = prop.GetCustomAttributes(typeof(BRAVATIXFieldAttribute), true);
                if (value.Length > 0)
                {
                    var item = value[0] as BRAVATIXFieldAttribute;
                    if (item != null)
                    {
                        fieldName = item.Name;
                        fieldDefault = item.Default;
                    }
                }
                // Convert.ToString turns a null property value into an empty string, so the
                // comparison below never sees null.
                string fieldValue = Convert.ToString(prop.GetValue(mobj));
                string fs = "<"+fieldName+">"+ fieldValue + "</" + fieldName+">";
                // Examples: TextPlace 0 with Default "0" is skipped, and TextPlace 1 becomes
                // <textPlace>1</textPlace>. A tagged property with no Default has a null default,
                // so it is always kept.
                if (!fieldValue.Equals(fieldDefault))
                {
                    fieldList.Add(fs);
                }

            }

            //- 获取entity对象上的TableName属性值，如果不存在 以当前类名称为表名称
            foreach (var item in mType.GetCustomAttributes(typeof(BRAVATIXFieldAttribute), true))
            {
                var sugarTable = item as BRAVATIXFieldAttribute;
                if (sugarTable != null)
                {
                    tableName = sugarTable.TableName;
                    break;
                }

            }

            if (string.IsNullOrEmpty(tableName))
            {
                tableName = mType.Name;
            }



            Console.WriteLine(string.Format("The tablename of the entity is:{0} ", tableName));

            if (fieldList.Count > 0)
            {
                Console.WriteLine("The columns of the table are as follows:");
                foreach (var item in fieldList)
                {
                    Console.WriteLine(item);
                }

            }
        }



    }
}
