/*
 * Maps one row of the tblschema table in a package's SQLite database, a field of some table, and
 * reads and writes it through YinIDDBPkg. Rows are keyed by uuid. LoadFields reads all fields of
 * one table in fldseq order, and LoadField refreshes a single instance by its uuid. SaveNew
 * inserts only uuid, table name and field name, so the other columns are written later by
 * SaveUpdate. DelFromDB removes the row by uuid.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SQLite;
using System.Windows;
using WelviVia.db;
using WelviVia.pkg;
using PelriRio.Utils;

namespace WelviVia.Page.P_PkgUse {
    public class BeanUseField {

        public string fldhint;
        public int einputmethod;

        public string UUID { get; set; }
        public string TableName { get; set; }

        public string FldName { get; set; }

        public string FldTitle { get; set; }

        public string FldType { get; set; }

        public string FldValue { get; set; }

        public string FldInput { get; set; }

        public string FldValidate { get; set; }
        public string FldPosSize { get; set; }
        public string FldFormat { get; set; }
        public int FldSeq { get; set; }
        public int Flag { get; set; }

        /// <summary>
        /// Returns an empty collection when the query yields no rows or null; each dr index follows
        /// the column order of the select list, so changing that list means changing the indexes
        /// too.
        /// </summary>
        internal static Collection<BeanUseField> LoadFields(YinIDDBPkg m_pkgdb, string CurTableID) {

            Collection<BeanUseField> ret = new Collection<BeanUseField>();
            string sql = "select fldname,fldtitle,fldinput,fldtype,fldvalue,tablename,uuid,fldseq,fldvalidate,fldformat,fldpossize,flag from tblschema where tablename=@tablename order by fldseq";
            SQLiteParameter[] parameters = new SQLiteParameter[] {
                                    new SQLiteParameter("@tablename",DbType.String)
                    };
            parameters[0].Value = CurTableID;
            DataRowCollection drs = m_pkgdb.QueryDataRows(sql, parameters);
            if (drs != null) {
                foreach (DataRow dr in drs) {
                    // The first seven columns use ToString, so a NULL becomes an empty string,
                    // while fldvalidate, fldformat and fldpossize go through ToStr and stay null;
                    // fldseq and flag are parsed from text by Str2Int.
                    BeanUseField curfield = new BeanUseField() { FldName = dr[0].ToString(), FldTitle = dr[1].ToString(), FldInput = dr[2].ToString(), FldType = dr[3].ToString(), FldValue = dr[4].ToString(), TableName = dr[5].ToString(), UUID = dr[6].ToString(), FldSeq = BRAVATIXString.Str2Int(Convert.ToString(dr[7])), FldValidate = ToStr(dr[8]), FldFormat = ToStr(dr[9]), FldPosSize = ToStr(dr[10]), Flag = BRAVATIXString.Str2Int(Convert.ToString(dr[11])) };
                    ret.Add(curfield);
                }
            }

            return ret;
        }

        /// <summary>
        /// Writes just the key columns; every other column keeps its table default until SaveUpdate
        /// runs for the same uuid.
        /// </summary>
        public void SaveNew(YinIDDBPkg pkgdb) {
            SQLiteParameter[] parameters = new SQLiteParameter[] {
                                    new SQLiteParameter("@uuid",DbType.String),
                                    new SQLiteParameter("@tablename",DbType.String),
                                    new SQLiteParameter("@fldname",DbType.String)
                    };
            parameters[0].Value = UUID;
            parameters[1].Value = TableName;
            parameters[2].Value = FldName;
            pkgdb.ExecSQL("insert into tblschema (uuid,tablename,fldname) values(@uuid,@tablename,@fldname)", parameters);
        }

        /// <summary>
        /// Deletes by uuid alone, whatever table the row belongs to.
        /// </summary>
        internal void DelFromDB(YinIDDBPkg pkgdb) {
            SQLiteParameter[] parameters = new SQLiteParameter[] {
                                    new SQLiteParameter("@uuid",DbType.String)
                    };
            parameters[0].Value = UUID;
            pkgdb.ExecSQL("delete from tblschema where uuid=@uuid", parameters);
        }

        /// <summary>
        /// Overwrites every column except uuid and tablename for the row with this uuid; if no such
        /// row exists nothing changes. Parameters bind by name, but values are set by array index,
        /// so the two lists must stay aligned.
        /// </summary>
        internal void SaveUpdate(YinIDDBPkg pkgdb) {
            SQLiteParameter[] parameters = new SQLiteParameter[] {
                                    new SQLiteParameter("@uuid",DbType.String),
                                    new SQLiteParameter("@fldname",DbType.String),
                                    new SQLiteParameter("@fldtype",DbType.String),
                                    new SQLiteParameter("@fldtitle",DbType.String),
                                    new SQLiteParameter("@fldvalue",DbType.String),
                                    new SQLiteParameter("@fldinput",DbType.String),
                                    new SQLiteParameter("@fldseq",DbType.Int32),
                                    new SQLiteParameter("@fldvalidate",DbType.String),
                                    new SQLiteParameter("@fldformat",DbType.String),
                                    new SQLiteParameter("@fldpossize",DbType.String),
                                    new SQLiteParameter("@flag",DbType.Int32)
                    };
            parameters[0].Value = UUID;
            parameters[1].Value = FldName;
            parameters[2].Value = FldType;
            parameters[3].Value = FldTitle;
            parameters[4].Value = FldValue;
            parameters[5].Value = FldInput;
            parameters[6].Value = FldSeq;
            parameters[7].Value = FldValidate;
            parameters[8].Value = FldFormat;
            parameters[9].Value = FldPosSize;
            parameters[10].Value = Flag;
            pkgdb.ExecSQL("update tblschema set fldname=@fldname,fldtype=@fldtype,fldtitle=@fldtitle,fldvalue=@fldvalue,fldinput=@fldinput,fldseq=@fldseq,fldvalidate=@fldvalidate,fldformat=@fldformat,fldpossize=@fldpossize,flag=@flag where uuid=@uuid", parameters);
        }

        /// <summary>
        /// Fills this instance only when a row with its uuid exists, otherwise leaves it untouched;
        /// UUID and TableName are not read back. Column indexes differ from LoadFields: fldseq is
        /// dr[5] here but dr[7] there.
        /// </summary>
        internal void LoadField(YinIDDBPkg pkgdb) {
            string sql = "select fldname,fldtitle,fldinput,fldtype,fldvalue,fldseq,fldvalidate,fldformat,fldpossize,flag from tblschema where uuid=@uuid";
            SQLiteParameter[] parameters = new SQLiteParameter[] {
                                    new SQLiteParameter("@uuid",DbType.String)
                    };
            parameters[0].Value = UUID;
            DataRowCollection drs = pkgdb.QueryDataRows(sql, parameters);
            if (drs != null && drs.Count > 0) {
                DataRow dr = drs[0];
                this.FldName = dr[0].ToString();
                this.FldTitle = dr[1].ToString();
                this.FldInput = dr[2].ToString();
                this.FldType = dr[3].ToString();
                this.FldValue = dr[4].ToString();
                this.FldSeq = BRAVATIXString.Str2Int(Convert.ToString(dr[5]));
                this.FldValidate = ToStr(dr[6]);
                this.FldFormat = ToStr(dr[7]);
                this.FldPosSize = ToStr(dr[8]);
                this.Flag = BRAVATIXString.Str2Int(Convert.ToString(dr[9]));
            }
        }

        /// <summary>
        /// Maps both null and DBNull to null, so optional columns read as null rather than as an
        /// empty string.
        /// </summary>
        private static string ToStr(object o) {
            return (o == null || o == DBNull.Value) ? null : o.ToString();
        }
    }
}
