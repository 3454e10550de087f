/*
 * Holds one saved mapping from source columns to label template fields and applies it to imported
 * rows. A mapping is loaded from tblDataTrans (LoadDataTrans, LoadDataTran) or built from package
 * JSON (FromJson). It is then matched against a table's columns and a template's field list
 * (MatchSrcFields, MatchTrans, FindMatchTrans). DoTransData then builds a new table whose columns
 * are DstFields, filling each cell from the first rule in ListTransMethod whose FldName equals
 * that column. DoEvaluete runs each rule as a plain join, an fn: built-in, a js: script or a
 * {{field}} template. BuildDefaultTrans seeds copy rules for fields present on both sides,
 * DoSimpleTrans copies by column position without any rules, and SaveDataTrans writes the mapping
 * back with its rules stored as JSON.
 */
using Newtonsoft.Json;
using Stylet;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using WelviVia.db;
using WelviVia.Page.P_PkgUse;
using PelriRio.core;
using PelriRio.Utils;

namespace WelviVia.dialog.PkgMng
{
    public class BeanPkgDataTran
    {
        public string PkgID { get; set; }
        public int Version { get; set; }
        public string TransID { get; set; }
        public string TransName { get; set; }
        /// <summary>
        /// Raw field strings set only by FromJson; matching and row conversion read the list forms
        /// DstFields and SrcFields instead.
        /// </summary>
        public string StrDstFields { get; set; }
        public string StrSrcFields { get; set; }
        /// <summary>
        /// The order of this list fixes the column order of the table DoTransData produces.
        /// </summary>
        public List<string> DstFields { get; set; } = new List<string>();
        public List<string> SrcFields { get; set; } = new List<string>();

        public string Description { get; set; }

        /// <summary>
        /// Rules are kept in order, and for each output column the first rule with a matching
        /// FldName wins; SaveDataTrans stores the whole list as JSON.
        /// </summary>
        public List<BeanPkgTransMethod> ListTransMethod { get; set; } = new List<BeanPkgTransMethod>(); 
        public bool IsSelected { get; set; }

        public BeanPkgDataTran()
        {

        }

