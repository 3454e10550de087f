using System.Data;
using System.Data.SQLite;

namespace WelviVia.db
{
    /// <summary>
    /// SQLite 执行帮助：连接未打开时先打开；参数为 SQLiteParameter 时原样加入，否则作为 ? 位置参数
    /// </summary>
    public static class SQLiteHelper
    {
        private static SQLiteCommand MkCommand(SQLiteConnection conn, string sql, object[] p)
        {
            if (conn.State != ConnectionState.Open)
                conn.Open();
            SQLiteCommand cmd = new SQLiteCommand(sql, conn);
            if (p != null)
            {
                foreach (object o in p)
                {
                    cmd.Parameters.Add(o as SQLiteParameter ?? new SQLiteParameter { Value = o });
                }
            }
            return cmd;
        }

        public static int ExecuteNonQuery(SQLiteConnection conn, string sql, params object[] p)
        {
            using (SQLiteCommand cmd = MkCommand(conn, sql, p))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        public static DataSet ExecuteDataSet(SQLiteConnection conn, string sql, params object[] p)
        {
            using (SQLiteCommand cmd = MkCommand(conn, sql, p))
            using (SQLiteDataAdapter da = new SQLiteDataAdapter(cmd))
            {
                DataSet ds = new DataSet();
                da.Fill(ds);
                return ds;
            }
        }

        public static object ExecuteScalar(SQLiteConnection conn, string sql, params object[] p)
        {
            using (SQLiteCommand cmd = MkCommand(conn, sql, p))
            {
                return cmd.ExecuteScalar();
            }
        }

        public static int GetUserVersion(SQLiteConnection conn)
        {
            return System.Convert.ToInt32(ExecuteScalar(conn, "PRAGMA user_version"));
        }

        public static void SetUserVersion(SQLiteConnection conn, int version)
        {
            ExecuteNonQuery(conn, "PRAGMA user_version=" + version);
        }
    }
}
