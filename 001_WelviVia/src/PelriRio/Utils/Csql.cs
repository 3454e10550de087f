/*
 * Builds SQL insert, replace and update statements as text for one table, from field/value pairs
 * collected in call order. The uuid is kept apart from the other fields. It leads the column list
 * in inserts and replaces, and it forms the where clause in updates. Values are wrapped in single
 * quotes with embedded quotes doubled; table and field names go in as given.
 */
using System.Collections.Generic;
using System.Security.Cryptography;

namespace PelriRio.Utils
{
    public class Csql
    {
        private string tbl;
        private string uuid;
        private readonly List<string> names;
        private readonly List<string> vals;

        public Csql()
        {
            names = new List<string>();
            vals = new List<string>();
        }

        public void Settbl(string tbl)
        {
            this.tbl = tbl;
        }

        public void Setuuid(string uuid)
        {
            this.uuid = uuid;
        }

        public void Addfv(string fld, string val)
        {
            // A field named exactly "uuid" sets the key instead of adding a column, so uuid never
            // appears twice in the column list. Any other name, including a repeat, is appended in
            // call order.
            if (fld.Equals("uuid"))
            {
                uuid = val;
            }
            else
            {
                names.Add(fld);
                vals.Add(val);
            }
        }

        private static string Quote(string val)
        {
            // Doubling each quote turns a value like O'K into 'O''K'. A null value stays null, and
            // concatenating null adds nothing, so a null uuid or value becomes the empty literal
            // ''.
            return val == null ? val : val.Replace("'", "''");
        }

        public string GetAddSql()
        {
            var flds = "uuid";
            var data = "'" + Quote(uuid) + "'";
            var sql = "";
            var count = names.Count;
            // With no fields added this returns an empty string, not a statement with only the
            // uuid. Example: table t, uuid 1 and field name=O'K give insert into t(uuid,name)
            // values('1','O''K').
            if (count > 0)
            {
                for (var i = 0; i < count; i++)
                {
                    flds = flds + "," + names[i];
                    data = data + ",'" + Quote(vals[i]) + "'";
                }

                sql = "insert into " + tbl + "(" + flds + ") values(" + data + ")";
            }

            return sql;
        }

        public string GetReplaceSql()
        {
            var flds = "uuid";
            var data = "'" + Quote(uuid) + "'";
            var sql = "";
            var count = names.Count;
            if (count > 0)
            {
                for (var i = 0; i < count; i++)
                {
                    flds = flds + "," + names[i];
                    data = data + ",'" + Quote(vals[i]) + "'";
                }

                sql = "replace into " + tbl + "(" + flds + ") values(" + data + ")";
            }

            return sql;
        }

        public string GetUpdSql()
        {
            var sql = "";
            var count = names.Count;
            if (count > 0)
            {
                // The first pair is written without a leading comma and the rest with one. The
                // uuid is only matched in the where clause, never set.
                sql = "update " + tbl + " set " + names[0] + "='" + Quote(vals[0]) + "'";
                for (var i = 1; i < count; i++)
                {
                    sql = sql + "," + names[i] + "='" + Quote(vals[i]) + "'";
                }

                sql = sql + " where uuid='" + Quote(uuid) + "'";
            }

            return sql;
        }
    }
}
