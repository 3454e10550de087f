/*
 * Manages user records in the users table and a per-user permission string in the userpowers
 * table, all through the shared YinIDDBMain instance. Save upserts a whole user by uid, the
 * two-argument Save changes only the password, and Del soft-deletes by setting flag to 1, which
 * GetList filters out unless the uid asked for is admin. SavePower reads a user's permission
 * string, replaces one character position and writes the string back, while GetPowers and
 * GetUserPowers return the stored rows unchanged.
 */
using System;
using System.Linq;
using WelviVia.db;
using System.Data;
using System.Data.SQLite;

namespace WelviVia.pkg
{
    class PkgUser
    {
        String mUID;
        public String UID 
        {
            get{return mUID;}
            set{mUID=value;}
        }
        String mUserName;
        public String UserName
        {
            get { return mUserName; }
            set { mUserName = value; }
        }
        String mPassWord;
        public String PassWord
        {
            get { return mPassWord; }
            set { mPassWord = value; }
        }
        String mPhone;
        public String Phone
        {
            get { return mPhone; }
            set { mPhone = value; }
        }
        String mCompany;
        public String Company
        {
            get { return mCompany; }
            set { mCompany = value; }
        }
        String mAddress;
        public String Address
        {
            get { return mAddress; }
            set { mAddress = value; }
        }
        String mMark;
        public String Mark
        {
            get { return mMark; }
            set { mMark = value; }
        }
        int mState;
        public int State
        {
            get { return mState; }
            set { mState = value; }
        }
        int mFlag;
        public int Flag
        {
            get { return mFlag; }
            set { mFlag = value; }
        }
        DateTime mStartTime;
        public DateTime StartTime
        {
            get { return mStartTime; }
            set { mStartTime = value; }
        }
        DateTime mEndTime;
        public DateTime EndTime
        {
            get { return mEndTime; }
            set { mEndTime = value; }
        }

        /// <summary>
        /// Counts rows with this uid regardless of flag, so a soft-deleted user still counts as
        /// existing and Save updates that row.
        /// </summary>
        public Boolean IsExists(String uid)
        {
            String SQLQuery = "select count(1) cc from users where uid=@uid";
            SQLiteParameter[] parameters ={
                    new SQLiteParameter("@uid",DbType.String)};
            parameters[0].Value = uid;
            return int.Parse(YinIDDBMain.GetInstance().ExecuteScalar(SQLQuery, parameters).ToString())>0?
            true:false;
        }

        /// <summary>
        /// Changes only the password column; if no row has this uid the update matches nothing and
        /// no row is created.
        /// </summary>
        public void Save(String pwd,String uid)
        {
            String SQLQuery = "update users set password=@pwd where uid=@uid";
            SQLiteParameter[] parameters ={
                    new SQLiteParameter("@pwd",pwd),
                    new SQLiteParameter("@uid",uid)};
            YinIDDBMain.GetInstance().ExecSQL(SQLQuery, parameters);
        }

       /// <summary>
       /// Chooses update or insert from IsExists on the current UID, then sends all twelve columns
       /// through the same named parameters, so both statements bind from one array.
       /// </summary>
       public void Save()
        {
            String SQLQuery = "";
            SQLiteParameter[] parameters ={
                    new SQLiteParameter("@uid",DbType.String),
                    new SQLiteParameter("@username",DbType.String),
                    new SQLiteParameter("@password",DbType.String),
                    new SQLiteParameter("@phone",DbType.String),
                    new SQLiteParameter("@company",DbType.String),
                    new SQLiteParameter("@address",DbType.String),
                    new SQLiteParameter("@mark",DbType.String),
                    new SQLiteParameter("@state",DbType.Int32),
                    new SQLiteParameter("@flag",DbType.Int32),
                    new SQLiteParameter("@modifytime",DbType.DateTime),
                    new SQLiteParameter("@starttime",DbType.DateTime),
                    new SQLiteParameter("@endtime",DbType.DateTime)
                    };
            parameters[0].Value = this.UID;
            parameters[1].Value = this.UserName;
            parameters[2].Value = this.PassWord;
            parameters[3].Value = this.Phone;
            parameters[4].Value = this.Company;
            parameters[5].Value = this.Address;
            parameters[6].Value = this.Mark;
            parameters[7].Value = this.State;
            parameters[8].Value = this.Flag;
            // modifytime always takes the current clock time rather than any value from the
            // instance.
            parameters[9].Value = DateTime.Now;
            parameters[10].Value = this.StartTime;
            parameters[11].Value = this.EndTime;
            if (IsExists(UID))
            {
                SQLQuery = "update users set username=@username,password=@password,phone=@phone,company=@company,address=@address,mark=@mark,state=@state,flag=@flag,modifytime=@modifytime,starttime=@starttime,endtime=@endtime where uid=@uid";
            }
            else {
                SQLQuery = "insert into users(uid,username,password,phone,company,address,mark,state,flag,modifytime,starttime,endtime) values(@uid,@username,@password,@phone,@company,@address,@mark,@state,@flag,@modifytime,@starttime,@endtime)";
            }
           
            YinIDDBMain.GetInstance().ExecSQL(SQLQuery, parameters);
        }

