using System.Data;
using System.Data.SQLite;
using WelviVia.db;
using PelriRio.Utils;

namespace WelviVia.pkg
{
    /// <summary>
    /// 打印项目中的实体(标签模板)，云端 pkgentity 或本地主库 pkgentity
    /// </summary>
    public class BeanPkgEntity
    {
        public string EntityId { get; set; }
        public string EntityName { get; set; }
        public string PkgID { get; set; }
        public int Version { get; set; }
        public string Description { get; set; }
        public int Platform { get; set; }
        public string PreviewUrl { get; set; }
        public string ModelUrl { get; set; }

        public static BeanPkgEntity FromJson(Cjson json)
        {
            return new BeanPkgEntity
            {
                EntityId = json.GetStr("entityid"),
                EntityName = json.GetStr("entityname"),
                PkgID = json.GetStr("pkgid"),
                Version = json.GetInt("version"),
                Description = json.GetStr("description"),
                Platform = json.GetInt("platform"),
                PreviewUrl = json.GetStr("previewImg"),
                ModelUrl = json.GetStr("labelurl"),
            };
        }

        public void Assign(BeanPkgEntity entity)
        {
            EntityId = entity.EntityId;
            EntityName = entity.EntityName;
            PkgID = entity.PkgID;
            Version = entity.Version;
            Description = entity.Description;
            Platform = entity.Platform;
            PreviewUrl = entity.PreviewUrl;
            ModelUrl = entity.ModelUrl;
        }

        public DataRowCollection GetList(string pid, int version)
        {
            return YinIDDBMain.GetInstance().QueryDataRows("select * from pkgentity where PID=@pid and version=@version",
                new SQLiteParameter("@pid", DbType.String) { Value = pid },
                new SQLiteParameter("@version", DbType.Int32) { Value = version });
        }

        public DataRowCollection GetList(string pid, int version, int platform)
        {
            return YinIDDBMain.GetInstance().QueryDataRows("select * from pkgentity where PID=@pid and version=@version and Type=@platform",
                new SQLiteParameter("@pid", DbType.String) { Value = pid },
                new SQLiteParameter("@version", DbType.Int32) { Value = version },
                new SQLiteParameter("@platform", DbType.Int32) { Value = platform });
        }

        /// <summary>
        /// 保存到本地主库 pkgentity(先删后插)
        /// </summary>
        public void LocalSave()
        {
            LocalDelete();
            YinIDDBMain.GetInstance().ExecSQL("insert into pkgentity(EntityID,PID,version,EntityName,Type) values(@entityid,@pid,@version,@entityname,@type)",
                new SQLiteParameter("@entityid", DbType.String) { Value = EntityId },
                new SQLiteParameter("@pid", DbType.String) { Value = PkgID },
                new SQLiteParameter("@version", DbType.Int32) { Value = Version },
                new SQLiteParameter("@entityname", DbType.String) { Value = EntityName },
                new SQLiteParameter("@type", DbType.Int32) { Value = Platform });
        }

        public void LocalDelete()
        {
            YinIDDBMain.GetInstance().ExecSQL("delete from pkgentity where EntityID=@entityid",
                new SQLiteParameter("@entityid", DbType.String) { Value = EntityId });
        }
    }
}
