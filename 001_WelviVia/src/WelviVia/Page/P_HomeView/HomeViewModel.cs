/*
 * Runs the home tab of the main window. On first view load it reads the saved home mode and
 * label-directory root from the ini store, switches the view's model page, and then shows or hides
 * feature buttons by the high-version flag and the user role. Clicking a tile dispatches on the
 * bean's type to open a label, create one from a template, or print it. Most menu and button
 * handlers open a modal dialog or ask the global main view to switch pages. IsGray is set to true
 * around blocking work and reset afterwards. The constructor puts the instance in
 * Global.g_HomeView, but SView is only assigned in OnViewLoaded, so any handler that touches the
 * view needs the view to have loaded first.
 */
using Stylet;

using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.ComponentModel;


using GongSolutions.Wpf.DragDrop.Utilities;

using WelviVia.cloud;
using WelviVia.cwidget;
using WelviVia.db;
using WelviVia.dialog;
using WelviVia.dialog.MngFont;
using WelviVia.dialog.MngUser;

using WelviVia.gl;
using WelviVia.Model;
using WelviVia.Page.Main;
using WelviVia.Page.Print;
using WelviVia.WelviViaUtils;
using PelriRio.core;
using PelriRio.Utils;
using PelriRio.draws;

using Path = System.IO.Path;
using MenuItem = System.Windows.Controls.MenuItem;
using PelriRio.net;
using PelriRio.json;
using WelviVia.Config;
using WelviVia.form;

namespace WelviVia.Page.P_HomeView
{
	public class HomeViewModel:BRAVATIXScreen,IViewAware
	{
		/// <summary>
		/// Guards OnViewLoaded so the ini reads, the page switch and the button setup run only
		/// once, even if the view loads again.
		/// </summary>
		bool Loaded;
		/// <summary>
		/// 页面Tab抬头栏目模型
		/// </summary>
		public TabItemModel TabItemModel
		{
			get { return _TabItemModel; }
			set
			{
				if (Equals(_TabItemModel, value)) return;
				_TabItemModel = value;
				NotifyOfPropertyChange(() => TabItemModel);
			}
		}

		/// <summary>
		/// 缺省的模板库路径
		/// </summary>
		public string Mode
		{
			get
			{
				return mode;
			}
			// The ordinal comparison skips assignments that change nothing. IsLocalPath is derived
			// from Mode, so its change is raised as well.
			set
			{
				if (string.Equals(mode, value, StringComparison.Ordinal))
				{
					return;
				}
				mode = value;
				NotifyOfPropertyChange(() => IsLocalPath);
				NotifyOfPropertyChange(() => Mode);
			}
		}
		/// <summary>
		/// 测试是否模板路径
		/// </summary>
		public bool IsLocalPath
		{
			get
			{
				// Calling Equals on the literal means a null Mode gives false instead of throwing.
				// Only the exact text "TypeLocalPath" counts.
				return "TypeLocalPath".Equals(Mode);
			}
		}

		/// <summary>
		/// 模板库路径
		/// </summary>
		public string MLocalPathRoot
		{
			set
			{
				// Assigning the same text, compared ordinally, raises no notification.
				if (string.Equals(localPathRoot, value, StringComparison.Ordinal))
					return;
				localPathRoot = value;
				NotifyOfPropertyChange(() => MLocalPathRoot);
			}
			get
			{
				return localPathRoot;
			}
		}

		/// <summary>
		/// 显示列表
		/// </summary>
		public BindableCollection<BeanFile> ModelItems
		{
			get { return _ModelItems; }
			set
			{
				if (Equals(_ModelItems, value))
				{
					return;
				}

				_ModelItems = value;
				NotifyOfPropertyChange(() => ModelItems);
			}
		}

		/// <summary>
		/// 灰显
		/// </summary>
		public bool IsGray
		{
			get { return _IsGray; }
			set
			{
				if (_IsGray == value) return;
				_IsGray = value;
				NotifyOfPropertyChange(() => IsGray);
			}
		}


