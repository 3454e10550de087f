/*
 * Maintains the his table of label files and the time each was last opened, and rebuilds from it
 * the static m_models collection of BeanFile entries. Save records an open by updating or
 * inserting the row for a path. GetList selects rows for a time bucket, and ReloadHis converts
 * them for files that still exist and pass LabelFile.CheckFile. ReOrderHist deletes rows whose
 * files fail that check. Every query goes through the shared YinIDDBMain instance.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using WelviVia.cloud;
using WelviVia.gl;
using PelriRio.Utils;

namespace WelviVia.db {
    public class DBHistory {

        public static System.Collections.ObjectModel.Collection<BeanFile> m_models;

        public DataRowCollection GetList(string cid) {
            string sql;
            SQLiteParameter[] ps;
            // cid picks a bucket. "0" is the 20 most recently opened, "1" the last six days
            // through the end of today, "2" from 30 to 6 days back, "3" older than 30 days, and
            // anything else returns every row. SQLite's datetime('now') is UTC, and buckets 1 and
            // 2 both include the instant at the start of the day six days back.
            switch (cid) {
                case "0":
                    sql = "select * from his order by LstOpenTime desc limit 0,20";
                    break;
                case "1":
                    sql = "select * from his where LstOpenTime>=datetime('now','start of day','-6 day') and LstOpenTime<=datetime('now','start of day','+1 day') order by LstOpenTime";
                    break;
                case "2":
                    sql = "select * from his where LstOpenTime>=datetime('now','start of day','-30 day') and LstOpenTime<=datetime('now','start of day','-6 day') order by LstOpenTime";
                    break;
                case "3":
                    sql = "select * from his where LstOpenTime< datetime('now','start of day','-30 day') order by LstOpenTime";
                    break;
                default:
                    sql = "select * from his";
                    break;
            }



            ps = new SQLiteParameter[0];

            return YinIDDBMain.GetInstance().QueryDataRows(sql, ps);
        }


        public void Save(String filePath) {
            string sql = "select count(1) from his where HistPath=@path";
            // One parameter array serves both the count query, which uses only @path, and the
            // update or insert that follows.
            SQLiteParameter[] ps = new SQLiteParameter[] {
                new SQLiteParameter("@path", System.Data.DbType.String),
                new SQLiteParameter("@time", System.Data.DbType.DateTime)
            };
            ps[0].Value = filePath;
            ps[1].Value = DateTime.Now;

            if (BRAVATIXString.ParseStringToInt(YinIDDBMain.GetInstance().ExecuteScalar(sql, ps)) > 0) {
                sql = "update his set LstOpenTime=@time where HistPath=@path";
            } else {
                // This insert is positional, so his must have exactly two columns: the path, then
                // the time.
                sql = "insert into his values(@path,@time)";
            }

            if (YinIDDBMain.GetInstance().ExecSQL(sql, ps) == 0) {
                Clog.V("修改编辑历史失败");
            }
        }

        public void Delete(String path) {

            string sql = "delete from his where HistPath=@path";

            SQLiteParameter[] ps = new SQLiteParameter[] {
                new SQLiteParameter("@path", System.Data.DbType.String),
            };

            ps[0].Value = path;

            YinIDDBMain.GetInstance().ExecSQL(sql, ps);
        }


        /// <summary>
        /// 重新建立历史记录序列
        /// </summary>
        /// <param name="cid"></param>
        internal static void ReloadHis( string cid = "0") {
            DBHistory dbHis = new DBHistory();
            DataRowCollection drc = dbHis.GetList(cid);
            // m_models is replaced before the null check, so a failed query leaves an empty
            // collection instead of the previous one.
            m_models = new System.Collections.ObjectModel.Collection<BeanFile>();
            if (drc == null) return;
            foreach (DataRow item in drc) {
                // Columns are read by position: index 0 is the path and index 1 the last-open
                // time.
                string filePath = item[0].ToString() ;
                string tm = item[1].ToString() ;
                string fn = filePath;
                if (!File.Exists(fn)) continue;
                LabelItem gl = LabelFile.CheckFile( fn , true );
                if (gl == null) continue;
                BeanFile bf = new BeanFile {
                        TypId=BeanFileType.EDIT_HISTORY,
                        Category=cid,
                        Name=tm+":"+ gl.labelName,
                        Path=fn,
                        FilePath=filePath,
                        UrlBkg=null,
                        PicImg=BRAVATIXBitmapImage.BitmapToBitmapImage(gl.imgpreview)
                    };
                bf.HasPic = bf.PicImg != null;
                m_models.Add(bf);
            }
        }

        internal static void ReOrderHist() {
            DBHistory dbHis = new DBHistory();
            DataRowCollection drc = dbHis.GetList( "" );
            m_models = new System.Collections.ObjectModel.Collection<BeanFile>();
            if (drc == null) return;

            foreach (DataRow item in drc) {
                var fn = item[0].ToString();
                LabelItem gl = LabelFile.CheckFile(fn , false);
                // Rows are deleted in the database only. The already-loaded drc is unchanged, and
                // m_models stays empty.
                if (gl == null || BRAVATIXString.IsNullOrEmpty( gl.labelId )) {
                    dbHis.Delete( fn );
                }
            }

        }
        internal static void ClearHist() {
            YinIDDBMain.GetInstance().ExecSQL( "delete from his" );
        }
    }
}
