/*
 * Defines the schema of the program's main local SQLite database as CREATE TABLE and CREATE INDEX
 * strings. It runs them all in one pass when a database is created, and adds the later tables when
 * an older database is upgraded. All callers share one lazily built instance. StartDB builds that
 * instance and hooks three static methods into HttpCache, so HTTP responses are saved to, read
 * from and cleared in tblCacheUrl under a type and key pair. GetLabelModelName keeps a per-name
 * counter in tblnameid and returns the next number as text. Every query passes its values as
 * SQLite parameters instead of placing them in the SQL text.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Linq;


namespace WelviVia.db
{
	/// <summary>
	/// Supplies the table set and the upgrade steps to YinIDDBBase; ExecSQL, ExecuteScalar and
	/// CheckExist used below are inherited from that base.
	/// </summary>
	public class YinIDDBMain : YinIDDBBase
	{
		private const string sqlSystem = "CREATE TABLE IF NOT EXISTS System (_id INTEGER PRIMARY KEY AUTOINCREMENT,system_version TEXT,system_device TEXT,system_produce TEXT,system_phone TEXT);";
		/// <summary>
		/// User_Account is the primary key, so each account name can appear in only one row.
		/// </summary>
		private const string sqlUser = "CREATE TABLE IF NOT EXISTS User (userid varchar(100),spotid varchar(100),User_Account varchar(100) PRIMARY KEY,User_Password varchar(100),User_Date varchar(100),User_Flag varchar(10),User_Auto varchar(10));";
		/// <summary>
		/// Sync bookkeeping tables: tblrecordsync has an autoincrement key, while tblfilesync keeps
		/// a text _id with no key constraint.
		/// </summary>
		private const string sqltblrecordsync = "CREATE TABLE  IF NOT EXISTS tblrecordsync (_id INTEGER PRIMARY KEY AUTOINCREMENT,syncname varchar(100),tfirst varchar(100),sfirst varchar(100),tlast varchar(100),slast varchar(100),numkeep integer,lastcheck varchar(100));";
		private const string sqltblfilesync = "CREATE TABLE  IF NOT EXISTS tblfilesync (_id varchar(100),fileid varchar(100),filename varchar(100),filepath varchar(100),fileext varchar(100),fileurl varchar(100),filesize integer,filednld integer,tdnld varchar(100),status integer,lastcheck varchar(100));";
		/// <summary>
		/// tbluserlog, tblreport, tblserial, tblprinthis, the four project tables, both Hunan
		/// tables, tblJobs and tblPrintInstance all have a text uuid primary key and end with the
		/// same _createtime, _userid, _action, __submit, __sync and __updtime columns. tblserial
		/// and tblprinthis declare _createtime and __updtime as long, and the rest declare them as
		/// varchar.
		/// </summary>
		private const string sqltbluserlog = "CREATE TABLE IF NOT EXISTS tbluserlog (uuid varchar(255) primary key,userid varchar(40),op varchar(20)," +
			"rtime long," +
			"msg varchar(255)," +
			"_createtime varchar(255),_userid varchar(255),_action  varchar(255)," +
			"__submit varchar(1),__sync varchar(1),__updtime varchar(255));";
		private const string sqltblreport = "CREATE TABLE  IF NOT EXISTS tblreport (uuid varchar(255) primary key,spotid varchar(30),xyz varchar(100),tscode varchar(100),etime varchar(255),eid varchar(30)," +
			"etype varchar(255)," +
			"etitle varchar(255)," +
			"etext text,eattach varchar(255),_createtime varchar(255),_userid varchar(255),_action  varchar(255)," +
			"__submit varchar(1),__sync varchar(1),__updtime varchar(255));";
		/// <summary>
		/// syncflag starts at 0 when an insert leaves it out; lookups by modelID alone or by userid
		/// plus modelID are served by the two indexes that follow.
		/// </summary>
		private const string sqltblModelInfo = "CREATE TABLE if not exists [ModelInfo] (_id INTEGER PRIMARY KEY AUTOINCREMENT,userid  varchar(20),modelID [nvarchar(50)], category [nvarchar(100)],LabelName [nvarchar(100)],LabelSize nvarchar(80),LabelRotation int,printParams [ntext],localPath [ntext],localMD5 varchar(100),createdate long,description [ntext],syncflag int default 0,[deleted] int, [shared] int);";
		private const string sqlindex_modelinfo1 = "CREATE INDEX IF NOT EXISTS ModelInfo_idx1 on ModelInfo(modelID)";
		private const string sqlindex_modelinfo2 = "CREATE INDEX IF NOT EXISTS ModelInfo_idx2 on ModelInfo(userid,modelID)";
		/// <summary>
		/// The composite key allows one value per model, user and attribute name; createdate is
		/// filled with local time when a row is inserted without it.
		/// </summary>
		private const string sqltblLabelAttr = "CREATE TABLE if not exists tblLabelAttr (modelID nvarchar(50) NOT NULL, userid  varchar(12) NOT NULL,attrname varchar(20) NOT NULL,attrvalue varchar(100),createdate TIMESTAMP default (datetime('now', 'localtime')),CONSTRAINT key_ PRIMARY KEY (modelID,userid,attrname));";
		private const string sqltblLabelInfo = "CREATE TABLE if not exists [tblLabelInfo] (_id INTEGER PRIMARY KEY AUTOINCREMENT,userid  varchar(12),modelID [nvarchar(50)], originID [nvarchar(50)], labelName varchar(40),labelPath [nvarchar(100)],dataPath [nvarchar(100)],params ntext,score int,description [ntext],createdate long,[deleted] int, [shared] int);";
		/// <summary>
		/// One counter row per name and type; cnt starts at 1 when omitted. The index below is not
		/// unique, so it speeds up lookups but does not stop two rows for the same pair.
		/// </summary>
		private const string sqltblnameid = "CREATE TABLE IF NOT EXISTS tblnameid (name varchar(255),type varchar(255),cnt integer default 1)";
		private const string sqlindex_nameid = "CREATE INDEX IF NOT EXISTS tblnameid_idx on tblnameid(name,type)";

		private const string sqltblserial = "CREATE TABLE IF NOT EXISTS tblserial (uuid varchar(50) primary key,serialname varchar(100),serialvalue varchar(255),serialformat varchar(255),serialstep integer," +
			"_createtime long,_userid varchar(255),_action  varchar(255)," +
			"__submit char(1),__sync char(1),__updtime long);";

		/// <summary>
		/// serialid is sized 1024 to hold more than one serial; the indexes at 42 and 43 cover
		/// lookups by keyid and by userid plus keyid.
		/// </summary>
		private const string sqltblprinthis = "CREATE TABLE IF NOT EXISTS tblprinthis (uuid varchar(50) primary key,userid varchar(12),keyid varchar(50),modelID varchar(50),labelID varchar(50),labelspec varchar(255),serialid varchar(1024)," +
			"printtime varchar(255),printpos varchar(255),printdevice varchar(255),imsi varchar(255),content text,pngpath varchar(255)," +
			"_createtime long,_userid varchar(255),_action  varchar(255)," +
			"__submit char(1),__sync char(1),__updtime long);";
		private const string sqlindex_printhis1 = "CREATE INDEX IF NOT EXISTS tblprinthis_idx1 on tblprinthis(keyid)";
		private const string sqlindex_printhis2 = "CREATE INDEX IF NOT EXISTS tblprinthis_idx2 on tblprinthis(userid,keyid)";


		/// <summary>
		/// The project tables form a hierarchy of group, project, item and atom, linked by the text
		/// columns projectid, groupid and itemid rather than by foreign keys.
		/// </summary>
		private const string sqltblProjectGroup = "CREATE TABLE IF NOT EXISTS tblprojectgroup (uuid varchar(255) primary key,userid varchar(12),groupid varchar(20),groupname varchar(200),groupdesp text," +
					"groupnum integer,misc text,icon varchar(100),rtime long,_createtime varchar(255),_userid varchar(255),_action  varchar(255)," +
					"__submit varchar(1),__sync varchar(1),__updtime varchar(255));";


		private const string sqltblProject = "CREATE TABLE IF NOT EXISTS tblproject (uuid varchar(255) primary key,userid varchar(40),projectid varchar(20),projectname varchar(200),projectdesp text," +
			"rtime long,_createtime varchar(255),_userid varchar(255),_action  varchar(255)," +
			"__submit varchar(1),__sync varchar(1),__updtime varchar(255));";

		private const string sqltblProjectItem = "CREATE TABLE IF NOT EXISTS tblprojectitem (uuid varchar(255) primary key,userid varchar(40),projectid varchar(20),groupid varchar(20),itemid varchar(20),itemname varchar(200),itemdesp text," +
			"cardinfo varchar(200),itemnum integer,rtime long,_createtime varchar(255),_userid varchar(255),_action  varchar(255)," +
			"__submit varchar(1),__sync varchar(1),__updtime varchar(255));";

		private const string sqltblProjectAtom = "CREATE TABLE IF NOT EXISTS tblprojectatom (uuid varchar(255) primary key,projectid varchar(20),groupid varchar(20),itemid varchar(20),atomid varchar(20),atomname varchar(200),atomdesp text," +
			"cardinfo varchar(200),atomnum integer,rtime long,_createtime varchar(255),_userid varchar(255),_action  varchar(255)," +
			"__submit varchar(1),__sync varchar(1),__updtime varchar(255));";

		/// <summary>
		/// The student tables each use their own text ID as the primary key, so inserting an
		/// existing ID fails instead of adding a row.
		/// </summary>
		private const string sqltblStudentClass = "CREATE TABLE if not exists [tblStudentClass] (classID [nvarchar(50)] PRIMARY KEY, userid  varchar(12),cName [nvarchar(100)],cSize nvarchar(80),cPath [ntext],cMD5 varchar(100),description [ntext],createdate long,[deleted] int, [shared] int);";
		private const string sqltblStudentBook = "CREATE TABLE if not exists [tblStudentBook] (bookID [nvarchar(50)] PRIMARY KEY, userid  varchar(12),bName [nvarchar(100)],bclass varchar(100),bgrade varchar(100),bgroup nvarchar(100),bstyle nvarchar(100),bPath [ntext],bMD5 varchar(100),description [ntext],createdate long,[deleted] int, [shared] int);";
		private const string sqltblStudentPhoto = "CREATE TABLE if not exists [tblStudentPhoto] (photoid [nvarchar(50)] PRIMARY KEY, userid  varchar(12),pName [nvarchar(100)],pOrigin varchar(100),pSmall varchar(100),pCurrent varchar(100),description [ntext],createdate long,[deleted] int, [shared] int);";
		private const string sqltblStudentQuestion = "CREATE TABLE if not exists [tblStudentQuestion] (qID [nvarchar(50)] PRIMARY KEY, userid  varchar(12),qName [nvarchar(100)],qSize nvarchar(80),qPath [ntext],qMD5 varchar(100),qbookid varchar(100),qclass varchar(100),qgrade varchar(100),qgroup varchar(100),qstyle varchar(100),description [ntext],createdate long,[deleted] int, [shared] int);";
		private const string sqltblSerial = "CREATE TABLE if not exists [tblSerial] (sID [nvarchar(50)] PRIMARY KEY, userid  varchar(12),sName [nvarchar(100)],sValue nvarchar(80),sFormat nvarchar(80),sStep integer,description [ntext],createdate long,[deleted] int, [shared] int);";

		//湖南项目
		private const string sqltblHunanData = "CREATE TABLE IF NOT EXISTS tblHunanData (uuid varchar(255) primary key,id int,code varchar(100),text1 varchar(200),text2 varchar(200),"+
					"rtime long,_createtime varchar(255),_userid varchar(255),_action  varchar(255)," +
					"__submit varchar(1),__sync varchar(1),__updtime varchar(255));";
		/// <summary>
		/// Has the same columns as tblPrintInstance at 93.
		/// </summary>
		private const string sqltblHunanLog = "CREATE TABLE IF NOT EXISTS tblHunanLog (uuid varchar(255) primary key,epc varchar(100),rssi varchar(200),loc varchar(200)," +
					"rtime long,_createtime varchar(255),_userid varchar(255),_action  varchar(255)," +
					"__submit varchar(1),__sync varchar(1),__updtime varchar(255));";
		
		/// <summary>
		/// Unlike the other tables, this one has no IF NOT EXISTS, so running it when tblRecover
		/// already exists throws; UpgradeDatabase therefore checks for the table first.
		/// </summary>
		private const string sqltblRecover = "create table tblRecover(md5 varchar(40) primary key,path varchar(255));";

		/// <summary>
		/// The embed tables have no key or unique constraint, so repeated inserts of the same uuid
		/// are stored as separate rows.
		/// </summary>
		private const string sqltblEmbedRecord = "create table IF NOT EXISTS tblEmbedRecord(uuid varchar(100),userid varchar(100),bid varchar(100),qid varchar(100),qname varchar(100),qclass varchar(100),qpicpath varchar(100),qpicstatus int,qcontent varchar(100),qrefer varchar(100),qnotes varchar(100),_createtime varchar(100),updateTime TIMESTAMP,sync varchar(100))";
		private const string sqltblEmbedCategory = "create table IF NOT EXISTS tblEmbedCategory (uuid varchar(100),userid varchar(100),bid varchar(100),bname varchar(100),bclass varchar(100),bgrade varchar(100),bgroup varchar(100),bstyle varchar(100),bdescription varchar(100),bpic varchar(100),_createtime varchar(100),updateTime TIMESTAMP,sync varchar(100))";

		/// <summary>
		/// The package tables link project to version by PID, version to entity by PID and version,
		/// entity to conditions and models by EntityID, and model to its items by modelID. None of
		/// them declares a key.
		/// </summary>
		private const string sqltblPkgProject = "create table IF NOT EXISTS pkgproject(pid varchar(100),projectName varchar(100),userGroups varchar(255),printers varchar(255),mark varchar(1023),CreateUserID varchar(100),ModifyUserID varchar(100),DeleteUserID varchar(100),State int,Flag int,Version int,CreateTime date,ModifyTime date,DeleteTime date,updTime TIMESTAMP)";
		private const string sqltblPkgVersion = "create table IF NOT EXISTS pkgversion(PID varchar(40),version int,CreateTime date,CreateUserID varchar(255),ModifyTime date,ModifyUserID varchar(255),DeleteTime date,DeleteUserID varchar(255),Flag int,State int,mark varchar(1023),packLogId varchar(255),clickPackTime datetime,updTime TIMESTAMP)";
		private const string sqltblPkgEntity = "create table IF NOT EXISTS pkgentity (EntityID varchar(40),PID varchar(40),version int,EntityName varchar(255),CreateTime date,CreateUserID varchar(255),ModifyTime date,ModifyUserID varchar(255),DeleteTime date,DeleteUserID varchar(255),Flag int,State int,Type int,updTime TIMESTAMP)";
		private const string sqltblPkgEntityCondition = "create table IF NOT EXISTS pkgentitycondition (EntityID varchar(40),id varchar(40),key1 varchar(100),value1 varchar(100),key2 varchar(100),value2 varchar(100))";
		private const string sqltblPkgEntityModel = "create table IF NOT EXISTS pkgentitymodel (entityID varchar(40),modelID varchar(40),modelName varchar(255),Seq integer,printTimes integer,relyprinter integer,path varchar(255),labelID varchar(40),LabelContent text,LabelImage text,LabelSize varchar(255),labeltestdata varchar(1023),updtime TIMESTAMP)";
		private const string sqltblPkgEntityModelItem = "create table IF NOT EXISTS pkgentitymodelitem (modelID varchar(40),itemID varchar(40),printerType varchar(100),path varchar(255),labelID varchar(40),LabelContent text,LabelImage text,LabelSize varchar(255),updtime TIMESTAMP)";

		private const string sqltblJobs = "CREATE TABLE IF NOT EXISTS tblJobs(uuid varchar(255) primary key,name varchar(100),description varchar(200),type varchar(100),path varchar(200)," +
			"rtime long,_createtime varchar(255),_userid varchar(255),_action  varchar(255)," +
			"__submit varchar(1),__sync varchar(1),__updtime varchar(255));";

		private const string sqltblPrintInstance = "CREATE TABLE IF NOT EXISTS tblPrintInstance (uuid varchar(255) primary key,epc varchar(100),rssi varchar(200),loc varchar(200)," +
					"rtime long,_createtime varchar(255),_userid varchar(255),_action  varchar(255)," +
					"__submit varchar(1),__sync varchar(1),__updtime varchar(255));";

		/// <summary>
		/// The UNIQUE constraints on the cache and config tables give insert or replace a key to
		/// match on, so one row is kept per zone, url and param, per type and urlmd5, or per
		/// configid and name.
		/// </summary>
		private const string sqltblCacheMsg = "create table IF NOT EXISTS tblCacheMsg (zone varchar(100),url varchar(255),param varchar(255),msg text,UNIQUE (zone,url,param));";
		private const string sqltblCacheUrl = "create table IF NOT EXISTS tblCacheUrl (type varchar(100),urlmd5 varchar(255),respond text,UNIQUE (type,urlmd5));";
		private const string sqltblCacheFile= "create table IF NOT EXISTS tblCacheFile (zone varchar(100),url varchar(255),param varchar(255),path varchar(255),md5 varchar(100),UNIQUE (zone,url,param));";
		private const string sqltblConfig = "create table IF NOT EXISTS tblConfig (configid varchar(100),uuid varchar(255),parent varchar(255),name varchar(255),title varchar(255),value varchar(255),description varchar(1023),UNIQUE (configid,name));";
		/// <summary>
		/// Creates the shared instance on the first call and returns that same object on every
		/// later call.
		/// </summary>
		public static YinIDDBMain GetInstance()
		{
			if (m_instance == null)
			{
				m_instance = new YinIDDBMain();
			}
			return m_instance;
		}
		/// <summary>
		/// Passes the schema version (8) to the base constructor, together with two empty strings
		/// and false, whose meaning is defined in YinIDDBBase.
		/// </summary>
		public YinIDDBMain() : base("", "",version,false)
		{
		}

		/// <summary>
		/// Runs every statement in order inside one try block. The first statement that throws
		/// skips all the ones after it, and only its message is logged. his, highscores and
		/// tblRecover have no IF NOT EXISTS, so each of them throws if its table already exists.
		/// </summary>
		public override void CreateDatabase()
		{
			try
			{
				string sql = "create table his (HistPath varchar(20), LstOpenTime datetime)";
				ExecSQL(sql);
				sql = "create table highscores (name varchar(20), score int)";
				ExecSQL(sql);

				ExecSQL(sqlSystem);
				ExecSQL(sqlUser);
				ExecSQL(sqltbluserlog);
				ExecSQL(sqltblreport);
				ExecSQL(sqltblnameid);
				ExecSQL(sqlindex_nameid);
				ExecSQL(sqltblModelInfo);
				ExecSQL(sqltblLabelInfo);
				ExecSQL(sqltblprinthis);
				ExecSQL(sqltblLabelAttr);
				ExecSQL(sqltblserial);
				ExecSQL(sqlindex_printhis1);
				ExecSQL(sqlindex_printhis2);
				ExecSQL(sqlindex_modelinfo1);
				ExecSQL(sqlindex_modelinfo2);
				ExecSQL(sqltblrecordsync);
				ExecSQL(sqltblfilesync);

				ExecSQL(sqltblProjectGroup);
				ExecSQL(sqltblProject);
				ExecSQL(sqltblProjectItem);
				ExecSQL(sqltblProjectAtom);

				ExecSQL(sqltblStudentClass);
				ExecSQL(sqltblStudentQuestion);
				ExecSQL(sqltblStudentPhoto);
				ExecSQL(sqltblStudentBook);
				// Seeds tblStudentBook with nine school subjects, coded 1001 to 1009 in bclass.
				ExecSQL("insert into tblStudentBook (bclass,bname) values('1001','语文')");
				ExecSQL("insert into tblStudentBook (bclass,bname) values('1002','数学')");
				ExecSQL("insert into tblStudentBook (bclass,bname) values('1003','英语')");
				ExecSQL("insert into tblStudentBook (bclass,bname) values('1004','物理')");
				ExecSQL("insert into tblStudentBook (bclass,bname) values('1005','化学')");
				ExecSQL("insert into tblStudentBook (bclass,bname) values('1006','地理')");
				ExecSQL("insert into tblStudentBook (bclass,bname) values('1007','历史')");
				ExecSQL("insert into tblStudentBook (bclass,bname) values('1008','生物')");
				ExecSQL("insert into tblStudentBook (bclass,bname) values('1009','政治')");
				ExecSQL(sqltblSerial);
				ExecSQL(sqltblHunanData);
				ExecSQL(sqltblHunanLog);
				ExecSQL(sqltblEmbedRecord);
				ExecSQL(sqltblEmbedCategory);
				ExecSQL(sqltblPkgProject);
				ExecSQL(sqltblPkgVersion);
				ExecSQL(sqltblPkgEntity);
				ExecSQL(sqltblPkgEntityCondition);
				ExecSQL(sqltblPkgEntityModel);
				ExecSQL(sqltblPkgEntityModelItem);
				ExecSQL(sqltblCacheMsg);
				ExecSQL(sqltblCacheUrl);
				ExecSQL(sqltblCacheFile);
				ExecSQL(sqltblPrintInstance);
				ExecSQL(sqltblRecover);
				ExecSQL(sqltblConfig);
				ExecSQL(sqltblJobs);
				// Logged only when every statement above has succeeded.
				PelriRio.Utils.Clog.V("数据库创建成功");
			}
			catch (System.Exception ex)
			{
				PelriRio.Utils.Clog.V("数据库创建：" + ex.Message);
			}
		}
		/// <summary>
		/// UpgradeDatabase's thresholds (below 7, below 8) follow this number. Raising it needs a
		/// matching curversion check there that creates the new tables.
		/// </summary>
		private static readonly int version = 8;
		/// <summary>
		/// Each step runs when the stored version is below the version that introduced it, so
		/// skipped versions are caught up in one call. For example, from 6 both tblCacheUrl and
		/// tblJobs are created; from 7 only tblJobs is. Both statements use IF NOT EXISTS, so
		/// running a step twice does no harm.
		/// </summary>
		public override void UpgradeDatabase(int curversion, int newversion)
		{
			if (curversion < 7)
			{
				ExecSQL(sqltblCacheUrl);
			}
			if (curversion < 8)
			{
				ExecSQL(sqltblJobs);
			}
			// The crash-recovery table came with CreateDatabase only.
			if (!CheckExist("tblRecover"))
			{
				ExecSQL(sqltblRecover);
			}
		}
		/// <summary>
		/// Returns the next sequence number for a label model name as a string. It reads the
		/// current count, then either increments the existing row or inserts a new row with a count
		/// of 1. A first call for a name returns "1".
		/// </summary>
		public string GetLabelModelName(string modelName)
		{
			string sql = "select cnt from tblnameid where name=@name and type=@type";
			SQLiteParameter[] sqlParams = new SQLiteParameter[]{
				new SQLiteParameter("@name", DbType.String),
				new SQLiteParameter("@type", DbType.String)
			};
			sqlParams[0].Value = modelName;
			sqlParams[1].Value = "labelmodel";
			// obj is null when no tblnameid row matches the name with type labelmodel.
			object obj = YinIDDBMain.GetInstance().ExecuteScalar(sql, sqlParams);
			int num = 1;
			if (obj != null)
			{
				sql = "update tblnameid set cnt=cnt+1 where name=@name and type=@type";
				// If the stored cnt is 3, the update raises it to 4 and 4 is returned, matching
				// the new value in the table.
				num = int.Parse(obj.ToString()) + 1;
			}
			else
			{
				sql = "insert into tblnameid (name,type,cnt) values(@name,@type,1)";
			}
			// The same parameter array serves both the update and the insert, because both use
			// @name and @type.
			YinIDDBMain.GetInstance().ExecSQL(sql, sqlParams);
			return num.ToString();
		}

		/// <summary>
		/// Because of UNIQUE(type, urlmd5), saving again with the same type and url replaces the
		/// stored response instead of adding a row. The url is stored in urlmd5 exactly as it is
		/// passed in.
		/// </summary>
		public static void SaveNetCache(string type,string url,string respond)
		{
			string sql = "insert or replace into tblCacheUrl (type,urlmd5,respond) values(@type,@urlmd5,@respond)";
			SQLiteParameter[] sqlParams = new SQLiteParameter[]{
										new SQLiteParameter("@type", DbType.String),
											new SQLiteParameter("@urlmd5", DbType.String),
											new SQLiteParameter("@respond", DbType.String)
			};
			sqlParams[0].Value = type;
			sqlParams[1].Value = url;
			sqlParams[2].Value = respond;
			YinIDDBMain.GetInstance().ExecSQL(sql, sqlParams);
		}
		/// <summary>
		/// Returns null when nothing is cached for the type and url; otherwise returns the stored
		/// text after it passes through FromBase64.
		/// </summary>
		public static string QueryNetCache(string type,string url)
		{
			SQLiteParameter[] sqlParams = new SQLiteParameter[]{
				new SQLiteParameter("@type", DbType.String),
				new SQLiteParameter("@urlmd5", DbType.String)
			};
			sqlParams[0].Value = type;
			sqlParams[1].Value = url;
			object obj= YinIDDBMain.GetInstance().ExecuteScalar("select respond from tblCacheUrl where type=@type and urlmd5=@urlmd5", sqlParams);
			if(obj==null)
			{
				return null;
			}
			// SaveNetCache stores respond unchanged, so a value saved there must already be in a
			// form that FromBase64 accepts for this read to return it.
			return PelriRio.Utils.BRAVATIXString.FromBase64(obj.ToString());
		}
		/// <summary>
		/// Removes every cached response of the given type in a single statement, whatever its url.
		/// </summary>
		public static void ClearNetCache(string type)
		{
			SQLiteParameter[] sqlParams = new SQLiteParameter[]{
				new SQLiteParameter("@type", DbType.String)
			};
			sqlParams[0].Value = type;
			YinIDDBMain.GetInstance().ExecSQL("delete from tblCacheUrl where type=@type", sqlParams);
		}

		/// <summary>
		/// Builds the shared instance before registering the callbacks, so the first HttpCache
		/// save, query or clear finds the database ready.
		/// </summary>
		public static void StartDB()
		{
			YinIDDBMain.GetInstance();
			PelriRio.net.HttpCache.g_Save= new PelriRio.net.HttpCache.OnSaveUrlCache(SaveNetCache);
			PelriRio.net.HttpCache.g_Query = new PelriRio.net.HttpCache.OnQueryUrlCache(QueryNetCache);
			PelriRio.net.HttpCache.g_Clear = new PelriRio.net.HttpCache.OnClearUrlCache(ClearNetCache);
		}

		//单例
		private static YinIDDBMain m_instance;
	}
}
