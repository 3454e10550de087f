/*
 * Stores and queries label template metadata in the ModelInfo table of the YinIDDBMain database.
 * Entries are keyed by modelid and also carry the owning userid, category, print settings, local
 * path, file MD5, a millisecond timestamp and a sync flag. DBSaveModelFileInfo reads a label file
 * and passes its fields to DBSaveModelInfo, which replaces any earlier row with the same modelid.
 * The lookup methods turn rows into BeanModel or BeanFile objects. Several writers go through the
 * static m_kmdb connection, which CheckDB must set and open first; the other methods ask
 * YinIDDBMain.GetInstance directly.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Text;
using WelviVia.cloud;
using WelviVia.gl;
using PelriRio.core;
using PelriRio.Utils;

namespace WelviVia.db
{
    class KMDBMain_Model
    {
        /// <summary>
        /// Assigned lazily by CheckDB. Methods that use it directly call CheckDB first, because it
        /// is null until then.
        /// </summary>
        static YinIDDBMain m_kmdb;

        public static void DBSaveModelFileInfo(string userid, string modelId, string filepath, int syncflag)
        {
            try
            {
                //读文件内容
                var labelinfo = LabelFile.LoadFromFile(filepath,true);
                // A file that fails to load is logged and skipped without touching the database.
                if (labelinfo == null)
                {
                    Clog.V("文件" + filepath + "格式错误");
                    return;
                }

                var LabelName = labelinfo.LabelName;
                var Specification = labelinfo.GetLabelSpec();
                var Description = labelinfo.Description;
                var rotation = labelinfo.printerInfo.PrintDirect;
                var printParams = labelinfo.BuildPrintParams();

                // The hash is taken from the file on disk, so it reflects the bytes as they are at
                // save time.
                var md5 = BRAVATIXFile.GetMD5HashFromFile(filepath);
                // Category is stored as an empty string here, and GetLabelModelByCategory reaches
                // such rows through the "ROOT" category.
                DBSaveModelInfo(userid, modelId, "", LabelName, Specification, rotation, printParams, filepath, md5, Description, syncflag);
            }
            catch (Exception ex)
            {
                // Failures from loading, hashing or the database are logged and swallowed, so
                // callers cannot tell a save failed.
                Clog.V("DBSaveModelFileInfo", ex.Message);
            }
        }

        internal static void DeleteLabelInfoPrivateByID(string modelId, string m_userid)
        {
            if (!CheckDB())
                return;

            var sp = new[]
            {
                 new SQLiteParameter("@modelid", DbType.String),
                 new SQLiteParameter("@userid", DbType.String),
        };
            sp[0].Value = modelId;
            sp[1].Value = m_userid;
            // Matches on both modelid and userid, so a row with the same id owned by another user
            // is left in place.
            m_kmdb.ExecSQL("delete from ModelInfo where modelid=@modelid and userid=@userid", sp);
        }

        internal static BeanModel GetModelInfoById(String modelId)
        {
            var sql = "select * from ModelInfo where modelid=@modelid";
            var sp = new[]
            {
                 new SQLiteParameter("@modelid", DbType.String),
        };
            sp[0].Value = modelId;
            var dt = YinIDDBMain.GetInstance().QueryDataRows(sql, sp);
            // When several rows share the id, only the first row returned is used.
            if (dt == null || dt.Count == 0)
                return null;

            var row = dt[0];
            var info = new BeanModel();
            info.FromDataRow(row);
            return info;
        }

        public static List<BeanModel> GetLabelModeList(string userid)
        {
            var list = new List<BeanModel>();
            var sql = "select * from ModelInfo where userid=@userid order by LabelName";
            var sp = new[]
            {
                 new SQLiteParameter("@userid", DbType.String),
        };
            sp[0].Value = userid;
            foreach (DataRow row in YinIDDBMain.GetInstance().QueryDataRows(sql, sp))
            {
                var info = new BeanModel();
                info.FromDataRow(row);
                list.Add(info);
            }
            return list;
        }

        public static List<String> GetLabelModelCategoryList(string userid)
        {
            var list = new List<String>();
            // Grouping by category gives one entry per distinct category for this user.
            var sql = "select category from ModelInfo where userid=@userid group by category";
            var sp = new[]
            {
                 new SQLiteParameter("@userid", DbType.String),
        };
            sp[0].Value = userid;
            var rows = YinIDDBMain.GetInstance().QueryDataRows(sql, sp);
            if (rows != null)
            {
                foreach (DataRow row in rows)
                {
                    var tmp = row["category"];
                    // A database NULL comes back as DBNull, whose ToString is empty, so a null
                    // category also ends up as an empty string.
                    var category = tmp == null ? "" : tmp.ToString();
                    list.Add(category);
                }
            }
            return list;
        }

        internal static void ClearLabelModelsByUserId(string m_userid)
        {
            var sql = "delete from Modelinfo where userid=@userid";
            var sp = new[]
            {
                 new SQLiteParameter("@userid", DbType.String),
        };
            sp[0].Value = m_userid;
            YinIDDBMain.GetInstance().ExecSQL(sql, sp);
        }

        internal static List<BeanFile> GetLabelModelByCategory(string userid, string category)
        {
            var list = new List<BeanFile>();
            var sql = "select * from ModelInfo where userid=@userid and category=@category order by labelName";
            var sp = new[]
            {
                 new SQLiteParameter("@userid", DbType.String),
            new SQLiteParameter("@category", DbType.String),
        };
            sp[0].Value = userid;
            // "ROOT" is mapped to the empty category, which matches rows saved without a category,
            // such as those written by DBSaveModelFileInfo.
            sp[1].Value = "ROOT".Equals(category) ? "" : category;
            var rows = YinIDDBMain.GetInstance().QueryDataRows(sql, sp);
            if (rows != null)
            {
                foreach (DataRow row in rows)
                {
                    // The direct casts require each column's stored value to already be of the
                    // cast type; otherwise unboxing throws and the whole call fails.
                    var tmp = new BeanFile
                    {
                        FileId = (string)row["modelid"],
                        Path = (string)row["localPath"],
                        locmd5 = (string)row["localMD5"],
                        Name = (string)row["labelname"],
                        loctime = (long)row["createdate"],
                        sync = (int)row["syncflag"],
                        TypId = BeanFileType.PRIVATE_LABEL,
                    };
                    // FilePath holds only the base name without extension, while Path keeps the
                    // full local path used for loading the preview.
                    tmp.FilePath = BRAVATIXFile.GetBaseNameWithoutExt(tmp.Path);
                    if (tmp.sync == 0)   //如果是私有模板,全都是已上传数据
                        tmp.sync = 2;
                    tmp.PicImg = BRAVATIXBitmapImage.BitmapToBitmapImage(LabelFile.LoadPreviewImage(tmp.Path));

                    list.Add(tmp);
                }
            }
            return list;
        }

        /// <summary>
        /// Sets up the shared connection and opens it if needed, then returns true in every case.
        /// </summary>
        static bool CheckDB()
        {
            if (m_kmdb == null)
                m_kmdb = YinIDDBMain.GetInstance();
            if (!m_kmdb.IsOpen())
                m_kmdb.Open();
            return true;
        }

        /// <summary>
        /// 通过名称判断模板是否存在
        /// </summary>
        /// <param name="labelName"></param>
        /// <returns></returns>
        public static bool IsExistByName(string labelName)
        {
            // True when at least one row has this name; the name is not required to be unique.
            var sql = "select * from ModelInfo where LabelName=@labelName";
            var sp = new[]
            {
                 new SQLiteParameter("@labelName", DbType.String),
        };
            sp[0].Value = labelName;
            var yin = YinIDDBMain.GetInstance();
            var dt = yin.QueryDataRows(sql, sp);
            if (dt == null || dt.Count <= 0)
                return false;
            return true;
        }

        /// <summary>
        /// 通过ID判断模板是否存在
        /// </summary>
        /// <param name="labelId"></param>
        /// <returns></returns>
        public static bool IsExistByID(string labelId)
        {
            var sql = "select * from ModelInfo where modelID=@labelID";
            var sp = new[]
            {
                 new SQLiteParameter("@labelID", DbType.String),
        };
            sp[0].Value = labelId;
            var yin = YinIDDBMain.GetInstance();
            var dt = yin.QueryDataRows(sql, sp);
            if (dt == null || dt.Count <= 0)
                return false;
            return true;
        }

        public static void DBSaveModelInfo(string userid, string modelID, string category, string labelName, string labelspec, int labelrotation, string printParams, string path, String MD5, string description = null, int flag = 0)
        {
            if (!CheckDB())
                return;

            var dsp = new[]
            {
                 new SQLiteParameter("@modelid", DbType.String),
        };
            dsp[0].Value = modelID;
            // Deleting by modelid before inserting turns the save into a replace. The new row gets
            // a fresh createdate, so re-saving a template moves it to the front of
            // createdate-ordered lists.
            m_kmdb.ExecSQL("delete from ModelInfo where modelid=@modelid", dsp);
            if (description == null)
                description = "";
            // A null or empty userid is stored as an empty string, so ownerless rows match
            // userid="" in the per-user queries.
            if (BRAVATIXString.IsNullOrEmpty(userid))
                userid = "";
            // Milliseconds since the Unix epoch, stored through the Int64 parameter @time.
            long createdate = BRAVATIXTime.GetCurrentUnixTimeMilliseconds();
            String sqlStr = "insert into ModelInfo (modelid,category,labelname,labelsize,labelrotation,printparams,localpath,localMD5,createdate,userid,description,syncflag)"
            + "values(@modelID,@category,@modelName,@spec,@rotation,@printparams,@path,@md5,@time,@userid,@desctiption,@flag)";

            var sp = new[]
            {
                new SQLiteParameter("@modelID", DbType.String),
                new SQLiteParameter("@category", DbType.String),
                new SQLiteParameter("@modelName", DbType.String),
                new SQLiteParameter("@spec", DbType.String),
                new SQLiteParameter("@rotation", DbType.Int32,4),
                new SQLiteParameter("@printparams", DbType.String),
                new SQLiteParameter("@path", DbType.String),
                new SQLiteParameter("@md5", DbType.String),
                new SQLiteParameter("@time", DbType.Int64,8),
                new SQLiteParameter("@userid", DbType.String),
                new SQLiteParameter("@desctiption", DbType.String),
                new SQLiteParameter("@flag", DbType.Int32,4),
            };
            sp[0].Value = modelID;
            sp[1].Value = category;
            sp[2].Value = labelName;
            sp[3].Value = labelspec;
            sp[4].Value = labelrotation;
            sp[5].Value = printParams;
            sp[6].Value = path;
            sp[7].Value = MD5;
            sp[8].Value = createdate;
            sp[9].Value = userid;
            sp[10].Value =description;
            sp[11].Value = flag;

            m_kmdb.ExecSQL(sqlStr, sp);
        }

        public static void DBSetModelInfoSyncFlag(String modelid, int syncflag)
        {
            if (!CheckDB())
                return;

            // The positional placeholders are filled in array order, so the values must stay in
            // the same order as the ? marks.
            var sql = "update ModelInfo set syncflag=? where modelid=?";
            var param = new object[] { syncflag, modelid };
            m_kmdb.ExecSQL(sql, param);
        }


        public static void DBUpdateModelInfo(String modelid, int labelRotation, int printParams)
        {
            if (!CheckDB())
                return;

            var sql = "update ModelInfo set labelrotation = ?,printparams=? where modelid=?";
            m_kmdb.ExecSQL(sql, new object[] { labelRotation, printParams, modelid });
        }

        /// <summary>
        /// 更新模板打开时间
        /// </summary>
        /// <param name="modelID"></param>
        public static void DBUpdateLabelTime(String modelID)
        {
            if (!CheckDB())
                return;

            // The timestamp is written into createdate, so opening a template reorders it in every
            // list sorted by createdate, such as getLastLabel.
            var sql = "update ModelInfo set createdate=" + BRAVATIXTime.GetCurrentUnixTimeMilliseconds().ToString() + " where modelID=?";
            m_kmdb.ExecSQL(sql, new object[] { modelID });
        }

        /// <summary>
        /// 更新modelInfo录入人
        /// </summary>
        /// <param name="modelId"></param>
        /// <param name="userid"></param>
        /// <param name="dstFile"></param>
        public static void DBUpdateModelInfo_User(string modelId, string userid, string dstFile)
        {
            if (!CheckDB())
                return;

            // Changes the owner and the stored local path together, keeping the row pointing at
            // the file's new location.
            var sql = "update ModelInfo set userid=?,localpath = ? where modelID=?";
            m_kmdb.ExecSQL(sql, new object[] { userid, dstFile, modelId });
        }

        /// <summary>
        /// 更新ModelInfo description
        /// </summary>
        /// <param name="modelID"></param>
        /// <param name="description"></param>
        public static void DBUpdateLabelDescription(String modelID, String description)
        {
            if (!CheckDB())
                return;

            var sql = "update ModelInfo set description=? where modelID=?";
            m_kmdb.ExecSQL(sql, new object[] { description, modelID });
        }

        public static BeanModel GetModelInfoByName(string labelName)
        {
            if (!CheckDB())
                return null;

            var sql = "select * from ModelInfo where labelName=@labelName";
            var sp = new[]
            {
                 new SQLiteParameter("@labelName", DbType.String),
        };
            sp[0].Value = labelName;
            var dt = YinIDDBMain.GetInstance().QueryDataRows(sql, sp);
            // Names are not unique; with duplicates, only the first returned row is mapped.
            if (dt == null || dt.Count == 0)
                return null;

            var row = dt[0];
            var info = new BeanModel();
            info.FromDataRow(row);
            return info;
        }

        /// <summary>
        /// Builds a query on BeanModel.sql with an optional where clause, optional user filter,
        /// sort and row limit. Passing an empty users list removes the user filter.
        /// </summary>
        public static List<BeanModel> getLabelList(int iNum, List<string> users, string where, string key, int order)
        {
            var list = new List<BeanModel>();
            if (!CheckDB())
                return list;

            var sql = BeanModel.sql;
            // The caller's where text goes through Cdb.mkwhere, and the user filter is joined to
            // it with the same helper.
            string wheresql = Cdb.mkwhere(where);
            var userParams = new List<SQLiteParameter>();
            if (users.Count > 0)
            {
                var uw = new StringBuilder("(");
                // Each user gets its own numbered parameter. For users ["a","b"] the filter
                // becomes "(userid=@userid0 or userid=@userid1)", bound to "a" and "b".
                for (int i = 0; i < users.Count; i++)
                {
                    var pname = "@userid" + i;
                    var p = new SQLiteParameter(pname, DbType.String);
                    p.Value = users[i];
                    userParams.Add(p);
                    if (i == 0)
                    {
                        uw.Append("userid=").Append(pname);
                    }
                    else
                    {
                        uw.Append(" or userid=").Append(pname);
                    }
                }
                uw.Append(")");
                wheresql = Cdb.mkwhere(wheresql, uw.ToString());
            }
            sql += wheresql;
            // An order of 0 leaves the results unsorted, 1 sorts ascending and any other value
            // sorts descending. An empty key falls back to _id.
            if (order != 0)
            {
                sql += " order by ";
                sql += BRAVATIXString.IsNullOrEmpty(key) ? "_id" : key;
                sql += (order == 1 ? "" : " DESC");
            }
            // A count of zero or less means no limit; for example iNum=20 appends " limit 20".
            if (iNum > 0)
            {
                sql += " limit " + iNum;
            }

            var yin = YinIDDBMain.GetInstance();
            // Null is passed instead of an empty array when no user parameters were made.
            var cr = yin.QueryDataRows(sql, userParams.Count > 0 ? userParams.ToArray() : null);

            foreach (DataRow c in cr)
            {
                var labelInfo = new BeanModel();
                labelInfo.FromDataRow(c);
                list.Add(labelInfo);
            }
            return list;
        }


        public static List<BeanModel> getNeedSyncLabelList(string uid, int iNum)
        {
            var list = new List<BeanModel>();
            if (!CheckDB())
                return list;

            // Rows with a syncflag of 1 or lower for this user count as not yet synced, and the
            // oldest come first so uploads follow creation order.
            var sql = BeanModel.sql + " where syncflag <= 1 and userid=@userid order by createdate";
            if (iNum > 0)
            {
                sql += " limit " + iNum;
            }
            var sp = new[]
            {
                 new SQLiteParameter("@userid", DbType.String),
        };
            sp[0].Value = uid;

            var yin = YinIDDBMain.GetInstance();
            var cr = yin.QueryDataRows(sql, sp);

            foreach (DataRow c in cr)
            {
                var labelInfo = new BeanModel();
                labelInfo.FromDataRow(c);
                list.Add(labelInfo);
            }
            return list;
        }

        public static BeanModel getLastLabel()
        {
            if (!CheckDB())
                return null;

            // Newest createdate wins, so this is the template most recently saved or touched by
            // DBUpdateLabelTime, across all users.
            var sql = BeanModel.sql + " order by createdate desc limit 1";
            var yin = YinIDDBMain.GetInstance();
            var rows = yin.QueryDataRows(sql, null);
            // The result is used without a null check, so it relies on QueryDataRows returning a
            // collection here.
            if (rows.Count <= 0)
                return null;
            var info = new BeanModel();
            info.FromDataRow(rows[0]);
            return info;
        }


        public static void DeleteLabel(string modelID)
        {
            if (!CheckDB())
                return;
            var sp = new[]
            {
                 new SQLiteParameter("@modelID", DbType.String),
        };
            sp[0].Value = modelID;
            // Deletes by modelid alone, regardless of owner, unlike DeleteLabelInfoPrivateByID.
            m_kmdb.ExecSQL("delete from ModelInfo where modelID=@modelID", sp);
        }

        public static void DBSavePrintInfo(String uuid, String modelID, String labelID, String labelSpec, String serialID, String path, String devname, String keyid, String content)
        {
        }
    }
}
