/*
 * Reads and writes rows of the partners table through the shared YinIDDBMain instance, with each
 * instance's properties mirroring one row. Save checks by id whether the row exists, then updates
 * or inserts it. Delete only sets flag to 1, and GetList returns rows whose flag is 0, so deleted
 * partners stay stored but drop out of listings.
 */
using System;
using System.Linq;
using WelviVia.db;
using System.Data;
using System.Data.SQLite;

namespace WelviVia.pkg
{
    class PkgPartner
    {
        String mId;
        public String ID {
            get { return mId; }
            set { mId = value; }
        }
        String mName;
        public String Name
        {
            get { return mName; }
            set { mName = value; }
        }
        int mFlag;
        public int Flag
        {
            get { return mFlag; }
            set { mFlag = value; }
        }
        String mMark;
        public String Mark
        {
            get { return mMark; }
            set { mMark = value; }
        }
        DateTime mModifyTime;
        public DateTime ModifyTime
        {
            get { return mModifyTime; }
            set { mModifyTime = value; }
        }
        /// <summary>
        /// Returns true when a partner other than the one with this id already has this name, so a
        /// row being edited is not counted as its own duplicate; the query has no flag filter, so
        /// soft-deleted partners also count.
        /// </summary>
        public Boolean IsExists(String Name,String id)
        {
            String SQLQuery = "select count(1) from partners where name=@name and id<>@id";
            SQLiteParameter[] parameters ={
                    new SQLiteParameter("@name",DbType.String),
                    new SQLiteParameter("@id",DbType.String)};
            parameters[0].Value = Name;
            parameters[1].Value = id;
            return int.Parse(YinIDDBMain.GetInstance().ExecuteScalar(SQLQuery, parameters).ToString()) >0 ?
            true : false;
        }
        /// <summary>
        /// Matches on id alone, ignoring flag, so a soft-deleted partner still exists here and Save
        /// updates it instead of inserting a second row.
        /// </summary>
        public Boolean IsExists(String id)
        {
            String SQLQuery = "select count(1) from partners where id=@id";
            SQLiteParameter[] parameters ={
                    new SQLiteParameter("@id",DbType.String)};
            parameters[0].Value = id;
            return int.Parse(YinIDDBMain.GetInstance().ExecuteScalar(SQLQuery, parameters).ToString()) >0 ?
            true : false;
        }

        /// <summary>
        /// Writes ModifyTime exactly as set on the instance; if it was never assigned, DateTime's
        /// default value is stored.
        /// </summary>
        public void Save()
        {
            SQLiteParameter[] parameters = {
                new SQLiteParameter("@id",DbType.String),
                new SQLiteParameter("@name",DbType.String),
                new SQLiteParameter("@flag",DbType.Int32),
                new SQLiteParameter("@mark",DbType.String),
                new SQLiteParameter("@modifytime",DbType.DateTime)};
            parameters[0].Value = this.ID;
            parameters[1].Value = this.Name;
            parameters[2].Value = this.Flag;
            parameters[3].Value = this.Mark;
            parameters[4].Value = this.ModifyTime;
            string Query = "";
            if (!IsExists(this.ID))
            {
                Query = "insert into partners(id,name,flag,mark,modifytime) values(@id,@name,@flag,@mark,@modifytime)";
            }
            else {
                Query = "update partners set name=@name,flag=@flag,mark=@mark,modifytime=@modifytime where id=@id";
            }
            YinIDDBMain.GetInstance().ExecSQL(Query, parameters);
        }
        /// <summary>
        /// Marks the row with flag 1 instead of removing it; a later Save on the same id overwrites
        /// flag with the instance's Flag.
        /// </summary>
        public void Delete(String id) {
            String SQLQuery = "update partners set flag=1 where id=@id";
            SQLiteParameter[] parameters ={
                    new SQLiteParameter("@id",DbType.String)
                                         };
            parameters[0].Value = id;
            YinIDDBMain.GetInstance().ExecSQL(SQLQuery, parameters);
        }
        /// <summary>
        /// The null parameter array is passed because the query has no placeholders to bind.
        /// </summary>
        public DataRowCollection GetList()
        {
            String SQLQuery = "select * from partners where flag=0 order by modifytime desc";
            SQLiteParameter[] parameters = null;

            return YinIDDBMain.GetInstance().QueryDataRows(SQLQuery, parameters);
        }
    }
}
