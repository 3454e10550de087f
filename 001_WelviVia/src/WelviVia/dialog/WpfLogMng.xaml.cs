/*
 * Shows log files in a window: local files from Clog.GetLogDir() and, for admin users only, a list
 * of server-side logs. Picking a local file sets MLogPath and loads its text into VLogText.
 * Picking a cloud entry downloads that file to a temp path and shows it there instead. MLogPath is
 * the state shared by the view, refresh, upload and cloud-download steps. Export saves whatever
 * text is on screen, and upload sends the current local file on a background thread.
 */
using Stylet;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using PelriRio.Utils;
using System.Threading;
using PelriRio.net;
using PelriRio.json;
using System.Web;
using WelviVia.gl;
using PelriRio.dto;
using System.Windows.Forms;

namespace WelviVia.dialog
{
    /// <summary>
    /// WpfLogMng.xaml 的交互逻辑
    /// </summary>
    public partial class WpfLogMng : Window,INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string MLogDir { get; set; }
        /// <summary>
        /// Full path of the local log that refresh and upload act on; OnLogCloudSelect swaps it for
        /// a cloud file id only for the length of one download, then restores it.
        /// </summary>
        public string MLogPath { get; set; }
        public BindableCollection<string> MListLogs { get; set; } = new BindableCollection<string>();  
        public BindableCollection<BeanLogFile> MListCloud { get; set; } = new BindableCollection<BeanLogFile>();
        public BindableCollection<string> MLogData { get; set; } = new BindableCollection<string>();

        public WpfLogMng()
        {
            this.InitializeComponent();
            this.Owner = System.Windows.Application.Current.MainWindow;
            DataContext = this;
            // Name of today's log as day of month plus ".txt", e.g. on the 7th of any month this
            // is "07.txt"; used to preselect that file in the local list.
            thisDay = DateTime.Now.ToString("dd") + ".txt";
        }

