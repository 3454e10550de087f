/*
 * Keeps a per-sync cursor and exchanges the rows of one local table with the "/syncdata" HTTP
 * endpoint. The cursor holds a time and an id at each end, plus a last-check time. Load_Ini reads
 * the cursor from the tblrecordsync row matching msyncname, creating that row if it is missing,
 * and Commit_Last writes all of it back. UpldData sends submitted but unsynced rows, either as one
 * JSON batch or as one file per row. AnanlysisJsonData parses every server reply. A query reply
 * with a positive count calls DnldRecords, which fetches pages of nlimit rows, each written in one
 * transaction, until the parser stops or the service halts. Subclasses override the virtual hooks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using WelviVia.db;
using WelviVia.gl;
using PelriRio.json;
using PelriRio.net;
using PelriRio.Utils;

namespace WelviVia.syncdata
{
    public class Sync_BASE
    {
        /// <summary>
        /// These values equal the "r" numbers sent by DoUpldDataRecord (0), DnldQuery (1),
        /// DnldRecords (2) and DnldQuerySelf (4), and the state numbers switched on in
        /// AnanlysisJsonData.
        /// </summary>
        public const int ASYNC_BACK_UPLD = 0;
        public const int ASYNC_BACK_QUERY = 1;
        public const int ASYNC_BACK_QUERYSELF = 4;
        public const int ASYNC_BACK_DNLD = 2;
        public const int ASYNC_BACK_DNLDSELF = 3;

        protected BRAVATIXApplication m_app;
        public string msyncname;
        public string msyncid;
        public string mtblname;//对应的表名称
        public SYNC_TYPE msynctype;
        public string msyncpath;
        public string msyncfile;
        public string msyncfilesfx;

        int mnum = 0; //本次需要同步的记录数
        int mncc = 0; //本次已经同步的记录数
        /// <summary>
        /// Page size, sent as "limit" by DnldRecords, so one reply can hold at most this many rows.
        /// </summary>
        protected int nlimit = 2000;
        protected string Tfirst; //数据时间
        /// <summary>
        /// Tlast/Slast is the forward cursor: state 2 replies advance it, and it is sent as t/s by
        /// DnldQuery and DnldRecords. Tfirst/Sfirst is advanced by state 3 replies and sent by
        /// DnldQuerySelf, and a Tfirst of "0" stops DnldQuerySelf.
        /// </summary>
        protected string Tlast;
        protected string Sfirst; //本机标识
        protected string Slast;
        protected string TlastCheck; //最后检测时间

        /// <summary>
        /// Tick stamps for one download: t_0 when the query starts, t_1/t_2 around each page
        /// request, t_3/t_4 around the database write; their differences are logged after a page is
        /// stored.
        /// </summary>
        private long t_0;
        private long t_1;
        private long t_2;
        private long t_3;
        private long t_4;

        public Sync_BASE(BRAVATIXApplication app)
        {
            m_app = app;
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil; null becomes an empty string.
        /// </summary>
        private static string SqlStr(string s)
        {
            return s == null ? "" : s.Replace("'", "''");
        }

        public virtual void Refresh() { }

        /// <summary>
        /// Only the first matching row is read. Any exception is logged and swallowed, leaving the
        /// fields as they were.
        /// </summary>
        public void Load_Ini()
        {
            try
            {
                //装载同步时间
                YinIDDBMain pdg = YinIDDBMain.GetInstance();
                // Returning here also leaves every cursor field unchanged.
                if (pdg == null)
                {
                    Clog.V("装载" + msyncname + "失败，数据库不存在");
                    return;
                }
                DataRowCollection Crs = pdg.QueryDataRows("select * from tblrecordsync where syncname='" + SqlStr(msyncname) + "'");
                if (Crs != null && Crs.Count > 0)
                {
                    DataRow Cr = Crs[0];
                    TlastCheck = Cdb.getString(Cr, "lastcheck");
                    Tfirst = Cdb.getString(Cr, "tfirst");
                    Sfirst = Cdb.getString(Cr, "sfirst");
                    Tlast = Cdb.getString(Cr, "tlast");
                    Slast = Cdb.getString(Cr, "slast");
                }
                else
                {
                    // A missing row is created at once so later Commit_Last updates have a row to
                    // match; the in-memory fields are set to the same empty/"0" defaults.
                    pdg.ExecSQL("insert into tblrecordsync values(null, '" + SqlStr(msyncname) + "','','0','','0',0,'')");
                    TlastCheck = "";
                    Tfirst = "";
                    Sfirst = "0";
                    Tlast = "";
                    Slast = "0";
                }
                Clog.W("初始" + msyncname + "[" + Tlast + "]-" + Slast);
            }
            catch (Exception e)
            {
                Clog.V("初始" + msyncname + "错误" + e.Message);
            }
        }

        /// <summary>
        /// Rewrites all five cursor fields in one UPDATE keyed by msyncname. If the row does not
        /// exist yet, the UPDATE changes nothing, so Load_Ini must run first. Nothing happens when
        /// no database instance exists.
        /// </summary>
        public void Commit_Last()
        {
            YinIDDBMain db = YinIDDBMain.GetInstance();
            if (db != null)
            {
                string strSql = "update tblrecordsync set tfirst='" + SqlStr(Tfirst)
                                                   + "',sfirst='" + SqlStr(Sfirst)
                                                  + "',tlast='" + SqlStr(Tlast)
                                                   + "',slast='" + SqlStr(Slast)
                      + "',lastcheck='" + SqlStr(TlastCheck) + "' where syncname='" + SqlStr(msyncname) + "'";
                db.ExecSQL(strSql);
            }
        }

        /// <summary>
        /// Resets to the same defaults a new row gets and persists them, so the next query starts
        /// from the beginning.
        /// </summary>
        public void Clear()
        {
            Clog.V("清除" + msyncname + "的 历史 记录 ");
            TlastCheck = "";
            Tfirst = "";
            Tlast = "";
            Sfirst = "0";
            Slast = "0";
            Commit_Last();
        }

        /// <summary>
        /// AnanlysisJsonData calls this for every reply that parses, so each reply also commits the
        /// whole cursor.
        /// </summary>
        public void SetLastChecktime()
        {
            TlastCheck = BRAVATIXTime.GetLongTimeStr();
            Clog.W("SET LAST = " + TlastCheck);
            Commit_Last();
        }
        public string GetLastChecktime()
        {
            return TlastCheck;
        }

        public void ClearLastChecktime()
        {
            TlastCheck = "";
            Commit_Last();
        }

        public string GetLastSync()
        {
            return Tlast;
        }

        /// <summary>
        /// Empties the synced table, then clears and reloads the cursor, so the next download
        /// refills the table from scratch.
        /// </summary>
        public void Rebuild()
        {
            YinIDDBMain.GetInstance().ExecSQL("delete from " + mtblname);
            Reset();
        }
        /// <summary>
        /// Because Clear has already committed, Load_Ini reads back the cleared values from the
        /// existing row.
        /// </summary>
        public void Reset()
        {
            Clear();
            Load_Ini();
        }

        public virtual void SyncPrepare() { }

        public virtual void UpldData()
        {
            YinIDDBMain db = YinIDDBMain.GetInstance();
            // Takes at most 400 rows marked submitted and not yet synced, oldest __updtime first.
            // Rows left over are picked up by later calls.
            DataRowCollection Crs = db.QueryDataRows("select * from " + mtblname + " where __sync <> '1' and __submit = '1' " + "order by __updtime limit 400");
            if (Crs == null) return;
            int num = Crs.Count;
            if (num < 1) return;
            // Sync types other than record and file upload nothing here.
            switch (msynctype)
            {
                case SYNC_TYPE.SYNC_RECORD:
                    DoUpldDataRecord(db, Crs, num);
                    break;
                case SYNC_TYPE.SYNC_FILE:
                    DoUpldFiles(db, Crs, num);
                    break;
            }
        }

        /// <summary>
        /// 为后面文件上传准备
        /// </summary>
        /// <param name="db"></param>
        /// <param name="Crs"></param>
        /// <param name="num"></param>
        private void DoUpldFiles(YinIDDBMain db, DataRowCollection Crs, int num)
        {
            // For each row, the "fileId" of the reply is used as a status. A reply that does not
            // parse keeps "-3" and counts as failed. "-2" leaves the row unmarked without a log.
            // Any other value not in the failure list marks the row __sync=1.
            for (int i = 0; i < num; i++)
            {
                DataRow Cr = Crs[i];
                string s_uuid = Cdb.getString(Cr, "uuid");
                string s_path = Cdb.getString(Cr, "path");
                string s_fname = Cdb.getString(Cr, "fname"); //是一个文件路径的名称
                string s_main = "";
                BRAVATIXHttpArgs p = new BRAVATIXHttpArgs();
                p.Put("modelid", s_uuid);
                p.Put("labelname", s_fname);
                p.Put("userid", s_uuid);
                p.Put("spotid", MachineInfo.GetInstance().GetMachineID());
                // s_main is empty, so uuid "a1" and fname "x.png" give "|a1|x.png".
                s_fname = s_main + "|" + s_uuid + "|" + s_fname;
                string responsestr = HttpSyncUtils.HttpUploadOneFile(BRAVATIXConfig.Urlfileup(), s_path, s_fname, p);
                string status = "-3";
                try
                {
                    JSONObject jresult = new JSONObject(responsestr);
                    status = jresult.GetString("fileId");
                }
                catch (JSONException e1)
                {
                    Clog.V("上传应答错误：" + e1.Message);
                }
                if (!"-2".Equals(status))
                {
                    if ("-6".Equals(status) || "-5".Equals(status) || "-1".Equals(status) || "-4".Equals(status) || "-3".Equals(status))
                    {
                        Clog.V("上传文件：--> 失败" + status + "," + responsestr);
                        continue;
                    }
                    Clog.V("上传成功");
                    db.ExecSQL("update " + mtblname + " set __sync=1 where uuid='" + SqlStr(s_uuid) + "'");
                }
            }
        }
        /// <summary>
        /// Converts all selected rows into one JSON array, wraps it with the table name and count,
        /// and sends it as "j" with action "upld". Per-row results come back through the state 0
        /// branch of AnanlysisJsonData.
        /// </summary>
        protected virtual void DoUpldDataRecord(YinIDDBMain Db, DataRowCollection Cr, int num)
        {
            List<string> v_fv = new List<string>();
            JSONArray jsonarr = Cdb.CrtoJson(Cr, v_fv);
            JSONObject json = new JSONObject();
            BRAVATIXHttpArgs p = new BRAVATIXHttpArgs();
            try
            {
                json.Put("n", mtblname);
                json.Put("num", num);
                json.Put("vs", jsonarr);
                p.Put("a", "upld");
                p.Put("n", mtblname);
                p.Put("u", BRAVATIXApplication.GetInstance().GetToken());
                p.Put("c", MachineInfo.GetInstance().GetMachineID());
                p.Put("j", json.ToString());
                p.Put("r", 0);
            }
            catch (Exception e)
            {
                Clog.W("SyncBase2:" + e.Message);
            }
            string req = HttpSyncUtils.RequestByGet("/syncdata", p);
            AnanlysisJsonData(req);
            Clog.V("上传" + mtblname + ",记录数=" + num);
        }

        /// <summary>
        /// Asks how many rows lie beyond the Tlast/Slast cursor. A state 1 reply with a positive
        /// count then starts DnldRecords; t_0 marks the start for the timing log.
        /// </summary>
        public virtual void DnldQuery()
        {
            t_0 = BRAVATIXTime.SysGetTickCount();
            BRAVATIXHttpArgs p = new BRAVATIXHttpArgs();
            p.Put("a", "query");
            p.Put("n", mtblname);
            p.Put("u", BRAVATIXApplication.GetInstance().GetToken());
            p.Put("i", MachineInfo.GetInstance().GetMachineID());
            p.Put("t", Tlast);
            p.Put("s", Slast);
            p.Put("r", 1);
            String url = "/syncdata";
            HttpSyncUtils u = new HttpSyncUtils();
            string req = u.DoRequest(url, p);
            AnanlysisJsonData(req);
        }

        public virtual void DnldQuerySelf()
        {
            // An empty Tfirst is replaced in memory by this fixed start value before the request.
            // "0" is stored by a state 3 reply with no rows, so later calls send nothing.
            if (BRAVATIXString.IsNullOrEmpty(Tfirst))
            {
                Tfirst = "1999999999";
            }
            else if (Tfirst.Equals("0"))
            {
                return;
            }
            BRAVATIXHttpArgs p = new BRAVATIXHttpArgs();
            p.Put("a", "query");
            p.Put("n", mtblname);
            p.Put("u", BRAVATIXApplication.GetInstance().GetToken());
            p.Put("i", MachineInfo.GetInstance().GetMachineID());
            p.Put("self", "1");
            p.Put("r", 4);
            p.Put("t", Tfirst);
            p.Put("s", Sfirst);
            String url = "/syncdata";
            HttpSyncUtils u = new HttpSyncUtils();
            string req = u.DoRequest(url, p);
            AnanlysisJsonData(req);
        }

        /// <summary>
        /// Each loop sends the current Tlast/Slast. Those advance after every stored page, so the
        /// next request continues where the last ended. The loop ends when AnanlysisJsonData
        /// returns false or the halt flag is set. bSelf only adds "self"; the cursor sent is the
        /// same.
        /// </summary>
        public void DnldRecords(string tblname, bool bSelf)
        {
            mtblname = tblname;
            string req;
            do
            {
                t_1 = BRAVATIXTime.SysGetTickCount();
                BRAVATIXHttpArgs p = new BRAVATIXHttpArgs();
                p.Put("a", "dnld");
                p.Put("n", mtblname);
                p.Put("u", BRAVATIXApplication.GetInstance().GetToken());
                p.Put("i", MachineInfo.GetInstance().GetMachineID());
                p.Put("r", 2);
                p.Put("t", Tlast);
                p.Put("s", Slast);
                p.Put("limit", nlimit);
                if (bSelf)
                {
                    p.Put("self", "1");
                }
                String url = "/syncdata";
                HttpSyncUtils u = new HttpSyncUtils();
                req = u.DoRequest(url, p);
                t_2 = BRAVATIXTime.SysGetTickCount();
            } while (AnanlysisJsonData(req) && !ThreadSyncData.bSyncServiceHalt);
        }

        /// <summary>
        /// Returns true only when a state 2/3 page stored at least one row and fewer than mnum rows
        /// have arrived; DnldRecords uses that to fetch the next page. Every other path commits the
        /// cursor and returns false, including replies that fail to parse, which are logged with
        /// the raw text.
        /// </summary>
        public bool AnanlysisJsonData(string result)
        {
            YinIDDBMain db;
            int L = result.Length;
            try
            {
                if ("".Equals(result))
                {
                    return false; //失败
                }
                JSONObject json = new JSONObject(result);
                SetLastChecktime();
                JSONArray jarr;
                string t1 = json.GetString("result");
                // Any result other than "0" or "OK" is a server refusal: it is logged with its
                // reason, the cursor is committed and nothing else happens.
                if (!"0".Equals(t1) && !"OK".Equals(t1))
                {
                    string es;
                    if (json.Has("reason"))
                    {
                        es = json.GetString("reason");
                    }
                    else
                    {
                        es = "未知原因";
                    }
                    Clog.V(msyncname + "结果:[" + t1 + "],原因:" + es);
                    Commit_Last();
                    return false;
                }
                else
                {
                    int state = Int32.Parse(json.GetString("state"));
                    switch (state)
                    {
                        // Upload acknowledgements. An item with r "1" marks the local row synced
                        // and replaces its uuid with the server's nuuid. For non-record types, the
                        // file must first go through UpldFile, named by the msyncfile column when
                        // set, otherwise by the uuid.
                        case 0:
                            jarr = json.GetJSONArray("data");
                            for (int i = 0; i < jarr.Length(); i += 1)
                            {
                                JSONObject jb = (JSONObject)jarr.Get(i);
                                string suuid = jb.GetString("uuid");
                                string susr = jb.GetString("nuuid");
                                string sr = jb.GetString("r");
                                string sm = jb.GetString("msg");
                                if ("1".Equals(sr))
                                {
                                    db = YinIDDBMain.GetInstance();
                                    if (msynctype != SYNC_TYPE.SYNC_RECORD)
                                    { //单记录 纯数据同步没有文件
                                        string ss = suuid;
                                        if (!BRAVATIXString.IsNullOrEmpty(msyncfile))
                                        {
                                            DataRowCollection rs = db.GetRowsByKey(mtblname, "uuid", suuid, "");
                                            if (rs != null && rs.Count > 0)
                                            {
                                                ss = Cdb.getString(rs[0], msyncfile);
                                            }
                                        }
                                        if (!UpldFile(msyncpath, ss))
                                        {
                                            Clog.V(msyncname + "文件上传失败:uuid=" + suuid + ss);
                                            // Stops at the first failed item; later items keep
                                            // __sync unset, so the next UpldData sends them again.
                                            break;
                                        }
                                    }
                                    if (!db.UpdateData("update " + mtblname + " set __sync='1',uuid='" + SqlStr(susr) + "' where uuid='" + SqlStr(suuid) + "'"))
                                    {
                                        Clog.V("记录" + mtblname + "[" + suuid + "]设置未成功");
                                    }
                                }
                                else
                                {
                                    Clog.V(msyncname + "提交失败:uuid=" + suuid + sm);
                                    break;
                                }
                            }
                            break;
                        case 1:
                        case 4:
                            // A query reply stores the pending count in mnum and resets mncc.
                            // State 1 downloads with the plain cursor; state 4 downloads with
                            // "self".
                            object n = json.Get("num");
                            mnum = Int32.Parse(n.ToString());
                            mncc = 0;
                            if (mnum > 0)
                            {
                                Clog.V(msyncname + "需更新" + mnum + "条,起址[" + Tlast + "]-" + Slast);
                                if (!ThreadSyncData.bSyncServiceHalt)
                                {
                                    if (state == 1)
                                    {
                                        DnldRecords(mtblname, false);
                                    }
                                    else
                                    {
                                        DnldRecords(mtblname, true);
                                    }
                                }
                            }
                            break;
                        case 2:
                        case 3:
                            // A page with no rows ends the download; for state 3 Tfirst becomes
                            // "0", which DnldQuerySelf treats as finished.
                            if (json.GetInt("num") <= 0)
                            {
                                if (state == 3)
                                {
                                    Tfirst = "0";
                                }
                            }
                            else
                            {
                                // "zip" holds a JSON array as a string. Each element carries a
                                // table (n), an id (i), a time (t) and the field values (v).
                                jarr = new JSONArray(json.GetString("zip"));
                                t_3 = BRAVATIXTime.SysGetTickCount();
                                db = YinIDDBMain.GetInstance();
                                // The whole page is one transaction. Per-row errors are caught
                                // inside, so one bad row does not undo the others; only an error
                                // outside the inner try rolls the page back.
                                var tran = db.GetConn().BeginTransaction();
                                bool bChg = false;
                                try
                                {
                                    for (int i = 0; i < jarr.Length(); i += 1)
                                    {
                                        JSONObject jb = (JSONObject)jarr.Get(i);
                                        string stbl = jb.GetString("n");
                                        string suid = jb.GetString("i");
                                        string sd = jb.GetString("t");
                                        string ss = suid;
                                        JSONObject jd = jb.GetJSONObject("v");
                                        // 构建 replace 语句
                                        Csql csql = new Csql();
                                        csql.Settbl(stbl);
                                        // "uuid" is first taken from "i"; every key of v except ID
                                        // in any letter case is added after it. A "uuid" key in v
                                        // replaces the id used for the cursor, and the msyncfile
                                        // column names the file passed to DnldFile.
                                        csql.Addfv("uuid", suid);
                                        foreach (string key in jd.GetKeys())
                                        {
                                            string sv = jd.GetString(key);
                                            if (!key.Equals("ID", StringComparison.OrdinalIgnoreCase))
                                            {
                                                csql.Addfv(key, sv);
                                                if (key.Equals("uuid")) suid = sv;
                                                if (key.Equals(msyncfile)) ss = sv;
                                            }
                                        }
                                        try
                                        {
                                            string xsql = csql.GetReplaceSql();
                                            if (!db.InsertData(xsql))
                                            {
                                                Clog.V("错误" + db.GetMsg());
                                            }
                                            // State 2 moves Tlast/Slast and state 3 moves
                                            // Tfirst/Sfirst to this row's time and id, so after
                                            // the loop the cursor points at the last row of the
                                            // page.
                                            if (state == 2)
                                            {
                                                Tlast = sd;
                                                Slast = suid;
                                            }
                                            else
                                            {
                                                Tfirst = sd;
                                                Sfirst = suid;
                                            }
                                            // mncc counts rows that reached this point, including
                                            // ones whose InsertData returned false.
                                            bChg = true;
                                            mncc += 1;
                                            // The base DnldFile always returns true, and its
                                            // result is not checked here.
                                            if (!BRAVATIXString.IsNullOrEmpty(msyncpath))
                                            {
                                                DnldFile(msyncpath, ss);
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            string ex = e.Message;
                                            Clog.V(msyncname + "失败uuid=" + sd + ex);
                                        }
                                    }
                                    tran.Commit();
                                }
                                catch (Exception e)
                                {
                                    Clog.W("SyncBase:" + e.Message);
                                    tran.Rollback();
                                }
                                t_4 = BRAVATIXTime.SysGetTickCount();

                                if (bChg)
                                {
                                    Clog.V("接收" + L + "字节,耗时：查询" + (t_1 - t_0) + "ms,下载" + (t_2 - t_1) + "ms,分析"
                                   + (t_3 - t_2) + "ms,入库" + (t_4 - t_3) + "ms");
                                    // Committing after each page lets an interrupted download
                                    // resume from the last stored row.
                                    Commit_Last();
                                    // Example: mnum 4500 and nlimit 2000. After page one mncc is
                                    // 2000 and 2500 remain, so it returns true; after page two
                                    // 4000, true; after page three 4500, false.
                                    if (mnum - mncc > 0)
                                    {
                                        Clog.V(msyncname + "已收" + mncc + "条, 仍有" + (mnum - mncc) + "条:" + Tlast + "/" + Slast);
                                        return true; //有修改可继续 
                                    }
                                    else
                                    {
                                        Clog.V(msyncname + "总收" + mncc + "条, 完成");
                                        return false; //无可继续
                                    }
                                }

                            }
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                Clog.V(msyncname + "意外" + e.Message + "\r\n" + result);
            }
            Commit_Last();
            return false;
        }

        /// <summary>
        /// Virtual hooks for file transfer. The base versions always return true, so the state 0
        /// branch never stops at the file step unless a subclass overrides them.
        /// </summary>
        protected virtual bool UpldFile(string msyncpath, string uuid)
        {
            return true;
        }
        protected virtual bool DnldFile(string msyncpath, string syncfile)
        {
            return true;
        }
        public void SyncFinish() { }
    }
}