		/// <summary>
		/// The view is cast from View in OnViewLoaded. It stays null until then, or if the view is
		/// not a HomeView, and every handler that uses it would then throw.
		/// </summary>
		HomeView SView
		{
			get { return _SView; }
			set
			{
				if (Equals(_SView, value)) return;
				_SView = value;
				NotifyOfPropertyChange(() => SView);
			}
		}

		public HomeViewModel()
		{
			// AsyncOperationManager captures the SynchronizationContext that is current when the
			// view model is constructed. Assigning the global replaces any instance that was built
			// earlier.
			MainAo = AsyncOperationManager.CreateOperation(null);
			Global.g_HomeView = this;
		}

		protected override void OnActivate()
		{
			// TabItemModel must be assigned before activation, or this dereference throws.
			TabItemModel.IsSelect = true;
		}

		protected override void OnDeactivate()
		{
			TabItemModel.IsSelect = false;
		}

		protected override void OnViewLoaded()
		{
			if (!Loaded)
			{
				SView = View as HomeView;

				// With no saved entry, Mode falls back to "TypeFavorite" and the root falls back
				// to an empty string.
				Mode = PelriRio.Utils.IMJini.GetInstance().GetString("HOME", "MODE", "TypeFavorite");
				MLocalPathRoot = PelriRio.Utils.IMJini.GetInstance().GetString("CFG", "LABELDIRROOT", "");

				// The page is switched before Loaded is set, and ReshowHomeView runs after it,
				// because both need SView.
				SView.DoChangeModelPage(Mode);

				Loaded = true;
				ReshowHomeView();
			}
		}

		private void ReshowHomeView()
		{
			// Buttons are shown when either the high-version flag is set or the role is exactly
			// "vip". The visible branch sets only these eight buttons. The menu item, the system
			// buttons and the type tabs that the else branch collapses are not made visible here.
			if (Global.gl_runHighVersion || "vip".Equals(BRAVATIXApplication.GetInstance().GetUserInfo().GetRole()))
			{
				SView.BtnAppPkgMng.Visibility = Visibility.Visible;
				SView.BtnAppDrawDemo.Visibility = Visibility.Visible;
				SView.BtnAppPrinterMng.Visibility = Visibility.Visible;
				SView.BtnAppSyncMng.Visibility = Visibility.Visible;

				SView.BtnAppPdfGenerate.Visibility = Visibility.Visible;
				SView.BtnAppPdfComposite.Visibility = Visibility.Visible;
				SView.BtnAppPrimitivePrint.Visibility = Visibility.Visible;
				SView.BtnAppExcelAddNumber.Visibility = Visibility.Visible;
			}
			else
			{
				SView.Mitem_ModelMng.Visibility = Visibility.Collapsed;
				SView.MnuApplication.Visibility = Visibility.Collapsed;
				SView.BtnModelPrint.Visibility = Visibility.Collapsed;
				SView.BtnAppPrimitivePrint.Visibility = Visibility.Collapsed;
				SView.BtnAppPkgUse.Visibility = Visibility.Collapsed;
				SView.BtnAppPkgMng.Visibility = Visibility.Collapsed;
                SView.BtnAppPrinterMng.Visibility = Visibility.Collapsed;
				SView.BtnAppPdfGenerate.Visibility = Visibility.Collapsed;
				SView.BtnAppPdfComposite.Visibility = Visibility.Collapsed;
				SView.BtnAppExcelAddNumber.Visibility = Visibility.Collapsed;
				SView.BtnAppDrawDemo.Visibility = Visibility.Collapsed;
				SView.BtnAppSyncMng.Visibility = Visibility.Collapsed;

				SView.BtnSysAccount.Visibility = Visibility.Collapsed;
				SView.BtnSysLogin.Visibility = Visibility.Collapsed;

				SView.TypeMyLabel.Visibility = Visibility.Collapsed;

				SView.TypeModelShare.Visibility = Visibility.Collapsed;
				SView.TypeModelLocal.Visibility = Visibility.Collapsed;             
			}
		}

