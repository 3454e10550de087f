/*
 * Acts as the screen model for a label-printing page built on a package folder. On first load it
 * reads the folder path from settings, reads pkgdb.ini, and opens the package database. It then
 * fills the entity list, the data files and tables (also merged into MAllDataTables), and the
 * transformer list. Choosing an entity parses its label template into MCurLabel, restores the
 * saved input values and data binding, and resolves CurBindData directly, through a transformer,
 * or by a positional match. The label is then previewed on the view canvas. Printing builds a
 * BRAVATIXPrintTask from either the input table or the bound data, and writes one history row per
 * printed label.
 */
using GongSolutions.Wpf.DragDrop.Utilities;
using NPOI.OpenXmlFormats.Dml;
using NPOI.OpenXmlFormats.Dml.Diagram;
using Stylet;
using Svg;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WelviVia.cloud;
using static WelviVia.Config.Boot;
using WelviVia.data;
using WelviVia.db;
using WelviVia.Model;
using WelviVia.dialog;
using WelviVia.dialog.MngData;
using WelviVia.dialog.MngPrint;
using WelviVia.dialog.ModelMng;
using WelviVia.dialog.PkgMng;
using WelviVia.Page.Main;
using WelviVia.Page.P_PkgUseView;
using PelriRio.Bean;
using PelriRio.core;
using PelriRio.net;
using PelriRio.Print;
using PelriRio.Utils;

namespace WelviVia.Page.P_PkgUse
{
    /// <summary>
    /// Screen model for the package-use page; most handlers read controls directly from SView, so
    /// they expect OnViewLoaded to have run first.
    /// </summary>
    public class PkgUseViewModel : BRAVATIXScreen
    {
        /// <summary>
        /// Typed view captured in OnViewLoaded; stays null until the view is loaded, which is why
        /// the selection handlers return early on null.
        /// </summary>
        private PkgUseView SView;
        /// <summary>
        /// Settings section under which the last selected entity ID is stored and read back with
        /// the key CURENTITYID.
        /// </summary>
        private const string section = "PKGUSE";
        #region properties
        private string pkgDir;
        /// <summary>
        /// Like every property setter in this class, it returns early when the value is unchanged,
        /// so bound controls get no redundant change notifications.
        /// </summary>
        public string PkgDir { get => pkgDir; set { if (string.Equals(pkgDir, value, StringComparison.Ordinal)) return; pkgDir = value; OnPropertyChanged(nameof(PkgDir)); } }

        /// <summary>
        /// Package database handle for the current PkgDir; it is opened in CheckAndLoadPkg and used
        /// by every load, save and delete call below.
        /// </summary>
        private WelviVia.db.YinIDDBPkg m_pkgdb;
        private WelviVia.pkg.bean.BeanPkgProjectUse pkgInfo;
        public WelviVia.pkg.bean.BeanPkgProjectUse PkgInfo { get => pkgInfo; set { if (Equals(pkgInfo, value)) return; pkgInfo = value; OnPropertyChanged(nameof(PkgInfo)); } }
        private string mPkgID;
        public string MPkgID { get => mPkgID; set { if (string.Equals(mPkgID, value, StringComparison.Ordinal)) return; mPkgID = value; OnPropertyChanged(nameof(MPkgID)); } }
        private string mPkgName;
        public string MPkgName { get => mPkgName; set { if (string.Equals(mPkgName, value, StringComparison.Ordinal)) return; mPkgName = value; OnPropertyChanged(nameof(MPkgName)); } }
        private string mPkgTitle;
        public string MPkgTitle { get => mPkgTitle; set { if (string.Equals(mPkgTitle, value, StringComparison.Ordinal)) return; mPkgTitle = value; OnPropertyChanged(nameof(MPkgTitle)); } }
        private string mPkgVersion;
        public string MPkgVersion { get => mPkgVersion; set { if (string.Equals(mPkgVersion, value, StringComparison.Ordinal)) return; mPkgVersion = value; OnPropertyChanged(nameof(MPkgVersion)); } }
        private BindableCollection<BeanPkgEntity> pkgEntityTables;
        public BindableCollection<BeanPkgEntity> PkgEntityTables { get => pkgEntityTables; set { if (Equals(pkgEntityTables, value)) return; pkgEntityTables = value; OnPropertyChanged(nameof(PkgEntityTables)); } }
        private int mEntityNum;
        public int MEntityNum { get => mEntityNum; set { if (mEntityNum == value) return; mEntityNum = value; OnPropertyChanged(nameof(MEntityNum)); } }

        private BindableCollection<BeanPkgBindFile> pkgDataFiles;
        public BindableCollection<BeanPkgBindFile> PkgDataFiles { get => pkgDataFiles; set { if (Equals(pkgDataFiles, value)) return; pkgDataFiles = value; OnPropertyChanged(nameof(PkgDataFiles)); } }

        private int mDataFileNum;
        public int MDataFileNum { get => mDataFileNum; set { if (mDataFileNum == value) return; mDataFileNum = value; OnPropertyChanged(nameof(MDataFileNum)); } }

        private BindableCollection<BeanPkgBindTable> pkgDataTables;
        public BindableCollection<BeanPkgBindTable> PkgDataTables { get => pkgDataTables; set { if (Equals(pkgDataTables, value)) return; pkgDataTables = value; OnPropertyChanged(nameof(PkgDataTables)); } }
        private int mTableNum;
        public int MTableNum { get => mTableNum; set { if (mTableNum == value) return; mTableNum = value; OnPropertyChanged(nameof(MTableNum)); } }

        private BindableCollection<BeanPkgDataTran> pkgDataTrans = new BindableCollection<BeanPkgDataTran>();
        public BindableCollection<BeanPkgDataTran> PkgDataTrans { get => pkgDataTrans; set { if (Equals(pkgDataTrans, value)) return; pkgDataTrans = value; OnPropertyChanged(nameof(PkgDataTrans)); } }
        private int mTransNum;
        public int MTransNum { get => mTransNum; set { if (mTransNum == value) return; mTransNum = value; OnPropertyChanged(nameof(MTransNum)); } }

        private string mViewStatus;
        public string MViewStatus { get { return mViewStatus; } set { if (string.Equals(mViewStatus, value, StringComparison.Ordinal)) return; mViewStatus = value; OnPropertyChanged(nameof(MViewStatus)); } } // 视图显示控制


        private WelviVia.Model.TabItemModel tabItemModel;
        public WelviVia.Model.TabItemModel TabItemModel
        {
            get => tabItemModel;
            set
            {
                if (Equals(tabItemModel, value))
                    return;
                tabItemModel = value;
                OnPropertyChanged(nameof(TabItemModel));
            }
        }
        #endregion properties

        /// <summary>
        /// Creates the tab descriptor; OnActivate and OnDeactivate dereference TabItemModel, so
        /// this must run before the screen is activated.
        /// </summary>
        public void Init()
        {
            TabItemModel = new TabItemModel()
            {
                Text = "快捷打印",

            };
        }

        /// <summary>
        /// Marks the tab as selected while the screen is active.
        /// </summary>
        protected override void OnActivate()
        {
            TabItemModel.IsSelect = true;
        }

        /// <summary>
        /// Clears the tab selection flag when the screen is deactivated.
        /// </summary>
        protected override void OnDeactivate()
        {
            TabItemModel.IsSelect = false;
        }

        /// <summary>
        /// Set once the first view load has finished its setup; the scale and settings handlers
        /// check it so they do nothing before SView and the print task exist.
        /// </summary>
        private bool Loaded = false;
        /// <summary>
        /// Print task shared by the printer-list and settings code; OnPrint replaces it with a task
        /// that carries the current label and data.
        /// </summary>
        private BRAVATIXPrintTask m_KPTask;
        /// <summary>
        /// 启动装载，对于数据某些未对应的数据，放转换匹配过程中
        /// </summary>
        protected override void OnViewLoaded()
        {
            // The one-time setup runs only on the first load; later loads only refresh the machine
            // position.
            if (!Loaded)
            {
                SView = base.View as PkgUseView;
                // The task is created before ReloadPrinterList because that method reads and may
                // set m_KPTask.PrinterName; with the task still null the call would fail.
                m_KPTask = new BRAVATIXPrintTask(null, null, null)
                {
                    NumPageCopy = 1,
                    printByPage = true,
                };

                ReloadPrinterList();
                Loaded = true;

                // 从数据库中读取信息
                if (PkgInfo == null)
                {
                    PkgInfo = new pkg.bean.BeanPkgProjectUse();
                }
                CheckAndLoadPkg();
                // Restores the entity that was last stored in settings. If no entity ID matches,
                // the first entity in the list is used.
                if (PkgEntityTables != null && PkgEntityTables.Count > 0)
                {
                    BeanPkgEntity entity = PkgEntityTables[0];
                    string CurEntity = IMJini.GetInstance().GetString(section, "CURENTITYID", "");
                    foreach (BeanPkgEntity one in PkgEntityTables)
                    {
                        if (one.EntityID.Equals(CurEntity))
                        {
                            entity = one;
                            break;
                        }
                    }
                    DoChangeCurEntity(entity);
                }
            }
            // 重载信息
            MachineInfo.GetInstance().GetMachinePos();
        }

