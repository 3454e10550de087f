/*
 * Shows one file entry (a BeanFile) as a titled card with a column of image buttons, and carries
 * out the open, download, upload and import actions for it. redraw decides which buttons are
 * visible from the file type and, for private labels, from the bean's sync code; the constructor
 * calls it once, and the download and upload threads call it again after they change the bean.
 * Open resolves a local .xlsd path by type and passes it to onOpenLabel. Download and upload run
 * on new threads and use Invoke to get back to the UI thread for redraw and onItemChanged. Import
 * copies a label into the current user's labels folder under a new id.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using WelviVia.cloud;
using WelviVia.gl;
using PelriRio.core;
using PelriRio.json;
using PelriRio.net;
using PelriRio.Utils;

namespace WelviVia.view
{
    /// <summary>
    /// 标签文件
    /// </summary>
    public partial class ViewItemLabel : UserControl 
    {
        private Form m_parent;
        /// <summary>
        /// Copied once from bean.TypId in the constructor; redraw switches on this copy, while the
        /// click handlers read m_bean.TypId directly.
        /// </summary>
        private BeanFileType m_type;
        /// <summary>
        /// Shared with the worker threads: picDown_Click and picUp_Click write its sync, md5, Path,
        /// loctime and PicImg fields.
        /// </summary>
        public BeanFile m_bean;
        /// <summary>
        /// Called with 1 and a full .xlsd path once a file to open is found; if it is null, opening
        /// does nothing. openModelToEdit calls it from a worker thread, so the handler can run off
        /// the UI thread.
        /// </summary>
        public OnCallbackOpenLabel onOpenLabel;

        public delegate void OnCallbackOpenLabel(int type, String path);

        public delegate void OnTemplateChange();

        /// <summary>
        /// Raised after a successful download or upload, always through Invoke so it runs on the UI
        /// thread.
        /// </summary>
        public OnTemplateChange onItemChanged;



        /// <summary>
        /// The bean must not be null, because TypId is read before anything else. redraw runs here,
        /// before callers can set the callbacks; this works because redraw does not use them.
        /// </summary>
        public ViewItemLabel(Form Parent, BeanFile bean)
        {
            InitializeComponent();

            this.m_parent = Parent;
            this.m_type = bean.TypId;
            this.m_bean = bean;
            redraw();
        }

        /// <summary>
        /// Each case sets only the buttons it names, and the rest keep their earlier state;
        /// picOpen, picDescription and picCopyTo are never changed here. A type not listed in the
        /// switch only gets its title updated.
        /// </summary>
        public void redraw(){

            var img = m_bean.PicImg;
            switch (m_type)
            {
                case BeanFileType.LOCAL_FILE:
                    picUp.Visible = false;
                    picDown.Visible = false;
                    picImport.Visible = true;
                    picExport.Visible = false;
                break;
                // Starts by showing preview, up, down, remove and export, then narrows by sync.
                // For example, sync 32 leaves down and export visible but hides up and remove. A
                // sync value not listed keeps all three of up, down and remove visible.
                case BeanFileType.PRIVATE_LABEL:
                    picPreview.Visible = true;
                    picUp.Visible = true;
                    picDown.Visible = true;
                    picRemove.Visible = true;
                    picExport.Visible = true;
                    picImport.Visible = false;

                    switch (m_bean.sync)
                    {
                        case 2:
                        case 19:
                            picRemove.Visible = true;
                            picUp.Visible = true;
                            picDown.Visible = false;
                            break;
                        case 32:
                        case 49:
                            picRemove.Visible = false;
                            picUp.Visible = false;
                            picDown.Visible = true;
                            break;
                        case 17:
                            picRemove.Visible = true;
                            picUp.Visible = false;
                            picDown.Visible = false;
                            break;
                        case 68:
                            picRemove.Visible = true;
                            picUp.Visible = false;
                            picDown.Visible = false;
                            break;
                        default:
                            break;
                    }

                break;
                case BeanFileType.CLOUD_MODEL_XLSD:
                    picUp.Visible = false;
                    picDown.Visible = true;
                    picImport.Visible = false;
                    picExport.Visible = false;
                break;
                case BeanFileType.LOCAL_MODEL_XLSD:
                    picUp.Visible = false;
                    picDown.Visible = false;
                    picImport.Visible = false;
                    picExport.Visible = false;
                break;
            }
             // The title shows FilePath, the display name, not the on-disk Path.
             labelTitle.Text = m_bean.FilePath;
        }

        /// <summary>
        /// Sends each file type to its own path resolver; an unknown type does nothing.
        /// </summary>
        private void picOpen_Click(object sender, EventArgs e)
        {

            switch (m_bean.TypId)
            {
                case BeanFileType.CLOUD_MODEL_XLSD:
                    newModelWithCloud();
                    break;
                case BeanFileType.LOCAL_MODEL_XLSD:
                    newModelWithLocal();
                    break;
                case BeanFileType.PRIVATE_LABEL:
                    openModelToEdit();
                    break;
                case BeanFileType.LOCAL_FILE:
                    openFileToEdit();
                    break;
                default:
                break;
            }

        }

        /// <summary>
        /// Runs on the UI thread and opens m_bean.Path as it is, without any fallback location.
        /// </summary>
        private void openFileToEdit()
        {
            string Category = m_bean.Category;
            string FilePath = m_bean.FilePath;
            BeanFileType TypId = m_bean.TypId;
   
            string label_xlsd = m_bean.Path;
            if (!File.Exists(label_xlsd))
            {
                MessageBox.Show("文件不存在，或者无法下载" + label_xlsd);
                return;
            }

            if (onOpenLabel != null)
            {
                onOpenLabel(1, label_xlsd);
            }

        }

        /// <summary>
        /// Runs on a new thread. If m_bean.Path is missing it tries
        /// StartupPath\labels\&lt;userId&gt;\&lt;Category&gt;\&lt;FileId&gt;.xlsd, with the
        /// Category folder left out when Category is empty. The directory is created even when the
        /// file then turns out to be absent.
        /// </summary>
        private void openModelToEdit()
        {
            new Thread(() => {

                String label_xlsd = m_bean.Path;
                if (!File.Exists(label_xlsd))
                {
                    string Category = m_bean.Category;
                    string FilePath = m_bean.FilePath;
                    BeanFileType TypId = m_bean.TypId;
                    String label_dir = Application.StartupPath + "\\labels\\" + BRAVATIXApplication.GetInstance().GetUserID();
                    if (!BRAVATIXString.IsNullOrEmpty(Category))
                    {
                        label_dir = label_dir + "\\" + Category;
                    }
                    if (!Directory.Exists(label_dir))
                    {
                        Directory.CreateDirectory(label_dir);
                    }
                    label_xlsd = label_dir + "\\" + m_bean.FileId + ".xlsd";
                    if (!File.Exists(label_xlsd))
                    {
                        BRAVATIXToast.ShowWithConfirm("文件不存在，或者无法下载" + label_xlsd);
                        return;
                    }
                }

                if (onOpenLabel != null)
                {
                    onOpenLabel(1, label_xlsd);
                }

            }).Start();

        }

        /// <summary>
        /// Builds StartupPath\&lt;fileType&gt;\&lt;Category&gt;\&lt;FileId&gt;.xlsd. When reached
        /// from picOpen_Click the type is LOCAL_MODEL_XLSD, so fileType is "labels".
        /// </summary>
        private void newModelWithLocal()
        {
            var Category = m_bean.Category;
            var FilePath = m_bean.FilePath;
            var fileType = m_bean.TypId == BeanFileType.LOCAL_FILE ? "templetes" : "labels";
            var dirFile = Application.StartupPath + "\\" + fileType + "\\" + Category;

            if (!Directory.Exists(dirFile))
            {
                Directory.CreateDirectory(dirFile);
            }

            var fileLocal = dirFile + "\\" + m_bean.FileId + ".xlsd";

            if (!File.Exists(fileLocal))
            {
                MessageBox.Show("文件不存在，或者无法下载" + fileLocal);
                return;
            }

            if (onOpenLabel != null)
            {
                onOpenLabel(1, fileLocal);
            }
        }
        /// <summary>
        /// Uses the same file name rule as picDown_Click does for cloud templates, so a file
        /// downloaded there is found here. For example, FilePath "a/b+c" gives
        /// templetes\&lt;Category&gt;\a_b_c.xlsd; an empty FilePath falls back to FileId.
        /// </summary>
        private void newModelWithCloud()
        {
            var Category = m_bean.Category;
            var FilePath = m_bean.FilePath;
            var fileType = "templetes";
            var dirFile = Application.StartupPath + "\\" + fileType + "\\" + Category;

            if (!Directory.Exists(dirFile))
            {
                Directory.CreateDirectory(dirFile);
            }

            var filename = string.IsNullOrEmpty(FilePath) ? m_bean.FileId : FilePath.Replace('+', '_').Replace('/', '_').Replace('\\', '_');
            var fileLocal = dirFile + "\\" + filename + ".xlsd";

            if (!File.Exists(fileLocal))
            {
                MessageBox.Show("文件不存在，或者无法下载" + fileLocal);
                return;
            }

            if (onOpenLabel != null)
            {
                onOpenLabel(1, fileLocal);
            }

        }

        /// <summary>
        /// Runs on a new thread. It picks the target folder by type, builds the download URL from
        /// FileId and the token, and saves the file as &lt;name&gt;.xlsd. On success, private
        /// labels are registered in the database and their preview is reloaded; then the control
        /// asks the UI thread to refresh.
        /// </summary>
        private void picDown_Click(object sender, EventArgs e)
        {
            new Thread(() =>
            {
                var Category = m_bean.Category;
                var url = m_bean.url;
                var filename = m_bean.FilePath;
                var userId = BRAVATIXApplication.GetInstance().GetUserID();
                string url_file, localDir, localFile, domain_host;
                switch (m_bean.TypId)
                {
                    case BeanFileType.CLOUD_MODEL_XLSD:
                        // Cloud templates and any other type go under templetes\<Category>;
                        // private labels go under labels\<userId>, without the category.
                        localDir = Application.StartupPath + "\\templetes\\" + Category;
                        break;
                    case BeanFileType.PRIVATE_LABEL:
                        localDir = Application.StartupPath + "\\labels\\" + BRAVATIXApplication.GetInstance().GetUserID();
                        break;
                    default:
                        localDir = Application.StartupPath + "\\templetes\\" + Category;
                        break;
                }

                // Replaces '+', '/' and '\' with '_' so that the display name is a single valid
                // file name; for example "x/y" becomes "x_y".
                if (!string.IsNullOrEmpty(filename))
                {
                    filename = filename.Replace('+', '_');
                    filename = filename.Replace('/', '_');
                    filename = filename.Replace('\\', '_');
                }else
                {
                    filename = m_bean.FileId;
                }
                domain_host = BRAVATIXConfig.HttpServerUrl + "/file/down";
                url_file = domain_host + "?fileId=" + m_bean.FileId + "&userId=" + BRAVATIXApplication.GetInstance().GetToken();
                localFile = localDir + "\\" + filename + ".xlsd";
                if (!Directory.Exists(localDir))
                {
                    Directory.CreateDirectory(localDir);
                }
                if (HttpSyncUtils.DnldFileFromUrl(localFile, url_file))
                {
                    MessageBox.Show("模板文件下载成功...");
                    if (m_bean.TypId == BeanFileType.PRIVATE_LABEL)
                    {
                        // If AddFileToDB returns null the bean and its buttons stay unchanged, but
                        // onItemChanged is still raised below.
                        var newFileLocal = LabelFile.AddFileToDB(BRAVATIXApplication.GetInstance().GetUserID(), m_bean.Category, localFile, m_bean.FilePath);
                        if (newFileLocal != null)
                        {
                            // After a download, sync is set to 17. redraw then shows remove and
                            // hides both up and down.
                            m_bean.sync = 17;
                            m_bean.locmd5 = newFileLocal.locmd5;
                            m_bean.Path = newFileLocal.Path;
                            m_bean.loctime = newFileLocal.loctime;
                            LabelItem li = LabelFile.CheckFile(localFile,false);
                            if (li != null) m_bean.PicImg = BRAVATIXBitmapImage.BitmapToBitmapImage(li.imgpreview);

                            // Invoke is required because this code runs on the worker thread, and
                            // WinForms controls may only be changed from the UI thread.
                            Invoke(new MethodInvoker(()=>redraw()));
                            
                        }
                    }
                    if (onItemChanged != null)
                    {
                        Invoke(new MethodInvoker(()=>onItemChanged()));
                    }
                }else
                {
                    MessageBox.Show("模板文件下载失败...");
                }



            }).Start();
        }

        /// <summary>
        /// Runs on a new thread and uploads the file at m_bean.Path. The extra string joins the
        /// token, FileId and URL-encoded FilePath with '|', and the form arguments go alongside it.
        /// The reply is parsed as JSON.
        /// </summary>
        private void picUp_Click(object sender, EventArgs e)
        {
            
            new Thread(() =>
            {
                string url_up = BRAVATIXConfig.Urlfileup();
                var Category = m_bean.Category;
                var filename = m_bean.FilePath;
                var path_file = m_bean.Path;
                String url = BRAVATIXApplication.GetInstance().GetToken() + "|" + m_bean.FileId + "|" + BRAVATIXString.UrlEncode(filename, Encoding.UTF8);
                var arg = new BRAVATIXHttpArgs();
                arg.Put("modelid", m_bean.FileId);
                arg.Put("labelname", m_bean.FilePath);
                arg.Put("userid", BRAVATIXApplication.GetInstance().GetToken());
                arg.Put("spotid", "AAAA");
                try
                {
                string result = HttpSyncUtils.HttpUploadOneFile(url_up, path_file, url, arg);
                JSONObject json = new JSONObject(result);
                // Only status "0" counts as success: the returned md5 is stored and sync is set to
                // 17. Any other reply is shown in full. Exceptions from the upload or from JSON
                // parsing land in the catch below.
                if ("0".Equals(json.GetString("status")))
                {
                    m_bean.cloudmd5 = json.GetString("md5");
                    m_bean.sync = 17;
                    Invoke( new MethodInvoker(()=> {
                        redraw();
                        if (onItemChanged != null)
                        {
                            onItemChanged();
                        }
                    }));
                }else
                {
                    MessageBox.Show("模板文件上传：" + result + "...");
                }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("模板文件上传：" + ex.Message + "...");
                }

            }).Start();

        }

        /// <summary>
        /// Returns without any message when there is no user id, the source file is missing, or
        /// LoadFromFile returns null. Does not redraw or raise onItemChanged.
        /// </summary>
        private void picImport_Click(object sender, EventArgs e)
        {
            var userid = BRAVATIXApplication.GetInstance().GetUserID();
            if (BRAVATIXString.IsNullOrEmpty(userid))
            {
                return;
            }
            string sourceFile = m_bean.Path;
            if (!File.Exists(sourceFile))
            {
                return;
            }
            LabelModel label = LabelFile.LoadFromFile(sourceFile, false);

            if (label == null)
            {
                return;
            }

            // A fresh UID becomes both the ModelId and the new file name under labels\<userId>.
            String newModelId = BRAVATIXString.GenUID();
            String newFile = Application.StartupPath + "\\labels\\" + userid + "\\" + newModelId + ".xlsd";
            label.ModelId = newModelId;
            // When TooShort judges the label name too short, it is replaced by the source file's
            // base name without extension.
            if (BRAVATIXString.TooShort(label.LabelName) && !BRAVATIXString.IsNullOrEmpty(sourceFile))
            {
                label.LabelName = BRAVATIXFile.GetBaseNameWithoutExt(sourceFile);
            }

            // newFile is passed by ref, so SaveLabelToFileAndDB may change the path it writes to.
            LabelFile.SaveLabelToFileAndDB(label, ref newFile, true);

        }

        private void picExport_Click(object sender, EventArgs e)
        {

        }

        private void picCopyTo_Click(object sender, EventArgs e)
        {

        }

        private void picRemove_Click(object sender, EventArgs e)
        {

        }

        private void picDescription_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Draws a 2-pixel aqua rectangle over the control's full size on every repaint.
        /// </summary>
        private void ViewItemLabel_Paint(object sender, PaintEventArgs e)
        {
            Rectangle rectangle = new Rectangle(0, 0, this.Width, this.Height);
            Pen pen = new Pen(Brushes.Aqua, 2f);
            e.Graphics.DrawRectangle(pen, rectangle);
        }
    }
}