		public void ItemClick(object sender, RoutedEventArgs e)
		{
			// If the sender is not a label tile, the event is marked handled and nothing else
			// happens.
			KMItemLabel item = sender as KMItemLabel;
			if (item == null)
			{
				e.Handled = true;
				return;
			}

			// This is a hard cast, so the tile's DataContext must be a BeanFile or the cast
			// throws.
			BeanFile bean = (BeanFile)item.DataContext;
			// Private, local and history beans reopen an existing label. Cloud beans create a new
			// label from a template. Local model beans create one from a label. A cloud print bean
			// is printed directly. Any other type is ignored.
			switch (bean.TypId)
			{
				case BeanFileType.PRIVATE_LABEL:
				case BeanFileType.LOCAL_FILE:
				case BeanFileType.EDIT_HISTORY:
					Global.G_mainView.DoOpenLabelModelWithBean(bean);
					break;
				case BeanFileType.CLOUD_MODEL_PNG:
				case BeanFileType.CLOUD_MODEL_XLSD:
					Global.G_mainView.DoNewLabelModelFromTemplete(bean);
					break;
				case BeanFileType.LOCAL_MODEL_PNG:
				case BeanFileType.LOCAL_MODEL_XLSD:
					Global.G_mainView.DoNewLabelModelFromLabel(bean);
					break;
				case BeanFileType.CLOUD_PRINT:
					// The static ForPrint flag and IsGray stay set while the modal print dialog is
					// open. The finally block clears both even if loading the file or showing the
					// dialog throws.
					DrawsBase.ForPrint = true;
					IsGray = true;
					try
					{
						// If loading returns null, no dialog is shown, but the flags are still
						// reset.
						LabelModel labelModel = LabelFile.LoadFromFile(bean.Path, false);
						if (labelModel != null)
						{
							PrintViewModel frm = new PrintViewModel(null, labelModel, labelModel.dataSet, null);
							WelviVia.Config.Boot.Manager.ShowDialog(frm);
							bool need = frm.NeedSaveLabel;
						}
					}
					finally
					{
						DrawsBase.ForPrint = false;
						IsGray = false;
					}
					break;
				default:
					break;
			}
			// Reached after every case, including default, so the click never bubbles further.
			e.Handled = true;
		}


		public void Item_Delete_Click(object sender, RoutedEventArgs e)
		{
			BRAVATIXToast.Show("删除模板", 2);
			e.Handled = true;
		}

		public void Item_Rename_Click(object sender, RoutedEventArgs e)
		{
			// The bean is taken from the menu item in e.OriginalSource, not from sender. A source
			// that is not a menu item, or a DataContext that is not a BeanFile, is silently
			// ignored.
			MenuItem item = e.OriginalSource as MenuItem;
			if (item != null)
			{
				BeanFile bean = item.DataContext as BeanFile;
				if (bean != null)
				{
					BRAVATIXToast.Show("对模板" + bean.FilePath + "更名", 2);
				}
			}
			e.Handled = true;
		}

		public void Item_Move_Click(object sender, RoutedEventArgs e)
		{
			MenuItem item = e.OriginalSource as MenuItem;
			if (item != null)
			{
				BeanFile bean = item.DataContext as BeanFile;
				if (bean != null)
				{
					BRAVATIXToast.Show("迁移模板:" + bean.FilePath, 2);
				}
			}
			e.Handled = true;
		}

		#region MnuFile
		public void MnuFile_New(object sender, RoutedEventArgs e)
		{
			DoNewLabel();
		}

		public void MnuFile_Open(object sender, RoutedEventArgs e)
		{
			DoOpenLabel();
		}