        /// <summary>
        /// Returns true only when every name in SrcFields is a column of srcDt, so an empty
        /// SrcFields list always matches.
        /// </summary>
        internal bool MatchSrcFields(DataTable srcDt)
        {
            foreach (var fld in this.SrcFields)
            {
                if (!srcDt.Columns.Contains(fld))
                {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Replaces all existing rules, so any edited rules are lost when this runs.
        /// </summary>
        internal void BuildDefaultTrans()
        {
            ListTransMethod.Clear();

            if (DstFields == null)
            {
                return;
            }

            foreach (var fld in DstFields)
            {
                // A field that is only a destination gets no rule. For example, DstFields [Name,
                // Qty, Code] with SrcFields [Name, Code] yields rules for Name and Code only.
                if (SrcFields.Contains(fld))
                {
                    var method = new BeanPkgTransMethod
                    {
                        TransID = PelriRio.Utils.BRAVATIXString.GenShortUuid(),
                        SrcFields = fld,
                        FldName = fld,
                        Method = "{{" + fld + "}}"
                    };
                    this.ListTransMethod.Add(method);
                }
            }

        }


        /// <summary>
        /// A null list means the caller imposes no field requirement, so the mapping matches;
        /// otherwise every requested field must be one of DstFields.
        /// </summary>
        public bool MatchTrans(List<string> fieldList)
        {
            if (fieldList == null)
            {
                return true;
            }
            foreach (var fld in fieldList)
            {
                if (!this.DstFields.Contains(fld))
                {
                    return false;
                }
            }
            return true;
        }

        internal BeanPkgBindBase DoTransData(BeanPkgBindBase rawData)
        {
            BeanPkgBindBase dataBind = new BeanPkgBindBase();

            DataTable newDt = new DataTable();
            // DataTable rejects two columns with the same name, so duplicate entries in DstFields
            // make this throw.
            foreach (var fld in this.DstFields)
            {
                newDt.Columns.Add().ColumnName = fld;
            }

            // Produces exactly one output row per input row, in the same order.
            foreach (DataRow dr in rawData.DataTable.Rows)
            {
                DataRow newRow = DoTransRowTo(dr, newDt);
                newDt.Rows.Add(newRow);
            }

            dataBind.DataTable = newDt;
            return dataBind;
        }

        /// <summary>
        /// Builds the output row without adding it to dt; the caller adds it. Position i walks the
        /// columns in the same order the values are written.
        /// </summary>
        private DataRow DoTransRowTo(DataRow dr, DataTable dt)
        {
            DataRow newRow = dt.NewRow();


            int i = 0;
            foreach (DataColumn col in dt.Columns)
            {

                string colName = col.ColumnName;
                string strValue = "";
                bool isFound = false;
                // Only the first rule whose FldName equals the column is used; later rules for the
                // same field are ignored.
                foreach (BeanPkgTransMethod method in this.ListTransMethod)
                {

                    if (method.FldName.Equals(colName))
                    {
                        strValue = this.DoEvaluete(method, dr);
                        isFound = true;
                        break;
                    }
                }

                if (!isFound)
                {
                    try
                    {
                        strValue = (String)dr[colName];
                    }
                    catch { }
                }

                newRow[i++] = strValue;
            }



            return newRow;
        }

        /// <summary>
        /// Collects the values of the rule's source columns from the row, then turns them into one
        /// string according to the prefix of the Method text.
        /// </summary>
        private string DoEvaluete(BeanPkgTransMethod trans, DataRow dr)
        {
            // fldArry and paraArry are parallel: entry j holds a source field name and that
            // field's value in this row.
            List<string> srcFldList = BRAVATIXString.StrToListStr(trans.SrcFields, null);

            string[] paraArry = new string[srcFldList.Count];
            string[] fldArry = new string[srcFldList.Count];
            int i = 0;
            foreach (string fld in srcFldList)
            {
                fldArry[i] = fld;
                try
                {
                    // A missing column or a non-string cell such as DBNull throws here, and the
                    // exception is swallowed.
                    paraArry[i++] = (string)dr[fld];
                }
                catch { }
            }


            string method = trans.Method;

            StringBuilder resultStr;

            // With no Method text, the source values are joined with no separator, in SrcFields
            // order.
            if (BRAVATIXString.IsNullOrEmpty(method))
            {
                resultStr = new StringBuilder();
                for (int j = 0; j < fldArry.Length; j++)
                {
                    resultStr.Append(paraArry[j]);
                }
            }
            else if (method.StartsWith("fn:"))
            {
                // The text after "fn:" is handed to BRAVATIXEmbedFunc.embed together with the source
                // values in order.
                resultStr = new StringBuilder(BRAVATIXEmbedFunc.embed(method.Substring(3), paraArry.ToArray()));
            }
            else if (method.StartsWith("js:"))
            {
                // The full Method text, including its "js:" prefix, goes to the script engine
                // along with the field names and their values.
                object ret = ScriptEngine.Eval("jscript", method, fldArry.ToArray(), paraArry.ToArray());

                if (ret != null)
                {
                    resultStr = new StringBuilder(ret.ToString());
                }
                else
                {
                    resultStr = new StringBuilder();
                }

            }
            else
            {
                // Template mode replaces each {{name}} with that field's value. For example,
                // "{{A}}-{{B}}" with A = "12" and B = "X" gives "12-X"; placeholders for fields
                // not listed in SrcFields stay as literal text.
                resultStr = new StringBuilder(method);
                for (int j = 0; j < fldArry.Length; j++)
                {
                    resultStr = new StringBuilder(resultStr.ToString().Replace("{{" + fldArry[j] + "}}", paraArry[j]));
                }
            }


            return resultStr.ToString();
        }



        /// <summary>
        /// Reads every stored mapping. PkgID and Version are not stored in the table, so they are
        /// reset to empty and 0.
        /// </summary>
        public static BindableCollection<BeanPkgDataTran> LoadDataTrans(YinIDDBPkg m_pkgdb)
        {
            BindableCollection<BeanPkgDataTran> listTes = new BindableCollection<BeanPkgDataTran>();
            DataRowCollection drc = m_pkgdb.QueryDataRows("select transid,transname,srcfields,dstfields,transmethod,description from tblDataTrans");
            foreach (DataRow dr in drc)
            {
                BeanPkgDataTran tp = new BeanPkgDataTran();
                // Any error while reading a row is swallowed, and the partly filled mapping is
                // still added to the list.
                try
                {
                    tp.PkgID = "";
                    tp.Version = 0;
                    tp.TransID = dr[0].ToString();

                    tp.TransName = dr[1].ToString();
                    tp.SrcFields = BRAVATIXString.StrToListStr(dr[2].ToString(), null);
                    tp.DstFields = BRAVATIXString.StrToListStr(dr[3].ToString(), null);


                    // The transmethod column holds the rule list as JSON written by SaveDataTrans;
                    // a JSON null leaves the rule list empty.
                    List<BeanPkgTransMethod> tmp = JsonConvert.DeserializeObject<List<BeanPkgTransMethod>>(dr[4].ToString());

                    tp.Description = dr[5].ToString();
                    tp.ListTransMethod.Clear();
                    if (tmp != null)
                    {
                        tp.ListTransMethod.AddRange(tmp);
                    }
                    // A package installed from the cloud carries its rules in tblDataTransMethod.
                    if (tp.ListTransMethod.Count == 0)
                    {
                        tp.ListTransMethod.AddRange(LoadDataTranMethods(m_pkgdb, tp.TransID));
                    }
                }
                catch
                {

                }

                listTes.Add(tp);
            }

            return listTes;
        }

        /// <summary>
        /// Reads rules from the separate tblDataTransMethod table and stamps each with the given
        /// transID. Single quotes in the id are doubled so the value stays inside the SQL string
        /// literal.
        /// </summary>
        internal static BindableCollection<BeanPkgTransMethod> LoadDataTranMethods(YinIDDBPkg m_pkgdb, string transID)
        {
            BindableCollection<BeanPkgTransMethod> listTrans = new BindableCollection<BeanPkgTransMethod>();
            DataRowCollection drc = m_pkgdb.QueryDataRows("select methodid,fldname,srcfields,method from tblDataTransMethod where transid='" + (transID ?? "").Replace("'", "''") + "'");
            foreach (DataRow dr in drc)
            {
                BeanPkgTransMethod method = new BeanPkgTransMethod();
                try
                {
                    method.TransID = transID;
                    method.MethodID = dr[0].ToString();
                    method.FldName = dr[1].ToString();
                    method.SrcFields = dr[2].ToString();
                    method.Method = dr[3].ToString();
                }
                catch
                {

                }

                listTrans.Add(method);
            }

            return listTrans;
        }

        /// <summary>
        /// Returns only the first matching row, or null when no mapping has this id; fields are
        /// read the same way as in LoadDataTrans.
        /// </summary>
        public static BeanPkgDataTran LoadDataTran(YinIDDBPkg m_pkgdb, string transid)
        {
            DataRowCollection drc = m_pkgdb.QueryDataRows("select transid,transname,srcfields,dstfields,transmethod,description from tblDataTrans where transid='" + (transid ?? "").Replace("'", "''") + "'");

            if (drc != null && drc.Count > 0)
            {
                DataRow dr = drc[0];


                BeanPkgDataTran tp = new BeanPkgDataTran();
                try
                {
                    tp.PkgID = "";
                    tp.Version = 0;
                    tp.TransID = dr[0].ToString();

                    tp.TransName = dr[1].ToString();
                    tp.SrcFields = BRAVATIXString.StrToListStr(dr[2].ToString(), null);
                    tp.DstFields = BRAVATIXString.StrToListStr(dr[3].ToString(), null);


                    List<BeanPkgTransMethod> tmp = JsonConvert.DeserializeObject<List<BeanPkgTransMethod>>(dr[4].ToString());

                    tp.Description = dr[5].ToString();
                    tp.ListTransMethod.Clear();
                    if (tmp != null)
                    {
                        tp.ListTransMethod.AddRange(tmp);
                    }
                    // A package installed from the cloud carries its rules in tblDataTransMethod.
                    if (tp.ListTransMethod.Count == 0)
                    {
                        tp.ListTransMethod.AddRange(LoadDataTranMethods(m_pkgdb, tp.TransID));
                    }
                }
                catch
                {

                }

                return tp;
            }
            return null;
        }

        public static void SaveDataTrans(YinIDDBPkg m_pkgdb, BeanPkgDataTran trans)
        {
            string delsql = "delete from tblDataTrans where transid=@transid";

            string savesql = "insert into tblDataTrans (transid,transname,srcfields,dstfields,transmethod,description) values(@transid,@transname,@srcfields,@dstfields,@transmethod,@description)";

            System.Data.SQLite.SQLiteParameter[] paras = new System.Data.SQLite.SQLiteParameter[6];

            paras[0] = new System.Data.SQLite.SQLiteParameter("@transid", System.Data.DbType.String);
            paras[1] = new System.Data.SQLite.SQLiteParameter("@transname", System.Data.DbType.String);
            paras[2] = new System.Data.SQLite.SQLiteParameter("@srcfields", System.Data.DbType.String);
            paras[3] = new System.Data.SQLite.SQLiteParameter("@dstfields", System.Data.DbType.String);
            paras[4] = new System.Data.SQLite.SQLiteParameter("@transmethod", System.Data.DbType.String);
            paras[5] = new System.Data.SQLite.SQLiteParameter("@description", System.Data.DbType.String);


            paras[0].Value = trans.TransID;
            paras[1].Value = trans.TransName;
            // Field lists are stored joined with "|" and split again by StrToListStr when loaded.
            paras[2].Value = BRAVATIXString.ListStrToStr(trans.SrcFields, "|");
            paras[3].Value = BRAVATIXString.ListStrToStr(trans.DstFields, "|");
            paras[4].Value = JsonConvert.SerializeObject(trans.ListTransMethod);
            paras[5].Value = trans.Description;


            m_pkgdb.ExecSQL(delsql, paras);
            m_pkgdb.ExecSQL(savesql, paras);
        }

        /// <summary>
        /// Package JSON carries no rules here, so the result starts with an empty ListTransMethod.
        /// </summary>
        internal static BeanPkgDataTran FromJson(Cjson json)
        {
            return new BeanPkgDataTran
            {
                PkgID = json.GetStr("pkgid"),
                Version = json.GetInt("version"),
                TransID = json.GetStr("transid"),
                TransName = json.GetStr("transname"),
                Description = json.GetStr("description"),
                StrSrcFields = json.GetStr("srcfields"),
                StrDstFields = json.GetStr("dstfields"),
                DstFields = BRAVATIXString.StrToListStr(json.GetStr("dstfields"), null),
                SrcFields = BRAVATIXString.StrToListStr(json.GetStr("srcfields"), null),
                ListTransMethod = new List<BeanPkgTransMethod>()
            };
        }

        /// <summary>
        /// True when dstFlds is null or every listed name is a column in columns.
        /// </summary>
        internal static bool FldsMatch(DataColumnCollection columns, List<string> dstFlds)
        {
            if (dstFlds == null)
            {
                return true;
            }
            foreach (var fld in dstFlds)
            {
                if (!columns.Contains(fld))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Keeps mappings that provide every requested destination field and whose own source
        /// fields all exist among columns; both checks must pass.
        /// </summary>
        internal static List<BeanPkgDataTran> FindMatchTrans(BindableCollection<BeanPkgDataTran> mListTrans, DataColumnCollection columns, List<string> dstFlds)
        {
            List<BeanPkgDataTran> matchTrans = new List<BeanPkgDataTran>();

            foreach (var trans in mListTrans)
            {
                bool isMatch = true;
                foreach (string dstfld in dstFlds)
                {
                    if (!trans.DstFields.Contains(dstfld))
                    {
                        isMatch = false;
                        break;
                    }
                }

                foreach (string srcfld in trans.SrcFields)
                {
                    if (!columns.Contains(srcfld))
                    {
                        isMatch = false;
                        break;
                    }
                }

                if (isMatch)
                {
                    matchTrans.Add(trans);
                }

            }

            return matchTrans;
        }
        /// <summary>
        /// Copies by position with no rules: destination column i takes source column i %
        /// columnCnt.
        /// </summary>
        internal static BeanPkgBindBase DoSimpleTrans(BeanPkgBindBase rawData, List<string> dstFlds)
        {
            BeanPkgBindBase dataBind = new BeanPkgBindBase();

            DataTable newDt = new DataTable();
            foreach (var fld in dstFlds)
            {
                newDt.Columns.Add().ColumnName = fld;
            }

            int columnCnt = rawData.DataTable.Columns.Count; // source
            foreach (DataRow dr in rawData.DataTable.Rows)
            {
                DataRow newRow = newDt.NewRow();
                for (int i = 0; i < dstFlds.Count; i++)
                {
                    // For example, with 3 source columns and 5 destination fields, destination
                    // columns 3 and 4 take source columns 0 and 1.
                    int idx = i % columnCnt;
                    newRow[i] = dr[idx];
                }

                newDt.Rows.Add(newRow);
            }

            dataBind.DataTable = newDt;
            return dataBind;
        }
    }
}