        /// <summary>
        /// Closes the package database for the current folder before asking the conductor to close
        /// this screen.
        /// </summary>
        public void Close(object sender, MouseButtonEventArgs e)
        {
            YinIDDBPkg.GetInstance(PkgDir)?.Close();
            base.RequestClose(null);
        }

        /// <summary>
        /// Opens the detail dialog modally for the current folder and package info.
        /// </summary>
        public void OnShowDetail(object sender, RoutedEventArgs e)
        {
            PkgDetailInfo wpfPkgDetail = new PkgDetailInfo(PkgDir, PkgInfo);
            wpfPkgDetail.ShowDialog();
        }

        public void OnChangeAndSetPkg(object sender, RoutedEventArgs e)
        {
            DoChangePkg();
        }

        /// <summary>
        /// Closes the package database while the change dialog is open. On OK it reloads everything
        /// and selects the first entity. On cancel it reopens the same database. CheckAndLoadPkg
        /// calls back here when no valid package is found, so the two methods keep prompting until
        /// a package with an ID loads or the dialog is cancelled.
        /// </summary>
        private void DoChangePkg()
        {
            PkgChangeAndSet wpfPkgChange = new PkgChangeAndSet();
            wpfPkgChange.Owner = (Window)((MainViewModel)Parent).View;
            YinIDDBPkg.GetInstance(PkgDir)?.Close();
            // The nullable dialog result is cast directly, so a null result would throw here.
            if ((bool)wpfPkgChange.ShowDialog())
            {
                CheckAndLoadPkg();
                // Assumes CheckAndLoadPkg produced PkgEntityTables; when the package has no
                // entities, nothing gets selected.
                if (PkgEntityTables.Count > 0)
                {
                    DoChangeCurEntity(PkgEntityTables[0]);
                }
            }
            else
            {
                // 继续打开
                YinIDDBPkg.GetInstance(PkgDir)?.Open();
            }
        }

        /// <summary>
        /// Drops the previous database handle, resolves the folder from settings (default is
        /// pkgdefault under the application home), and reads pkgdb.ini. It then opens the database
        /// and loads entities, data sources and transformers in that order.
        /// </summary>
        private void CheckAndLoadPkg()
        {
            m_pkgdb?.Close();

            // 方案目录
            this.PkgDir = IMJini.GetInstance().GetString("PKG", "PKGDIR",
                BRAVATIXApplication.GetInstance().GetHome() + @"\pkgdefault");
            if (PkgDir == null)
            {
                DoChangePkg();
                return;
            }

            // 读取PkgInfo
            if (PkgInfo == null)
            {
                PkgInfo = new pkg.bean.BeanPkgProjectUse();
            }
            PkgInfo.ReadFromFile(PkgDir + @"\pkgdb.ini");
            // An empty package ID means the ini was missing or incomplete, so the user is sent to
            // pick another package instead of opening the database.
            if (BRAVATIXString.IsNullOrEmpty(PkgInfo.PkgID))
            {
                DoChangePkg();
                return;
            }
            MPkgID = PkgInfo.PkgID;
            MPkgName = PkgInfo.PkgName;
            MPkgVersion = PkgInfo.PkgVersion;
            m_pkgdb = YinIDDBPkg.GetInstance(PkgDir);
            m_pkgdb.Open();

            LoadPkgEntitys();
            LoadDataTables();
            LoadDataTranses();

        }

        /// <summary>
        /// Builds a fresh entity collection from tblentity left-joined with tblbind. Each entity's
        /// preview image is decoded from base64 column 6. An entity with no bind row becomes
        /// BindType.None and gets the unbound label text.
        /// </summary>
        private void LoadPkgEntitys()
        {
            if (m_pkgdb == null)
                return;
            BindableCollection<BeanPkgEntity> bindableCollection = new BindableCollection<BeanPkgEntity>();
            try
            {
                // Column positions are fixed: indexes 0 to 7 come from tblentity in table order,
                // and index 8 is the joined bindtype, so the tblentity column count must stay at
                // eight for this mapping to hold.
                string sql = "select a.*,b.bindtype from tblentity a left join tblbind b on a.entityid=b.entityid";
                DataRowCollection d = m_pkgdb.QueryDataRows(sql);
                foreach (DataRow data in d)
                {
                    BeanPkgEntity entity = new BeanPkgEntity
                    {
                        EntityID = data[0].ToString(),
                        EntityName = data[1].ToString(),
                        ModelId = data[2].ToString(),
                        ModelName = data[3].ToString(),
                        EntitySpec = data[4].ToString(),
                        ModelContent = data[5].ToString(),
                        PreviewContent = data[6].ToString(),
                        Description = data[7].ToString(),
                        Category = "打印实体类",
                        TypId = BeanFileType.MEMORY_XML,
                        Name = data[1].ToString(),
                        FilePath = data[1].ToString(),
                        PicImg = BRAVATIXBitmapImage.Base64StringToBitmapImage(data[6].ToString()),
                        HasPic = true,
                    };
                    // With no matching bind row the joined value is DBNull, which the nullable
                    // cast turns into null, and the entity then falls back to BindType.None.
                    int? bindtype = data[8] as int?;
                    if (bindtype != null)
                        entity.BindType = (BindType)bindtype;
                    else
                        entity.BindType = BindType.None;
                    // 绑定状态
                    if (entity.BindType == BindType.None)
                        entity.BindTypeStr = "未关联";
                    else
                        entity.BindTypeStr = "已关联";
                    bindableCollection.Add(entity);
                }
            }
            catch { }
            // Any exception in the query or the loop is swallowed, so the list keeps the entities
            // added before the failure and may be empty.
            PkgEntityTables = bindableCollection;
            MEntityNum = PkgEntityTables.Count;
        }
        /// <summary>
        /// Reloads only the entity list; the selected entity and its binding are left as they are.
        /// </summary>
        public void BtnEntityListRefresh(object sender, RoutedEventArgs e)
        {
            LoadPkgEntitys();
        }


        /// <summary>
        /// Rebuilds PkgDataFiles, PkgDataTables and the combined MAllDataTables in which files come
        /// first, then tables. Each file's TableName is set to its source path and its title to the
        /// file base name. Each table's UUID is set to its name, so saved binding IDs can be
        /// matched against either kind by UUID.
        /// </summary>
        private void LoadDataTables()
        {
            if (m_pkgdb == null)
                return;
            PkgDataFiles = new BindableCollection<BeanPkgBindFile>();
            MAllDataTables = new BindableCollection<BeanPkgBindBase>();
            PkgDataFiles.AddRange(m_pkgdb.LoadDataFiles());
            foreach (var item in PkgDataFiles)
            {
                item.TableName = item.SrcPath;
                item.TableTitle = BRAVATIXFile.GetBaseName(item.SrcPath);
                item.BindType = BindType.DataFile;
                MAllDataTables.Add(item);
            }
            MDataFileNum = PkgDataFiles.Count;
            PkgDataTables = new BindableCollection<BeanPkgBindTable>();
            DataRowCollection c = m_pkgdb.QueryDataRows("select * from tbltable");
            foreach (DataRow dataRow in c)
            {
                BeanPkgBindTable table = new BeanPkgBindTable
                {
                    TableName = dataRow[0].ToString(),
                    TableTitle = dataRow[1].ToString(),
                    Description = dataRow[2].ToString(),
                    RecordPos = int.Parse(dataRow[3].ToString()),
                    BindType = BindType.DataTable,
                };
                table.UUID = table.TableName;
                // Counts rows now, but the table contents themselves are loaded later and only on
                // demand in UseBindTable.
                table.RecordNum = m_pkgdb.QueryRecordNum(table.TableName);
                PkgDataTables.Add(table);
                MAllDataTables.Add(table);
            }
            MTableNum = PkgDataTables.Count;
        }

