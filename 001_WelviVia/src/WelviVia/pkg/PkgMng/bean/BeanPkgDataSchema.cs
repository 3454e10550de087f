/*
 * Data holder for a package data schema, built from a JSON object by FromJson. FromJson fills the
 * ids, names, title, timestamps, description and flag. Version, Status and the three user-id
 * fields are not read and keep their defaults.
 */
using PelriRio.Utils;
using System;

namespace WelviVia.pkg.PkgMng.bean
{
    public class BeanPkgDataSchema
    {
         public string createuserid;  // 创建用户ID
         public string modifyuserid;  // 修改用户ID
         public string deleteuserid;  // 删除用户ID

        public string PkgID { get; set; }
        public int Version { get; set; }

        public string SchemaID { get; set; }
        public string SchemaName { get; set; }
        public string Title { get; set; }
        public int Flag { get; set; }

        public int Status { get; set; }
        public string CreateTime { get; set; }
        public string ModifyTime { get; set; }
        public string DeleteTime { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// ModifyTime comes from the "updTime" key, while the other two timestamps use "createTime"
        /// and "deleteTime".
        /// </summary>
        internal  static BeanPkgDataSchema FromJson(Cjson json)
        {
            BeanPkgDataSchema c = new BeanPkgDataSchema
            {

                PkgID = json.GetStr("pkgid"),
                SchemaID = json.GetStr("schemaid"),
                SchemaName = json.GetStr("schemaname"),

                Title = json.GetStr("title"),
                CreateTime = json.GetStr("createTime"),
                DeleteTime = json.GetStr("deleteTime"),
                ModifyTime = json.GetStr("updTime"),
                Description = json.GetStr("description"),

                Flag = json.GetInt("flag"),
            };
            return c;
        }
    }
}
