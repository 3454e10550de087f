/*
 * Lets the user pick one integration package from a list fetched from the cloud server. The list
 * lives in a static field, so it is fetched only on the first load in the process or when refresh
 * is pressed, and later dialogs redraw the cached entries. The refresh handler parses the response
 * into BeanPkgProject items, and showList turns them into rows. OK copies id, name and version
 * from the selected row into public fields and closes with OK.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WelviVia.pkg;
using WelviVia.gl;
using PelriRio.json;
using PelriRio.net;
using PelriRio.Utils;

namespace WelviVia.form
{
	// Token: 0x0200014A RID: 330
	public partial class FrmSelectCloudPkg : Form
	{
		// Token: 0x06000A70 RID: 2672 RVA: 0x00066907 File Offset: 0x00064B07
		public FrmSelectCloudPkg()
		{
			this.InitializeComponent();
		}

		// Token: 0x06000A71 RID: 2673 RVA: 0x00066918 File Offset: 0x00064B18
		private void FrmSelectCloudPkg_Load(object sender, EventArgs e)
		{
			// First load in the process: the list is created before the click so that the handler
			// has a list to clear and fill.
			if (FrmSelectCloudPkg.listPkg == null)
			{
				FrmSelectCloudPkg.listPkg = new List<BeanPkgProject>();
				this.btnGetList.PerformClick();
				return;
			}
			this.showList();
		}

		// Token: 0x06000A72 RID: 2674 RVA: 0x00066944 File Offset: 0x00064B44
		private void btnGetList_Click(object sender, EventArgs e)
		{
			string userId = "";
			BRAVATIXHttpArgs imjhttpArgs = new BRAVATIXHttpArgs();
			imjhttpArgs.Put("userId", userId);
			imjhttpArgs.Put("userGroup", "any");
			string s = HttpSyncUtils.RequestByGet(BRAVATIXConfig.HttpServerUrl + "/pkgproject/list", imjhttpArgs);
			try
			{
				// The cached list is emptied before parsing, so a rejected response leaves it
				// empty for every later dialog until the next refresh. A JSONException stops
				// parsing silently, keeping the items added so far without redrawing the view.
				FrmSelectCloudPkg.listPkg.Clear();
				Cjson json = Cjson.ChkNetRespond(s);
				// Rows are rebuilt only when the code is OK, and otherwise the view keeps
				// showing its previous rows.
				if (json != null)
				{
					// data carries the project array, and version is read as an integer.
					JSONArray jsonarray = json.GetArray("data");
					for (int i = 0; i < jsonarray.Length(); i++)
					{
						Cjson jsonobject = new Cjson(jsonarray.GetJSONObject(i));
						BeanPkgProject item = new BeanPkgProject
						{
							PkgID = jsonobject.GetStr("pkgid"),
							Mark = jsonobject.GetStr("mark"),
							PkgName = jsonobject.GetStr("pkgname"),
							Printers = jsonobject.GetStr("printers"),
							UpdateTime = jsonobject.GetStr("updateTime"),
							CurVersion = jsonobject.GetInt("version")
						};
						FrmSelectCloudPkg.listPkg.Add(item);
					}
					this.showList();
				}
			}
			catch (JSONException)
			{
			}
		}

		// Token: 0x06000A73 RID: 2675 RVA: 0x00066A94 File Offset: 0x00064C94
		private void showList()
		{
			if (FrmSelectCloudPkg.listPkg == null)
			{
				return;
			}
			this.listView1.BeginUpdate();
			this.listView1.Items.Clear();
			foreach (BeanPkgProject beanPkgProject in FrmSelectCloudPkg.listPkg)
			{
				// Subitems follow the column order id, name, version, update time, notes.
				// btnOK_Click reads name and version at positions 1 and 2, so both must change
				// together.
				ListViewItem listViewItem = new ListViewItem();
				listViewItem.Text = beanPkgProject.PkgID;
				listViewItem.SubItems.Add(beanPkgProject.PkgName);
				listViewItem.SubItems.Add(beanPkgProject.CurVersion.ToString());
				listViewItem.SubItems.Add(beanPkgProject.UpdateTime);
				listViewItem.SubItems.Add(beanPkgProject.Mark);
				this.listView1.Items.Add(listViewItem);
			}
			this.listView1.EndUpdate();
		}

		// Token: 0x06000A74 RID: 2676 RVA: 0x00066B8C File Offset: 0x00064D8C
		private void btnOK_Click(object sender, EventArgs e)
		{
			// With no row selected the click does nothing and the dialog stays open.
			if (this.listView1.SelectedItems.Count == 0)
			{
				return;
			}
			this.selectPkgId = this.listView1.SelectedItems[0].Text;
			this.selectPkgName = this.listView1.SelectedItems[0].SubItems[1].Text;
			this.selectPkgVersion = this.listView1.SelectedItems[0].SubItems[2].Text;
			base.DialogResult = DialogResult.OK;
		}

		// Token: 0x04000A82 RID: 2690
		private static List<BeanPkgProject> listPkg;

		// Token: 0x04000A83 RID: 2691
		public string selectPkgId;

		// Token: 0x04000A84 RID: 2692
		public string selectPkgName;

		// Token: 0x04000A8F RID: 2703
		public string selectPkgVersion;
	}
}