        /// <summary>
        /// Refills the existing PkgDataTrans collection in place instead of replacing it, so
        /// bindings to the collection instance remain valid.
        /// </summary>
        private void LoadDataTranses()
        {
            if (m_pkgdb == null)
                return;
            PkgDataTrans.Clear();
            PkgDataTrans.AddRange(BeanPkgDataTran.LoadDataTrans(m_pkgdb));
            MTransNum = PkgDataTrans.Count;
        }
        #region events handler

        /// <summary>
        /// Last tab index handled, starting at -1 so the first real selection always runs.
        /// </summary>
        private int LastObjIndex = -1;
        /// <summary>
        /// Keeps TabEdit on the same tab as VObj. When returning to tab 0 it reloads the data
        /// sources if the file or table manager reported changes. Tabs 1 to 3 clear their manager's
        /// update flag and refresh the selected list item.
        /// </summary>
        public void TabControl_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (this.SView == null)
            {
                return;
            }
            if (LastObjIndex == this.SView.VObj.SelectedIndex)
                return;
            LastObjIndex = this.SView.VObj.SelectedIndex;
            switch (LastObjIndex)
            {
                case 0:
                    this.SView.TabEdit.SelectedIndex = 0;
                    // Only the table manager's flag is cleared here; the file manager's flag is
                    // cleared when tab 1 is shown.
                    if (this.SView.VPkgDataTableMng.DataHasUpdated || this.SView.VPkgDataFileMng.DataHasUpdated)
                    {
                        this.SView.VPkgDataTableMng.DataHasUpdated = false;
                        LoadDataTables();
                    }
                    return;
                case 1:
                    this.SView.TabEdit.SelectedIndex = 1;
                    this.SView.VPkgDataFileMng.DataHasUpdated = false;
                    OnChangeListFileSelection(null, null);
                    return;
                case 2:
                    this.SView.TabEdit.SelectedIndex = 2;
                    this.SView.VPkgDataTableMng.DataHasUpdated = false;// 跳转到了页面，进行了刷新
                    OnChangeListTableSelection(null, null);
                    return;
                case 3:
                    this.SView.TabEdit.SelectedIndex = 3;
                    this.SView.VPkgDataTransMng.DataHasUpdated = false;
                    OnChangeListTableSelection(null, null);
                    return;
            }

        }
        #endregion events handler

        #region Events Handler
        /// <summary>
        /// Entity currently shown; DoChangeCurEntity saves its binding before switching to another
        /// entity.
        /// </summary>
        private BeanPkgEntity mCurEntity;
        public BeanPkgEntity MCurEntity { get => mCurEntity; set { if (Equals(mCurEntity, value)) return; mCurEntity = value; OnPropertyChanged(nameof(MCurEntity)); } }
        private string mCurEntityID;
        public string MCurEntityID { get => mCurEntityID; set { if (string.Equals(mCurEntityID, value, StringComparison.Ordinal)) return; mCurEntityID = value; OnPropertyChanged(nameof(MCurEntityID)); } }
        /// <summary>
        /// Parsed label template of the current entity; built by ShowCurEntity and used by every
        /// preview and print path, so those paths expect an entity to have been selected.
        /// </summary>
        private LabelModel MCurLabel;
        #region 打印参数

        private int mPrintDirection;
        public int MPrintDirection { get => mPrintDirection; set { if (mPrintDirection == value) return; mPrintDirection = value; OnPropertyChanged(nameof(MPrintDirection)); } }
        private int mPrintGapType;
        public int MPrintGapType { get => mPrintGapType; set { if (mPrintGapType == value) return; mPrintGapType = value; OnPropertyChanged(nameof(MPrintGapType)); } }

        private int mPrintDpi;
        public int MPrintDpi { get => mPrintDpi; set { if (mPrintDpi == value) return; mPrintDpi = value; OnPropertyChanged(nameof(MPrintDpi)); } }

        private float mLabelWidth;
        public float MLabelWidth { get => mLabelWidth; set { if (mLabelWidth == value) return; mLabelWidth = value; OnPropertyChanged(nameof(MLabelWidth)); } }
        private float mLabelHeight;
        public float MLabelHeight { get => mLabelHeight; set { if (mLabelHeight == value) return; mLabelHeight = value; OnPropertyChanged(nameof(MLabelHeight)); } }
        private int mLabelShape;
        public int MLabelShape { get => mLabelShape; set { if (mLabelShape == value) return; mLabelShape = value; OnPropertyChanged(nameof(MLabelShape)); } }
        private string mInputStatus;
        #endregion 打印参数
        public string MInputStatus { get { return mInputStatus; } set { if (string.Equals(mInputStatus, value, StringComparison.Ordinal)) return; mInputStatus = value; OnPropertyChanged(nameof(MInputStatus)); } } // 视图显示控制

        /// <summary>
        /// One-row table of manual input values whose columns follow the label's data field names;
        /// it is recreated for each entity in DoInitEntityData.
        /// </summary>
        private System.Data.DataTable MCurInputTable;
        /// <summary>
        /// Input rows shown to the user; item i corresponds to column i of MCurInputTable, and the
        /// load and show code copy values by that index.
        /// </summary>
        private BindableCollection<KMVarEntity> mVarInputList = new BindableCollection<KMVarEntity>();
        public BindableCollection<KMVarEntity> MVarInputList { get => mVarInputList; set { if (Equals(mVarInputList, value)) return; mVarInputList = value; OnPropertyChanged(nameof(MVarInputList)); } }

        /// <summary>
        /// Wraps MCurInputTable as a one-record source for print range defaults; it is created
        /// lazily in DoShowInputResult.
        /// </summary>
        private BeanPkgBindBase MCurInputBind;
        private BeanPkgBindBase mCurBindSrc;
        public BeanPkgBindBase MCurBindSrc { get => mCurBindSrc; set { if (Equals(mCurBindSrc, value)) return; mCurBindSrc = value; OnPropertyChanged(nameof(MCurBindSrc)); } }
        private string mCurDataBindName;
        public string MCurDataBindName { get { return mCurDataBindName; } set { if (string.Equals(mCurDataBindName, value, StringComparison.Ordinal)) return; mCurDataBindName = value; OnPropertyChanged(nameof(MCurDataBindName)); } } // 视图显示控制
        // 当前数据源的变化情况
        private BeanPkgDataTran mCurDataTrans;
        public BeanPkgDataTran MCurDataTrans { get => mCurDataTrans; set { if (Equals(mCurDataTrans, value)) return; mCurDataTrans = value; OnPropertyChanged(nameof(MCurDataTrans)); } }
        private string mCurDataTransName;
        public string MCurDataTransName { get { return mCurDataTransName; } set { if (string.Equals(mCurDataTransName, value, StringComparison.Ordinal)) return; mCurDataTransName = value; OnPropertyChanged(nameof(MCurDataTransName)); } } // 视图显示控制

        private int mCurRecordPos;
        public int MCurRecordPos { get => mCurRecordPos; set { if (mCurRecordPos == value) return; mCurRecordPos = value; OnPropertyChanged(nameof(MCurRecordPos)); } }
        private int mCurRecordNum;
        public int MCurRecordNum { get => mCurRecordNum; set { if (mCurRecordNum == value) return; mCurRecordNum = value; OnPropertyChanged(nameof(MCurRecordNum)); } }

        private BindableCollection<KMVarEntity> mVarBindList = new BindableCollection<KMVarEntity>();
        public BindableCollection<KMVarEntity> MVarBindList { get => mVarBindList; set { if (Equals(mVarBindList, value)) return; mVarBindList = value; OnPropertyChanged(nameof(MVarBindList)); } }
        private BindableCollection<BeanPkgBindBase> mAllDataTables;
        public BindableCollection<BeanPkgBindBase> MAllDataTables { get => mAllDataTables; set { if (Equals(mAllDataTables, value)) return; mAllDataTables = value; OnPropertyChanged(nameof(MAllDataTables)); } }

        /// <summary>
        /// Data actually previewed and printed in table mode: either the bound source itself or the
        /// output of a transformer applied to it.
        /// </summary>
        private BeanPkgBindBase CurBindData;
        #region 显示和打印控制

        /// <summary>
        /// Current data mode; it starts at -1. Value 1 shows bound table data, and any other value,
        /// including -1 and 0, shows manual input.
        /// </summary>
        private int mCurDataChoice = -1;
        private int MCurDataChoice
        {
            get => mCurDataChoice;
            set
            {
                if (mCurDataChoice == value)
                    return;
                mCurDataChoice = value;
                OnPropertyChanged(nameof(MCurDataChoice));
            }
        }

