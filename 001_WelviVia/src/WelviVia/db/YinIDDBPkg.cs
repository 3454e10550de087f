/*
 * Manages one SQLite database per package folder, backed by pkgdb.db and seeded from the pkgdb.sql
 * script in the same folder. A static cache gives out one instance per folder path. The
 * CreateDatabase override creates every fixed table and index, then replays the package script
 * line by line. RebuildDB throws away the cached instance and builds a fresh one with the rebuild
 * flag set. The other methods store and read back the package's imported data files, entity model
 * and preview content, data-conversion definitions and per-entity binding state, keeping tables
 * and rows as JSON text in single columns. Closing and rebuilding also clear all SQLite connection
 * pools.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using WelviVia.data;
using WelviVia.dialog;
using WelviVia.dialog.PkgMng;
using WelviVia.Page.P_PkgUse;
using PelriRio.json;
using PelriRio.Utils;

namespace WelviVia.db
{
    /// <summary>
    /// Every schema constant below uses IF NOT EXISTS, so running it against a file that already
    /// has the table or index leaves the existing structure and data untouched.
    /// </summary>
    public class YinIDDBPkg : YinIDDBBase
    {
        // 系统表
        const string sqlSystem = "CREATE TABLE IF NOT EXISTS System (_id INTEGER PRIMARY KEY AUTOINCREMENT,system_version TEXT,system_device TEXT,system_produce TEXT,system_phone TEXT);";
        // 系列号表
        const string sqltblSerial = "CREATE TABLE IF NOT EXISTS tblserial (" +
                "uuid varchar(50) primary key," +
                "serialname varchar(100)," +
                "serialvalue varchar(255)," +
                "serialformat varchar(255)," +
                "serialstep integer," +
                "_createtime long," +
                "_userid varchar(255)," +
                "_action  varchar(255)," +
                "__submit char(1)," +
                "__sync char(1)," +
                "__updtime long" +
        ");";

        // 打印记录表
        const string sqltblprinthis = "CREATE TABLE IF NOT EXISTS tblprinthis (" +
                "uuid varchar(50) primary key," +
                "userid varchar(12)," +
                "keyid varchar(50)," +
                "modelID varchar(50)," +
                "labelID varchar(50)," +
                "labelspec varchar(255)," +
                "serialid varchar(1024)," +
                "printtime varchar(255)," +
                "printpos varchar(255)," +
                "printdevice varchar(255)," +
                "imsi varchar(255)," +
                "content text," +
                "pngpath varchar(255)," +
                "_createtime long," +
                "_userid varchar(255)," +
                "_action  varchar(255)," +
                "__submit char(1)," +
                "__sync char(1)," +
                "__updtime long" +
            ");";
        /// <summary>
        /// Single-column index on keyid; the second index is a composite index with userid as the
        /// leading column.
        /// </summary>
        const string sqlindex_printhis1 = "CREATE INDEX IF NOT EXISTS tblprinthis_idx1 on tblprinthis(keyid)";
        const string sqlindex_printhis2 = "CREATE INDEX IF NOT EXISTS tblprinthis_idx2 on tblprinthis(userid,keyid)";

        // 自定义表
        const string sqltblTable = "CREATE TABLE IF NOT EXISTS tblTable (" +
                        "tablename varchar(100)," +//表名
                        "tabletitle varchar(100)," +//表标题
                        "description text," +       //描述
                        "curpos int default 0" +
        ");";
        const string sqltblSchema = "CREATE TABLE IF NOT EXISTS tblSchema (" +
                        "uuid varchar(255) primary key," +
                        "tablename varchar(100)," +// 表名
                        "fldname varchar(100)," +   // 字段名
                        "fldseq int," +             // 序号
                        "fldtype varchar(100)," +   // 类型
                        "fldvalue varchar(1024)," + // 默认值
                        "fldvalidate varchar(1024)," +// 验证格式
                        "fldinput text," +          // 提示语
                        "fldformat varchar(1024)," +// 输出格式化
                        "fldtitle varchar(100)," +
                        "fldpossize varchar(100)," +
                        "flag int" +                // 标志
        ");";


        // 实体表
        const string sqltblEntity = "CREATE TABLE IF NOT EXISTS tblEntity (" +
                        "entityid varchar(255) primary key," +
                        "entityname varchar(100)," +
                        "modelid varchar(100)," +
                        "modelname varchar(100)," +
                        "modelsize varchar(100)," +
                        "modelcontent text," +	    // svg内容
                        "previewcontent text," +    // svg预览图内容
                        "description text" +
        ");";

        // 数据转换表
        const string sqltblDataTrans = "CREATE TABLE IF NOT EXISTS tblDataTrans (" +
                        "transid varchar(255)," +
                        "transname varchar(100)," +
                        "srcfields text," +
                        "dstfields text," +
                        "transmethod text," +
                        "description text" +
        ");";

        // 数据转换派生
        const string sqltblDataTransMethod = "CREATE TABLE IF NOT EXISTS tblDataTransMethod (" +
                        "transid varchar(255)," +
                        "methodid varchar(255)," +
                        "fldname varchar(100)," +
                        "srcfields text," +
                        "method text" +
        ");";


        // 数据文件
        const string sqltblDataFile = "CREATE TABLE IF NOT EXISTS tblDataFile ("
                        + "uuid varchar(255) primary key,"
                        + "srcpath varchar(255),"
                        + "dataset text,"
                        + "fldnames varchar(1024),"
                        + "recordnum int,"
                        + "recordpos int default 0,"
                        + "transid varchar(255),"
                        + "targetflds varchar(1024),"
                        + "_createtime varchar(255),"
                        + "description text);";

        // 测试数据表
        const string sqltblTestData = "CREATE TABLE IF NOT EXISTS tblTestData ("
            + "uuid varchar(255) primary key,"
            + "id int,"
            + "code varchar(100),"
            + "text1 varchar(200),"
            + "text2 varchar(200),"
            + "text3 varchar(200),"
            + "text4 varchar(200),"
            + "rtime long,"
            + "_createtime varchar(255),"
            + "_userid varchar(255),"
            + "_action  varchar(255),"
            + "__submit varchar(1),"
            + "__sync varchar(1),"
            + "__updtime varchar(255));";


        // 数据绑定表
        const string sqltblBind = "CREATE TABLE IF NOT EXISTS tblBind ("
                    + "entityid varchar(255) primary key,"
                    + "bindtype int,"
                    + "binddata text);";

        /// <summary>
        /// Static cache of instances keyed by the package path string exactly as passed in, shared
        /// by all callers in the process.
        /// </summary>
        private static readonly Map<string, YinIDDBPkg> MListPKGDB = new Map<string, YinIDDBPkg>();

        /// <summary>
        /// Always passes schema version 3 to the base; bRebuild is forwarded unchanged, and only
        /// RebuildDB sets it to true.
        /// </summary>
        public YinIDDBPkg(string dbPath, string initSql, Boolean bRebuild = false)
               : base(dbPath, initSql, 3, bRebuild)
        {
        }
        /// <summary>
        /// Lazy per-path instance: the first call for a path builds it from
        /// &lt;pkgpath&gt;/pkgdb.db and &lt;pkgpath&gt;/pkgdb.sql and caches it; later calls for
        /// the same path return the cached object without constructing another.
        /// </summary>
        public static YinIDDBPkg GetInstance(String pkgpath)
        {
            YinIDDBPkg objDB = MListPKGDB.Get(pkgpath);
            if (objDB == null)
            {
                String dbpath = System.IO.Path.Combine(pkgpath, "pkgdb.db");
                String pkgcfg = System.IO.Path.Combine(pkgpath, "pkgdb.sql");
                objDB = new YinIDDBPkg(dbpath, pkgcfg);
                MListPKGDB.Put(pkgpath, objDB);
            }
            return objDB;
        }

        public static void CloseDB(String pkgpath)
        {
            YinIDDBPkg objDB = MListPKGDB.Get(pkgpath);
            if (objDB != null) objDB.Close();
            SQLiteConnection.ClearAllPools();
        }

        /// <summary>
        /// Closes the cached instance and removes it from the cache, if there is one, before
        /// constructing a replacement with bRebuild true. The connection pools are cleared in
        /// between so that no pooled connection still holds the old file when the new instance is
        /// built.
        /// </summary>
        public static void RebuildDB(String pkgpath)
        {
            YinIDDBPkg objDB = MListPKGDB.Get(pkgpath);
            if (objDB != null)
            {
                objDB.Close();
                MListPKGDB.Remove(pkgpath);
            }
            SQLiteConnection.ClearAllPools();
            String dbpath = System.IO.Path.Combine(pkgpath, "pkgdb.db");
            String pkgcfg = System.IO.Path.Combine(pkgpath, "pkgdb.sql");
            objDB = new YinIDDBPkg(dbpath, pkgcfg, true);
            MListPKGDB.Put(pkgpath, objDB);
        }

        /// <summary>
        /// All statements run inside one try block. The first one that throws is logged, and the
        /// statements after it are skipped. The package script still runs afterwards either way.
        /// </summary>
        public override void CreateDatabase()
        {
            Clog.V("实施创建数据库！");
            try
            {
                ExecSQL(sqlSystem);
                ExecSQL(sqltblSerial);
                ExecSQL(sqltblprinthis);
                ExecSQL(sqlindex_printhis1);
                ExecSQL(sqlindex_printhis2);

                ExecSQL(sqltblTable);
                ExecSQL(sqltblSchema);

                ExecSQL(sqltblEntity);
                ExecSQL(sqltblDataFile);

                ExecSQL(sqltblBind);

                ExecSQL(sqltblTestData);
                ExecSQL(sqltblDataTrans);
                ExecSQL(sqltblDataTransMethod);

            }
            catch (Exception e)
            {
                Clog.V(e.Message);
            }

            // Replays the package script named by m_initSql against the newly created tables.
            RebuildPKGDB(this.m_initSql);
        }

        /// <summary>
        /// Acts only when the target version is 3, and curversion is not used. Both statements use
        /// IF NOT EXISTS, so running this step on a database that already has the conversion tables
        /// leaves them unchanged.
        /// </summary>
        public override void UpgradeDatabase(int curversion, int newversion)
        {
            Open();
            if (newversion == 3)
            {
                Clog.V("实施升级数据库！");
                try
                {
                    ExecSQL(sqltblDataTrans);
                    ExecSQL(sqltblDataTransMethod);
                }
                catch (Exception e)
                {
                    Clog.V(e.Message);
                }
            }
        }

        /// <summary>
        /// Does nothing if the script file is missing. Otherwise it empties tblTable and tblEntity
        /// (SQLite table names are case-insensitive), then runs the file one line per statement.
        /// Each SQL statement in the script must therefore fit on a single line.
        /// </summary>
        public void RebuildPKGDB(String pkgcfgfile)
        {
            if (System.IO.File.Exists(pkgcfgfile))
            {
                try
                {
                    // If either delete or the file read throws, the outer catch ends the rebuild
                    // and nothing is logged.
                    ExecSQL("delete from tbltable");
                    ExecSQL("delete from tblentity");
                    String[] nCmds = BRAVATIXFile.LoadStringFromFile(pkgcfgfile).Split('\n');
                    int nIndex = 0;
                    foreach (String nCmd in nCmds)
                    {
                        try
                        {
                            String sql = nCmd.Trim();
                            // Lines that start with '#' after trimming are treated as comments.
                            // Their continue also skips the counter increment, so the logged index
                            // counts only non-comment lines. Example: for a script made of "#hdr"
                            // then "bad sql", the error is logged with index 0.
                            if (sql.StartsWith("#")) continue;
                            // Blank lines are also passed to ExecSQL, as empty strings. A failure
                            // on any single line is logged, and the loop moves on to the next
                            // line.
                            ExecSQL(sql);
                        }
                        catch (Exception e)
                        {
                            Clog.V(e.Message + ":" + nIndex);
                        }
                        nIndex++;
                    }

                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Stores a whole imported table as one tblDataFile row. The row holds a new uid as key,
        /// the row count, the column collection and the full table serialised to JSON, a time
        /// string, and the file's base name as description. transid and targetflds are left unset
        /// and recordpos takes its default of 0, so LoadDataFiles later reads an empty conversion
        /// id.
        /// </summary>
        internal void SaveDataFile(String srcPath, DataTable dataSet)
        {
            SQLiteParameter[] pparams = new SQLiteParameter[] {
                new SQLiteParameter("@uuid", DbType.String),
                new SQLiteParameter("@srcpath", DbType.String),
                new SQLiteParameter("@recordnum", DbType.Int32),
                new SQLiteParameter("@fldnames", DbType.String),
                new SQLiteParameter("@dataset", DbType.String),
                new SQLiteParameter("@createtime", DbType.DateTime),
                new SQLiteParameter("@description", DbType.String)
            };
            pparams[0].Value = BRAVATIXString.GenUID();
            pparams[1].Value = srcPath;
            pparams[2].Value = dataSet.Rows.Count;
            pparams[3].Value = JsonConvert.SerializeObject(dataSet.Columns);
            pparams[4].Value = JsonConvert.SerializeObject(dataSet);
            pparams[5].Value = BRAVATIXTime.GetLongTimeStr();
            pparams[6].Value = BRAVATIXFile.GetBaseName(srcPath);
            String strsql = "insert into tblDataFile (uuid,srcpath,recordnum,fldnames,dataset,_createtime,description) values(@uuid,@srcpath,@recordnum,@fldnames,@dataset,@createtime,@description)";
            this.ExecSQL(strsql, pparams);
        }

        /// <summary>
        /// Builds one BeanPkgBindFile per stored data file. Plain columns are copied first. The
        /// JSON table is then deserialised and passed through DataTableTrans.TransData with the
        /// file's conversion id and target fields, so DataTable and RecordNum describe the
        /// converted data, not the stored recordnum column.
        /// </summary>
        internal IEnumerable<BeanPkgBindFile> LoadDataFiles()
        {
            List<BeanPkgBindFile> nFileLists = new List<BeanPkgBindFile>();

            DataRowCollection nRows = QueryDataRows("select uuid,srcpath,fldnames,dataset,transid,targetflds,recordpos,description from tblDataFile");
            foreach (DataRow nRow in nRows)
            {
                BeanPkgBindFile nBean = new BeanPkgBindFile();
                try
                {
                    // Errors in this block are ignored. Fields are assigned in order, so a failing
                    // int.Parse leaves Description unset while the earlier fields keep their
                    // values. A NULL column reads as an empty string through DBNull.ToString.
                    nBean.UUID = nRow[0].ToString();
                    nBean.SrcPath = nRow[1].ToString();
                    nBean.TransId = nRow[4].ToString();
                    nBean.TargetFlds = nRow[5].ToString();
                    nBean.RecordPos = int.Parse(nRow[6].ToString());
                    nBean.Description = nRow[7].ToString();
                }
                catch { }
                try
                {
                    // A file whose JSON cannot be read back, or whose conversion throws, is logged
                    // and left out of the returned list.
                    DataTable nTable = JsonConvert.DeserializeObject<DataTable>(nRow[3].ToString());
                    nBean.DataTable = DataTableTrans.TransData(this, nTable, nBean.TransId, nBean.TargetFlds);
                    nBean.RecordNum = nBean.DataTable.Rows.Count;
                }
                catch (Exception e)
                {
                    Clog.V(e.Message);
                    continue;
                }
                // RecordPos is assigned again with a fallback of 0, so a non-numeric stored value
                // still gives a usable position.
                nBean.RecordPos = BRAVATIXString.Str2Int(nRow[6].ToString(), 0);
                nFileLists.Add(nBean);
            }
            return nFileLists;
        }

        /// <summary>
        /// Wraps the table name in double quotes and doubles any quote inside it, so SQLite reads
        /// the name as one identifier. For example, my"tbl becomes "my""tbl". A null scalar result
        /// is counted as 0.
        /// </summary>
        internal int QueryRecordNum(string tableName)
        {
            string strsql = "select count(*) as c from \"" + tableName.Replace("\"", "\"\"") + "\"";
            Object count = SQLiteHelper.ExecuteScalar(m_conn, strsql, null);
            if (count == null) return 0;
            return int.Parse(count.ToString());
        }

        /// <summary>
        /// Updates only the model and preview columns of an existing tblEntity row. When no row has
        /// this entityid, the update changes nothing and no row is inserted.
        /// </summary>
        internal void SaveEntityXmlAndPic(BeanPkgEntity entity, string imgbase64) {
            SQLiteParameter[] pparams = new SQLiteParameter[] {
                new SQLiteParameter("@entityid", DbType.String),
                new SQLiteParameter("@modelcontent", DbType.String),
                new SQLiteParameter("@previewcontent", DbType.String)
            };
            pparams[0].Value = entity.EntityID;
            pparams[1].Value = entity.ModelContent;
            pparams[2].Value = imgbase64;
            String strsql = "update tblEntity set modelcontent=@modelcontent,previewcontent=@previewcontent where entityid=@entityid";
            this.ExecSQL(strsql, pparams);
        }

        /**********************数据转换**************************/
        internal void RemoveTrans(string transID)
        {
            // Deletes only after the user confirms in the dialog. The same parameter array is used
            // for both deletes, so the definition and its methods are removed by the same id.
            // SQLite compares column names case-insensitively, so transID matches the transid
            // column.
            if (DialogAsk.Yes("真的要删除转换器" + transID + "吗"))
            {
                SQLiteParameter[] pparams = new SQLiteParameter[] {
                    new SQLiteParameter("@transid", DbType.String)
                };
                pparams[0].Value = transID;
                ExecSQL("delete from tblDataTrans where transID=@transid", pparams);
                ExecSQL("delete from tblDataTransMethod where transID=@transid", pparams);
            }
        }

        internal void DeleteDataFile(string uUID)
        {
            SQLiteParameter[] pparams = new SQLiteParameter[] {
                new SQLiteParameter("@uuid", DbType.String)
            };
            pparams[0].Value = uUID;
            // Removes the stored data file with this uuid; an unknown uuid deletes nothing.
            ExecSQL("delete from tblDataFile where UUID=@uuid", pparams);
        }
        /**********************end**********************/

        internal void SaveBindStatus(string entityID, DataTable dtable, int bindtype, BeanPkgBindBase mCurBindSrc, BeanPkgDataTran mCurDataTrans)
        {
            // Returns without writing when the entity id is null or the table is null or empty.
            // Otherwise it saves only the first row of dtable as one JSON document, together with
            // the ids of the bind source and the conversion ("NO" when either is null). Example:
            // columns code and name holding A1 and Box, with no source or conversion, give
            // {"bname":"NO","btran":"NO","input":{"code":"A1","name":"Box"}}.
            if (entityID == null || dtable == null || dtable.Rows.Count == 0) return;
            JSONObject jb = new JSONObject();
            jb.Put("bname", mCurBindSrc == null ? "NO" :mCurBindSrc.UUID);
            jb.Put("btran", mCurDataTrans == null ? "NO" : mCurDataTrans.TransID);
            JSONObject jb2 = new JSONObject();
            DataRow row = dtable.Rows[0];
            for (int nCol = 0; nCol < dtable.Columns.Count; nCol++)
            {
                jb2.Put(dtable.Columns[nCol].ColumnName, row[nCol].ToString());
            }
            jb.Put("input", jb2);
            String nData = jb.ToString();
            SQLiteParameter[] pparams = new SQLiteParameter[] {
                new SQLiteParameter("@entityid", DbType.String),
                new SQLiteParameter("@bindtype", DbType.Int16),
                new SQLiteParameter("@binddata", DbType.String)
            };
            pparams[0].Value = entityID;
            pparams[1].Value = bindtype;
            pparams[2].Value = nData;
            // The delete followed by an insert with the same parameters works as a replace, so
            // each entity keeps at most one binding row, in line with the entityid primary key.
            String strsql = "delete from tblBind where entityId=@entityid";
            this.ExecSQL(strsql, pparams);
            strsql = "insert into tblBind (entityid,bindtype,binddata) values(@entityid,@bindtype,@binddata)";
            this.ExecSQL(strsql, pparams);
        }

        /// <summary>
        /// Reads back what SaveBindStatus wrote. When there is no entity id or no stored row, it
        /// returns and leaves every ref argument and pInputTable unchanged; a stored "NO" comes
        /// back as is in nBind or nTran.
        /// </summary>
        internal void LoadBindData(string entityID, DataTable pInputTable, ref int nChoice, ref string nBind, ref string nTran)
        {
            if (entityID == null) return;
            SQLiteParameter[] pparams = new SQLiteParameter[] {
                new SQLiteParameter("@entityid", DbType.String)
            };
            pparams[0].Value = entityID;
            DataRowCollection nRows = QueryDataRows("select bindtype,binddata from tblBind where entityId=@entityid", pparams);
            if (nRows == null || nRows.Count == 0) return;
            DataRow nRow = nRows[0];
            nChoice= (int)nRow[0];
            string nData = nRow[1].ToString();
            DataRow nRow2;
            // Makes sure pInputTable has a first row to fill. This happens before the JSON is
            // parsed, so even a malformed record leaves one blank row added to an empty table.
            if (pInputTable.Rows.Count == 0)
            {
                nRow2 = pInputTable.NewRow();
                pInputTable.Rows.Add(nRow2);
            }
            else
            {
                nRow2 = pInputTable.Rows[0];
            }
            try
            {
                JSONObject jb = new JSONObject(nData);
                nBind = jb.GetString("bname");
                nTran = jb.GetString("btran");
                jb = jb.GetJSONObject("input");
                List<string> keys = jb.GetKeys();
                // Values are copied by position, not by column name: column i receives the value
                // of the i-th key. This relies on GetKeys returning the keys in the order
                // SaveBindStatus added them. If the table has more columns than there are stored
                // keys, the index error is swallowed and the columns already filled keep their
                // values.
                for (int nCol = 0; nCol < pInputTable.Columns.Count; nCol++)
                {
                    nRow2[nCol] = jb.GetString(keys[nCol]);
                }
            }
            catch {
            }
        }
    }
}
