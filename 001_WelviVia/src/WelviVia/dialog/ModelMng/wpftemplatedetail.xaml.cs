/*
 * Shows the details of one label template fetched from the cloud service and hands it back to the
 * caller as a BeanModel. When the window loads, it requests the template by file id and user id
 * and fills curModel from the JSON reply. It then writes the model's fields into the text blocks
 * and images. Confirming turns the background image into a System.Drawing bitmap when the model
 * has none and closes with DialogResult true, after which the caller reads the model through
 * GetModel.
 */
using System;
using System.IO;
using System.Windows;
using WelviVia.db;
using WelviVia.gl;
using PelriRio.net;
using PelriRio.Utils;

namespace WelviVia.dialog.ModelMng
{
    /// <summary>
    /// wpftemplatedetail.xaml 的交互逻辑
    /// </summary>
    public partial class WpfTemplateDetail : Window
    {
        /// <summary>
        /// Setting the main window as Owner lets the CenterOwner startup location in the markup
        /// center the dialog on it.
        /// </summary>
        public WpfTemplateDetail(String fid)
        {
            InitializeComponent();
            this.m_fileid = fid;
            this.curModel = new BeanModel();
            this.Owner = System.Windows.Application.Current.MainWindow;
            userid = BRAVATIXApplication.GetInstance().GetUserID();
        }

        private readonly string m_fileid;
        private readonly BeanModel curModel;
        private readonly string userid;
        /// <summary>
        /// Paper type code worked out in DoShow and copied into curModel.ipapertype.
        /// </summary>
        private int ipapertype;

        private void OnConfirm(object sender, RoutedEventArgs e)
        {
            // Runs only when the model has no background bitmap yet but picBkg was given an image.
            if ((null == curModel.BmpBkg) && (null != picBkg.Source))
            {
                try
                {
                    System.Windows.Media.Imaging.BitmapSource bms = (System.Windows.Media.Imaging.BitmapSource)picBkg.Source;
                    System.Windows.Media.Imaging.PngBitmapEncoder frame = new System.Windows.Media.Imaging.PngBitmapEncoder();
                    frame.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bms));
                    // The WPF image is encoded to PNG in memory and decoded again as a GDI+
                    // bitmap. Copying that into a second Bitmap gives a bitmap that no longer
                    // depends on the stream.
                    using (MemoryStream mem = new MemoryStream())
                    {
                        frame.Save(mem);
                        using (System.Drawing.Bitmap decoded = new System.Drawing.Bitmap(mem))
                        {
                            curModel.BmpBkg = new System.Drawing.Bitmap(decoded);
                        }
                    }
                }
                catch (Exception)
                {

                }
            }

            // Also reached when the conversion failed, because the catch swallows the error, so
            // the caller then gets a model whose BmpBkg is still null.
            DialogResult = true;
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// Returns the same instance that is filled during loading, so it holds template data only
        /// after the window has loaded.
        /// </summary>
        public BeanModel GetModel()
        {
            return curModel;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadTemplateFromCloud();
        }

        private void LoadTemplateFromCloud()
        {
            string type = "COMMON";
            if ("SHARE".Equals(type))
            {
                //分享模板
                string strUrl = BRAVATIXConfig.HttpServerUrl + "/favourite/info";
                var args = new BRAVATIXHttpArgs();
                args.Put("templetId", m_fileid);
                args.Put("token", BRAVATIXApplication.GetInstance().GetToken());
                args.Put("zone", "SHARE");
                args.Put("userid", userid);

                var result = HttpSyncUtils.RequestByGet(strUrl, args, out NetEffect nneteffection);
                if (nneteffection.Error)
                {
                    return;
                }

                curModel.FromJson(new Cjson(result));
                return;
            }
            else
            {
                string modelUrl = BRAVATIXConfig.HttpServerUrl + "/model/infoOnApp2" + "?templetId=" + m_fileid + "&userId=" + userid + "&zone=" + type;
                // Window_Loaded calls this directly, so the request runs synchronously on the UI
                // thread.
                var modelJson = HttpSyncUtils.RequestByGet(modelUrl, System.Text.Encoding.UTF8, out NetEffect neteffect);
                // On a failed request the window closes without confirming and DoShow is not run.
                if (neteffect.Error)
                {
                    Close();
                    return;
                }

                var modelcjson = new Cjson(modelJson);
                curModel.FromJsonDetail(modelcjson);
                // This already runs on the UI thread from the Loaded handler, so Invoke runs
                // DoShow at once, before returning.
                Dispatcher.Invoke(new System.Action(() =>
                {
                    DoShow();
                }));
            }
        }

        private void DoShow()
        {
            tv_name.Text = curModel.GetLabelName();
            tv_spec.Text = curModel.getLabelsize();
            tv_direction.Text = curModel.getPaperDirection();
            tv_application.Text = "";
            tv_material.Text = curModel.material;
            tv_ean13.Text = "";
            tv_notes.Text = "";
            tv_tail.Text = "";
            // Maps the localized paper-type text to a code. Empty text is replaced by the
            // spacer-paper text with code 2, continuous paper gives 0, black-hole paper gives 1,
            // and any other text falls back to 2.
            if (BRAVATIXString.IsNullOrEmpty(curModel.papertype))//标签类型
            {
                curModel.papertype = LangUse.Get("T_SpacerPaper");
                this.ipapertype = 2;
            }
            else if (curModel.papertype.Equals(LangUse.Get("T_ContinuePaper")))
            {
                this.ipapertype = 0;
            }
            else if (curModel.papertype.Equals(LangUse.Get("T_BlackHolePaper")))
            {
                this.ipapertype = 1;
            }
            else
            {
                this.ipapertype = 2;
            }

            curModel.ipapertype = this.ipapertype;
            // These fixed print settings overwrite any earlier values in curModel each time the
            // details are shown.
            curModel.density = 5;
            curModel.speed = 3;
            curModel.quality = 1;


            string fileUrl = curModel.LabelUrl;
            string bkgUrl = curModel.LabelBkg;
            string previewUrl = curModel.LabelPreview;
            // Both image URLs are skipped when they are empty or equal the literal text null. Any
            // other value must be an absolute URI, or the Uri constructor throws.
            if ((!BRAVATIXString.IsNullOrEmpty(bkgUrl)) && (!"null".Equals(bkgUrl)))
            {
                picBkg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(bkgUrl, UriKind.Absolute));
            }

            if ((!BRAVATIXString.IsNullOrEmpty(previewUrl)) && (!"null".Equals(previewUrl)))
            {
                picPreview.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(previewUrl, UriKind.Absolute));
            }

            string modelinfo = BRAVATIXFile.LoadStringFromUrl(fileUrl);
            Script.Text = modelinfo;

            // Combines both sizes: if getLabelsize gives A and getWholeSize gives B, the spec line
            // shows A(B).
            string modelsize = curModel.getLabelsize() + "(" + curModel.getWholeSize() + ")";
            // This second pass overwrites the placeholder values set at the top of the method.
            tv_name.Text = curModel.GetLabelName();
            tv_spec.Text = modelsize;
            tv_tail.Text = curModel.getTailDirection();
            tv_printers.Text = curModel.Printers;
            tv_direction.Text = curModel.getPaperDirection();
            tv_papertype.Text = curModel.papertype;
            tv_application.Text = curModel.category;
            tv_material.Text = curModel.material;
            tv_notes.Text = curModel.Description;
            tv_ean13.Text = curModel.code;
        }
    }
}