		/// <summary>
		/// Parent must be a MainViewModel, otherwise the cast yields null and the call throws.
		/// </summary>
		public void MnuFile_Exit(object sender, RoutedEventArgs e)
		{
			(Parent as MainViewModel).DoClose();
		}
		public void MnuFile_Recently(object sender, RoutedEventArgs e)
		{
			// Mode is set first so its notifications match the history page. After the switch, the
			// first history category from Get0 is selected in the tree.
			Mode = "TypeHistory";
			SView.DoChangeModelPage(Mode);

			SView.TreeCategory.SetItemSelected(Home_History.GetInstance().Get0(), true);//默认显示最近打开的标签
		}
		public void MnuFile_Favorite(object sender, RoutedEventArgs e)
		{
			Mode = "TypeFavorite";
			SView.DoChangeModelPage(Mode);
		}
		#endregion

		#region Model
		//3.2
		public void mnuModel_ModelMng(object sender, RoutedEventArgs e)
		{
			FrmManageTempletes frm = new FrmManageTempletes();
			frm.ShowDialog();
		}

		//3.3
		public void mnuModel_Refresh(object sender, RoutedEventArgs e)
		{
			RefreshTree();
		}

		public void mnuModel_HisReorder(object sender, RoutedEventArgs e)
		{
			// The tree is refreshed after reordering so it shows the new order.
			DBHistory.ReOrderHist();
			RefreshTree();
		}

		//3.5
		public void mnuModel_HisClear(object sender, RoutedEventArgs e)
		{
			// History is cleared only if the user confirms. Declining leaves both the history and
			// the tree untouched.
			if (DialogAsk.Yes(LangUse.Get("ASK_ClearHistory")))
			{
				DBHistory.ClearHist();
				RefreshTree();
			}
		}
		public void RefreshTree()
		{
			SView.RefreshTree();
		}
		#endregion

		#region 应用
		public void mnuApp_PkgMng(object sender, RoutedEventArgs e)
		{
			BRAVATIXToast.Show("未实现", 2);
		}

		public void mnuApp_FontMng(object sender, RoutedEventArgs e)
		{
			WpfFontMng frm = new WpfFontMng();
            frm.ShowDialog();
        }

		public void mnuApp_FontTest(object sender, RoutedEventArgs e)
		{
			WpfFontTest frm = new WpfFontTest();
			frm.ShowDialog();
		}

		public void mnuApp_LongLabel(object sender, RoutedEventArgs e)
		{
			FrmPrintLongLabel frm = new FrmPrintLongLabel();
			frm.ShowDialog();
		}

		public void mnuApp_EvalExpress(object sender, RoutedEventArgs e)
		{
			PelriRio.core.ScriptEngine.TestJS2();
		}

		public void mnuApp_Test_PrinterMng(object sender, RoutedEventArgs e)
		{
			WelviVia.dialog.PrinterMng.WpfPrinterMng frm = new WelviVia.dialog.PrinterMng.WpfPrinterMng();
			// This uses Show rather than ShowDialog, so the handler returns at once and several
			// printer windows can be open together.
			frm.Show();
		}
		public void mnuApp_Test_PaperMng(object sender, RoutedEventArgs e)
		{
			FrmPreviewPrint frm = new FrmPreviewPrint();
			frm.ShowDialog();
		}

		public void mnuApp_Test_WinAnimation(object sender, RoutedEventArgs e)
		{
			WelviVia.dialog.WinAnimation.WindowAnim frm = new WelviVia.dialog.WinAnimation.WindowAnim();
			frm.ShowDialog();
		}

		public void MnuApp_RevertPrintData(object sender, RoutedEventArgs e)
		{
			WpfRevertPrintData dlg = new WpfRevertPrintData();
			// Owning the dialog by the main window keeps it on top of that window.
			dlg.Owner = System.Windows.Application.Current.MainWindow;
			dlg.ShowDialog();
		}
		#endregion

		#region help