       public void Del(String uid)
       {
           String SQLQuery = "update users set flag=1 where uid=@uid";
           SQLiteParameter[] parameters ={
                    new SQLiteParameter("@uid",DbType.String)};
           parameters[0].Value = uid;
           YinIDDBMain.GetInstance().ExecSQL(SQLQuery, parameters);
       }
       /// <summary>
       /// The 1=1 clause lets each optional filter be appended with a leading and, whichever
       /// filters apply.
       /// </summary>
       public DataRowCollection GetList(String uid = "")
       {
           String SQLQuery = "select * from users where 1=1 ";
           if (!String.IsNullOrEmpty(uid))
           {
               SQLQuery += " and uid=@uid ";
           }
           // Only the exact uid admin skips the flag filter and sees soft-deleted rows; an empty
           // uid is not admin, so listing everyone still hides users with flag 1.
           if (!uid.Equals("admin"))
           {
               SQLQuery += " and flag=0  ";
           }
           SQLQuery += "order by uid";
           // @uid is always supplied, even when the query text has no placeholder for it.
           SQLiteParameter[] parameters ={
                    new SQLiteParameter("@uid",uid)};
           return YinIDDBMain.GetInstance().QueryDataRows(SQLQuery, parameters);
       }

       /// <summary>
       /// With an empty uid no where clause is added and every userpowers row is returned.
       /// </summary>
       public DataRowCollection GetUserPowers(String uid = "")
       {
           String SQLQuery = "select * from userpowers";
           if (!String.IsNullOrEmpty(uid))
           {
               SQLQuery += " where userid=@uid";
           }
           SQLiteParameter[] parameters ={
                    new SQLiteParameter("@uid",uid)};
           return YinIDDBMain.GetInstance().QueryDataRows(SQLQuery, parameters);
       }

       public DataRowCollection GetPowers()
       {
           String SQLQuery = "select * from powers";
           SQLiteParameter[] parameters ={
           };
           return YinIDDBMain.GetInstance().QueryDataRows(SQLQuery, parameters);
       }

       /// <summary>
       /// Updates one position of a user's permission string: seq is a zero-based index and power a
       /// single character, for example seq "2" and power "1" turn "000000" into "001000".
       /// </summary>
       public void SavePower(String uid,String power,String seq) {
           String SQLQuery = "select * from userpowers where userid=@uid";
           SQLiteParameter[] parameters ={
                    new SQLiteParameter("@uid",uid)
           };
           DataRowCollection drc= YinIDDBMain.GetInstance().QueryDataRows(SQLQuery, parameters);
           // A user with no userpowers row starts from six zeros, so seq must be 0 to 5 for such a
           // user; for an existing row it must fall within that row's string length.
           String Powers = "000000";
           if (drc.Count>0) {
               Powers = drc[0]["power"].ToString();
           }
           
           char[] c = Powers.ToCharArray();
           // char.Parse requires power to be exactly one character, and int.Parse requires seq to
           // be an integer string.
           c[int.Parse(seq)]=char.Parse( power);
           Powers = "";
           foreach (char a in c) {
               Powers += a.ToString();
           }
           // The row count read before the change decides between updating the existing row and
           // inserting a new one.
           if (drc.Count > 0)
           {
               SQLQuery = "update userpowers set power=@power where userid=@uid";
           }
           else { 
               // The insert lists no column names, so it relies on userpowers having exactly two
               // columns, user id first and power second.
               SQLQuery = "insert into userpowers values(@uid,@power)";
           }
           parameters = new SQLiteParameter[] {
                    new SQLiteParameter("@uid",uid),
                    new SQLiteParameter("@power",Powers)
           };
           YinIDDBMain.GetInstance().ExecSQL(SQLQuery, parameters);
       }
    }
}
