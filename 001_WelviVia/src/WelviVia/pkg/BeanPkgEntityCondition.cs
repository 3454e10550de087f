/*
 * Maps rows of the pkgentitycondition table to objects and reads, inserts, updates and deletes
 * them through the shared YinIDDBMain instance. Each object holds one row's two key/value pairs,
 * plus an in-memory Conditions list and label dictionary that only the static merge uses. deal
 * collapses objects whose Conditions sets match, as judged by cmpConditions through
 * findConditions. It copies the first label of each duplicate onto the earlier matching object and
 * then removes the duplicates from the list. GetAllConditions joins conditions to their entity for
 * one PID and version, and optionally one Type, sorted by the four key/value columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using WelviVia.db;
using PelriRio.Utils;

namespace WelviVia.pkg
{
    public class BeanPkgEntityCondition
    {
        /// <summary>
        /// The set that deal compares, instead of Key1..Value2; getList and the SQL methods leave
        /// it empty.
        /// </summary>
        public List<Conditions> conditions = new List<Conditions>();
        /// <summary>
        /// deal copies the first entry of a duplicate into the surviving object's dictionary,
        /// replacing any value already stored under that key.
        /// </summary>
        public Dictionary<string, string> labels = new Dictionary<string, string>();

        public string EntityID { get; set; }
        public string ID { get; set; }
        public string Key1 { get; set; }
        public string Value1 { get; set; }
        public string Key2 { get; set; }
        public string Value2 { get; set; }
        /// <summary>
        /// Starts true; deal skips pairs where either side is already false, and at the end it
        /// removes every false item, including ones that were false before the call.
        /// </summary>
        public bool valid = true;   //用于合并前置条件的清理标志

        /// <summary>
        /// Example: Key1="a", Value1="1", Key2="b", Value2="2" gives "a=1,b=2"; null parts
        /// concatenate as empty strings.
        /// </summary>
        public override string ToString()
        {
            return Key1 + "=" + Value1 + "," + Key2 + "=" + Value2;
        }

        public DataRowCollection GetList(string entityid)
        {
            string sql = "select * from pkgentitycondition where entityid=@entityid";
            SQLiteParameter[] ps ={
                            new SQLiteParameter("@entityid",System.Data.DbType.String){Value=entityid}
                        };
            return YinIDDBMain.GetInstance().QueryDataRows(sql, ps);
        }

        /// <summary>
        /// Returns null when the query yields null and an empty list when there are no rows;
        /// EntityID comes from the argument, and ToString turns DBNull columns into "".
        /// </summary>
        public List<BeanPkgEntityCondition> getList(string entityid)
        {
            var dr = GetList(entityid);
            if (dr == null) return null;

            List<BeanPkgEntityCondition> list = new List<BeanPkgEntityCondition>();
            for (int i = 0; i < dr.Count; i++)
            {
                BeanPkgEntityCondition becModle = new BeanPkgEntityCondition();
                becModle.EntityID = entityid;
                becModle.ID = dr[i]["ID"].ToString();
                becModle.Key1 = dr[i]["Key1"].ToString();
                becModle.Value1 = dr[i]["Value1"].ToString();
                becModle.Key2 = dr[i]["Key2"].ToString();
                becModle.Value2 = dr[i]["Value2"].ToString();
                list.Add(becModle);
            }
            return list;
        }
        /// <summary>
        /// Sorting on all four key/value columns in descending order places rows with identical
        /// conditions next to each other.
        /// </summary>
        public DataRowCollection GetAllConditions(string pid, int version)
        {
            string sql = @"select t_a.[Key1],t_a.[Value1],t_a.[Key2],t_a.[Value2],t_b.[entityid],t_b.[entityName] 
                            from pkgentitycondition t_a join pkgentity t_b
                            on t_a.[entityid]=t_b.[entityid]
                            where t_b.[PID]=@pid and t_b.[Version]=@version
                            ORDER BY  Key1 DESC, Value1 DESC, Key2 DESC, Value2 DESC;";
            SQLiteParameter[] ps ={
                            new SQLiteParameter("@pid",System.Data.DbType.String){Value=pid},
                            new SQLiteParameter("@version",System.Data.DbType.Int32){Value=version}
                        };
            return YinIDDBMain.GetInstance().QueryDataRows(sql, ps);
        }
        /// <summary>
        /// Same join and order as the two-argument overload, further limited to entities whose Type
        /// equals the platform argument.
        /// </summary>
        public DataRowCollection GetAllConditions(string pid, int version, int Platform)
        {
            string sql = @"select t_a.[Key1],t_a.[Value1],t_a.[Key2],t_a.[Value2],t_b.[entityid],t_b.[EntityName] 
                            from pkgentitycondition t_a join pkgentity t_b
                            on t_a.[entityid]=t_b.[entityid]
                            where t_b.[PID]=@pid and t_b.[Version]=@version and t_b.[Type]=@platform
                            ORDER BY  Key1 DESC, Value1 DESC, Key2 DESC, Value2 DESC;";
            SQLiteParameter[] ps ={new SQLiteParameter("@pid",System.Data.DbType.String){Value=pid},
                            new SQLiteParameter("@version",System.Data.DbType.Int32){Value=version},
                        new SQLiteParameter("@platform",System.Data.DbType.Int32){Value=Platform}};
            return YinIDDBMain.GetInstance().QueryDataRows(sql, ps);
        }
        public void Delete(string entityid)
        {
            string sql = "delete from pkgentitycondition where entityid=@entityid";
            SQLiteParameter[] ps ={
                            new SQLiteParameter("@entityid",System.Data.DbType.String){Value=entityid}
                        };
            YinIDDBMain.GetInstance().ExecSQL(sql, ps);
        }
        /// <summary>
        /// The row id is the value returned by BRAVATIXString.GenUID(), so the ID property is
        /// ignored on insert; EntityID must be set beforehand.
        /// </summary>
        public void Add()
        {
            string sql = "insert into pkgentitycondition(entityid,id,key1,value1,key2,value2) values(@entityid,@id,@key1,@value1,@key2,@value2)";
            SQLiteParameter[] ps ={
                            new SQLiteParameter("@entityid",System.Data.DbType.String){Value=EntityID},
                            new SQLiteParameter("@id",System.Data.DbType.String){Value=BRAVATIXString.GenUID()},
                            new SQLiteParameter("@key1",System.Data.DbType.String){Value=Key1},
                            new SQLiteParameter("@value1",System.Data.DbType.String){Value=Value1},
                            new SQLiteParameter("@key2",System.Data.DbType.String){Value=Key2},
                            new SQLiteParameter("@value2",System.Data.DbType.String){Value=Value2},
                        };
            YinIDDBMain.GetInstance().ExecSQL(sql, ps);
        }
        /// <summary>
        /// Matches on ID, so ID must hold a stored row id such as one set by getList; the number
        /// returned by ExecSQL is only logged.
        /// </summary>
        public void Update()
        {
            string sql = "update pkgentitycondition set key1=@key1,value1=@value1,key2=@key2,value2=@value2 where id=@id";
            SQLiteParameter[] ps ={
                            new SQLiteParameter("@id",System.Data.DbType.String){Value=ID},
                            new SQLiteParameter("@key1",System.Data.DbType.String){Value=Key1},
                            new SQLiteParameter("@value1",System.Data.DbType.String){Value=Value1},
                            new SQLiteParameter("@key2",System.Data.DbType.String){Value=Key2},
                            new SQLiteParameter("@value2",System.Data.DbType.String){Value=Value2},
                        };
            int result;
            result = YinIDDBMain.GetInstance().ExecSQL(sql, ps);
            Clog.V("修改结果=" + result);
       }


        /// <summary>
        /// Compares every pair once, each earlier item against all later ones, and changes the
        /// caller's list in place. Example: items 0..2 have conditions {a=1}, {a=1}, {b=2} and
        /// labels {L1:x}, {L2:y}, {L3:z}. Item 0 gains L2:y, item 1 is marked invalid, and the list
        /// ends as items 0 and 2. iLength is read before any removal, which is why removal waits
        /// for the second loop.
        /// </summary>
        public static void deal(ref List<BeanPkgEntityCondition> lce)
        {
            int iLength = lce.Count;


            for (int i = 0; i < iLength; i++)
            {
                for (int t = i + 1; t < iLength; t++)
                {
                    if (lce[i].valid && lce[t].valid)
                    {
                        if (cmpConditions(lce[i], lce[t]))
                        {
                            // FirstOrDefault returns the default pair, with a null key, when the
                            // duplicate has no labels.
                            KeyValuePair<string, string> subLbl = lce[t].labels.FirstOrDefault();    //通常一个前置条件只有一个子标签
                            var tmp = new KeyValuePair<string, string>();
                            // An empty labels dictionary adds nothing; writing the default pair
                            // would pass a null key to the indexer, which throws.
                            if (!subLbl.Equals(tmp))
                                lce[i].labels[subLbl.Key] = subLbl.Value;
                            lce[t].valid = false;
                        }
                    }
                }
            }
            // Walks backwards so each RemoveAt only shifts items that have already been checked.
            for (int i = iLength - 1; i >= 0; i--)
            {
                if (false == lce[i].valid)
                {
                    lce.RemoveAt(i);
                }
            }
        }
        /// <summary>
        /// True when every condition of a occurs in b and both lists have the same count,
        /// regardless of order; two empty lists match. Repeated entries are not counted separately:
        /// {k=1,k=1} against {k=1,j=2} passes both tests.
        /// </summary>
        public static bool cmpConditions(BeanPkgEntityCondition a, BeanPkgEntityCondition b)
        {
            foreach (Conditions condition in a.conditions)
            {
                if (false == findConditions(condition, b))
                {
                    return false;
                }
            }
            if (a.conditions.Count.Equals(b.conditions.Count))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Linear search using ordinal, case-sensitive string Equals on both key and value.
        /// </summary>
        public static bool findConditions(Conditions c, BeanPkgEntityCondition ce)
        {
            foreach (Conditions item in ce.conditions)
            {
                if (item.key.Equals(c.key) && item.value.Equals(c.value))
                {
                    return true;
                }
            }
            return false;
        }
    }
    /// <summary>
    /// One key/value pair of a condition set, compared by findConditions.
    /// </summary>
    public class Conditions
    {
        public string key;
        public string value;

    }
}