		public void MnuHelp_Help(object sender, RoutedEventArgs e)
		{
			// Process.Start with a URL opens it in the system's default handler.
			Process.Start(BRAVATIXConfig.UrlHelp());
		}

		public void MnuHelp_Log(object sender, RoutedEventArgs e)
		{
			WelviVia.dialog.WpfLogShow.ShowOrHide();
		}

		public void MnuHelp_LogMng(object sender, RoutedEventArgs e)
		{
			WpfLogMng frm = new WpfLogMng();
			frm.ShowDialog();
		}

		public void MnuHelp_Config(object sender, RoutedEventArgs e)
		{
			WpfSystemConfig frm = new WpfSystemConfig();
			frm.ShowDialog();
		}

		public void MnuHelp_Language(object sender, RoutedEventArgs e)
		{
			DlgSetLanguage frm = new DlgSetLanguage();
			frm.ShowDialog();
		}

		public void MnuHelp_About(object sender, RoutedEventArgs e)
		{
			WpfAbout dialog = new WpfAbout();
			// The owner is Parent's view, so Parent must be a MainViewModel whose View is a
			// Window.
			dialog.Owner = (Window)((MainViewModel)Parent).View;
			dialog.ShowDialog();
		}
		#endregion


		/// <summary>
		///  新建模板
		/// </summary>
		public void DoNewLabel()
		{
			// IsGray is held true while DoNewLabelModel runs synchronously on the parent, and
			// reset when it returns.
			IsGray = true;
			(Parent as MainViewModel).DoNewLabelModel();
			IsGray = false;
		}

		/// <summary>
		/// 打开标签
		/// </summary>
		void DoOpenLabel()
		{
			IsGray = true;
			Global.G_mainView.DoOpenLabelModelWithDlg();
			IsGray = false;
		}

		//选择模板目录
		public void SelectMyLabelDir(object sender, RoutedEventArgs e)
		{
			// The folder dialog starts at the current root. Cancelling leaves the root, the ini
			// entry and the page unchanged.
			FolderBrowserDialog fbd = new FolderBrowserDialog();
			fbd.SelectedPath = MLocalPathRoot;
			if (fbd.ShowDialog() != DialogResult.OK)
			{
				return;
			}

			MLocalPathRoot = fbd.SelectedPath;
			// The root is saved under CFG/LABELDIRROOT so that OnViewLoaded restores it next time.
			// The local-path tree is then force-reloaded, and its models are loaded with an empty
			// id and name before the page switch.
			IMJini.GetInstance().PutString("CFG", "LABELDIRROOT", MLocalPathRoot);
			Home_LocalPath.GetInstance().LoadTree(true);
			Home_LocalPath.GetInstance().LoadModels("", "");

			// The page is switched without assigning Mode, so Mode and IsLocalPath keep their
			// previous values.
			SView.DoChangeModelPage("TypeLocalPath");
		}

		public void AppExcelAddNumber(object sender, RoutedEventArgs e)
		{
			WelviVia.WelviViaUtils.AppExcelAddNum frm = new WelviVia.WelviViaUtils.AppExcelAddNum();
			frm.ShowDialog();
		}


		public void AppDrawDemo(object sender, RoutedEventArgs e)
		{
			WelviVia.dialog.MngIcons.WpfMngIcons frm = new WelviVia.dialog.MngIcons.WpfMngIcons();
			frm.ShowDialog();
		}

		/// <summary>
		/// 打印一个临时标签
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void AppModelPrint(object sender, RoutedEventArgs e)
		{
			// This and the following App handlers do no work of their own; they ask the global
			// main view to switch to another page.
			Global.G_mainView.ChangeToModelPrintViewModel();
		}


	
		/// <summary>
		/// 软件包字典管理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void AppPkgUse(object sender, RoutedEventArgs e)
		{
			Global.G_mainView.ChangeToPkgUseViewModel();
		}
	

