/*
 * Reads a DataRow column converted to T, and returns defValue when the column is missing, DBNull
 * or blank text.
 */
using System;
using System.Data;

namespace WelviVia.db {

    public class CDbRecordBase {

        public static T ToValue<T>(DataRow dr, string columnName, T defValue) {
            if (dr.Table.Columns.Contains(columnName) && dr[columnName] != DBNull.Value && !String.IsNullOrWhiteSpace(dr[columnName].ToString())) {
                return (T)Convert.ChangeType(dr[columnName], typeof(T));
            }
            return defValue;
        }


    }
}
