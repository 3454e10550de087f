/*
 * Two dialogs for label templates. WpfDialogEditViewModel is a Stylet conductor that keeps the
 * label, its source, a local path and a save URL, and hands them to a LabelEditViewModel it
 * activates when the dialog loads. WpfShowModelDetail fetches one template's details over HTTP
 * when its window loads, then fills the text fields, images and default print settings. On confirm
 * it may copy the shown background image into the model. Callers read the result through GetModel
 * after ShowDialog returns.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using WelviVia.gl;
using WelviVia.Page.P_LabelEdit;
using PelriRio.core;
using PelriRio.net;
using Stylet;
using WelviVia.dialog.WinAnimation;
using System.Drawing;
using System.Windows.Media.Imaging;
using PelriRio.Utils;
using WelviVia.db;

namespace WelviVia.dialog.ModelMng
{
    /// <summary>
    ///  编辑标签种类对话框
    /// </summary>
    public partial class WpfDialogEditView : Window
    {
        public WpfDialogEditView()
        {
            InitializeComponent();
        }
    }

    /**
     * 编辑标签种类
     */
    public class WpfDialogEditViewModel : Conductor<Screen>.Collection.OneActive
    {
        public WpfDialogEditView SView;
        LabelModel MCurLabel = null;
        LABELFROM MCurFrom;
        string MLocalPath = "";
        string MSaveUrl = "";

        /// <summary>
        /// Defaults to LABELFROM.MEMORY with empty path and URL.
        /// </summary>
        public WpfDialogEditViewModel(LabelModel label)
        {
            this.MCurLabel = label;
            this.MCurFrom = LABELFROM.MEMORY;
            this.MLocalPath = "";
            this.MSaveUrl = "";
        }
        /// <summary>
        /// Runs the one-argument constructor first, then overwrites the three values it defaulted.
        /// </summary>
        public WpfDialogEditViewModel(LabelModel label, LABELFROM rfrom, string localpath, string saveUrl)
            : this(label)
        {
            this.MCurFrom = rfrom;
            this.MLocalPath = localpath;
            this.MSaveUrl = saveUrl;
        }

        public void OnDlgLoad()
        {
            // View is the view Stylet has attached; the as-cast gives null if it is not a
            // WpfDialogEditView.
            SView = (View as WpfDialogEditView);
            LabelEditViewModel p = new LabelEditViewModel();
            p.Init(MCurLabel, MCurFrom, MLocalPath, MSaveUrl);
            // Makes the editor the conductor's single active item, so it is the screen shown
            // inside this dialog.
            ActivateItem(p);
        }
    }

    /// <summary>
    /// WpfShowModelDetail.xaml 的交互逻辑
    /// </summary>
    public partial class WpfShowModelDetail : Window
    {
        private readonly string userid;
        private readonly string m_modelid;
        private readonly BeanModel curModel;
        private int ipapertype;

        /// <summary>	模版详情对话框构造函数	</summary>
        /// <param name="modelid">模版ID</param>
        public WpfShowModelDetail(string modelid)
        {
            InitializeComponent();

            Owner = Application.Current.MainWindow;
            m_modelid = modelid;

            // The user ID is read once here and sent with the detail request.
            this.userid = BRAVATIXApplication.GetInstance().GetUserID();
            this.curModel = new BeanModel();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadTemplateFromCloud();
        }

        /**	从网上加载	*/
        private void LoadTemplateFromCloud()
        {
            // With modelzone fixed at "COMMON", the request goes through the else branch.
            string modelzone = "COMMON";
            if ("SHARE".Equals(modelzone))
            {
                string url = BRAVATIXConfig.HttpServerUrl + "/favourite/info";

                BRAVATIXHttpArgs BRAVATIXHttpArgs = new BRAVATIXHttpArgs();
                BRAVATIXHttpArgs.Put("templetId", m_modelid);
                BRAVATIXHttpArgs.Put("token", BRAVATIXApplication.GetInstance().GetToken());
                BRAVATIXHttpArgs.Put("zone", "SHARE");
                BRAVATIXHttpArgs.Put("userid", userid);

                NetEffect effect;
                string ssrc = HttpSyncUtils.RequestByGet(url, BRAVATIXHttpArgs, out effect);
                if (effect.Error) { return; }
                curModel.FromJson(new PelriRio.Utils.Cjson(ssrc));
            }
            else
            {
                NetEffect effect;
                // Synchronous GET with template ID, user ID and zone in the query string; on a
                // network error the method returns and no field is filled.
                string ssrc = HttpSyncUtils.RequestByGet(BRAVATIXConfig.HttpServerUrl + "/model/infoOnApp2?templetId=" + m_modelid + "&userId=" + userid + "&zone=" + modelzone, System.Text.Encoding.UTF8, out effect);
                if (effect.Error) { return; }
                Cjson json = new Cjson(ssrc);
                curModel.FromJsonDetail(new PelriRio.Utils.Cjson(ssrc));

                // Runs DoShow through the window's dispatcher, which executes it at once when
                // called from Window_Loaded on the UI thread, because DoShow writes to controls.
                Dispatcher.Invoke(() =>
                {
                    DoShow();
                }); 
 

            }
        }

        /**
         * 模式选择
         */
        private void OnConfirm(object sender, RoutedEventArgs e)
        {
            // Only when the model has no background bitmap but the image control shows one, such
            // as the fallback image built in DoShow.
            if (curModel.BmpBkg == null && picBkg.Source != null)
            {
                try
                {
                    PngBitmapEncoder pbe = new PngBitmapEncoder();
                    pbe.Frames.Add(BitmapFrame.Create((BitmapSource)picBkg.Source));
                    using (System.IO.MemoryStream memory = new System.IO.MemoryStream())
                    {
                        pbe.Save(memory);
                        // The decoded bitmap is copied into a new Bitmap so the stored image no
                        // longer needs the memory stream that the using block disposes.
                        using (System.Drawing.Bitmap tmp = new System.Drawing.Bitmap(memory))
                        {
                            this.curModel.BmpBkg = new System.Drawing.Bitmap(tmp);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            // Setting DialogResult closes the modal dialog, and ShowDialog returns this value.
            DialogResult = true;
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        public BeanModel GetModel()
        {
            return this.curModel;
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

            // Paper type is matched against localized texts: empty becomes the spacer text with
            // index 2, the continuous-paper text gives 0, the T_BlackHolePaper text gives 1, and
            // any other text gives 2.
            if (BRAVATIXString.IsNullOrEmpty(curModel.papertype))
            {
                curModel.papertype = gl.LangUse.Get("T_SpacerPaper");
                this.ipapertype = 2;
            }
            else if (curModel.papertype.Equals(gl.LangUse.Get("T_ContinuePaper")))
            {
                this.ipapertype = 0;
            }
            else if (curModel.papertype.Equals(gl.LangUse.Get("T_BlackHolePaper")))
            {
                this.ipapertype = 1;
            }
            else
            {
                this.ipapertype = 2;
            }

            curModel.ipapertype = this.ipapertype;
            //设置默认的其他的参数
            curModel.density = 5;
            curModel.speed = 3;
            curModel.quality = 1;
            //模版内容
            string modelurl = curModel.LabelUrl,
                   modelbkg = curModel.LabelBkg,
                   modelpre = curModel.LabelPreview;
            BitmapImage bmpBkg = null, bmpPre = null;
            // An empty value or the literal string "null" counts as no image; any other value must
            // be an absolute URI, or the Uri constructor throws.
            if (!BRAVATIXString.IsNullOrEmpty(modelbkg) && !"null".Equals(modelbkg))
            {
                bmpBkg = new BitmapImage(new Uri(modelbkg,UriKind.Absolute));
            }
            if (!BRAVATIXString.IsNullOrEmpty(modelpre) && !"null".Equals(modelpre))
            {
                bmpPre = new BitmapImage(new Uri(modelpre,UriKind.Absolute));
            }

            string scont = BRAVATIXFile.LoadStringFromUrl(modelurl);
            Script.Text = scont;

            if(bmpBkg==null || bmpPre == null)
            {//取背景图片内容
                // If either image is missing, both are replaced by one bitmap decoded from the
                // script's fourth line (index 3), so the script needs at least four lines.
                Bitmap bmpSrc = BRAVATIXBitmap.GetImageFromContent(scont.Split('\n')[3], 0, 0);
                bmpBkg = BRAVATIXBitmapImage.BitmapToBitmapImage(bmpSrc);
                bmpPre = bmpBkg;
            }

            picBkg.Source = bmpBkg;
            picPreview.Source = bmpPre;

            // E.g. a label size of "40x30" and a whole size of "44x34" give "40x30(44x34)"; the
            // fields filled here overwrite the placeholders set at the top of DoShow.
            string spec = curModel.getLabelsize() + "(" + curModel.getWholeSize() + ")";
            this.tv_name.Text = curModel.GetLabelName();
            this.tv_spec.Text = spec;
            this.tv_tail.Text = curModel.getTailDirection();
            this.tv_printers.Text = curModel.Printers;
            this.tv_direction.Text = curModel.getPaperDirection();
            this.tv_papertype.Text = curModel.papertype;
            this.tv_application.Text = curModel.category;
            this.tv_material.Text = curModel.material;
            this.tv_notes.Text = curModel.Description;
            this.tv_ean13.Text = curModel.code;
        }
    }

}