        string thisDay;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadLogsFromLocal();
            // Only the admin role gets the cloud log list; every other role has the cloud panel
            // collapsed and never queries the server.
            if(BRAVATIXApplication.GetInstance().GetUserInfo().GetRole() ==Role.admin)
            {
                LoadLogsFromCloud();
            }
            else
            {
                VCloud.Visibility = Visibility.Collapsed;
            }
        }

        private void LoadLogsFromLocal()
        {
            MListLogs.Clear();
            MLogDir = Clog.GetLogDir();
            MLogPath = "";
            DirectoryInfo dir = new DirectoryInfo(MLogDir);
            // GetFiles lists only files directly in the log folder, in the order the file system
            // returns them, so list indexes follow that order.
            FileInfo[] fs = dir.GetFiles();
            // thisIdx stays 0 when no file matches thisDay, so the first file is selected instead
            // of today's.
            int thisIdx = 0;
            int thisx = 0;
            foreach (FileInfo fi in fs)
            {
                MListLogs.Add(fi.Name);
                if(thisDay.Equals(fi.Name))
                {
                    thisIdx = thisx;
                }
                thisx++;
            }
            if (MListLogs.Count == 0)
            {
                return;
            }
            // This path is only a default; setting the selected index on the next line changes the
            // list selection, and OnLogPathSelect then recomputes MLogPath from the chosen entry
            // and shows it.
            MLogPath = MLogDir+"\\"+MListLogs[0];
            VListLogFile.SelectedIndex = thisIdx;
        }

        private void OnLogPathSelect(object sender, SelectionChangedEventArgs e)
        {
            int idx = VListLogFile.SelectedIndex;
            // SelectedIndex is -1 while the list is cleared or nothing is picked, so no path is
            // built then.
            if (idx < 0)
            {
                return;
            }
            MLogPath = MLogDir + "\\" + VListLogFile.Items[idx].ToString();
            DoShowLog();
        }

        private void DoShowLog()
        {
            // The whole file is read again on each call, so Refresh picks up lines written since
            // the last load.
            string s = BRAVATIXFile.LoadStringFromFile(MLogPath);
            VLogText.Text = s;
        }

        private void OnRefresh(object sender, RoutedEventArgs e)
        {
            DoShowLog();
        }

        /// <summary>
        /// 点击导出按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickExport(object sender, RoutedEventArgs e)
        {
            // Export writes the text currently on screen, which may be a downloaded cloud log
            // rather than the file at MLogPath.
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = LangUse.Get("SaveTextFilter");
            saveFileDialog.RestoreDirectory = true;
            DialogResult dialogResult = saveFileDialog.ShowDialog();

            if (dialogResult == System.Windows.Forms.DialogResult.OK)
            {
                BRAVATIXFile.SaveStringToFile(saveFileDialog.FileName, VLogText.Text);
                BRAVATIXToast.Show(LangUse.Get("SUCCTOEXPORTLOG"), 2);
            }
        }

        private void OnClickUpload(object sender, RoutedEventArgs e)
        {
            DoUploadLog();
        }

        private void DoUploadLog()
        {
            // With no existing local file (e.g. an empty log folder leaves MLogPath as ""),
            // nothing is uploaded and no message is shown.
            if (!File.Exists(MLogPath))
            {
                return;
            }
            // The upload runs on its own thread so the blocking HTTP call does not freeze the
            // window; the lambda reads MLogPath when the thread runs, not when the button was
            // clicked.
            new Thread(()=> 
            {
                string mac = MachineInfo.GetInstance().ToString();
                string userid = BRAVATIXString.GetMD5(mac);
                // E.g. for "07.txt" the id becomes "<md5 of machine info>_07" and the name
                // "07.log", so each machine keeps one server entry per day of month.
                string fileId = userid +"_"+ BRAVATIXFile.GetBaseNameWithoutExt(MLogPath);
                string fileName = BRAVATIXFile.GetBaseNameWithoutExt(MLogPath)+".log";
                string url = BRAVATIXConfig.Urlfileup();
                BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
                args.Put("token", BRAVATIXApplication.GetInstance().GetToken());
                args.Put("userid", userid);
                args.Put("fileId", fileId);
                args.Put("fileName", fileName);
                args.Put("desp", mac);
                // The server's JSON reply decides the message: status "0" counts as success,
                // anything else shows the server's msg text.
                JSONObject json = new JSONObject(HttpSyncUtils.HttpUploadOneFile(url, MLogPath, fileId + "|" +BRAVATIXFile.GetBaseNameWithoutExt(MLogPath)+".log", args));
                if ("0".Equals(json.GetString("status")))
                {
                    BRAVATIXToast.Show(LangUse.Get("SUCCUPLDLOGFILE"),2);
                }
                else
                {
                    BRAVATIXToast.Show(json.GetString("msg"), 2);
                }
            }).Start();
            
        }

        private void LoadLogsFromCloud()
        {
            BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
            string url = BRAVATIXConfig.HttpServerUrl + "/log/list";
            // The session token is sent in the userid field of the list request; cond is left
            // empty.
            args.Put("userid", BRAVATIXApplication.GetInstance().GetToken());
            args.Put("cond", "");
            // The request is asynchronous; OnResponsGetAllLogs receives the reply and appends one
            // BeanLogFile per array element.
            HttpAsyncUtils.RequestByPost(url, args, OnResponsGetAllLogs);
        }
        private void OnResponsGetAllLogs(PelriRio.Utils.Cjson json)
        {
            // Any exception while reading the reply ends the loop silently; entries already added
            // stay in MListCloud.
            try
            {
                JSONArray array = json.GetArray("data");
                for (int idx = 0; idx < array.Length(); idx++)
                {

                    BeanLogFile beanLogFile = new BeanLogFile();
                    Cjson jso = new Cjson(array.GetJSONObject(idx));
                    beanLogFile.FileId = jso.GetStr("fileid");
                    beanLogFile.FileName = jso.GetStr("filename");
                    beanLogFile.userid = jso.GetStr("userid");
                    beanLogFile.desp = jso.GetStr("desp");
                    // updateTime arrives as a numeric timestamp string, is parsed to a long and
                    // converted to display text.
                    beanLogFile.updateTime = BRAVATIXTime.Timestamp2timestr(BRAVATIXString.ParseStringToLong(jso.GetStr("updateTime")));
                    MListCloud.Add(beanLogFile);
                }
            }
            catch (Exception)
            {

            }
        }

        
        private void OnLogCloudSelect(object sender, SelectionChangedEventArgs e)
        {
            int idx = VListCloud.SelectedIndex;
            if (idx < 0)
            {
                return;
            }
            // DoLoadLogFromCloud reads the file id from MLogPath, so the local path is saved here
            // and put back afterwards, keeping refresh and upload pointed at the local file.
            string localPath = MLogPath;
            MLogPath = MListCloud[idx].FileId;
            DoLoadLogFromCloud();
            MLogPath = localPath;
        }

        private void DoLoadLogFromCloud()
        {
            string url = BRAVATIXConfig.HttpServerUrl + "/file/down";
            // The download is synchronous on the UI thread; the token is passed as userId,
            // matching the list request.
            string urlDnld = url + "?fileId=" + MLogPath + "&userId=" + BRAVATIXApplication.GetInstance().GetToken();
            string localFile = Path.GetTempFileName();
            if (HttpSyncUtils.DnldFileFromUrl(localFile, urlDnld))
            {
                System.Windows.MessageBox.Show(LangUse.Get("SUCCDNLDLOGFILE"));
                string s = BRAVATIXFile.LoadStringFromFile(localFile);
                VLogText.Text = s;
            }
            // The temp file is deleted whether or not the download succeeded; on failure the
            // displayed text is left unchanged.
            File.Delete(localFile);
        }

    }

    public class BeanLogFile
    {
        public string CloudLog
        {
            get {
                // Display text for the cloud list, update time and file id joined by "-", e.g.
                // "<time>-<md5>_07".
                return updateTime + "-" + FileId;
            }
        }
        public string FileId { get; set; }
        /// <summary>
        /// 备份文件名
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// 备份文件归属
        /// </summary>
        public string userid { get; set; }
        /// <summary>
        /// 描述
        /// </summary>
        public string desp { get; set; }
        /// <summary>
        /// 更新时间
        /// </summary>
        public string updateTime { get; set; }
    }
    
}