		/// <summary>
		/// 软件包管理
		/// </summary>
		public void AppPkgMng(object sender, RoutedEventArgs e)
		{
			Global.G_mainView.ChangeToPkgMngViewModel();
		}	

		public void AppPdfComposite(object sender, RoutedEventArgs e)
		{
			Global.G_mainView.ChangeToPdfCompositeViewModel();
		}
		public void AppPdfGenerate(object sender, RoutedEventArgs e)
		{
			Global.G_mainView.ChangeToPdfGenerateViewModel();
		}


		public void AppPrintStatement(object sender, RoutedEventArgs e)
		{
			Global.G_mainView.ChangeToPrimitivePrintViewModel();
		}
		public void AppPrinterMng(object sender, RoutedEventArgs e)
		{
			WelviVia.dialog.PrinterMng.WpfPrinterMng frm = new WelviVia.dialog.PrinterMng.WpfPrinterMng();
			// Opened modeless with Show, like the test printer menu entry.
			frm.Show();
		}

		public void AppSyncMng(object sender, RoutedEventArgs e)
		{
			BRAVATIXToast.ShowWithConfirm("同步管理");
		}

		#region 系统
		public void LoginOut(object sender, RoutedEventArgs e)
		{
			WpfUserStatus frm = new WpfUserStatus();
			frm.ShowDialog();
		}


		public void UserMng(object sender, RoutedEventArgs e)
		{
			BRAVATIXToast.ShowWithConfirm("用户账号管理，用户日志");
		}
		


		public void SystemConfig(object sender, RoutedEventArgs e)
		{
			WpfSystemConfig frm = new WpfSystemConfig();
			frm.ShowDialog();
		}

		//释放内存
		public void OnFreeMemClick(object sender, RoutedEventArgs e)
		{
			Global.GFreeMemory();
		}
		#endregion
		/// <summary>
		/// 切换模式
		/// </summary>
		public void ChangeModelPage(object sender, MouseButtonEventArgs e)
		{
			// Mode is taken from the clicked Border's Name, so each Border must be named after a
			// mode string. For example, a Border named "TypeLocalPath" makes IsLocalPath true. A
			// sender that is not a Border does nothing.
			Border border = sender as Border;
			if (border != null)
			{
				Mode = border.Name;
				SView.DoChangeModelPage(Mode);
			}
		}

		/// <summary>
		/// 显示列表
		/// </summary>
		private BindableCollection<BeanFile> _ModelItems = new BindableCollection<BeanFile>();
		private HomeView _SView;
		private TabItemModel _TabItemModel;
		private string mode;
		private string localPathRoot;
		private readonly AsyncOperation MainAo;

		#region 工作线程

		private bool _IsGray;
		/// <summary>
		/// 工作线程调用界面操作
		/// </summary>
		public void InvokeMainThreadMethod(BindableCollection<BeanFile> newModels = null)
		{
			// A null argument leaves the list as it is. Any other value replaces the whole
			// collection, and a notification is raised only if the reference differs.
			if (newModels != null)
				ModelItems = newModels;
		}
		#endregion

		public override void RefreshLanguage()
		{
			base.RefreshLanguage();
			// In history or common mode, the view's tree is reloaded, every binding is refreshed
			// through Stylet's Refresh, and the method returns. Otherwise the history and cloud
			// sources force-reload their trees. For the cloud source that means network requests,
			// and the first GetInstance call constructs it.
			if ("TypeHistory".Equals(Mode) || "TypeCommon".Equals(Mode))
			{
				SView.RefreshTree();
				Refresh();
				return;
			}
			Home_History.GetInstance().LoadTree(true);
			Home_ModelCloud.GetInstance().LoadTree(true);
		}

		public override void RefreshSetting()
		{
			base.RefreshSetting();
			// Button visibility is reapplied, so changes to the role or the high-version flag take
			// effect without reloading the view.
			ReshowHomeView();
		}
	}
}
