using PelriRio.Utils;
using System;

namespace WelviVia.pkg.PkgMng.bean
{
    public class BeanPkgDataField
    {
        public String SchemaID { get; set; }                //    BIGINT      NOT NULL COMMENT '表单编号',
        public String FieldID { get; set; }
        public String FieldName { get; set; }                 //    varchar(128)		NOT NULL COMMENT '名字',
        public String FieldType { get; set; }                    //   varchar(128) 	not NULL COMMENT '字段类型',
        public String Seq { get; set; }                        //   int 	not NULL COMMENT '排列顺序',
        public String FieldTitle { get; set; }                   //    varchar(128) 	not NULL COMMENT '字段标题',
        public String DefaultVal { get; set; }                   //    varchar(128)		COMMENT '默认值',
        public String FieldValidate { get; set; }                //    varchar(128)		COMMENT '验证规则, 见信寄验证规则表',
        public String FieldInput { get; set; }                //    varchar(128)         '输入方式, 见信寄字段输入方式表'	
        internal  static BeanPkgDataField FromJson(Cjson json)
        {
            BeanPkgDataField c = new BeanPkgDataField
            {
                Seq = json.GetStr("seq"),
                SchemaID = json.GetStr("schemaid"),

                FieldID = json.GetStr("fieldid"),
                FieldName = json.GetStr("fieldname"),
                FieldType = json.GetStr("fieldtype"),

                DefaultVal = json.GetStr("fieldvalue"),
                FieldInput = json.GetStr("fieldinput"),
                FieldTitle = json.GetStr("fieldtitle"),
                FieldValidate = json.GetStr("fieldvalidate"),

            };
            return c;
        }
    }
}
