/*
 * Holds one row of the pkgentitymodel table and reads and writes that table through the shared
 * YinIDDBMain instance. LocalAdd appends a model after the entity's highest stored seq.
 * LocalGetList returns rows filtered by entity and/or model in seq order, and getList turns them
 * into objects. Clone on both classes returns a memberwise copy.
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
    public class BeanPkgEntityModel : CDbRecordBase, ICloneable
    {
        public string PkgID { get; set; }
        public string EntityID { get; set; }
        public string ModelID { get; set; }
        public string ModelName { get; set; }
        public int Seq { get; set; }
        public int RelyPrinter { get; set; }
        public int PrintTimes{ get; set; }
        public string LabelID { get; set; }
        public string LabelPath { get; set; }
        public string PreviewPath { get; set; }
        public string LabelContent { get; set; }
        public string LabelImage { get; set; }
        public string LabelSize { get; set; }
        public string LabelTestData { get; set; }
        public string Updtime { get; set; }

        /// <summary>
        /// Reads the entity's current max(seq) and stores one more than it in Seq before inserting,
        /// overwriting any Seq the caller set. Example: stored seqs 1, 2 and 3 give Seq = 4. An
        /// empty scalar string, meaning no rows yet, gives 1.
        /// </summary>
        public void LocalAdd()
        {
            string sql = @"select max(seq) seq from pkgentitymodel where entityid=@entityid";
            // The same array serves both statements; the select uses only @entityid, and the other
            // parameters are bound for the insert.
            SQLiteParameter[] ps ={
                            new SQLiteParameter("@entityid",EntityID),
                            new SQLiteParameter("@modelid",ModelID),
                            new SQLiteParameter("@modelname",ModelName),
                            new SQLiteParameter("@seq",Seq),
                            new SQLiteParameter("@relyprinter",RelyPrinter),
                            new SQLiteParameter("@path",LabelPath),
                            new SQLiteParameter("@labelid",LabelID),
                            new SQLiteParameter("@labelcontent",LabelContent),
                            new SQLiteParameter("@labelimage",LabelImage),
                            new SQLiteParameter("@labelsize",LabelSize),
                            new SQLiteParameter("@labeltestdata",LabelTestData)
                        };

            var seqStrVal = YinIDDBMain.GetInstance().ExecuteScalar(sql, ps).ToString();
            if (string.IsNullOrEmpty(seqStrVal))
            {
                Seq = 1;
            }
            else
            {
                Seq = int.Parse(seqStrVal) + 1;
            }
            // Index 3 is @seq, so the array order must stay fixed for this line to update the
            // right parameter.
            ps[3].Value = Seq;
            sql = @"insert into pkgentitymodel(entityid,modelid,modelname,seq,relyprinter,path,labelid,labelcontent,labelimage,labelsize,labeltestdata) ";
            sql += " values(@entityid,@modelid,@modelname,@seq,@relyprinter,@path,@labelid,@labelcontent,@labelimage,@labelsize,@labeltestdata)";
            YinIDDBMain.GetInstance().ExecSQL(sql, ps);
        }
        /// <summary>
        /// Writes only path, labelid and labelcontent, matched by ModelID; the other columns keep
        /// their stored values.
        /// </summary>
        public void LocalUpdate()
        {
            string sql = "update pkgentitymodel set path=@path,labelid=@labelid,labelcontent=@labelcontent where modelid=@modelid";
            SQLiteParameter[] ps ={
                            new SQLiteParameter("@modelid",ModelID),
                            new SQLiteParameter("@labelid",LabelID),
                            new SQLiteParameter("@labelcontent",LabelContent),
                            new SQLiteParameter("@path",LabelPath),
                        };
            var result = YinIDDBMain.GetInstance().ExecSQL(sql, ps);
            Clog.V("修改结果=" + result);
        }
        /// <summary>
        /// Deletes by the argument rather than the ModelID property.
        /// </summary>
        public void LocalDelete(string modelid)
        {
            string sql = "delete from pkgentitymodel where modelid=@modelid";
            SQLiteParameter[] ps ={
                            new SQLiteParameter("@modelid",modelid)
                        };
            YinIDDBMain.GetInstance().ExecSQL(sql, ps);
        }
        public void LocalUpdateSeq(int seq, string modelid)
        {
            string sql = "select seq from pkgentitymodel where modelid=@modelid";
            SQLiteParameter[] ps ={
                            new SQLiteParameter("@modelid",modelid),
                        };
            var result = YinIDDBMain.GetInstance().ExecuteScalar(sql, ps).ToString();
            seq = int.Parse(result) + seq;
        }
        public DataRowCollection LocalGetList(string entityid, string modelid = "")
        {
            string sql = "select * from pkgentitymodel where 1=1 ";
            if (!string.IsNullOrEmpty(entityid))
            {
                sql += " and entityid=@entityid ";
            }
            if (!string.IsNullOrEmpty(modelid))
            {
                sql += " and modelid=@modelid ";
            }
            sql += "order by seq ";
            SQLiteParameter[] m_ps ={
                            new SQLiteParameter("@modelid",modelid),
                            new SQLiteParameter("@entityid",entityid)
                        };
            return YinIDDBMain.GetInstance().QueryDataRows(sql, m_ps);
        }
        /// <summary>
        /// Returns null when the query yields null. Seq and RelyPrinter go through the inherited
        /// ToValue with 0 passed as the default, and properties not read here keep their default
        /// values.
        /// </summary>
        public List<BeanPkgEntityModel> getList(string entityid)
        {
            var dr = LocalGetList(entityid);
            if (dr == null) return null;

            List<BeanPkgEntityModel> list = new List<BeanPkgEntityModel>();
            for (int i = 0; i < dr.Count; i++)
            {
                BeanPkgEntityModel becModle = new BeanPkgEntityModel();
                DataRow row = dr[i];
                becModle.EntityID = entityid;
                becModle.ModelID = row["ModelID"].ToString();
                becModle.ModelName = row["ModelName"].ToString();
                becModle.LabelPath = row["path"].ToString();
                becModle.Seq= ToValue<int>(row, "Seq", 0);
                becModle.RelyPrinter = ToValue<int>(row, "relyPrinter", 0);
                becModle.LabelID = row["LabelID"].ToString();
                becModle.LabelContent = row["LabelContent"].ToString();
                becModle.LabelSize = row["LabelSize"].ToString();
                becModle.LabelImage = row["LabelImage"].ToString();
                list.Add(becModle);
            }
            return list;
        }

        /// <summary>
        /// Shallow copy; because every member is a string or int, assigning properties on the copy
        /// does not affect the original.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }

    /// <summary>
    /// A flat record of public string fields with no database access shown, and Clone returns a
    /// memberwise copy.
    /// </summary>
    public class BeanPkgEntityRelyon : ICloneable
    {
        public string userid;
        public string projectid;
        public string version;
        public string mark;
        public string name;
        public string printers;
        public string addTime;
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
