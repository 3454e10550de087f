/*
 * Shows one cloud label template in a dialog and hands it back for creating a label. The
 * constructor stores the template id and an empty BeanModel. On Load, LoadTemplateFromCloud
 * fetches the template, fills curModel from the JSON, and runs doShow to copy its fields into the
 * labels and point both picture boxes at the model's images. The create button copies the loaded
 * background into the model and closes with OK, after which the caller reads the same model
 * through getModel.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using WelviVia.db;
using PelriRio.net;
using PelriRio.Utils;

namespace WelviVia.form
{
	// Token: 0x02000138 RID: 312
	public partial class FrmTemplateDetail : Form
	{
		// Token: 0x060008E5 RID: 2277 RVA: 0x00056383 File Offset: 0x00054583
		public FrmTemplateDetail(string fid)
		{
			this.InitializeComponent();
			this.m_fileid = fid;
			this.curModel = new BeanModel();
		}

		// Token: 0x060008E6 RID: 2278 RVA: 0x0005639E File Offset: 0x0005459E
		private void FrmTemplate_Load(object sender, EventArgs e)
		{
			this.LoadTemplateFromCloud();
		}

		// Token: 0x060008E7 RID: 2279 RVA: 0x000563A8 File Offset: 0x000545A8
		private void LoadTemplateFromCloud()
		{
			// The zone is fixed at COMMON, so the details always come from the infoOnApp2
			// endpoint, with id, user and zone in the query string.
			string text = "COMMON";
			if ("SHARE".Equals(text))
			{
				BRAVATIXHttpArgs imjhttpArgs = new BRAVATIXHttpArgs();
				imjhttpArgs.Put("templetId", this.m_fileid);
				imjhttpArgs.Put("userId", this.userid);
				imjhttpArgs.Put("zone", text);
				string serverUrl = WelviVia.gl.BRAVATIXConfig.HttpServerUrl + "/favourite/info";
				NetEffect netEffect;
				string text2 = HttpSyncUtils.RequestByGet(serverUrl, Encoding.UTF8, out netEffect);
				if (!netEffect.Error)
				{
					this.curModel.FromJson(new Cjson(text2));
					return;
				}
				MessageBox.Show(netEffect.Message, "系统提示", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}
			else
			{
				string serverUrl2 = string.Concat(new string[]
				{
					WelviVia.gl.BRAVATIXConfig.HttpServerUrl,
					"/model/infoOnApp2?templetId=",
					this.m_fileid,
					"&userId=",
					this.userid,
					"&zone=",
					text
				});
				NetEffect netEffect2;
				string text3 = HttpSyncUtils.RequestByGet(serverUrl2, Encoding.UTF8, out netEffect2);
				// On error only the message box is shown and doShow never runs, so the labels keep
				// their designer placeholder text.
				if (!netEffect2.Error)
				{
					this.curModel.FromJsonDetail(new Cjson(text3));
					// doShow runs through Invoke on the label's thread, so the controls are
					// touched only on the thread that created them.
					this.tv_name.Invoke(new MethodInvoker(delegate()
					{
						this.doShow();
					}));
					return;
				}
				MessageBox.Show(netEffect2.Message, "系统提示", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}
		}

		// Token: 0x060008E9 RID: 2281 RVA: 0x00056B1C File Offset: 0x00054D1C
		private void doShow()
		{
			this.tv_name.Text = this.curModel.GetLabelName();
			this.tv_spec.Text = this.curModel.getLabelsize();
			this.tv_direction.Text = this.curModel.getPaperDirection();
			this.tv_application.Text = "";
			this.tv_material.Text = this.curModel.material;
			this.tv_ean13.Text = "";
			this.tv_notes.Text = "";
			this.tv_tail.Text = "";
			// Maps the paper type text to a code: 连续纸 gives 0, 黑标纸 gives 1, anything else gives 2.
			// An empty value is also rewritten to 间隙纸, so the text shown matches code 2.
			if (BRAVATIXString.IsNullOrEmpty(this.curModel.papertype))
			{
				this.curModel.papertype = "间隙纸";
				this.ipapertype = 2;
			}
			else
			{
				string papertype = this.curModel.papertype;
				if (!(papertype == "连续纸"))
				{
					if (!(papertype == "黑标纸"))
					{
						this.ipapertype = 2;
					}
					else
					{
						this.ipapertype = 1;
					}
				}
				else
				{
					this.ipapertype = 0;
				}
			}
			this.curModel.ipapertype = this.ipapertype;
			// Print settings are overwritten with fixed values: density 5, speed 3 and quality 1.
			this.curModel.density = 5;
			this.curModel.speed = 3;
			this.curModel.quality = 1;
			string labelUrl = this.curModel.LabelUrl;
			string labelBkg = this.curModel.LabelBkg;
			string labelPreview = this.curModel.LabelPreview;
			if (labelUrl.EndsWith(".xlsd"))
			{
				Clog.V("xlsd文件", Array.Empty<object>());
			}
			this.picBkg.ImageLocation = labelBkg;
			this.picImage.ImageLocation = labelPreview;
			// The size line shows the label size followed by the whole size in parentheses.
			string text = this.curModel.getLabelsize() + "(" + this.curModel.getWholeSize() + ")";
			this.tv_name.Text = this.curModel.GetLabelName();
			this.tv_spec.Text = text;
			this.tv_tail.Text = this.curModel.getTailDirection();
			this.tv_printer.Text = this.curModel.Printers;
			this.tv_direction.Text = this.curModel.getPaperDirection();
			this.tv_gaptype.Text = this.curModel.papertype;
			this.tv_application.Text = this.curModel.category;
			this.tv_material.Text = this.curModel.material;
			this.tv_notes.Text = this.curModel.Description;
			this.tv_ean13.Text = this.curModel.code;
		}

		// Token: 0x060008EA RID: 2282 RVA: 0x00056D79 File Offset: 0x00054F79
		private void btnReturn_Click(object sender, EventArgs e)
		{
			base.Close();
		}

		// Token: 0x060008EB RID: 2283 RVA: 0x00056D81 File Offset: 0x00054F81
		private void btn_New_Click(object sender, EventArgs e)
		{
			// The background is copied only when the picture box holds an image, and the clone
			// gives the model its own bitmap rather than the one the picture box holds.
			if (this.picBkg.Image != null)
			{
				this.curModel.BmpBkg = (Bitmap)this.picBkg.Image.Clone();
			}
			// Setting DialogResult closes the modal dialog with OK, and the caller then takes the
			// filled model from getModel.
			base.DialogResult = DialogResult.OK;
		}

		// Token: 0x060008EC RID: 2284 RVA: 0x00056DB7 File Offset: 0x00054FB7
		public BeanModel getModel()
		{
			return this.curModel;
		}

		// Token: 0x040009AA RID: 2474
		private string m_fileid;

		// Token: 0x040009AB RID: 2475
		private BeanModel curModel;

		// Token: 0x040009AC RID: 2476
		private string userid;

		// Token: 0x040009AE RID: 2478
		private int ipapertype;
	}
}
