/*
 * The few SQLite calls the database classes share. Each opens the connection when it is closed.
 * Parameters: a SQLiteParameter is added as it is, any other value as an unnamed parameter for a
 * '?' placeholder; null means none.
 */
using System.Data;
using System.Data.SQLite;

namespace WelviVia.db
{
	public static class SQLiteHelper
	{
		private static SQLiteCommand BuildCommand(SQLiteConnection conn, string sql, object[] p)
		{
			if (conn.State == ConnectionState.Closed)
				conn.Open();
			SQLiteCommand cmd = new SQLiteCommand(sql, conn);
			if (p != null)
			{
				foreach (object o in p)
				{
					if (o is SQLiteParameter sp)
						cmd.Parameters.Add(sp);
					else
						cmd.Parameters.Add(new SQLiteParameter { Value = o });
				}
			}
			return cmd;
		}

		public static int ExecuteNonQuery(SQLiteConnection conn, string sql, params object[] p)
		{
			using (SQLiteCommand cmd = BuildCommand(conn, sql, p))
			{
				return cmd.ExecuteNonQuery();
			}
		}

		public static DataSet ExecuteDataSet(SQLiteConnection conn, string sql, params object[] p)
		{
			using (SQLiteCommand cmd = BuildCommand(conn, sql, p))
			using (SQLiteDataAdapter da = new SQLiteDataAdapter(cmd))
			{
				DataSet ds = new DataSet();
				da.Fill(ds);
				return ds;
			}
		}

		public static object ExecuteScalar(SQLiteConnection conn, string sql, params object[] p)
		{
			using (SQLiteCommand cmd = BuildCommand(conn, sql, p))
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
			ExecuteNonQuery(conn, "PRAGMA user_version = " + version);
		}
	}
}
