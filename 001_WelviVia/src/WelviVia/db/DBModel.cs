/*
 * Keeps a history of opened label files in SQLite and rebuilds the shared m_models list from
 * ModelInfo rows. ReloadModel calls GetList, which picks a query by category id. It then turns
 * each row that LabelFile.CheckFile accepts into a BeanFile carrying the label name and a preview
 * image. SaveFileToDB and Delete maintain the his table, which is keyed by file path.
 * saveModelToUid resolves a per-user label directory and passes it on to saveModelToFile.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using WelviVia.cloud;
using WelviVia.gl;
using PelriRio.core;
using PelriRio.Utils;

namespace WelviVia.db
{
    public class DBModel
    {
        /// <summary>
        /// Replaced by a new collection on every ReloadModel, so code still holding the previous
        /// reference keeps the old list.
        /// </summary>
        public static Collection<BeanFile> m_models;

        public DataRowCollection GetList(string cid)
        {
            string sql;
            // "99" selects rows whose deleted column is nonzero, ordered by creation date. Any
            // other id, including ReloadModel's default "0", lists every row with the most
            // recently opened first.
            if (cid == "99")
            {
                // 显示所有文件
                sql = "select * from ModelInfo where deleted != 0 order by createdate";
            }
            else
            {
                //  显示我的所有文件
                sql = "select * from ModelInfo order by LastOpenTime desc";
            }
            // Neither query has placeholders, so an empty parameter array is passed.
            SQLiteParameter[] pArray = Array.Empty<SQLiteParameter>();
            return YinIDDBMain.GetInstance().QueryDataRows(sql, pArray);
        }

        public void SaveFileToDB(string srcfilePath, string modelID)
        {
            var sql = "select count(1) from his where HistPath=@path";
            var sp = new[] {
                 new SQLiteParameter("@path", DbType.String),
        new SQLiteParameter("@time", DbType.DateTime),//最后打开时间
    };
            sp[0].Value = srcfilePath;
            sp[1].Value = DateTime.Now;
            // The row count for this path decides between update and insert, so a path gets one
            // history row. The scalar is parsed through ToString, so a null result would throw
            // here.
            if (int.Parse(YinIDDBMain.GetInstance().ExecuteScalar(sql, sp).ToString()) > 0)//如果该文件在已经打开过
            {
                sql = "update his set LstOpenTime=@time where HistPath=@path";
            }
            else
            {
                sql = "insert into his values(@path,@time)";
            }
            // One two-parameter array serves both statements. The insert supplies no column list,
            // so it depends on the table's columns being path then time.
            YinIDDBMain.GetInstance().ExecSQL(sql, sp);
        }

        public void Delete(string path)
        {
            var sql = "delete from his where HistPath=@path";
            var sp = new[]
            {
                    new SQLiteParameter("@path", DbType.String),
            };

            sp[0].Value = path;
            YinIDDBMain.GetInstance().ExecSQL(sql, sp);
        }

        internal static void ReloadModel(string cid = "0")
        {
            DBModel dbModel = new DBModel();
            var list = dbModel.GetList(cid);
            m_models = new Collection<BeanFile>();
            foreach (DataRow row in list)
            {
                var filePath = row[0].ToString();
                var lastOpenTime = row[1].ToString();
                var bf = new BeanFile();
                bf.Name = filePath;
                bf.FilePath = filePath;
                var path = filePath;
                // A null from CheckFile drops the row, so m_models can end up shorter than the
                // query result.
                var lb = LabelFile.CheckFile(path, false);
                if (lb != null)
                {
                    bf.Name = lb.labelName;
                    bf.Path = path;
                    bf.TypId = BeanFileType.LOCAL_FILE;
                    bf.PicImg = BRAVATIXBitmapImage.BitmapToBitmapImage(lb.imgpreview);

                    m_models.Add(bf);
                }
            }
        }

        public static string saveModelToUid(LabelModel model, string uid, string modelid, int idStyle)
        {
            var dir = BRAVATIXConfig.GetLabelPath(uid);
            return saveModelToFile(model, dir, modelid, idStyle);
        }

        public static string saveModelToFile(LabelModel model, String dir, string fname, int idStyle)
        {
            // The checked directory may differ from the input. A null from CheckDirectory makes
            // this method return null too.
            dir = BRAVATIXFile.CheckDirectory(dir);
            if (dir == null)
                return null;

            return dir;
        }

        private void doShiftLabel(string modelId, BeanModel fileInfo, bool bC2P)
        {
        }

        private void SetLabelAsLove(BeanModel modelFileInfo)
        {
        }
    }
}
