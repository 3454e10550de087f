/*
 * Wraps one SQLite connection to one database file, and creates or upgrades the file's schema
 * during construction. The constructor resolves the path and deletes the file if a rebuild is
 * requested. For a new file it calls the CreateDatabase hook. For an existing file it calls
 * UpgradeDatabase when the requested version exceeds the stored user version, then records the new
 * version. Subclasses override the two virtual hooks, and each query helper passes m_conn to
 * SQLiteHelper.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using WelviVia.gl;
using PelriRio;
using PelriRio.Utils;

namespace WelviVia.db {
	public class YinIDDBBase {
		private static readonly string defaultDBpath = Path.Combine(BRAVATIXApplication.GetInstance().GetHome(), "Data") + Path.DirectorySeparatorChar;
		private static readonly string defaultDB = "BRAVATIXEditor.db";

		private readonly string ConnetionString;

		protected SQLiteConnection m_conn;
		protected int m_version = 0;

		protected string m_dbpath;

		protected string m_initSql;

		/// <summary>
		/// 初始化数据库表(创建，更新)
		/// </summary>
		/// <param name="DBName">数据库文件路径</param>
		/// <param name="initSql">数据库创建初始化脚本</param>
		/// <param name="version">数据库版本号，如果为0表示不需要检查版本号</param>
		/// <param name="bRebuild">是否重建数据库文件</param>
		public YinIDDBBase(string DBName, string initSql, int version, bool bRebuild = false) {
			m_initSql = initSql;
			string dbDir;
			// An empty name selects BRAVATIXEditor.db in the Data folder under the application
			// home.
			if (BRAVATIXString.IsNullOrEmpty(DBName)) {
				DBName = defaultDBpath + defaultDB;
				dbDir = defaultDBpath;
			} else {
				dbDir = Path.GetDirectoryName(DBName);
			}
			m_dbpath = DBName;
			Clog.V("实例化数据库:" + m_dbpath);
			if (!Directory.Exists(dbDir)) {
				Directory.CreateDirectory(dbDir);
			}

			ConnetionString = string.Format("Data Source={0};Pooling=true;FailIfMissing=false", m_dbpath);

			m_conn = new SQLiteConnection(ConnetionString);

			//重建数据库文件
			if ( bRebuild ) {
				m_conn.Close();
				if ( File.Exists( m_dbpath ) ) File.Delete( m_dbpath );
			}

			//判断数据库文件是否存在
			if (!File.Exists(m_dbpath)) {
				Clog.V("创建数据库:" + m_dbpath);
				SQLiteConnection.CreateFile(m_dbpath);
				// The virtual hook runs inside the base constructor, before any subclass
				// constructor body. An override can rely on subclass field initializers but not on
				// values the subclass constructor assigns.
				CreateDatabase();
				SQLiteHelper.SetUserVersion(m_conn, version);

			} else {
				int curVersion = SQLiteHelper.GetUserVersion(m_conn);
				// A requested version at or below the stored one changes nothing, so the file is
				// never downgraded and m_version then reports the file's own version.
				if (version > curVersion) {
					Clog.V("升级数据库:" + m_dbpath + "->" + version);
					UpgradeDatabase(curVersion, version);
					SQLiteHelper.SetUserVersion(m_conn, version);
				} 
				
				//打开数据库连接
				if (m_conn.State == System.Data.ConnectionState.Closed) {
					//打开数据库连接
					m_conn.Open();
				}

			}
			m_version = SQLiteHelper.GetUserVersion(m_conn);
		}



		public virtual void CreateDatabase() {
		}

		public virtual void UpgradeDatabase(int curversion, int newviersion) {
		}


		public void Open() {
			// Open and Close swallow every exception, so a failure leaves the connection state
			// unchanged with no sign to the caller.
			try {
				if (!IsOpen())
					m_conn.Open();
			} catch { }
		}

		public void Close() {
			try {
				m_conn.Close();
			} catch { }
		}

		public int ExecSQL(string sql, params object[] paramList) {
			return SQLiteHelper.ExecuteNonQuery(m_conn, sql, paramList);
		}


		public DataTable QueryDataTable(string sql, params object[] paramList) {

			DataSet dataSet = SQLiteHelper.ExecuteDataSet(m_conn, sql, paramList);

			//无结果集
			if (dataSet == null) {
				return null;
			}

			//无结果集的第一张表 返回null
			if (dataSet.Tables.Count == 0) {
				return null;
			}

			return dataSet.Tables[0];
		}

		public DataRowCollection QueryDataRows(string sql, params object[] paramList) {
			DataSet dataSet = SQLiteHelper.ExecuteDataSet(m_conn, sql, paramList);
			//无结果集
			if (dataSet == null) {
				return null;
			}

			//无结果集的第一张表 返回null
			if (dataSet.Tables.Count == 0) {
				return null;
			}
			return dataSet.Tables[0].Rows;
		}

		public string ExecuteScalar(string sql, params object[] paramList) {
			object result = SQLiteHelper.ExecuteScalar(m_conn, sql, paramList);
			if (result == null) {
				return null;
			}

			return result.ToString();
		}



		public DataRowCollection GetRowsByKey(string tbName, string key, string value, string orderBy) {
			// Only value is bound as a parameter. tbName, key and orderBy become part of the SQL
			// text, so orderBy must be a complete clause such as "order by name", or empty.
			string sql = "select * from " + tbName + " where " + key + " = @value " + orderBy;
			SQLiteParameter[] ps = new SQLiteParameter[] {
				new SQLiteParameter("@value", System.Data.DbType.String),
			};
			ps[0].Value = value;

			return QueryDataTable(sql, ps).Rows;
		}


		public bool IsOpen() {
			if (m_conn == null)
				return false;
			else
				return m_conn.State.ToString() == "Open";
		}

		public SQLiteConnection GetConn() {
			return m_conn;
		}

		#region 本地新数据库方法

		internal bool UpdateData(string sql) {

			// The affected row count is discarded and true is returned regardless.
			SQLiteHelper.ExecuteNonQuery(m_conn, sql);
			return true;
		}

		internal bool InsertData(string sql) {

			SQLiteHelper.ExecuteNonQuery(m_conn, sql);
			return true;
			
		}

		internal string GetMsg() {
			return "";
		}


		internal bool CheckExist(string tableName) {
			if (tableName == null)
				return false;
			try {
				string sql = "select count(*) as c from sqlite_master where type ='table' and name =@name ";
				SQLiteParameter[] ps = new SQLiteParameter[] {
					new SQLiteParameter("@name", System.Data.DbType.String),
				};
				ps[0].Value = tableName;

				// count(*) is 1 when a table with that name exists and 0 otherwise. Any error is
				// logged and rethrown rather than treated as false.
				return int.Parse(SQLiteHelper.ExecuteScalar(m_conn, sql, ps).ToString()) != 0;

			} catch (Exception e) {
				Clog.V("检查表失败:" + tableName + " " + e.Message);
				throw;
			}
		}

		#endregion
	}
}
