/*
 * Provides static helpers that turn query rows into a JSON array of string values and build SQL
 * where clauses.
 */
using System;
using System.Collections.Generic;
using System.Data;
using PelriRio.json;

namespace WelviVia.db {
    class Cdb {

        /// <summary>
        /// 查询结果集转换为JSON
        /// </summary>
        /// <param name="Cr"></param>
        /// <param name="ExLst"></param>
        /// <returns></returns>
        internal static JSONArray CrtoJson(DataRowCollection Cr, List<string> ExLst) {
            JSONArray J = new JSONArray();
            if (Cr.Count == 0) { return J; }
            for (int I = 0; I < Cr.Count; I++) {
                DataRow DR = Cr[I];
                Int32 ELen = DR.ItemArray.Length;
                JSONObject JO = new JSONObject();
                for (int IJ = 0; IJ < ELen; IJ++) {
                    string ColName = DR.Table.Columns[IJ].ColumnName;
                    if (ExLst == null || !ExLst.Contains(ColName)) {
                        String V = DR[ColName].ToString();
                        // A column is written only when its text is non-empty and not the literal
                        // "null", and its name does not start with "_". Every value is stored as a
                        // string, and a JSONException from Put skips just that column.
                        if ((!string.IsNullOrEmpty(V)) && !"null".Equals(V) && (!ColName.StartsWith("_"))) {

                            try { JO.Put(ColName, V); } catch (JSONException e) { }
                        }
                    }

                }
                J.Put(JO);
            }
            return J;
        }


        internal static String getString(DataRow dr,string key) {
            return dr[key].ToString();
        }

        internal static string mkwhere(string wh) {
            return wh.Length == 0 ? "" : "where " + wh;
        }

        internal static string mkwhere(string sqlwhere, string v) {
            // Appends a condition: ("", "b=2") gives "where b=2", while ("where a=1", "b=2") gives
            // "where a=1 and b=2".
            return sqlwhere.Length == 0 ? "where " + v : sqlwhere +" and "+ v;
        }
    }
}