        /// <summary>
        /// Ignores repeated events for the same tab, stores the new mode, and redraws the preview
        /// for it.
        /// </summary>
        public void VTabDataChoice_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (SView == null)
            {
                return;
            }
            if (SView.VTabDataChoice.SelectedIndex == MCurDataChoice)
                return;
            MCurDataChoice = SView.VTabDataChoice.SelectedIndex;
            DoShowCurDataChoice();
        }
        #endregion 显示和打印控制

        /// <summary>
        /// Rebuilds the input rows and input table from the label's data field names, or from uuid
        /// and code when the label declares none. It then restores the saved values and binding for
        /// the current entity. MCurLabel must already be set.
        /// </summary>
        void DoInitEntityData()
        {
            MVarInputList.Clear();
            MCurInputTable = new System.Data.DataTable();
            List<string> bindVars = MCurLabel.DatafieldName;
            if (bindVars == null || bindVars.Count == 0)
                bindVars = new List<string>() { "uuid", "code" };
            foreach (var item in bindVars)
            {
                string val = "";
                KMVarEntity varEntity = new KMVarEntity
                {
                    BindVarName = item,
                    BindType = "I",
                    BindFldName = item,
                    BindValue = val,
                };
                // Adds one column per field in the same order as MVarInputList, keeping the index
                // pairing that other methods rely on.
                this.MCurInputTable.Columns.Add().ColumnName = item;
                this.MVarInputList.Add(varEntity);
            }
            EntityDataBindLoad();
        }

        /// <summary>
        /// Persists the input values, the current data mode, the source and the transformer for the
        /// current entity.
        /// </summary>
        private void EntityDataBindSave()
        {
            m_pkgdb.SaveBindStatus(MCurEntityID, MCurInputTable, (int)MCurDataChoice, MCurBindSrc, MCurDataTrans);
        }
        /// <summary>
        /// LoadBindData fills MCurInputTable and returns the saved bind type, source UUID and
        /// transformer ID. Row 0 restores the input values. The source is then looked up by UUID
        /// and the transformer by TransID, and CurBindData is rebuilt from them.
        /// </summary>
        private void EntityDataBindLoad()
        {
            int bindtype = 0;
            string srcBind = "";
            string TranBind = "";
            m_pkgdb.LoadBindData(MCurEntityID, MCurInputTable, ref bindtype, ref srcBind, ref TranBind);
            if (MCurInputTable.Rows.Count > 0)
            {
                DataRow drcacu = MCurInputTable.Rows[0];
                // Iterates over the columns and indexes MVarInputList by the same i, so both must
                // have the same count.
                for (int i = 0; i < MCurInputTable.Columns.Count; i++)
                {
                    this.MVarInputList[i].BindValue = drcacu[i].ToString();
                }
            }
            // When no data sources exist, this block is skipped and MCurBindSrc keeps its previous
            // value.
            if (MAllDataTables.Count > 0)
            {
                BeanPkgBindBase binddata = null;
                if (!BRAVATIXString.IsNullOrEmpty(srcBind))
                {
                    foreach (var item in MAllDataTables)
                    {
                        if (srcBind.Equals(item.UUID))
                        {
                            binddata = item;
                            break;
                        }
                    }
                }
                if (binddata != null)
                {
                    MCurBindSrc = binddata;
                    MCurDataBindName = MCurBindSrc.TableName;
                }
                else
                {
                    MCurBindSrc = null;
                    // A saved ID that matches no current source clears the binding and shows the
                    // "no link" text.
                    MCurDataBindName = "无关联";
                }
            }
            // transmatch
            BeanPkgDataTran beanTran = null;
            if (!BRAVATIXString.IsNullOrEmpty(TranBind))
            {
                foreach (var item in PkgDataTrans)
                {
                    if (TranBind.Equals(item.TransID))
                    {
                        beanTran = item;
                        break;
                    }
                }
            }
            MCurDataTrans = beanTran;
            if (MCurDataTrans != null)
            {
                // With a transformer, CurBindData is the transformed copy of the source; without
                // one, it is the source object itself.
                CurBindData = MCurDataTrans.DoTransData(MCurBindSrc);
            }
            else
            {
                CurBindData = MCurBindSrc;
            }
        }

        /// <summary>
        /// Dispatches the preview: mode 1 shows the current bound record, and every other mode
        /// shows the manual input.
        /// </summary>
        private void DoShowCurDataChoice(bool Refresh = false)
        {
            switch (MCurDataChoice)
            {
                default:
                    DoShowInputResult(Refresh);
                    break;
                case 1:
                    DoShowCurBindData(Refresh);
                    break;
            }
        }

        /// <summary>
        /// 匹配的两种情况，一种使用当前存在的直接匹配，一种使用转换器进行匹配真接选定模板对应看哪个入家
        /// </summary>
        private void UseBindTable()
        {
            // Resolves the bound source against the freshly loaded lists. For files it matches
            // SrcPath, since TableName was set to it. For tables it matches TableName and loads
            // the whole table on first use. It then picks how to feed the label's fields: a direct
            // column match, the first matching transformer, or a positional mapping.
            if (MCurBindSrc != null && MCurLabel != null)
            {
                BeanPkgBindBase curSrcData = null;
                if (MCurBindSrc.BindType == BindType.DataFile)
                {
                    foreach (BeanPkgBindFile item in PkgDataFiles)
                    {
                        if (item.SrcPath.Equals(MCurBindSrc.TableName))
                        {
                            curSrcData = item;
                            break;
                        }
                    }
                }
                else
                {
                    foreach (var item in PkgDataTables)
                    {
                        if (item.TableName.Equals(MCurBindSrc.TableName))
                        {
                            curSrcData = item;
                            if (!item.IsLoaded)
                            {
                                // The table name is wrapped in double quotes with embedded quotes
                                // doubled, which is how SQLite quotes an identifier.
                                DataTable dataTable = m_pkgdb.QueryDataTable("select * from \"" + item.TableName.Replace("\"", "\"\"") + "\"");
                                item.DataTable = dataTable;
                                item.IsLoaded = true;
                            }
                            break;
                        }
                    }
                }
                // A source that is missing or has no data ends the method before
                // DoShowCurBindData, so the preview is not redrawn in that case.
                if (curSrcData == null || curSrcData.DataTable == null)
                    return;
                // 确认类型是DataFile，DataTable
                var fldNames = MCurLabel.DatafieldName;
                if (BeanPkgDataTran.FldsMatch((curSrcData.DataTable).Columns, fldNames))
                {
                    CurBindData = curSrcData;
                }
                else
                {
                    // 查找匹配的转换器
                    var ValidateTrans = BeanPkgDataTran.FindMatchTrans(PkgDataTrans, curSrcData.DataTable.Columns, fldNames);
                    // When several transformers fit, the first one returned is used and becomes
                    // MCurDataTrans.
                    if (ValidateTrans.Count > 0)
                    {
                        MCurDataTrans = ValidateTrans[0];
                        CurBindData = MCurDataTrans.DoTransData(curSrcData);
                    }
                    else
                    {
                        // 静态匹配
                        MViewStatus = "未找到合适的转换器，使用位置对应转换";
                        CurBindData = BeanPkgDataTran.DoSimpleTrans(curSrcData, fldNames);
                    }
                }
                // The record count is copied from the source because the transformed or mapped
                // result is a different object.
                CurBindData.RecordNum = curSrcData.RecordNum;
            }
            DoShowCurBindData();
        }

        /// <summary>
        /// Shows the record at CurBindData.RecordPos, a zero-based index. Each label field is
        /// filled from the column of the same name, or left empty when the row or column is absent.
        /// The displayed position is 1-based, so RecordPos 0 shows as 1 of RecordNum. With no bound
        /// data, the label is previewed with a null row.
        /// </summary>
        private void DoShowCurBindData(bool Refresh = false)
        {
            DataRow curdr = null;
            MVarBindList.Clear();
            if (CurBindData != null && CurBindData.DataTable != null)
            {
                int pos = CurBindData.RecordPos;
                // A position at or beyond the row count leaves curdr null, so every field shows an
                // empty value.
                if (CurBindData != null && CurBindData.DataTable.Rows.Count > pos)
                {
                    curdr = CurBindData.DataTable.Rows[pos];
                }
                List<string> bindAll = this.MCurLabel.DatafieldName;
                if (bindAll == null)
                    bindAll = new List<string>() { "uuid", "code" };
                foreach (var item in bindAll)
                {
                    string val = "";
                    if (curdr != null && curdr.Table.Columns.Contains(item))
                    {
                        val = curdr[item].ToString();
                    }
                    // T table ,F file
                    KMVarEntity varEntity = new KMVarEntity
                    {
                        BindVarName = item,
                        BindType = CurBindData.BindType == BindType.DataFile ? "F" : "T",
                        BindFldName = item,
                        BindValue = val,
                    };
                    MVarBindList.Add(varEntity);
                }
                MCurRecordPos = pos + 1;
                MCurRecordNum = CurBindData.RecordNum;
                // Resets the print range to records 1 through RecordNum of the bound data.
                DoSetPrintParams(CurBindData);
            }
            MCurLabel.Eval_preview(curdr, true, 0);
            ShowLabelInCanvas(MCurLabel);
        }
        #endregion Events Handler

        /// <summary>
        /// Selects the entity behind the clicked item and marks the routed event handled so it does
        /// not bubble further.
        /// </summary>
        public void OnEntityClick(object sender, RoutedEventArgs e)
        {
            PkgEntityItem entityItem = sender as PkgEntityItem;
            if (entityItem != null)
            {
                BeanPkgEntity entity = entityItem.DataContext as BeanPkgEntity;
                if (entity != null)
                {
                    DoChangeCurEntity(entity);
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// 可能需要双向绑定保存显示状态
        /// </summary>
        /// <param name="entity"></param>
        void DoChangeCurEntity(BeanPkgEntity entity)
        {
            // Clicking the entity already shown does nothing, so unsaved state is not reloaded
            // over itself.
            if (MCurEntityID != null && MCurEntityID.Equals(entity.EntityID))
                return;
            if (MCurEntity != null)
            {
                // Saves the outgoing entity's binding before the fields below are replaced. This
                // call stores the entity's bind type in the mode slot.
                m_pkgdb.SaveBindStatus(MCurEntityID, MCurInputTable, (int)MCurEntity.BindType, MCurBindSrc, MCurDataTrans);
            }
            MCurEntityID = entity.EntityID;
            MCurEntity = entity;
            // The order matters: ShowCurEntity builds MCurLabel, DoInitEntityData needs its field
            // names, and UseBindTable needs both the label and the restored binding before the
            // preview is drawn.
            ShowCurEntity();
            // Persists the choice so the next OnViewLoaded restores this entity.
            IMJini.GetInstance().PutString(section, "CURENTITYID", MCurEntityID).Commit();
            DoInitEntityData();
            UseBindTable();
            DoShowCurDataChoice(true);
        }

        /// <summary>
        /// Parses the entity's template into a new MCurLabel and copies its serial, density, speed,
        /// DPI index, direction and size into the bound properties. Content that does not start
        /// with '&lt;' is treated as base64 of UTF-8 XML. Any decode or parse failure is swallowed,
        /// which leaves the empty 10 by 10 label.
        /// </summary>
        private void ShowCurEntity()
        {
            // 模板参数解析
            string modelContent = MCurEntity.ModelContent;
            MCurLabel = new LabelModel("", 10, 10);
            try
            {
                if (!modelContent.StartsWith("<"))
                {
                    modelContent = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(modelContent));
                }
                MCurLabel.LoadFromStr(modelContent);
            }
            catch { }
            SView.VSerialPanel.Visibility = MCurLabel.SerialSet.HasSerial() ? Visibility.Visible : Visibility.Collapsed;
            MCurSerialSet = MCurLabel.SerialSet;
            MPrintDensity = MCurLabel.PrintDensity;
            MPrintSpeed = MCurLabel.PrintSpeed;
            MPrintDpi = UnitConvert.FromDpiToIdx((MCurLabel.PageDpi).ToString());
            MPrintDirection = UnitConvert.NormalDirection(MCurLabel.printerInfo.PrintDirect);
            // The gap type is always set to 1 here and is not taken from the label.
            MPrintGapType = 1;
            MLabelWidth = MCurLabel.Width;
            MLabelHeight = MCurLabel.Height;
            MLabelShape = MCurLabel.Style;
        }

        #region Preview
        /// <summary>
        /// 显示模板加变量值到界面
        /// </summary>
        /// <param name="label"></param>
        private void ShowLabelInCanvas(LabelModel label)
        {
            // Replaces the canvas content with a single image at the top.
            this.SView.VCanvas.Children.Clear();
            // VViewScale holds a percentage. For example, 150 on a 400 by 300 bitmap gives 600 by
            // 450, and each side is kept at 10 pixels or more.
            float scale = SView.VViewScale.Num / 100.0f;
            float top = 0;
            Bitmap src = label.BuildLabelPrintBitmap(BuildMode.PREVIEW, 0, 0, 0, 0);
            int scaleWidth = Math.Max((int)(src.Width * scale), 10);
            int scaleHeight = Math.Max((int)(src.Height * scale), 10);
            Bitmap dst = BRAVATIXBitmap.ToScaleNoAntialias(src, scaleWidth, scaleHeight);
            if (dst != null)
            {
                System.Windows.Controls.Image img = new System.Windows.Controls.Image()
                {
                    Source = BRAVATIXBitmapImage.BitmapToBitmapImage(dst),
                };
                Canvas.SetTop(img, top);
                this.SView.VCanvas.Children.Add(img);
            }
        }


        #endregion Preview
        #region 执行打印相关的事件处理


        #region 数据文件处理
        private int m_curFileIdx = -1;
        /// <summary>
        /// Loads the selected file into the file manager view; a cleared selection (-1) or a repeat
        /// of the current index is ignored.
        /// </summary>
        public void OnChangeListFileSelection(object sender, RoutedEventArgs e)
        {
            var idx = SView.listFile.SelectedIndex;
            if (idx < 0 || idx == m_curFileIdx)
                return;
            m_curFileIdx = idx;
            var data = PkgDataFiles[idx];
            SView.VPkgDataFileMng.ChangeDataFile(m_pkgdb, data);

        }
        // 按钮处理
        public void OnBtnFileImport(object sender, RoutedEventArgs e)
        {
            // The imported table is attached to a temporary label model, saved under the dialog's
            // source path, and the data source lists are reloaded.
            LabelModel lxl = new LabelModel("", 10, 10);
            WpfDataImport dlg = new WpfDataImport();
            if ((bool)dlg.ShowDialog())
            {
                lxl.dataSet = dlg.MResultDataTable;
                lxl.Dataidx = 0;
                m_pkgdb.SaveDataFile(dlg.SrcPath, lxl.dataSet);
                LoadDataTables();
            }
        }
        /// <summary>
        /// After confirmation, deletes the file by UUID and resets the index so the next selection
        /// is handled again.
        /// </summary>
        public void OnBtnFileDelete(object sender, RoutedEventArgs e)
        {
            if (m_curFileIdx < 0)
                return;
            if (DialogAsk.Yes("真的要删除数据源文件" + PkgDataFiles[m_curFileIdx].TableName + "吗"))
            {
                m_pkgdb.DeleteDataFile(PkgDataFiles[m_curFileIdx].UUID);
                m_curFileIdx = -1;
                LoadDataTables();
            }
        }

        /// <summary>
        /// Opens the transformer dialog for the selected file; the package version string is
        /// converted to an integer for it.
        /// </summary>
        public void OnBtnFileJoin(object sender, RoutedEventArgs e)
        {
            var idx = SView.listFile.SelectedIndex;
            if (idx < 0)
                return;
            var data = PkgDataFiles[idx];
            WpfPkgDataTrans wpfdataset = new WpfPkgDataTrans(m_pkgdb, MPkgID, BRAVATIXString.Str2Int(MPkgVersion), data.TransId);
            wpfdataset.ShowDialog();
        }


        /// <summary>
        /// Reloads all data sources and logs the reload.
        /// </summary>
        public void OnBtnFileRefresh(object sender, RoutedEventArgs e)
        {
            LoadDataTables();
            Clog.V("重载文件表");
        }
        #endregion 数据文件处理

        #region 关联数据表
        private int m_curTableIdx = -1;
        public void OnRefreshTableList(object sender, RoutedEventArgs e)
        {
            LoadDataTables();
        }

        /// <summary>
        /// Loads the selected table into the table manager view; an unchanged or cleared selection
        /// is ignored.
        /// </summary>
        public void OnChangeListTableSelection(object sender, RoutedEventArgs e)
        {
            var idx = SView.listTable.SelectedIndex;
            if (idx < 0 || idx == m_curTableIdx)
                return;
            m_curTableIdx = idx;
            var data = PkgDataTables[idx];
            SView.VPkgDataTableMng.ChangeTable(m_pkgdb, data);
        }

        public void OnBtnTableImport(object sender, RoutedEventArgs e)
        {

        }

        public void OnBtnTableExport(object sender, RoutedEventArgs e)
        {

        }

        public void OnBtnTableNew(object sender, RoutedEventArgs e)
        {

        }

        public void OnBtnTableDel(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Opens the schema dialog for the selected table, identified by its UUID, which equals its
        /// table name.
        /// </summary>
        public void OnBtnTableDesign(object sender, RoutedEventArgs e)
        {
            // 跳转到dialogtablefiledesign
            if (m_curTableIdx < 0)
                return;
            string uuid = PkgDataTables[m_curTableIdx].UUID;
            PkgUseSchema wpfSchema = new PkgUseSchema(m_pkgdb, uuid);

            _ = wpfSchema.ShowDialog().Value;
        }

        #endregion 关联数据表
        #region 相关转转参数处理列表
        private int m_curTransIdx = -1;

        /// <summary>
        /// Reloads transformers from the database into the shared collection.
        /// </summary>
        public void OnRefreshTransList(object sender, RoutedEventArgs e)
        {
            LoadDataTranses();

        }

        /// <summary>
        /// Loads the selected transformer into the transformer manager view; an unchanged or
        /// cleared selection is ignored.
        /// </summary>
        public void OnChangeListTransSelection(object sender, RoutedEventArgs e)
        {
            var idx = SView.VListTrans.SelectedIndex;
            if (idx < 0 || idx == m_curTransIdx)
                return;
            m_curTransIdx = idx;
            var data = PkgDataTrans[idx];
            SView.VPkgDataTransMng.ChangeDataTrans(m_pkgdb, data);
        }

        public void OnBtnNewTrans(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// Removes the transformer from the database and then from the list at the same index; the
        /// index is reset so a new selection registers.
        /// </summary>
        public void OnBtnRemoveTrans(object sender, RoutedEventArgs e)
        {
            if (m_curTransIdx < 0)
                return;
            m_pkgdb.RemoveTrans(PkgDataTrans[m_curTransIdx].TransID);
            PkgDataTrans.RemoveAt(m_curTransIdx);
            m_curTransIdx = -1;
        }

        #endregion 相关转转参数处理列表

        /// <summary>
        /// 重要参数缩放
        /// </summary>
        private void StartView()
        {
            this.SView.VViewScale.Num = 100;
            this.SView.VViewScale.MaxNum = 10;
            this.SView.VViewScale.MinNum = 300;
        }
        /// <summary>
        /// Re-renders the current label at the new scale once the page has loaded.
        /// </summary>
        public void OnChangeViewScale(object sender, RoutedEventArgs e)
        {
            if (!Loaded)
                return;
            ShowLabelInCanvas(MCurLabel);
        }
        #endregion //end of 执行打印相关的事件处理

        #region 输入和记录集偏移显示
        /// <summary>
        /// Empties every input value, redraws the preview, and saves the cleared state for the
        /// entity.
        /// </summary>
        public void OnInputClear(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < MVarInputList.Count; i++)
            {
                MVarInputList[i].BindValue = "";
            }
            DoShowInputResult();
            EntityDataBindSave();
        }

        /// <summary>
        /// Fills every input with placeholder text for a preview; unlike clear and show, this is
        /// not saved.
        /// </summary>
        public void OnInputDefault(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < MVarInputList.Count; i++)
            {
                MVarInputList[i].BindValue = "AAAAA";
            }
            DoShowInputResult();
        }

        /// <summary>
        /// Redraws the preview from the current input values and saves them for the entity.
        /// </summary>
        public void OnInputShow(object sender, RoutedEventArgs e)
        {
            DoShowInputResult();
            EntityDataBindSave();
        }

        /// <summary>
        /// Clears only the displayed bound values; the binding itself and CurBindData remain.
        /// </summary>
        public void OnClearAllBind(object sender, RoutedEventArgs e)
        {
            MVarBindList.Clear();
        }
        /// <summary>
        /// Edits a clone so cancelling leaves MCurLabel untouched. On OK the entity gets the new
        /// XML and a fresh preview image. ShowCurEntity then rebuilds MCurLabel from that XML, and
        /// the XML and base64 PNG are stored in the package database.
        /// </summary>
        public void OnUpdateLabelModel(object sender, RoutedEventArgs e)
        {
            LabelModel label = MCurLabel.Clone();
            WpfDialogEditViewModel edit = new WpfDialogEditViewModel(label);
            if (WelviVia.Config.Boot.Manager.ShowDialog(edit).Value)
            {
                this.MCurEntity.ModelContent = label.ToXml();
                Bitmap pngNote = label.BuildLabelPrintBitmap(BuildMode.PREVIEW, 0, 0, 0, 0);
                string png_base64 = BRAVATIXBitmap.BitmapToBase64String(pngNote);
                this.MCurEntity.PicImg = BRAVATIXBitmapImage.BitmapToBitmapImage(pngNote);
                ShowCurEntity();
                m_pkgdb.SaveEntityXmlAndPic(MCurEntity, png_base64);
            }
        }

        /// <summary>
        /// 把输入变量值写入输入表并显示到模板预览
        /// </summary>
        private void DoShowInputResult(bool Refresh = false)
        {
            // Created once with RecordPos 0 and RecordNum 1 and referencing the input table
            // present at that moment.
            if (MCurInputBind == null)
            {
                MCurInputBind = new BeanPkgBindBase();
                MCurInputBind.RecordPos = 0;
                MCurInputBind.RecordNum = 1;
                MCurInputBind.DataTable = MCurInputTable;
            }
            DataRow curdr;
            // The input table keeps a single row; it is added on first use and reused afterwards.
            if (MCurInputTable.Rows.Count == 0)
            {
                curdr = MCurInputTable.NewRow();
                MCurInputTable.Rows.Add(curdr);
            }
            else
            {
                curdr = MCurInputTable.Rows[0];
            }
            for (int i = 0; i < MCurInputTable.Columns.Count; i++)
            {
                curdr[i] = this.MVarInputList[i].BindValue;
            }
            MCurLabel.Eval_preview(curdr, true, 0);
            ShowLabelInCanvas(MCurLabel);
            // Sets the print range to the input source, which is records 1 to 1.
            DoSetPrintParams(MCurInputBind);
        }

        /// <summary>
        /// Moves to record 0. The navigation handlers refresh MAllDataTables so lists bound to it
        /// show the new position, then redraw the current record.
        /// </summary>
        public void OnFirstLabel(object sender, RoutedEventArgs e)
        {
            if (CurBindData == null)
                return;
            if (CurBindData.RecordPos > 0)
            {
                CurBindData.RecordPos = 0;
            }
            MAllDataTables.Refresh();
            DoShowCurBindData();
        }

        public void OnPrevLabel(object sender, RoutedEventArgs e)
        {
            if (CurBindData == null)
                return;
            if (CurBindData.RecordPos > 0)
            {
                CurBindData.RecordPos -= 1;
            }
            MAllDataTables.Refresh();
            DoShowCurBindData();
        }

        /// <summary>
        /// Steps forward only while RecordPos is below RecordNum - 1. With 5 records, position 4
        /// stays at 4, and with 0 records nothing moves.
        /// </summary>
        public void OnNextLabel(object sender, RoutedEventArgs e)
        {
            if (CurBindData == null)
                return;
            if (CurBindData.RecordPos < CurBindData.RecordNum - 1)
            {
                CurBindData.RecordPos += 1;
            }
            MAllDataTables.Refresh();
            DoShowCurBindData();
        }

        /// <summary>
        /// Jumps to RecordNum - 1 when not already there; with 0 records the condition fails and
        /// the position is kept.
        /// </summary>
        public void OnLastLabel(object sender, RoutedEventArgs e)
        {
            if (CurBindData == null)
                return;
            if (CurBindData.RecordPos < CurBindData.RecordNum - 1)
            {
                CurBindData.RecordPos = CurBindData.RecordNum - 1;
            }
            MAllDataTables.Refresh();
            DoShowCurBindData();
        }

        /// <summary>
        /// Builds a new task from the current label and either the input table (mode 0) or the
        /// bound data. It sets the record range, requires a selected printer, and shows the
        /// progress dialog, which runs the print. A per-label callback records print history in the
        /// package database.
        /// </summary>
        public void OnPrint(object sender, RoutedEventArgs e)
        {
            // 通过IMJPrintTask进行模板解析和打印
            System.Data.DataTable bindValues = this.MCurDataChoice == 0 ?
                MCurInputTable : CurBindData?.DataTable;
            // Density, speed and quality from the page override the values stored in the label for
            // this print.
            MCurLabel.PrintDensity = MPrintDensity;
            MCurLabel.PrintSpeed = MPrintSpeed;
            MCurLabel.PrintQuality = MPrintQuality;
            m_KPTask = new BRAVATIXPrintTask(MCurLabel, bindValues, null)
            {
                NumPageCopy = MNumCopy,
                printByPage = true,
            };

            switch (MCurDataChoice)
            {
                default: // 输入模式
                    m_KPTask.SetCurRecord(1);
                    break;
                case 1: // 查看表模式
                    switch (MPrintRangeMode)
                    {
                        default:
                            // MCurRecordPos is the 1-based position shown to the user, so viewing
                            // the third record prints from record 3 up to 10000.
                            m_KPTask.SetRecordRange(MCurRecordPos, 10000);
                            break;

                        case 1:
                            m_KPTask.SetCurRecord(MCurRecordPos);
                            break;

                        case 2:
                            // Range mode 2 passes the user's range text unchanged to the task.
                            m_KPTask.SetRecordScope(MPrintRange);
                            break;
                    }
                    break;
            }

            int selIdx = this.SView.CB_Printers.SelectedIndex;
            // The task is built before this check, so with no printer selected it is discarded and
            // nothing prints.
            if (selIdx < 0)
            {
                BRAVATIXToast.ShowWithConfirm("请选定打印机");
                return;
            }
            m_KPTask.PrinterName = PrinterList[selIdx].PrinterName;
            m_KPTask.BuildPageList();
            WpfPrintProgress progress = new WpfPrintProgress();
            progress.M_CallFrm = null;
            progress.M_KMP = m_KPTask;
            progress.M_Printer = PrinterList[selIdx];
            progress.M_paperDirection = MPrintDirection;
            progress.M_userControl = false;
            m_KPTask.OnAfterEvalLabel = (DataRow dr, SerialSet serial) =>
            {
                if (dr == null)
                    return;
                // The history key is the first column of the printed row, or the code column when
                // the row has one.
                string keyid = dr[0].ToString();
                if (dr.Table.Columns.Contains("code"))
                    keyid = dr["code"].ToString();
                string sqlPrt = "insert into tblprinthis (uuid,userid,keyid,modelid,labelid,serialid,printtime,printpos,printdevice,imsi,content,pngpath)values" +
                    "(@uuid,@userid,@keyid,@modelid,@labelid,@serialid,@printtime,@printpos,@printdevice,@imsi,@content,@pngpath)";
                // Values are assigned by array index below, so the parameter order here must stay
                // in step with those assignments, for example index 7 is printdevice and index 8
                // is printpos.
                SQLiteParameter[] cmdParameters =
                {
                    new SQLiteParameter("@uuid",          DbType.String),
                    new SQLiteParameter("@userid",        DbType.String),
                    new SQLiteParameter("@keyid",         DbType.String),
                    new SQLiteParameter("@modelid",       DbType.String),
                    new SQLiteParameter("@labelid",       DbType.String),
                    new SQLiteParameter("@serialid",      DbType.String),
                    new SQLiteParameter("@printtime",     DbType.String),
                    new SQLiteParameter("@printdevice",   DbType.String),
                    new SQLiteParameter("@printpos",      DbType.String),
                    new SQLiteParameter("@imsi",          DbType.String),
                    new SQLiteParameter("@content",       DbType.String),
                    new SQLiteParameter("@pngpath",       DbType.String),
               };
                cmdParameters[0].Value = BRAVATIXString.GenUID();
                cmdParameters[1].Value = BRAVATIXApplication.GetInstance().GetUserID();
                cmdParameters[2].Value = keyid;
                cmdParameters[3].Value = m_KPTask.m_label.ModelId;
                cmdParameters[4].Value = MCurEntityID;
                cmdParameters[5].Value = serial == null ? "0" : serial.GetSerialPos();
                // The print time is stored as Unix milliseconds in a string-typed parameter.
                cmdParameters[6].Value = BRAVATIXTime.GetCurrentUnixTimeMilliseconds();
                cmdParameters[7].Value = m_KPTask.PrinterName;
                cmdParameters[8].Value = MachineInfo.GetInstance().GetMachinePos();
                cmdParameters[9].Value = MachineInfo.GetInstance().GetMachineID();
                cmdParameters[10].Value = "CONTENT";
                cmdParameters[11].Value = "PNG";
                Clog.V(m_pkgdb.ExecSQL(sqlPrt, cmdParameters) > 0 ? "成功" : "失败");// 打印记录
            };
            progress.ShowDialog();
            // The callback is removed after the dialog closes so later use of the task writes no
            // history rows.
            m_KPTask.OnAfterEvalLabel = null;
        }

        /// <summary>
        /// Lets the user pick a source and transformer, re-resolves CurBindData through
        /// UseBindTable, saves the binding with the source's bind type in the mode slot, and shows
        /// the bound record.
        /// </summary>
        public void OnChangeDataBind(object sender, RoutedEventArgs e)
        {
            // 弹出对话框，选择数据源，加载时候就进行了翻译
            // 弹出数据源选择对话
            PkgDataBindSelect wpfBindSelect = new PkgDataBindSelect(m_pkgdb, MCurLabel,
                MAllDataTables, PkgDataTrans, MCurBindSrc, MCurDataTrans);
            if (wpfBindSelect.ShowDialog().Value)
            {
                MCurBindSrc = wpfBindSelect.MCurBindSrc;
                MCurDataTrans = wpfBindSelect.MCurDataTran;
                MCurDataBindName = MCurBindSrc.TableName;
                UseBindTable();
                m_pkgdb.SaveBindStatus(MCurEntityID, MCurInputTable, (int)MCurBindSrc.BindType, MCurBindSrc, MCurDataTrans);
                DoShowCurBindData();
            }
        }

        #endregion

        #region 序列号
        private SerialSet mCurSerialSet;
        public SerialSet MCurSerialSet { get => mCurSerialSet; set { if (Equals(mCurSerialSet, value)) return; mCurSerialSet = value; OnPropertyChanged(nameof(MCurSerialSet)); } }
        private string mCurSerialPos;
        public string MCurSerialPos { get => mCurSerialPos; set { if (string.Equals(mCurSerialPos, value, StringComparison.Ordinal)) return; mCurSerialPos = value; OnPropertyChanged(nameof(MCurSerialPos)); } }

        /// <summary>
        /// Advances the label's serial and redraws the current mode; the elapsed time of that step
        /// is written to the console before the displayed serial position is updated.
        /// </summary>
        public void OnSerialNext(object sender, RoutedEventArgs e)
        {
            BRAVATIXClock clock = new BRAVATIXClock();
            MCurSerialSet.CommitSerialNext();
            DoShowCurDataChoice();
            long nums = clock.Step();
            System.Console.WriteLine("JJJ=" + nums);
            MCurSerialPos = MCurSerialSet.GetSerialPos();
        }
        /// <summary>
        /// Steps the serial back, redraws the current mode, and updates the displayed serial
        /// position.
        /// </summary>
        public void OnSerialPrev(object sender, RoutedEventArgs e)
        {
            MCurSerialSet.CommitSerialPrev();
            DoShowCurDataChoice();
            MCurSerialPos = MCurSerialSet.GetSerialPos();

        }
        /// <summary>
        /// Edits the serial settings in a dialog; on OK the preview and serial position are
        /// refreshed.
        /// </summary>
        public void OnSerialConfig(object sender, RoutedEventArgs e)
        {
            DialogSerialModify dla = new DialogSerialModify(MCurSerialSet);
            if (dla.ShowDialog().Value)
            {
                DoShowCurDataChoice();
                MCurSerialPos = MCurSerialSet.GetSerialPos();
            }
        }
        #endregion 序列号

        #region 打印选项内处理
        /// <summary>
        /// Index into PrinterList of the chosen printer; -1 when none matches.
        /// </summary>
        private int idxPrinter;
        private BindableCollection<BeanPrinter> printers = new BindableCollection<BeanPrinter>();
        public BindableCollection<BeanPrinter> PrinterList { get => printers; set { if (Equals(printers, value)) return; printers = value; OnPropertyChanged(nameof(PrinterList)); } }
        /// <summary>
        /// Refills the printer list and preselects a printer. The task's printer name, defaulting
        /// to the system default, wins immediately when found. Otherwise the last entry equal to
        /// the default is kept. For example, with [A, B, C], default A and task name C: A sets the
        /// index to 0, then C sets it to 2 and stops. With task name X, the index stays at A.
        /// </summary>
        public override void ReloadPrinterList()
        {
            PrinterList.Clear();
            var printerList = PrinterHelper.GetPrinterList(false);
            foreach (var item in printerList)
            {
                PrinterList.Add(item);
            }

            PrintDocument prndoc = new PrintDocument();
            string defaultPrinter = prndoc.PrinterSettings.PrinterName;
            if (string.IsNullOrEmpty(m_KPTask.PrinterName))
            {
                m_KPTask.PrinterName = defaultPrinter;
            }
            idxPrinter = -1;
            for (int i = 0; i < PrinterList.Count; i++)
            {
                if (PrinterList[i].PrinterName.Equals(m_KPTask.PrinterName))
                {
                    idxPrinter = i;
                    break;
                }
                if (PrinterList[i].PrinterName.Equals(defaultPrinter))
                {
                    idxPrinter = i;
                }
            }
            if (idxPrinter >= 0)
                this.SView.CB_Printers.SelectedIndex = idxPrinter;
        }
        private int mRecordStart;
        public int MRecordStart { get => mRecordStart; set { if (mRecordStart == value) return; mRecordStart = value; OnPropertyChanged(nameof(MRecordStart)); } }
        private int mRecordEnd;
        public int MRecordEnd { get => mRecordEnd; set { if (mRecordEnd == value) return; mRecordEnd = value; OnPropertyChanged(nameof(MRecordEnd)); } }
        private int mRecordNum;
        public int MRecordNum { get => mRecordNum; set { if (mRecordNum == value) return; mRecordNum = value; OnPropertyChanged(nameof(MRecordNum)); } }
        private int mPrintRangeMode;
        public int MPrintRangeMode { get => mPrintRangeMode; set { if (mPrintRangeMode == value) return; mPrintRangeMode = value; OnPropertyChanged(nameof(MPrintRangeMode)); } }// 范围，单条，多条
        private string mPrintRange;
        public string MPrintRange { get => mPrintRange; set { if (string.Equals(mPrintRange, value, StringComparison.Ordinal)) return; mPrintRange = value; OnPropertyChanged(nameof(MPrintRange)); } }
        private int mPrintMode;
        public int MPrintMode { get => mPrintMode; set { if (mPrintMode == value) return; mPrintMode = value; OnPropertyChanged(nameof(MPrintMode)); } }
        private int mPrintNumCopy;
        public int MPrintNumCopy { get => mPrintNumCopy; set { if (mPrintNumCopy == value) return; mPrintNumCopy = value; OnPropertyChanged(nameof(MPrintNumCopy)); } }
        private int mPrintNumPage;
        public int MPrintNumPage { get => mPrintNumPage; set { if (mPrintNumPage == value) return; mPrintNumPage = value; OnPropertyChanged(nameof(MPrintNumPage)); } }
        private int mPrintDensity;
        public int MPrintDensity { get => mPrintDensity; set { if (mPrintDensity == value) return; mPrintDensity = value; OnPropertyChanged(nameof(MPrintDensity)); } }
        private int mPrintSpeed;
        public int MPrintSpeed { get => mPrintSpeed; set { if (mPrintSpeed == value) return; mPrintSpeed = value; OnPropertyChanged(nameof(MPrintSpeed)); } }
        private int mPrintQuality;
        public int MPrintQuality { get => mPrintQuality; set { if (mPrintQuality == value) return; mPrintQuality = value; OnPropertyChanged(nameof(MPrintQuality)); } }

        private int mThreshold;
        public int MThreshold { get => mThreshold; set { if (mThreshold == value) return; mThreshold = value; OnPropertyChanged(nameof(MThreshold)); } }
        private int mPrinterDpi;
        public int MPrinterDpi { get => mPrinterDpi; set { if (mPrinterDpi == value) return; mPrinterDpi = value; OnPropertyChanged(nameof(MPrinterDpi)); } }
        private int mPaperType;
        public int MPaperType { get => mPaperType; set { if (mPaperType == value) return; mPaperType = value; OnPropertyChanged(nameof(MPaperType)); } }
        private string mPrintMsg;
        public string MPrintMsg { get => mPrintMsg; set { if (string.Equals(mPrintMsg, value, StringComparison.Ordinal)) return; mPrintMsg = value; OnPropertyChanged(nameof(MPrintMsg)); } }
        private string mPrintScript;
        public string MPrintScript { get => mPrintScript; set { if (string.Equals(mPrintScript, value, StringComparison.Ordinal)) return; mPrintScript = value; OnPropertyChanged(nameof(MPrintScript)); } }
        private int mNumCopy = 1;
        public int MNumCopy
        {
            get => mNumCopy;
            set
            {
                if (mNumCopy == value)
                    return;
                mNumCopy = value;
                OnPropertyChanged(nameof(MNumCopy));
            }
        }
        private float mLeftMargin;
        public float MLeftMargin
        {
            get
            {
                return mLeftMargin;
            }
            set
            {
                if (mLeftMargin == value)
                    return;
                mLeftMargin = value;
                OnPropertyChanged(nameof(MLeftMargin));
            }
        }
        private float mTopMargin;
        public float MTopMargin
        {
            get
            {
                return mTopMargin;
            }
            set
            {
                if (mTopMargin == value)
                    return;
                mTopMargin = value;
                OnPropertyChanged(nameof(MTopMargin));
            }
        }

        /// <summary>
        /// 设置打印默认记录起始参数
        /// </summary>
        private void DoSetPrintParams(BeanPkgBindBase curBindData)
        {
            this.MRecordNum = curBindData.RecordNum;
            this.MRecordStart = 1;
            this.MRecordEnd = MRecordNum;
        }

        /// <summary>
        /// 选项改变后保存
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void ChangeSetting(object sender, RoutedEventArgs e)
        {
            if (!Loaded)
                return;
            idxPrinter = this.SView.CB_Printers.SelectedIndex;
            DoChangeConfig();
        }
        public void OnChangePrintRangeMode_Selection(object sender, RoutedEventArgs e)
        {
            DoChangeConfig();
        }

        public void OnChangePrintMode_Selection(object sender, RoutedEventArgs e)
        {
            DoChangeConfig();
        }


        /// <summary>
        /// Writes the page settings into the task's label, then enables the print parameter panel
        /// only when the chosen printer's channel type is not NONE.
        /// </summary>
        private void DoChangeConfig()
        {
            if (Loaded)
            {
                SaveSetting(m_KPTask.m_label);
            }
            if (idxPrinter >= 0 && idxPrinter < PrinterList.Count)
            {
                BeanPrinter target = PrinterList[idxPrinter];
                this.SView.VPrintParam.IsEnabled = (target.ChannelType != PrintChannelType.NONE);
            }
        }
        /// <summary>
        /// The task's label is null until OnPrint creates a task with MCurLabel, so before the
        /// first print nothing is written. When a printer is selected, its offsets are recorded
        /// under the current task printer name, and the task name is then replaced with the
        /// selected entry's text.
        /// </summary>
        private void SaveSetting(LabelModel label)
        {
            if (label == null)
                return;
            int direction = this.MPrintDirection;
            float xOffset = this.MLeftMargin;
            float yOffset = this.MTopMargin;
            int step = 0; // 步幅
            if (idxPrinter >= 0 && idxPrinter < PrinterList.Count)
            {
                string printer = PrinterList[idxPrinter].ToString();
                string printerType = PrinterInfo.ToPrinterType(printer);
                label.AddPrinter(printerType, m_KPTask.PrinterName, direction, xOffset, yOffset, step);
                m_KPTask.PrinterName = printer;
            }
            label.PaperType = MPaperType;
            label.PrintDensity = MPrintDensity;
            label.PrintQuality = MPrintQuality;
            label.PrintSpeed = MPrintSpeed;
            label.ThreshHold = MThreshold;

            // The DPI combo holds an index. It is converted to a DPI value, and the label's bitmap
            // is rebuilt only when the DPI actually changes.
            float dpi = UnitConvert.FromIdxToDpi(MPrintDpi);
            if (dpi != label.PageDpi)
            {
                label.PageDpi = dpi;
                label.RebuildBitmap();
            }
        }
        #endregion 打印选项内处理

    }
}
