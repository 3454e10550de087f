/*
 * Drives the label editor screen. It holds one LabelModel, builds a WPF control for each of its
 * elements on the drawing canvas, and turns mouse, menu and toolbar events into changes to that
 * model. Edits flow from the canvas or the attribute panels into the model, then back to the
 * controls through DrawLabelOnView or InnerShowLabelWithCurrentScale. Three dirty flags decide
 * whether a redraw re-evaluates, rebuilds bitmaps, recreates controls or only repositions them.
 * KMCtrlList, LayerItems and the canvas children are kept in matching orders with the label layer
 * first. Committed edits call InsertUndo to store an XML snapshot, and undo or redo reload the
 * model from those snapshots, then restore the selection by element ID.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Shapes;
using WelviVia.dialog.ModelMng;
using WelviVia.dialog.MngPrinter;
using WelviVia.dialog.MngData;
using WelviVia.dialog;
using WelviVia.form;
using WelviVia.Model.Ctrl;
using PelriRio.core;
using PelriRio.draws;
using PelriRio.Print;
using PelriRio.Utils;
using WelviVia.Page.Main;
using WelviVia.Model.Attr;
using System.Diagnostics;
using WelviVia.gl;
using WelviVia.Page.Print;
using WelviVia.Model;
using HandyControl.Tools.Extension;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using HandyControl.Controls;
using WelviVia.cwidget;
using System.Linq;
using WelviVia.Config;
using Stylet;

namespace WelviVia.Page.P_LabelEdit
{
    /// <summary>
    /// Screen view model for one open label. It keeps the model, the control list, the selection,
    /// the undo history and the view origin for that label, and exposes public handlers taking
    /// sender and event arguments for the view's controls to invoke; OnViewLoaded must have run
    /// before most of them, since they read controls from SView.
    /// </summary>
    public class LabelEditViewModel : BRAVATIXScreen, IViewAware
    {
        #region 绑定属性

        /// <summary>
        /// Source path of the label. DoSaveLabel and MnuFile_SaveAs pass it by ref, so a save may
        /// replace it, and ClearEditCache then receives the value left after the save.
        /// </summary>
        public string m_path;
        /// <summary>
        /// Passed unchanged to LabelSave.SaveFile together with the path.
        /// </summary>
        public string m_url;

        /// <summary>
        /// Where the label came from. MEMORY hides the file menu and the new, open and print
        /// buttons on load, and makes saving close the hosting WpfDialogEditViewModel dialog
        /// instead of writing a file; SaveFile takes it by ref and may change it.
        /// </summary>
        private LABELFROM m_labelfrom;

        private LabelModel _myLabel = null;

        /// <summary>
        /// The label being edited. ActionUndo and ActionRecover replace it with a freshly loaded
        /// instance, so no code may keep an older reference to it, or to its elements, across an
        /// undo or redo.
        /// </summary>
        public LabelModel MyLabel
        {
            get => _myLabel;

            set
            {
                if (Equals(_myLabel, value))
                {
                    return;
                }

                _myLabel = value;
                OnPropertyChanged(nameof(MyLabel));
            }
        }

        private bool _isGray;

        /// <summary>
        /// True while a modal dialog or a parent action runs (new, open, print, test, data
        /// manager), and set back to false when it returns.
        /// </summary>
        public bool IsGray
        {
            get => _isGray;

            set
            {
                if (_isGray == value)
                {
                    return;
                }

                _isGray = value;
                OnPropertyChanged(nameof(IsGray));
            }
        }

        private string _labelName;

        public string LabelName
        {
            get => _labelName;

            set
            {
                if (string.Equals(_labelName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _labelName = value;
                OnPropertyChanged(nameof(LabelName));
            }
        }

        private int _editLevel;

        /// <summary>
        /// Chooses the mouse-down path in CanvasMouseDown: 0 goes to element editing, any other
        /// value to DoProcessMouseDownCell.
        /// </summary>
        public int EditLevel
        {
            get => _editLevel;

            set
            {
                if (_editLevel == value)
                {
                    return;
                }

                _editLevel = value;
                OnPropertyChanged(nameof(EditLevel));
            }
        }

        private string _labelSpec;

        public string MLabelSpec
        {
            get => _labelSpec;

            set
            {
                if (string.Equals(_labelSpec, value, StringComparison.Ordinal))
                {
                    return;
                }

                _labelSpec = value;
                OnPropertyChanged(nameof(MLabelSpec));
            }
        }

        float _pageDpi = 0;

        public float MPageDPI
        {
            get => _pageDpi;

            set
            {
                if (_pageDpi == value)
                {
                    return;
                }

                _pageDpi = value;
                OnPropertyChanged(nameof(MPageDPI));
            }
        }

        /// <summary>
        /// Unsaved-changes flag read through MUpdated; SetUpdate sets it and only SetNoUpdate,
        /// called after a successful save, clears it.
        /// </summary>
        bool _Updated = false;

        /// <summary>
        /// True when a change has been made since the last undo snapshot. ChangeAttrView takes a
        /// snapshot before switching panels while it is set, and InsertUndo, undo and redo reset
        /// it.
        /// </summary>
        public bool MNeedSaveUndo
        {
            get => _needSaveUndo;

            set
            {
                if (_needSaveUndo == value)
                {
                    return;
                }

                _needSaveUndo = value;
                OnPropertyChanged(nameof(MNeedSaveUndo));
            }
        }

        /// <summary>
        /// Read by CanBeClose to decide whether closing needs a confirmation.
        /// </summary>
        public bool MUpdated => _Updated;

        /// <summary>
        /// Marks the label as changed in three places at once: the close prompt flag, BUpdatedCache
        /// and the pending-undo flag. The log line records the reason with the redo and undo list
        /// sizes, e.g. "U!设置:0-&gt;3" when InsertUndo has just stored a third snapshot and cleared
        /// redo.
        /// </summary>
        public void SetUpdate(string Reason)
        {
            _Updated = true;
            BUpdatedCache = true;
            MNeedSaveUndo = true;

            PelriRio.Utils.Clog.V(@"U!" + Reason + ":" + RecoverHisLabels.Count.ToString() + "->" + UndoHisLabels.Count.ToString());
        }

        /// <summary>
        /// Clears only the close prompt flag; BUpdatedCache and MNeedSaveUndo keep their values.
        /// </summary>
        public void SetNoUpdate()
        {
            _Updated = false;
        }

        bool _useRFID = false;

        public bool MUseRFID
        {
            get => _useRFID;

            set
            {
                if (_useRFID == value)
                {
                    return;
                }

                _useRFID = value;
                OnPropertyChanged(nameof(MUseRFID));
            }
        }

        string _curPrinter = "";

        public string MPrinterName
        {
            get => _curPrinter;

            set
            {
                if (string.Equals(_curPrinter, value, StringComparison.Ordinal))
                {
                    return;
                }

                _curPrinter = value;
                OnPropertyChanged(nameof(MPrinterName));
            }
        }

        /// <summary>
        /// Set by SetUpdate; nothing in this class resets it, SetNoUpdate included.
        /// </summary>
        public bool BUpdatedCache = false;
        bool _needSaveUndo = false;

        private TabItemModel _tabItemModel = null;

        public TabItemModel TabItemModel
        {
            get => _tabItemModel;

            set
            {
                if (Equals(_tabItemModel, value))
                {
                    return;
                }

                _tabItemModel = value;
                OnPropertyChanged(nameof(TabItemModel));
            }
        }

        /// <summary>
        /// All canvas controls in drawing order: the label layer at index 0, then element controls
        /// in the order of MyLabel.Elements. Hit testing walks it backwards so the topmost control
        /// wins, and the layer move methods keep it in step with the canvas children and the
        /// element list.
        /// </summary>
        List<BRAVATIXBaseControl> _ctrlList = new List<BRAVATIXBaseControl>(); //显示元素列表

        public List<BRAVATIXBaseControl> KMCtrlList
        {
            get => _ctrlList;

            set
            {
                if (Equals(_ctrlList, value))
                {
                    return;
                }

                _ctrlList = value;
                OnPropertyChanged(nameof(KMCtrlList));
            }
        }

        /// <summary>
        /// Layer panel entries: the label layer's item at index 0, then element items newest first,
        /// because AddControlForElement inserts each at index 1. Past index 0 its order is
        /// therefore the reverse of KMCtrlList.
        /// </summary>
        BindableCollection<LayerItem> _layerItems = new BindableCollection<LayerItem>();

        public BindableCollection<LayerItem> LayerItems
        {
            get => _layerItems;

            set
            {
                if (Equals(_layerItems, value))
                {
                    return;
                }

                _layerItems = value;
                OnPropertyChanged(nameof(LayerItems));
            }
        }

        /// <summary>
        /// Control whose attributes are shown. It may be the label layer, an element control, or a
        /// serial, RFID or parameter control built on the fly and passed to ChangeAttrView; those
        /// last three are not in KMCtrlList.
        /// </summary>
        BRAVATIXBaseControl _curEditCtrl = null;

        public BRAVATIXBaseControl CurEditCtrl
        {
            get => _curEditCtrl;

            set
            {
                if (Equals(_curEditCtrl, value))
                {
                    return;
                }

                _curEditCtrl = value;
                OnPropertyChanged(nameof(CurEditCtrl));
            }
        }

        /// <summary>
        /// Table cell control being edited; set by ChangeCurrentCell, cleared when another element
        /// is clicked, and consulted by the font and align commands when the current control holds
        /// an ElementTable.
        /// </summary>
        BRAVATIXBaseControl _curEditCell = null;

        public BRAVATIXBaseControl CurEditCell
        {
            get => _curEditCell;

            set
            {
                if (Equals(_curEditCell, value))
                {
                    return;
                }

                _curEditCell = value;
                OnPropertyChanged(nameof(CurEditCell));
            }
        }

        /// <summary>
        /// Control for the label itself. It has no m_ele, which is how every loop here tells it
        /// apart from element controls, and DrawLabelOnView creates a new one on each full rebuild.
        /// </summary>
        public BRAVATIXBaseControl LabelLayer = null;                  //底部标签层

        /// <summary>
        /// 是否已加载
        /// </summary>
        bool Loaded = false;                    //加载标志

        /// <summary>
        /// Flags read by DrawLabelOnView: isEvalDirty re-evaluates the label and rebuilds every
        /// element bitmap, isLabelDirty only rebuilds bitmaps, and isViewDirty recreates all
        /// controls instead of repositioning them. All three start true so the first draw does
        /// everything, and DrawLabelOnView clears all three when it finishes.
        /// </summary>
        bool isViewDirty = true;
        bool isEvalDirty = true;
        bool isLabelDirty = true;

        #endregion

        #region 外部数据

        /// <summary>
        /// 根据labelModel初始化
        /// </summary>
        /// <param name="labelModel"></param>
        /// <param name="srcpath"></param>
        /// <param name="url"></param>
        public void Init(LabelModel labelModel, LABELFROM labelfrom, string srcpath, string url, bool bNewer = false)
        {
            // Must be called before the view loads: it stores the model and its source, copies the
            // model's status into the bound properties, and builds the tab header from the label
            // name.
            this.MyLabel = labelModel;
            this.m_path = srcpath;
            this.m_url = url;
            m_labelfrom = labelfrom;
            UpdateLabelStatus();
            // A new label starts as changed, so closing it without saving asks first.
            if (bNewer)
            {
                SetUpdate("初始：新建");
            }

            // The tab text is the label name passed through GetShortStr with a bound of 16; Rename
            // applies the same rule.
            TabItemModel = new TabItemModel()
            {
                Text = BRAVATIXString.GetShortStr(LabelName, 16)
            };
        }

        /// <summary>
        /// Copies DPI, RFID use, printer name, name and short spec from the model into the bound
        /// properties; called from Init and after a print that saved the label.
        /// </summary>
        public void UpdateLabelStatus()
        {
            MPageDPI = MyLabel.PageDpi;
            MUseRFID = MyLabel.RfidUse;
            MPrinterName = MyLabel.PrinterName;
            LabelName = MyLabel.LabelName;
            MLabelSpec = MyLabel.GetLabelShortSpec();
        }

        /// <summary>
        /// Only the displayed name and the tab text change; MyLabel.LabelName is not assigned here,
        /// while the spec is read again from the model.
        /// </summary>
        public void Rename(string name)
        {
            LabelName = name;
            MLabelSpec = MyLabel.GetLabelShortSpec();
            TabItemModel.Text = BRAVATIXString.GetShortStr(name, 16);
        }

        /// <summary>
        /// Activation only mirrors into the tab's selected state; TabItemModel is created by Init,
        /// so Init has to run before the screen is activated.
        /// </summary>
        protected override void OnActivate()
        {
            TabItemModel.IsSelect = true;
        }

        protected override void OnDeactivate()
        {
            TabItemModel.IsSelect = false;
        }

        #endregion

        #region 界面数据

        LabelEditView _view = null;

        public LabelEditView SView
        {
            get => _view;

            set
            {
                if (Equals(_view, value))
                {
                    return;
                }

                _view = value;
                OnPropertyChanged(nameof(SView));
            }
        }
        #endregion

        #region 关联视图的处理

        /// <summary>
        /// The setup runs once per instance, guarded by Loaded, even if the view is loaded again.
        /// </summary>
        protected override void OnViewLoaded()
        {
            if (!Loaded)
            {
                // SView must be set before anything else, because every helper below reads
                // controls from it.
                SView = base.View as LabelEditView;
                SView.DataContext = this;

                // The configuration and extension menus are hidden unless the high-version flag is
                // set; RefreshSetting applies the same rule later in both directions.
                if (!Global.gl_runHighVersion)
                {
                    SView.MnuHelp_Config.Visibility = Visibility.Collapsed;
                    SView.MnuExpand.Visibility = Visibility.Collapsed;
                }

                SView.VCanvasDraw.Background = new SolidColorBrush(BRAVATIXConfig.ToMediaColor(BRAVATIXConfig.kmcolorEditBkg));
                SView.VViewScale.Title = LangUse.Get(@"T_SCALE");

                // Falls back to an empty label when Init supplied no model, passing 100 and 60 as
                // its size.
                if (MyLabel == null)
                {
                    MyLabel = new LabelModel(@"空标签", (100), 60.0f);
                }

                // The first snapshot becomes the baseline: with only one entry InsertUndo leaves
                // undo disabled and returns before marking the label changed.
                InsertUndo();

                // These fields already start false, so the setters return early without calling
                // their handlers; the On_ calls that follow push the locked state onto the buttons
                // explicitly.
                ToolsElementEditEnabled = false;
                ToolsFontEnabled = false;
                ToolsTextAlignEnabled = false;
                ToolsElementAlignEnabled = false;
                ToolsUndoEnabled = false;
                ToolsRecoverEnabled = false;

                On_ToolsElementEditEnabled();
                On_ToolsFontEnabled();
                On_ToolsUndoEandled();
                On_ToolsRecoverEnabled();
                // The navigator range and title are set from the model before its buttons are
                // locked or unlocked.
                ShowLabelDataNavigate();
                On_DataNavigateEnabled();

                // A label edited from memory sits inside a host dialog, so the file menu and the
                // new, open and print buttons are hidden.
                if (m_labelfrom == LABELFROM.MEMORY)
                {
                    SView.VMenu.Visibility = Visibility.Collapsed;
                    SView.VBtnNew.Visibility = Visibility.Collapsed;
                    SView.VBtnOpen.Visibility = Visibility.Collapsed;
                    SView.VBtnPrint.Visibility = Visibility.Collapsed;
                }

                // Loaded must be true before UpdateLabelSize, because
                // InnerShowLabelWithCurrentScale returns at once while it is false.
                Loaded = true;
                UpdateLabelSize(true);
                // LabelLayer exists only if a draw has already run; when it does, the label itself
                // becomes the selection and fills the attribute panel.
                if (LabelLayer != null)
                {
                    SetCurrentCtrl(LabelLayer);
                }
            }
        }

        /// <summary>
        /// Sets up the record navigator from the label's data: with records the position shows
        /// Dataidx, and with none the range collapses to zero and the title says there is no data.
        /// </summary>
        void ShowLabelDataNavigate()
        {
            ToolsDataNavigateEnabled = MyLabel.HasDataSet();
            DataNum = MyLabel.GetDataNum();

            if (DataNum > 0)
            {
                SView.V_DataNavigate.ValueMin = (0);
                SView.V_DataNavigate.ValueNum = (DataNum);
                // A negative Dataidx is shown as record 0; e.g. Dataidx -1 with 5 records shows
                // position 0 of a range of 5.
                SView.V_DataNavigate.ValuePos = Math.Max(MyLabel.Dataidx, 0);
                SView.V_DataNavigate.Title = MyLabel.HasDataSet() ? string.Format(LangUse.Get(@"T_RECORDNUM"), DataNum) : LangUse.Get(@"T_NODATA");
            }
            else
            {
                SView.V_DataNavigate.ValueMin = (0);
                SView.V_DataNavigate.ValueNum = (0);
                SView.V_DataNavigate.Title = LangUse.Get(@"T_NODATA");
            }
        }

        /// <summary>
        /// Closes without the unsaved-changes question; MnuFile_Close is the path that asks.
        /// </summary>
        public void OnActionClose()
        {
            RequestClose();
        }

        /// <summary>
        /// Returns true when nothing changed; otherwise it asks and returns the answer. The
        /// localized text carries literal backslash-n sequences, which are turned into real line
        /// breaks before the question is shown.
        /// </summary>
        public bool CanBeClose()
        {
            return !MUpdated
             || DialogAsk.Yes(string.Format(LangUse.Get(@"ASK_LABELCHANGED"), LabelName).Replace(@"\n", "\n"));
        }

        #endregion

        #region 按钮状态

        /// <summary>
        /// Backing fields for the toolbar state. Each public setter below also calls its On_
        /// handler after notifying, except ToolsElementAlignEnabled and the two navigator end
        /// flags, which only notify.
        /// </summary>
        bool _ToolsUndoEandled = false;
        bool _ToolsRecoverEnabled = false;
        bool _ToolsFontEnabled = false;
        bool _ToolsTextAlignEnabled = false;
        bool _ToolsElementEditEnabled = false;
        bool _ToolsElementAlignEnabled = false;

        #region 前置和后置 按钮状态
        public bool ToolsUndoEnabled
        {
            get => _ToolsUndoEandled;

            set
            {
                if (_ToolsUndoEandled == value)
                {
                    return;
                }

                _ToolsUndoEandled = value;
                OnPropertyChanged(nameof(ToolsUndoEnabled));
                On_ToolsUndoEandled();
            }
        }

        public bool ToolsRecoverEnabled
        {
            get => _ToolsRecoverEnabled;

            set
            {
                if (_ToolsRecoverEnabled == value)
                {
                    return;
                }

                _ToolsRecoverEnabled = value;
                OnPropertyChanged(nameof(ToolsRecoverEnabled));
                On_ToolsRecoverEnabled();
            }
        }

        public bool ToolsFontEnabled
        {
            get => _ToolsFontEnabled;

            set
            {
                if (_ToolsFontEnabled == value)
                {
                    return;
                }

                _ToolsFontEnabled = value;
                OnPropertyChanged(nameof(ToolsFontEnabled));
                On_ToolsFontEnabled();
            }
        }

        public bool ToolsTextAlignEnabled
        {
            get => _ToolsTextAlignEnabled;

            set
            {
                if (_ToolsTextAlignEnabled == value)
                {
                    return;
                }

                _ToolsTextAlignEnabled = value;
                OnPropertyChanged(nameof(ToolsTextAlignEnabled));
                On_ToolsTextAlignEnabled();
            }
        }

        public bool ToolsElementEditEnabled
        {
            get => _ToolsElementEditEnabled;

            set
            {
                if (_ToolsElementEditEnabled == value)
                {
                    return;
                }

                _ToolsElementEditEnabled = value;
                OnPropertyChanged(nameof(ToolsElementEditEnabled));
                On_ToolsElementEditEnabled();
            }
        }

        public bool ToolsElementAlignEnabled
        {
            get => _ToolsElementAlignEnabled;

            set
            {
                if (_ToolsElementAlignEnabled == value)
                {
                    return;
                }

                _ToolsElementAlignEnabled = value;
                OnPropertyChanged(nameof(ToolsElementAlignEnabled));
            }
        }

        int _dataNum = 0;

        public int DataNum
        {
            get => _dataNum;

            set
            {
                if (_dataNum == value)
                {
                    return;
                }

                _dataNum = value;
                OnPropertyChanged(nameof(DataNum));
            }
        }

        bool _DataNavigateEnabled = false;

        public bool ToolsDataNavigateEnabled
        {
            get => _DataNavigateEnabled;

            set
            {
                if (_DataNavigateEnabled == value)
                {
                    return;
                }

                _DataNavigateEnabled = value;
                OnPropertyChanged(nameof(ToolsDataNavigateEnabled));
                On_DataNavigateEnabled();
            }
        }

        bool _dataNavigateFirst = false;

        public bool ToolsDataNavigateFirst
        {
            get => _dataNavigateFirst;

            set
            {
                if (_dataNavigateFirst == value)
                {
                    return;
                }

                _dataNavigateFirst = value;
                OnPropertyChanged(nameof(ToolsDataNavigateFirst));
            }
        }

        bool _dataNavigateLast = false;

        public bool ToolsDataNavigateLast
        {
            get => _dataNavigateLast;

            set
            {
                if (_dataNavigateLast == value)
                {
                    return;
                }

                _dataNavigateLast = value;
                OnPropertyChanged(nameof(ToolsDataNavigateLast));
            }
        }
        #endregion

        /// <summary>
        /// Each On_ handler maps one enabled flag onto IsLock of its view buttons, locked meaning
        /// not enabled.
        /// </summary>
        private void On_ToolsUndoEandled()
        {
            SView.BtnUndo.IsLock = !ToolsUndoEnabled;
        }

        private void On_ToolsRecoverEnabled()
        {
            SView.BtnRecover.IsLock = !ToolsRecoverEnabled;
        }

        /// <summary>
        /// One flag governs remove, lock, rotate and all six element alignment buttons together.
        /// </summary>
        private void On_ToolsElementEditEnabled()
        {
            bool bLock = !ToolsElementEditEnabled;

            SView.BtnRemove.IsLock = bLock;
            SView.BtnLock.IsLock = bLock;
            SView.BtnRotate.IsLock = bLock;
            SView.BtnAlignLeft.IsLock = bLock;
            SView.BtnAlignRight.IsLock = bLock;
            SView.BtnAlignTop.IsLock = bLock;
            SView.BtnAlignBottom.IsLock = bLock;
            SView.BtnAlignHCenter.IsLock = bLock;
            SView.BtnAlignVCenter.IsLock = bLock;
        }

        private void On_ToolsFontEnabled()
        {
            SView.BtnFont.IsLock = !ToolsFontEnabled;
            SView.BtnFontLarger.IsLock = !ToolsFontEnabled;
            SView.BtnFontSmaller.IsLock = !ToolsFontEnabled;
            SView.BtnFontBold.IsLock = !ToolsFontEnabled;
            SView.BtnFontUnderline.IsLock = !ToolsFontEnabled;
        }

        private void On_ToolsTextAlignEnabled()
        {
            SView.BtnTextLeft.IsLock = !ToolsTextAlignEnabled;
            SView.BtnTextRight.IsLock = !ToolsTextAlignEnabled;
            SView.BtnTextCenter.IsLock = !ToolsTextAlignEnabled;
            SView.BtnTextFull.IsLock = !ToolsTextAlignEnabled;
        }

        /// <summary>
        /// The navigator and its refresh and detach buttons are locked together whenever the label
        /// has no data set.
        /// </summary>
        private void On_DataNavigateEnabled()
        {
            bool bLock = !ToolsDataNavigateEnabled;
            SView.V_DataNavigate.IsLock = bLock;
            SView.BtnDBRefresh.IsLock = bLock;
            SView.BtnDBDetach.IsLock = bLock;
        }
        #endregion

        #region 标签在视图上的绘制
        /// <summary>
        /// 转化生成绘制需要的信息
        /// 显示上是编辑层次,没有包含打印时的数据
        /// </summary>
        private void DrawLabelOnView()
        {
            #region 预处理打印显示比特

            // The mask layer is shown or hidden on every draw, even when nothing is dirty.
            SView.VCanvasShield.Visibility = MyLabel.MaskOn ? Visibility.Visible : Visibility.Collapsed;

            // Eval-dirty already includes a bitmap rebuild, so the label-dirty branch is skipped
            // in that case; Eval_edit(false) runs before BuildBitmap so the bitmaps use freshly
            // evaluated content.
            if (isEvalDirty)
            {
                MyLabel.Eval_edit(false);
                foreach (ElementBase e in MyLabel.Elements)
                {
                    e.BuildBitmap(true);
                }
            }
            else if (isLabelDirty)
            {
                foreach (ElementBase e in MyLabel.Elements)
                {
                    e.BuildBitmap(true);
                }
            }

            #endregion

            #region 按数据需要, 重新生成各自的显示控件 或 重用相应的显示控件

            // Full rebuild: controls, layer items and canvas children are cleared together and
            // refilled in matching order, so list indexes and canvas order stay aligned for the
            // layer move methods.
            if (isViewDirty)
            {
                KMCtrlList.Clear();
                LayerItems.Clear();
                SView.VCanvasDraw.Children.Clear();

                // A new label layer control is created each time, so any stored reference to the
                // previous LabelLayer becomes stale.
                LabelLayer = new BRAVATIXLabelAttr(MyLabel, this);
                KMCtrlList.Add(LabelLayer);
                SView.VCanvasDraw.Children.Add(LabelLayer);
                LayerItems.Add(LabelLayer.LayerItem);

                if (MyLabel.MaskOn)
                {
                    // The mask bitmap is passed through ToTransparent with 192 and placed over the
                    // label's display rectangle.
                    SView.VImageShield.Source = PelriRio.Utils.BRAVATIXBitmapImage.BitmapToBitmapImage(PelriRio.Utils.BRAVATIXBitmap.ToTransparent(MyLabel.GetMaskBMP(), 192));

                    SView.VImageShield.SetValue(Canvas.LeftProperty, (double)MyLabel.DispLeft());
                    SView.VImageShield.SetValue(Canvas.TopProperty, (double)MyLabel.DispTop());
                    SView.VImageShield.Width = MyLabel.DisplayTWidth();
                    SView.VImageShield.Height = MyLabel.DisplayHeight();
                }

                // Selection survives the rebuild by ID: the old current control is remembered, and
                // the new control whose element has the same ID becomes current. When no ID
                // matches, CurEditCtrl is left as it was.
                BRAVATIXBaseControl lastBody = CurEditCtrl;
                BRAVATIXBaseControl newBody = null;
                foreach (var e in MyLabel.Elements)
                {
                    BRAVATIXBaseControl eb = AddControlForElement(e);
                    if (lastBody != null && lastBody.m_ele != null && e.ID.Equals(lastBody.m_ele.ID))
                    {
                        newBody = eb;
                    }
                }

                if (newBody != null)
                {
                    SetCurrentCtrl(newBody);
                }
            }
            else
            {
                // Reposition path: the existing controls are kept and only moved and resized to
                // the model's display coordinates, which change with the scale and the origin.
                foreach (BRAVATIXBaseControl eb in KMCtrlList)
                {
                    ElementBase e = eb.m_ele;
                    // The control without an element is the label layer. It and the mask image
                    // follow the label's display rectangle, and it repaints only when bitmaps were
                    // rebuilt.
                    if (e == null)
                    {
                        eb.SetValue(Canvas.LeftProperty, (double)MyLabel.DispLeft());
                        eb.SetValue(Canvas.TopProperty, (double)MyLabel.DispTop());
                        eb.Width = MyLabel.DisplayTWidth();
                        eb.Height = MyLabel.DisplayHeight();
                        if (isLabelDirty)
                        {
                            eb.InvalidateVisual();
                        }

                        if (MyLabel.MaskOn)
                        {
                            SView.VImageShield.SetValue(Canvas.LeftProperty, (double)MyLabel.DispLeft());
                            SView.VImageShield.SetValue(Canvas.TopProperty, (double)MyLabel.DispTop());
                            SView.VImageShield.Width = MyLabel.DisplayTWidth();
                            SView.VImageShield.Height = MyLabel.DisplayHeight();
                        }
                    }
                    else
                    {
                        // Element controls repaint here only after re-evaluation; otherwise they
                        // are only moved and resized.
                        if (isEvalDirty)
                        {
                            eb.InvalidateVisual();
                        }

                        eb.SetValue(Canvas.LeftProperty, (double)e.DispLeft);
                        eb.SetValue(Canvas.TopProperty, (double)e.DispTop);
                        eb.Width = e.RWidth;
                        eb.Height = e.RHeight;
                    }
                }

                // The current control's attribute panel is reshown so it matches the values after
                // the redraw.
                if (CurEditCtrl != null)
                {
                    CurEditCtrl.ReshowAttr();
                }
            }

            // All three flags are cleared together, so a later call with nothing marked only
            // repositions.
            isViewDirty = false;
            isLabelDirty = false;
            isEvalDirty = false;

            #endregion
        }

        /// <summary>
        /// 绘制标签显示
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public BRAVATIXBaseControl AddControlForElement(ElementBase e)
        {
            // Returns null for a null element, and also when BuildFromElement returns no control.
            if (e == null)
            {
                return null;
            }
            // Elements without an ID get one here, since selection restore and undo lookups match
            // controls by element ID.
            if (e.ID == null)
            {
                e.MkElementId();
            }

            // A control that could not be built is not added to the canvas or to either list.
            BRAVATIXBaseControl KMCtrl = BRAVATIXBaseControl.BuildFromElement(e, this, null);
            if (KMCtrl != null)
            {
                SView.VCanvasDraw.Children.Add(KMCtrl);
                KMCtrlList.Add(KMCtrl);

                // Inserting at 1 keeps the label layer item first and puts the newest element at
                // the top of the layer list; e.g. adding A then B yields label, B, A.
                LayerItems.Insert(1, KMCtrl.LayerItem);
            }

            return KMCtrl;
        }
        /// <summary>
        /// Assigns only when different, so a mouse move does not reassign the same cursor each
        /// time.
        /// </summary>
        private void SetCursor(Cursor cursor)
        {
            if (SView.Cursor != cursor)
            {
                SView.Cursor = cursor;
            }
        }

        #endregion

        #region 鼠标相关操作

        //绘图工具
        ELEMENTTYPE _curTool = ELEMENTTYPE.UNDEF;

        /// <summary>
        /// Drawing tool armed by the UseDrawTool handlers and consumed by the next mouse down on
        /// the canvas. Setting a real tool switches to the pen cursor; setting UNDEF leaves the
        /// cursor to the caller.
        /// </summary>
        ELEMENTTYPE CurDrawTool
        {
            get => _curTool;

            set
            {
                if (_curTool == value)
                {
                    return;
                }

                _curTool = value;
                OnPropertyChanged(nameof(CurDrawTool));
                if (value != ELEMENTTYPE.UNDEF)
                {
                    SetCursor(Cursors.Pen);
                }
            }
        }

        /// <summary>
        /// Variant passed with the tool to ElementCreate.CreateElement: text sets 0 and date sets
        /// 1, while the other tools leave it unchanged, so a line drawn right after the date tool
        /// is created with 1.
        /// </summary>
        int _curSubTool = 0;

        public void UseDrawTool_Text(object sender, RoutedEventArgs e)
        {
            _curSubTool = 0;
            CurDrawTool = ELEMENTTYPE.TEXT;
        }

        public void UseDrawTool_Date(object sender, RoutedEventArgs e)
        {
            _curSubTool = 1;
            CurDrawTool = ELEMENTTYPE.TEXT;
        }

        /// <summary>
        /// Adds a serial number node rather than arming a drawing tool, and only after a yes/no
        /// confirmation.
        /// </summary>
        public void UseDrawTool_Serial(object sender, RoutedEventArgs e)
        {
            if (!DialogAsk.Yes(LangUse.Get(@"EB_AskNewSerial")))
            {
                return;
            }

            // The serial set is created lazily with the first node.
            if (MyLabel.SerialSet == null)
            {
                MyLabel.SerialSet = new SerialSet();
            }

            // The existing node names are collected and passed to MKSingleName with prefix S and
            // start 1 to get the new node's name.
            List<string> names = new List<string>();
            foreach (SerialNode sn in MyLabel.SerialSet.ToList())
            {
                names.Add(sn.Name);
            }

            // A new node starts with step 1, format ####, type 0 and position 1, then reads its
            // starting value from the label through LoadPosValue.
            SerialNode n1 = new SerialNode()
            {
                Name = BRAVATIXString.MKSingleName(names, @"S", 1),
                Step = 1,
                Format = @"####",
                Type = 0,
                Pos = "1"
            };
            n1.LoadPosValue(MyLabel);

            MyLabel.SerialSet.Put(n1.Name, n1);

            // The refresh rebuilds the bottom panel buttons, so the new node's button exists
            // before ChangeAttrForSerial looks for it by tag.
            RefreshDataAndView();

            ChangeAttrForSerial(n1.Name);
        }

        /// <summary>
        /// Opens the serial configuration dialog and, only when it reports changes, re-evaluates,
        /// redraws and takes an undo snapshot.
        /// </summary>
        public void MnuEdit_SerialConfig(object sender, RoutedEventArgs e)
        {
            DialogSerialConfig dlg = new DialogSerialConfig(this, MyLabel);
            dlg.ShowDialog();
            if (dlg.HasChanged)
            {
                RefreshDataAndView();
                InsertUndo();
            }
        }

        string MCurSerial = null;

        /// <summary>
        /// Highlights the bottom-panel button whose Tag equals the name and opens a serial
        /// attribute panel for it; every other button gets the ruler background back. Parameter
        /// buttons carry element IDs in Tag rather than names.
        /// </summary>
        public void ChangeAttrForSerial(string name)
        {
            MCurSerial = name;
            foreach (UIElement e in SView.VPanelMisc.Children)
            {
                if (e is Button b)
                {
                    if (name.Equals(b.Tag))
                    {
                        b.Background = Brushes.Bisque;
                        // A new serial control is built on each call, so ChangeAttrView always
                        // sees a different control and rebuilds the panel.
                        BRAVATIXSerialControl kmsrl = new BRAVATIXSerialControl(MyLabel, this, name);
                        ChangeAttrView(kmsrl);
                    }
                    else
                    {
                        b.Background = new SolidColorBrush(BRAVATIXConfig.ToMediaColor(BRAVATIXConfig.kmcolorRulerBkg));
                    }
                }
            }
        }

        public void OnSerialClick(object sender, System.Windows.RoutedEventArgs e)
        {
            if (sender is Button b)
            {
                string name = (string)b.Tag;
                ChangeAttrForSerial(name);
            }
        }

        /// <summary>
        /// Opens the RFID attributes for the label's first RFID element, whichever RFID button was
        /// pressed.
        /// </summary>
        public void OnRfidClick(object sender, System.Windows.RoutedEventArgs e)
        {
            if (sender is Button b)
            {
                string name = (string)b.Tag;

                BRAVATIXRfidControl kmsrl = new BRAVATIXRfidControl(MyLabel.FindFirstRfidElement(), MyLabel, this);
                ChangeAttrView(kmsrl);
            }
        }

        /// <summary>
        /// The button Tag holds the parameter element's ID, set when InnerShowLabelWithCurrentScale
        /// builds the panel, and is passed to FindParamElement.
        /// </summary>
        public void OnVariableClick(object sender, System.Windows.RoutedEventArgs e)
        {
            if (sender is Button b)
            {
                string name = (string)b.Tag;

                BRAVATIXParamControl kmsrl = new BRAVATIXParamControl(MyLabel.FindParamElement(name), MyLabel, this);
                ChangeAttrView(kmsrl);
            }
        }

        /// <summary>
        /// After removal the panel is rebuilt and the label layer is selected, replacing the
        /// deleted node's attribute panel.
        /// </summary>
        public void DelSerialNode(string SerialName)
        {
            MyLabel.SerialSet.Remove(SerialName);
            RefreshDataAndView();

            if (LabelLayer != null)
            {
                SetCurrentCtrl(LabelLayer);
            }
        }

        /// <summary>
        /// Adds a ready-made element with the same steps as MakeNewElement, except that it keeps
        /// the element's own position and evaluates and renders it before its control is created.
        /// </summary>
        public void AddElementInSerial(ElementBase el)
        {
            if (el == null)
            {
                return;
            }

            // Earlier selections are cleared first, leaving the new element as the only selected
            // one.
            UnSelectExcept(null);

            el.MkElementId();
            ElementCreate.MkElementNewName(el);
            // Index is the list position the element takes when it is appended just below.
            el.Index = MyLabel.Elements.Count;
            MyLabel.Elements.Add(el);            //先加来分配ID
            el.Eval_edit();
            el.BuildBitmap(false);
            // The label's current scale and origin are applied to the element before its control
            // is built, so the control reads display values for the present zoom.
            el.SetScalePos(MyLabel.scale, MyLabel.homex, MyLabel.homey);

            CurEditCtrl = AddControlForElement(el);

            SetCurrentCtrl(CurEditCtrl);
            mouseStatus = MOUSE_STATUS.None;

            // The snapshot follows the full addition, so one undo removes the element again.
            InsertUndo();
        }

        /// <summary>
        /// The line, shape, table and barcode handlers only arm a tool; the element is created by
        /// the next canvas press at the pointer position.
        /// </summary>
        public void UseDrawTool_Line(object sender, RoutedEventArgs e)
        {
            CurDrawTool = ELEMENTTYPE.LINE;
        }

        public void UseDrawTool_Shape(object sender, RoutedEventArgs e)
        {
            CurDrawTool = ELEMENTTYPE.SHAPE;
        }

        public void UseDrawTool_Table(object sender, RoutedEventArgs e)
        {
            CurDrawTool = ELEMENTTYPE.TABLE;
        }

        // Parameter elements have no canvas control: they show as a button in VPanelMisc.
        public void UseDrawTool_Param(object sender, RoutedEventArgs e)
        {
            ElementBase ep = ElementCreate.CreateElement(ELEMENTTYPE.PARAMETER, 0, new Point(), MyLabel);
            ep.MkElementId();
            ElementCreate.MkElementNewName(ep);
            MyLabel.AddElement(ep);
            // The refresh, not AddControlForElement, is what makes the new parameter's button
            // appear in the bottom panel.
            RefreshDataAndView();
            InsertUndo();
        }

        public void UseDrawTool_Barcode1D(object sender, RoutedEventArgs e)
        {
            CurDrawTool = ELEMENTTYPE.BARCODE1D;
        }

        public void UseDrawTool_Barcode2D(object sender, RoutedEventArgs e)
        {
            CurDrawTool = ELEMENTTYPE.BARCODE2D;
        }

        /// <summary>
        /// Image content picked in the dialog; MakeNewElement passes it to CreateElement for the
        /// next image or logo placement.
        /// </summary>
        string CurBmpContent = null;
        System.Drawing.Bitmap CurBitmap = null;
        /// <summary>
        /// Arms the image tool only when the picker returns true; a cancel disarms whatever tool
        /// was armed.
        /// </summary>
        public void UseDrawTool_Image(object sender, RoutedEventArgs e)
        {
            WelviVia.dialog.WpfSelectIconOrPic wd = new WpfSelectIconOrPic();

            if (wd.ShowDialog().Value)
            {
                CurBmpContent = wd.MSelBmpContent;
                // CurBitmap is loaded from the same content through GetImageFromContent.
                CurBitmap = BRAVATIXBitmap.GetImageFromContent(CurBmpContent, 0, 0, false);
                CurDrawTool = ELEMENTTYPE.IMAGE;
            }
            else
            {
                CurDrawTool = ELEMENTTYPE.UNDEF;
            }
        }

        public void UseDrawTool_Logo(object sender, RoutedEventArgs e)
        {
            WelviVia.dialog.WpfSelectIconOrPic wd = new WpfSelectIconOrPic();

            if (wd.ShowDialog().Value)
            {
                CurBmpContent = wd.MSelBmpContent;
                CurBitmap = BRAVATIXBitmap.GetImageFromContent(CurBmpContent, 0, 0, false);
                CurDrawTool = ELEMENTTYPE.LOGO;
            }
            else
            {
                CurDrawTool = ELEMENTTYPE.UNDEF;
            }
        }

        /// <summary>
        /// 当前鼠标描绘状态
        /// </summary>
        public MOUSE_STATUS mouseStatus = MOUSE_STATUS.None;

        /// <summary>
        /// 编辑框上鼠标事件开始时的的位置
        /// </summary>
        Point mousePosStart;
        /// <summary>
        /// 编辑框上鼠标事件最后的位置
        /// </summary>
        Point mousePosLast;
        /// <summary>
        /// Offsets from the size handle: pointer position minus the element's display size at press
        /// time, so width = pointer X - dw keeps the grab point under the cursor. E.g. width 120
        /// pressed at X 300 gives dw 180, and moving to X 330 asks for width 150.
        /// </summary>
        double dw, dh;
        public void CanvasMouseLeave(object sender, MouseEventArgs e)
        {

        }

        /// <summary>
        /// Entering the canvas with the left button already released while a gesture is active ends
        /// that gesture as a mouse-up at the entry point, so a release outside the canvas does not
        /// leave a drag running.
        /// </summary>
        public void CanvasMouseEnter(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Released)
            {
                if (mouseStatus != MOUSE_STATUS.None)
                {
                    DoMouseUp(sender, e.GetPosition(sender as Canvas));
                }
            }
        }

        public void CanvasMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only EditLevel 0 reaches the element editing logic.
            switch (EditLevel)
            {
                case 0:
                    DoProcessMouseDownElement(sender, e);
                    break;
                case 1:
                default:
                    DoProcessMouseDownCell(sender, e);
                    break;
            }
        }

        /// <summary>
        /// Hit-tests a press on the canvas and starts one of four gestures: placing an armed tool,
        /// resizing the current element, selecting or moving an element (including picking a table
        /// cell), or a rubber-band selection over empty canvas.
        /// </summary>
        private void DoProcessMouseDownElement(object sender, MouseButtonEventArgs e)
        {
            Canvas canvas = sender as Canvas;
            Point position = e.GetPosition(canvas);
            canvas.Focus();

            // Any armed tool is consumed by the next press: the left button creates the element at
            // the point, any other button only disarms it.
            if (CurDrawTool > ELEMENTTYPE.UNDEF)//新建
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    MakeNewElement(CurDrawTool, _curSubTool, position);
                    CurDrawTool = ELEMENTTYPE.UNDEF;//解除锁定
                    SetCursor(Cursors.Arrow);
                }
                else
                {
                    CurDrawTool = ELEMENTTYPE.UNDEF;//解除锁定
                    SetCursor(Cursors.Arrow);
                }
                e.Handled = true;
            }
            else//编辑或选择
            {
                // Walks from the end of KMCtrlList, the topmost control, so overlapping elements
                // resolve to the one drawn last; the label layer has no element and is skipped.
                for (int i = KMCtrlList.Count - 1; i >= 0; i--)
                {
                    BRAVATIXBaseControl KMCtrl = KMCtrlList[i];
                    if (KMCtrl.m_ele != null)
                    {
                        // A press on the resize handle counts only for the control that is already
                        // current; other controls fall through to the select-or-move test.
                        if (CurEditCtrl == KMCtrl && KMCtrl.AtItemSizeOrRatate(position))
                        {
                            ElementBase e1 = CurEditCtrl.m_ele;
                            dw = position.X - e1.RWidth;
                            dh = position.Y - e1.RHeight;

                            mouseStatus = MOUSE_STATUS.Size;
                            mousePosStart = position;
                            SetCursor(Cursors.Cross);
                            PelriRio.Utils.Clog.D(@"开始缩放：" + e1.RWidth.ToString() + @":" + e1.RHeight.ToString() + @"==>" + dw.ToString() + @"," + dh.ToString());
                            return;
                        }
                        else if (KMCtrl.AtItemSelectOrMovePos(position))
                        {
                            // Pressing a control that is not current: if its element is already in
                            // the selection, the selection is kept and only the current control
                            // changes; otherwise it is selected, replacing the selection unless
                            // Shift is held.
                            if (CurEditCtrl != KMCtrl)
                            {
                                CurEditCtrl = KMCtrl;
                                CurEditCell = null;
                                ElementBase m = CurEditCtrl.m_ele;
                                if (KMCtrl.m_ele.IsSelected)
                                {
                                    ElementTable eb = KMCtrl.m_ele as ElementTable;
                                    if (eb != null)//TABLE
                                    {
                                        // On an already selected table the cell under the pointer
                                        // is picked; without Shift the other cells are deselected,
                                        // and GetorNewElement, given ElementsInner and the table,
                                        // supplies the element that the cell control is built for.
                                        KMCellBody cell = eb.SelectCellByDispPos((float)position.X, (float)position.Y);
                                        if (cell != null)
                                        {
                                            if (System.Windows.Input.Keyboard.Modifiers != ModifierKeys.Shift)
                                            {
                                                eb.Cells.UnSelecedAll();
                                            }
                                            cell.Q = true;
                                            ElementBase se = cell.GetorNewElement(MyLabel.ElementsInner, eb);
                                            BRAVATIXBaseControl kmcell = BRAVATIXCellControl.BuildCellCtrl(this, se, CurEditCtrl, cell);
                                            if (kmcell != null)
                                            {
                                                ChangeCurrentCell(kmcell);
                                                PelriRio.Utils.Clog.D(@"已选单元");
                                            }
                                        }
                                    }

                                    //已选的不用再选择，直接卡为控制点击动作
                                    ChangeCurrentCtrl(CurEditCtrl);
                                    PelriRio.Utils.Clog.D(@"已选元素：" + m.DispLeft.ToString() + @":" + m.DispTop.ToString());
                                }
                                else
                                {
                                    // Shift passes false for bSingle, adding this control to the
                                    // existing selection instead of replacing it.
                                    SetCurrentCtrl(CurEditCtrl, !(System.Windows.Input.Keyboard.Modifiers == ModifierKeys.Shift));
                                }
                                // Both points are recorded: the last point drives incremental
                                // moves, and the start point decides on mouse-up whether the move
                                // went far enough to earn an undo entry.
                                mousePosLast = position;
                                mousePosStart = position;
                                mouseStatus = MOUSE_STATUS.Move;
                                SetCursor(Cursors.Hand);
                            }
                            else
                            {
                                ///表格被选中后，点中的是表格
                                ///在表格上再次选择单元格 或 准备移动表格
                                ElementBase e1 = CurEditCtrl.m_ele;
                                // A second press on the current table picks a cell and may end
                                // here instead of starting a move.
                                ElementTable eb = e1 as ElementTable;
                                if (eb != null)//TABLE
                                {
                                    KMCellBody cell = eb.SelectCellByDispPos((float)position.X, (float)position.Y);
                                    if (cell != null)
                                    {
                                        if (System.Windows.Input.Keyboard.Modifiers != ModifierKeys.Shift)
                                        {
                                            eb.Cells.UnSelecedAll();
                                        }

                                        // The cell's E value is compared before and after
                                        // GetorNewElement; a change means the cell now holds a
                                        // different element, and that is snapshotted for undo at
                                        // once.
                                        string lastE = cell.E;
                                        cell.Q = true;
                                        ElementBase se = cell.GetorNewElement(MyLabel.ElementsInner, eb);
                                        BRAVATIXBaseControl kmcell = BRAVATIXCellControl.BuildCellCtrl(this, se, CurEditCtrl, cell);
                                        if (!cell.E.Equals(lastE))
                                        {
                                            InsertUndo();
                                        }

                                        if (kmcell != null)
                                        {
                                            kmcell.m_parent = CurEditCtrl;
                                            ChangeCurrentCell(kmcell);
                                            PelriRio.Utils.Clog.V(@"已选单元");
                                            return;
                                        }
                                    }

                                    // When the panel shown last is still the current cell's,
                                    // pressing the table outside a cell switches back to the
                                    // table's own attribute panel and starts no move.
                                    if (lastECtrl == CurEditCell)
                                    {
                                        //刷新当前属性表
                                        ChangeCurrentCtrl(CurEditCtrl);
                                        return;
                                    }
                                }

                                // A double-click on the current control cancels the move and
                                // leaves the element where it is.
                                if (CurEditCtrl.isDoubleClick)
                                {
                                    mouseStatus = MOUSE_STATUS.None;
                                    SetCursor(Cursors.Arrow);
                                    PelriRio.Utils.Clog.D(@"双击元素：" + e1.DispLeft.ToString() + @":" + e1.DispTop.ToString());
                                }
                                else
                                {
                                    mousePosLast = position;
                                    mousePosStart = position;
                                    mouseStatus = MOUSE_STATUS.Move;
                                    SetCursor(Cursors.Hand);
                                    PelriRio.Utils.Clog.D(@"开始移动：" + e1.DispLeft.ToString() + @":" + e1.DispTop.ToString());
                                }
                            }
                            return;
                        }
                    }
                }

                // Press on empty canvas: starts a rubber-band selection and shows the label's own
                // attributes.
                SetCursor(Cursors.Arrow);
                ///没有点击任何元素
                ///准备选择
                mouseStatus = MOUSE_STATUS.Select;

                //不是增加选择就把原来的选择取消
                if (System.Windows.Input.Keyboard.Modifiers != ModifierKeys.Shift)
                {
                    // Without Shift the previous selection is dropped here; with Shift it is kept
                    // and extended on mouse-up.
                    CurEditCtrl = null;
                    UnSelectExcept(CurEditCtrl);
                }

                SetCurrentCtrl(LabelLayer);
                ToolsElementEditEnabled = false;
                ToolsElementAlignEnabled = false;

                mousePosLast = position;
                Canvas Ecanvas = sender as Canvas;

                // One selection rectangle is created lazily and reused for every band drag.
                if (m_InnSelectShape == null)
                {
                    m_InnSelectShape = CreateSelectShape();
                }

                // The band is placed at the press point; CanvasMouseMove gives it size, and
                // DoMouseUp takes it off the canvas again.
                m_InnSelectFlag = true;
                m_InnSelectStartPosition = position;

                m_InnSelectShape.Opacity = 1;
                Canvas.SetLeft(m_InnSelectShape, position.X);
                Canvas.SetTop(m_InnSelectShape, position.Y);

                // If the Shape is not already in the Canvas' Children 
                // 采取分步骤换值  避免当用户快速点击产生多个Shape实例的情况
                if (!Ecanvas.Children.Contains(m_InnSelectShape))
                {
                    Ecanvas.Children.Add(m_InnSelectShape);
                }
            }
        }

        /// <summary>
        /// Rubber-band state: the reused rectangle, whether a band drag is active, and the corner
        /// where the drag started.
        /// </summary>
        Shape m_InnSelectShape = null;
        bool m_InnSelectFlag = false;
        Point m_InnSelectStartPosition = new Point();

        /// <summary>
        /// Control whose attribute panel was built last. ChangeAttrView and ChangeCurrentCell
        /// rebuild the panel only when the incoming control differs, and RefreshCurrentCtrl uses
        /// its element ID to restore the selection after a reload.
        /// </summary>
        BRAVATIXBaseControl lastECtrl;

        private void DoProcessMouseDownCell(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Updates the coordinate readout on every move, then acts according to mouseStatus.
        /// </summary>
        public void CanvasMouseMove(object sender, MouseEventArgs e)
        {
            Canvas canvas = sender as Canvas;
            Point position = e.GetPosition(canvas);
            SView.tb_MousePos.Text = Math.Round(position.X) + @":" + Math.Round(position.Y);

            switch (mouseStatus)
            {
                case MOUSE_STATUS.None:
                    //处于编辑中的但还没有执行Move等动作前，
                    if (CurEditCtrl == null || CurDrawTool != ELEMENTTYPE.UNDEF)
                    {
                        return;
                    }

                    // Idle hover over the current control shows the cross on its resize handle,
                    // the hand over its body and the arrow elsewhere.
                    if (CurEditCtrl.AtItemSelectOrMovePos(position))
                    {
                        if (CurEditCtrl.AtItemSizeOrRatate(position))
                        {
                            SetCursor(Cursors.Cross);
                        }
                        else
                        {
                            SetCursor(Cursors.Hand);
                        }
                    }
                    else
                    {
                        SetCursor(Cursors.Arrow);
                    }
                    break;

                case MOUSE_STATUS.Select:
                    // Keeps the band's width and height positive; dragging left or up moves its
                    // left or top edge to the pointer instead. E.g. start (100,100) and pointer
                    // (60,140) give left 60, width 40 and height 40.
                    if (m_InnSelectFlag && m_InnSelectShape != null)
                    {
                        if (position.X > m_InnSelectStartPosition.X)
                        {
                            m_InnSelectShape.Width = position.X - m_InnSelectStartPosition.X;
                        }
                        else
                        {
                            m_InnSelectShape.Width = m_InnSelectStartPosition.X - position.X;
                            Canvas.SetLeft(m_InnSelectShape, position.X);
                        }

                        if (position.Y > m_InnSelectStartPosition.Y)
                        {
                            m_InnSelectShape.Height = position.Y - m_InnSelectStartPosition.Y;
                        }
                        else
                        {
                            m_InnSelectShape.Height = m_InnSelectStartPosition.Y - position.Y;
                            Canvas.SetTop(m_InnSelectShape, position.Y);
                        }
                    }
                    break;

                case MOUSE_STATUS.Move:
                    // A move waits until the pointer is at least the threshold away from the last
                    // applied point; mousePosLast is not updated until then, so small steps add up
                    // instead of being dropped.
                    if (!SizeChangeEnough(position, mousePosLast))
                    {
                        return;
                    }

                    double dispChangedX = position.X - mousePosLast.X;
                    double dispChangedY = position.Y - mousePosLast.Y;
                    mousePosLast = position;

                    // Every selected, unlocked element moves by the same delta, so a
                    // multi-selection moves as a group while locked elements stay put; each one's
                    // X and Y fields in the position panel follow.
                    foreach (BRAVATIXBaseControl KMCtrl in KMCtrlList)
                    {
                        if (KMCtrl.m_ele != null)
                        {
                            ElementBase e1 = KMCtrl.m_ele;

                            if (e1.IsLock)
                            {
                                continue;
                            }
                            if (!e1.IsSelected)
                            {
                                continue;
                            }

                            e1.DispLeft += (float)dispChangedX;
                            e1.DispTop += (float)dispChangedY;
                            KMCtrl.SetValue(Canvas.LeftProperty, (double)e1.DispLeft);
                            KMCtrl.SetValue(Canvas.TopProperty, (double)e1.DispTop);
                            //更新属性面板
                            KMCtrl.PosSizeAttr.ViewToAttr("LocationAttrX", KMCtrl.m_ele.ElementLeft, false);
                            KMCtrl.PosSizeAttr.ViewToAttr("LocationAttrY", KMCtrl.m_ele.ElementTop, false);
                        }
                    }

                    // The rulers mark CurEditCtrl, which the press that started the move has set.
                    SView.HorzRuler.SetSelectPos(true, (int)CurEditCtrl.m_ele.DispLeft, (int)CurEditCtrl.m_ele.RWidth);
                    SView.VertRuler.SetSelectPos(true, (int)CurEditCtrl.m_ele.DispTop, (int)CurEditCtrl.m_ele.RHeight);

                    break;

                case MOUSE_STATUS.Size:
                    {
                        // Same threshold as moving; below it the step is skipped and mousePosLast
                        // is kept.
                        if (CurEditCtrl != null)
                        {
                            if (!SizeChangeEnough(position, mousePosLast))
                            {
                                return;
                            }
                        }
                        mousePosLast = position;

                        // The requested size is the pointer minus the grab offsets; non-positive
                        // results are ignored, and when SetDispSize returns false the control,
                        // panel and rulers stay unchanged.
                        double w1 = position.X - dw;
                        double h1 = position.Y - dh;

                        if (w1 > 0 && h1 > 0)
                        {
                            if (CurEditCtrl.m_ele != null && CurEditCtrl.m_ele.IsLock)
                            {
                                return;
                            }

                            // The control takes its width and height back from the element, so it
                            // shows whatever size SetDispSize settled on.
                            if (CurEditCtrl.m_ele.SetDispSize(w1, h1))
                            {
                                CurEditCtrl.Width = CurEditCtrl.m_ele.RWidth;
                                CurEditCtrl.Height = CurEditCtrl.m_ele.RHeight;

                                //更新属性面板数据：当数据到达控制范围才变化
                                CurEditCtrl.PosSizeAttr.ViewToAttr("LocationAttrWidth", CurEditCtrl.m_ele.ElementWidth, false);
                                CurEditCtrl.PosSizeAttr.ViewToAttr("LocationAttrHeight", CurEditCtrl.m_ele.ElementHeight, false);

                                SView.HorzRuler.SetSelectPos(true, (int)CurEditCtrl.m_ele.DispLeft, (int)CurEditCtrl.m_ele.RWidth);
                                SView.VertRuler.SetSelectPos(true, (int)CurEditCtrl.m_ele.DispTop, (int)CurEditCtrl.m_ele.RHeight);
                            }
                        }
                    }
                    break;

                case MOUSE_STATUS.Rotate:
                    break;
            }
        }

        public void CanvasMouseUp(object sender, MouseButtonEventArgs e)
        {
            DoMouseUp(sender, e.GetPosition(sender as Canvas));
        }

        /// <summary>
        /// Ends the current gesture: a band selection, resize or move is committed, then the status
        /// returns to None and the band rectangle is removed. CanvasMouseEnter also calls it for a
        /// button released outside the canvas.
        /// </summary>
        void DoMouseUp(object sender, Point endPoint)
        {
            switch (mouseStatus)
            {
                case MOUSE_STATUS.Select:
                    // Without Shift the band's result replaces any earlier selection.
                    if (System.Windows.Input.Keyboard.Modifiers != ModifierKeys.Shift)
                    {
                        UnSelectExcept(null);
                    }

                    // A press and release at the same point selects nothing.
                    if (!m_InnSelectStartPosition.Equals(endPoint))
                    {
                        // A Rect built from two corner points already spans them in any drag
                        // direction; the two diagonal cases below rebuild the same rectangle
                        // explicitly.
                        Rect r = new Rect(m_InnSelectStartPosition, endPoint);
                        if (endPoint.X > m_InnSelectStartPosition.X && endPoint.Y > m_InnSelectStartPosition.Y)
                        {
                            r = new Rect(m_InnSelectStartPosition.X, m_InnSelectStartPosition.Y, endPoint.X - m_InnSelectStartPosition.X, endPoint.Y - m_InnSelectStartPosition.Y);
                        }
                        else if (endPoint.X < m_InnSelectStartPosition.X && endPoint.Y < m_InnSelectStartPosition.Y)
                        {
                            r = new Rect(endPoint.X, endPoint.Y, m_InnSelectStartPosition.X - endPoint.X, m_InnSelectStartPosition.Y - endPoint.Y);
                        }

                        // cnt counts the band hits so the edit and align tools reflect how many
                        // elements were picked.
                        int cnt = 0;
                        foreach (BRAVATIXBaseControl KMCtrl in KMCtrlList)
                        {
                            if (KMCtrl.m_ele != null)
                            {
                                ElementBase e1 = KMCtrl.m_ele as ElementBase;
                                Rect r1 = new Rect(e1.DispLeft, e1.DispTop, e1.RWidth, e1.RHeight);
                                if (r.IntersectsWith(r1))
                                {
                                    // Only elements without a ParentID, or composites, can be
                                    // band-selected; other children are skipped even when they
                                    // intersect.
                                    if (string.IsNullOrEmpty(e1.ParentID) || e1.Type == ELEMENTTYPE.COMPOSITE)
                                    {
                                        KMCtrl.SetSelected();
                                        cnt++;
                                    }
                                }
                            }
                        }

                        // Alignment needs at least two selected elements, the other edit tools
                        // one.
                        ToolsElementAlignEnabled = cnt > 1;
                        ToolsElementEditEnabled = cnt > 0;
                    }
                    break;

                case MOUSE_STATUS.Size:
                    // A resize is committed only when the pointer ended at least the threshold
                    // away from the press point; the final size is applied again from the release
                    // point.
                    if (CurEditCtrl != null && SizeChangeEnough(endPoint, mousePosStart))
                    {
                        // Same grab-offset arithmetic as during the drag, but without the
                        // positive-size check.
                        double w1 = endPoint.X - dw;
                        double h1 = endPoint.Y - dh;

                        {
                            CurEditCtrl.m_ele.SetDispSize(w1, h1);

                            CurEditCtrl.PosSizeAttr.ViewToAttr("LocationAttrWidth", CurEditCtrl.m_ele.ElementWidth, false);
                            CurEditCtrl.PosSizeAttr.ViewToAttr("LocationAttrHeight", CurEditCtrl.m_ele.ElementHeight, false);
                            CurEditCtrl.Width = CurEditCtrl.m_ele.RWidth;
                            CurEditCtrl.Height = CurEditCtrl.m_ele.RHeight;
                            // The bitmap is marked dirty and repainted here because the drag only
                            // resized the control.
                            CurEditCtrl.m_ele.SetBmpDirty();
                            CurEditCtrl.InvalidateVisual();

                            // Tables and composites keep their own attribute panels, which are
                            // refreshed from the resized element.
                            BRAVATIXTableControl kmtable = CurEditCtrl as BRAVATIXTableControl;
                            if (kmtable != null)
                            {
                                kmtable.m_tableAttr.SetAttrs(kmtable.m_ele, false);
                            }
                            else
                            {
                                BRAVATIXCompositeControl kmcomposite = CurEditCtrl as BRAVATIXCompositeControl;
                                if (kmcomposite != null)
                                {
                                    kmcomposite.m_tableAttr?.SetAttrs(kmcomposite.m_ele, false);
                                }
                            }

                            SView.HorzRuler.SetSelectPos(true, (int)CurEditCtrl.m_ele.DispLeft, (int)CurEditCtrl.m_ele.RWidth);
                            SView.VertRuler.SetSelectPos(true, (int)CurEditCtrl.m_ele.DispTop, (int)CurEditCtrl.m_ele.RHeight);
                            InsertUndo();
                        }
                    }
                    break;

                case MOUSE_STATUS.Move:
                    // A move is already applied during the drag; here it only earns an undo entry
                    // when it travelled the threshold from the press point.
                    if (CurEditCtrl != null && SizeChangeEnough(endPoint, mousePosStart))
                    {
                        InsertUndo();
                    }
                    break;
            }

            // The status is reset after every gesture, and the arrow comes back unless a draw tool
            // is still armed.
            mouseStatus = MOUSE_STATUS.None;

            if (CurDrawTool == ELEMENTTYPE.UNDEF)
            {
                SetCursor(Cursors.Arrow);
            }

            // The band rectangle is shrunk to 1 by 1 and taken off the canvas, ready for reuse on
            // the next press on empty canvas.
            if (m_InnSelectFlag)
            {
                m_InnSelectFlag = false;
                if (m_InnSelectShape != null)
                {
                    Canvas c = sender as Canvas;
                    //复位
                    m_InnSelectShape.Opacity = 1;
                    m_InnSelectShape.Width = 1;
                    m_InnSelectShape.Height = 1;

                    if (c.Children.Contains(m_InnSelectShape))
                    {
                        c.Children.Remove(m_InnSelectShape);
                    }
                }
            }
        }

        /// <summary>
        /// 添加元素：通过鼠标绘制的方式
        /// </summary>
        void MakeNewElement(ELEMENTTYPE ctool, int subtool, Point p)
        {
            // CurBmpContent is passed whatever the tool; only the image and logo handlers assign
            // it.
            ElementBase se = ElementCreate.CreateElement(ctool, subtool, p, MyLabel, CurBmpContent);
            if (se != null)
            {
                UnSelectExcept(null);

                se.MkElementId();
                ElementCreate.MkElementNewName(se);
                // Index is the count before the add, which is the new element's list position.
                se.Index = MyLabel.Elements.Count;
                MyLabel.Elements.Add(se);            //先加来分配ID

                //为创建的元素赋予正确的位置
                //在加入标签时已经坐了缩放变换，这里仅仅对鼠标位置进行必要的转换
                se.SetScalePos(MyLabel.scale, MyLabel.homex, MyLabel.homey);
                // The click point overrides the display position after SetScalePos, so the element
                // appears where the mouse went down.
                se.DispLeft = (float)p.X;
                se.DispTop = (float)p.Y;

                // The control is marked dirty and repainted so it draws its first bitmap, then
                // becomes the single selection; the snapshot follows so one undo removes the
                // element.
                CurEditCtrl = AddControlForElement(se);
                CurEditCtrl.SetDirty();
                CurEditCtrl.InvalidateVisual();
                SetCurrentCtrl(CurEditCtrl);
                mouseStatus = MOUSE_STATUS.None;
                InsertUndo();
            }
        }

        /// <summary>
        /// Threshold test for moves and resizes: true when either axis moved by at least MM2Px(1)
        /// times the label's scale, in either direction. E.g. with a threshold of 8, a move of 5
        /// right and 9 up passes, while 5 and 5 does not.
        /// </summary>
        bool SizeChangeEnough(Point p1, Point p2)
        {
            double dx = p1.X - p2.X;
            double dy = p1.Y - p2.Y;

            double n = UnitConvert.MM2Px(1) * MyLabel.scale;

            if (dx >= n || dx <= -n || dy >= n || dy <= -n)
            {
                return true;
            }

            return false;
        }

        #endregion

        // For example, creates a Rectangle.
        public static Shape CreateSelectShape()
        {
            return new Rectangle() { Fill = null, Stroke = Brushes.Red, StrokeThickness = 1 };
        }

        /// <summary>
        /// Selects every element without a ParentID and every composite, the same rule the band
        /// selection in DoMouseUp uses, then sets the edit and align tools from the count.
        /// </summary>
        public void SelectAll()
        {
            UnSelectExcept(null);
            int cnt = 0;
            foreach (BRAVATIXBaseControl KMCtrl in KMCtrlList)
            {
                if (KMCtrl.m_ele != null)
                {
                    ElementBase e1 = KMCtrl.m_ele as ElementBase;
                    if (string.IsNullOrEmpty(e1.ParentID) || e1.Type == ELEMENTTYPE.COMPOSITE)
                    {
                        KMCtrl.SetSelected();
                        cnt++;
                    }
                }
            }

            ToolsElementAlignEnabled = cnt > 1;
            ToolsElementEditEnabled = cnt > 0;
        }

        /// <summary>
        /// Makes ctrl current: selects it, drops the other selections unless bSingle is false,
        /// updates tool states, marks only its layer item, rebuilds the attribute panel and points
        /// the rulers at it.
        /// </summary>
        public void SetCurrentCtrl(BRAVATIXBaseControl ctrl, bool bSingle = true)
        {
            ctrl.SetSelected();
            if (bSingle)
            {
                UnSelectExcept(ctrl);
            }

            // The counts come from MyLabel.GetSelectList, not from the controls, so they reflect
            // what the model marks as selected.
            ToolsElementEditEnabled = MyLabel.GetSelectList().Count > 0;
            ToolsElementAlignEnabled = MyLabel.GetSelectList().Count > 1;
            foreach (var l in LayerItems)
            {
                l.IsSelect = false;
            }

            ctrl.LayerItem.IsSelect = true;
            ChangeCurrentCtrl(ctrl);
            // For the label layer the rulers span the label's whole display area.
            if (ctrl.m_ele == null)
            {
                SView.HorzRuler.SetSelectPos(true, MyLabel.DispLeft(), MyLabel.DisplayTWidth());
                SView.VertRuler.SetSelectPos(true, MyLabel.DispTop(), MyLabel.DisplayHeight());
            }
            else
            {
                SView.HorzRuler.SetSelectPos(true, (int)ctrl.m_ele.DispLeft, (int)ctrl.m_ele.RWidth);
                SView.VertRuler.SetSelectPos(true, (int)ctrl.m_ele.DispTop, (int)ctrl.m_ele.RHeight);
            }
        }

        /// <summary>
        /// Logs the switch with the control name and display position, enables the font and
        /// text-align tools only for ElementText, then shows the control's attributes.
        /// </summary>
        public void ChangeCurrentCtrl(BRAVATIXBaseControl ctrl)
        {
            string t = @"C!->" + ctrl.Name;
            if (ctrl.m_ele != null)
            {
                t += @"," + ctrl.m_ele.DispLeft.ToString() + @":" + ctrl.m_ele.DispTop.ToString();
            }

            PelriRio.Utils.Clog.V(t);

            ToolsFontEnabled = ctrl.m_ele != null && ctrl.m_ele is ElementText;
            ToolsTextAlignEnabled = ctrl.m_ele != null && ctrl.m_ele is ElementText;
            ChangeAttrView(ctrl);
        }

        /// <summary>
        /// Cell counterpart of ChangeAttrView: rebuilds the panel from the cell control's attribute
        /// views only when it differs from the last one shown, repaints the table and records the
        /// cell in CurEditCell, leaving CurEditCtrl on the table. It takes no pending undo
        /// snapshot.
        /// </summary>
        public void ChangeCurrentCell(BRAVATIXBaseControl ctrl)
        {
            ToolsFontEnabled = ctrl.m_ele != null && ctrl.m_ele is ElementText;
            ToolsTextAlignEnabled = ctrl.m_ele != null && ctrl.m_ele is ElementText;

            if (lastECtrl != ctrl)
            {
                SView.StkAttr.Children.Clear();
                ctrl.Attrs.ForEach(x =>
                {
                    SView.StkAttr.Children.Add(x);
                    if (x is Attr_Base attr)
                    {
                        attr.Refresh();
                    }
                }
                );
                lastECtrl = ctrl;
                CurEditCtrl.InvalidateVisual();
                CurEditCell = ctrl;
            }
        }

        /// <summary>
        /// Swaps the attribute panel to ctrl's attribute views, refreshing each Attr_Base, and
        /// makes ctrl current; a second call with the same control does nothing.
        /// </summary>
        private void ChangeAttrView(BRAVATIXBaseControl ctrl)
        {
            if (lastECtrl != ctrl)
            {
                // A pending change is snapshotted before the panel changes, so edits made through
                // the previous panel become their own undo step.
                if (MNeedSaveUndo)
                {
                    InsertUndo(); //让上一个保存一下
                }

                SView.StkAttr.Children.Clear();
                ctrl.Attrs.ForEach(x =>
                {
                    SView.StkAttr.Children.Add(x);
                    if (x is Attr_Base attr)
                    {
                        attr.Refresh();
                    }
                }
                );
                lastECtrl = ctrl;
                CurEditCtrl = ctrl;
            }
        }

        /// <summary>
        /// Shows a new cell control for the replaced cell element, then sets OnlyChangeCell on the
        /// current table control before repainting it.
        /// </summary>
        internal void ReplaceCurCellElement(KMCellBody cell, ElementBase e)
        {
            BRAVATIXBaseControl kmnew = BRAVATIXCellControl.BuildCellCtrl(this, e, CurEditCtrl, cell);
            ChangeCurrentCell(kmnew);
            BRAVATIXTableControl kmtable = CurEditCtrl as BRAVATIXTableControl;
            if (kmtable != null)
            {
                kmtable.SetDirty();
                kmtable.OnlyChangeCell = true;
                kmtable.InvalidateVisual();
            }
        }

        /// <summary>
        /// Deselects every element control except cb and repaints those that changed; pass null to
        /// clear them all. The label layer is never touched because it has no element.
        /// </summary>
        private void UnSelectExcept(BRAVATIXBaseControl cb)
        {
            foreach (BRAVATIXBaseControl KMCtrl in KMCtrlList)
            {
                if (KMCtrl != cb && KMCtrl.m_ele != null && KMCtrl.m_ele.IsSelected)
                {
                    KMCtrl.m_ele.UnSelect(false);
                    KMCtrl.InvalidateVisual();
                }
            }
        }
        /// <summary>
        /// Same as UnSelectExcept(null).
        /// </summary>
        internal void UnSelectAll()
        {
            foreach (BRAVATIXBaseControl KMCtrl in KMCtrlList)
            {
                if (KMCtrl.m_ele != null && KMCtrl.m_ele.IsSelected)
                {
                    KMCtrl.m_ele.UnSelect(false);
                    KMCtrl.InvalidateVisual();
                }
            }
        }

        #region 菜单相关操作

        /// <summary>
        /// Parent must be the MainViewModel; the gray state covers the view only while the parent
        /// creates the label.
        /// </summary>
        public void MnuFile_New(object sender, RoutedEventArgs e)
        {
            IsGray = true;
            MainViewModel mylvm = Parent as MainViewModel;
            mylvm.DoNewLabelModel();
            IsGray = false;
        }

        public void MnuFile_Open(object sender, RoutedEventArgs e)
        {
            IsGray = true;
            MainViewModel mylvm = Parent as MainViewModel;
            mylvm.DoOpenLabelModelWithDlg();
            IsGray = false;
        }

        public void MnuFile_Save(object sender, RoutedEventArgs e)
        {
            DoSaveLabel();
        }

        /// <summary>
        /// Memory-sourced labels are not written to disk; the hosting dialog is closed with a true
        /// result instead. File labels go through LabelSave, and only a successful save clears the
        /// edit cache for the possibly new path and resets the unsaved flag.
        /// </summary>
        void DoSaveLabel()
        {
            if (m_labelfrom == LABELFROM.MEMORY)
            {
                WpfDialogEditViewModel wd = Parent as WpfDialogEditViewModel;
                if (wd != null)
                {
                    wd.SView.DialogResult = true;
                }
            }
            else
            {
                LabelSave saveas = new LabelSave();
                if (saveas.SaveFile(MyLabel, ref m_path, ref m_labelfrom, m_url))
                {
                    Global.G_mainView.ClearEditCache(m_path);
                    SetNoUpdate();
                }
            }
        }

        /// <summary>
        /// Save-as differs from save by the extra true argument and by always going through
        /// LabelSave, even for memory-sourced labels.
        /// </summary>
        public void MnuFile_SaveAs(object sender, RoutedEventArgs e)
        {
            LabelSave saveas = new LabelSave();
            if (saveas.SaveFile(MyLabel, ref m_path, ref m_labelfrom, m_url, true))
            {
                Global.G_mainView.ClearEditCache(m_path);
                SetNoUpdate();
            }
        }

        /// <summary>
        /// Runs the print dialog with DrawsBase.ForPrint set; the finally block resets it and the
        /// gray state even if the dialog throws. Afterwards serial positions are reloaded, and a
        /// reported change triggers a full re-evaluation, otherwise only a redraw.
        /// </summary>
        public void MnuFile_Print(object sender, RoutedEventArgs e)
        {
            //新界面打印方式
            PrintViewModel pwm = null;
            try
            {
                IsGray = true;
                PelriRio.draws.DrawsBase.ForPrint = true;
                pwm = new PrintViewModel(this, MyLabel, MyLabel.dataSet, null);
                WelviVia.Config.Boot.Manager.ShowDialog(pwm);

                // The print dialog may ask for a save, after which the bound status properties are
                // refreshed from the model.
                if (pwm.NeedSaveLabel)
                {
                    DoSaveLabel();
                    UpdateLabelStatus();
                }
            }
            finally
            {
                PelriRio.draws.DrawsBase.ForPrint = false;
                IsGray = false;
            }

            // HasSerial is checked first, so LoadPosValue is not reached for a label without
            // serial numbers.
            if (MyLabel.HasSerial() && MyLabel.SerialSet.LoadPosValue(MyLabel))
            {
                RefreshDataAndView();
            }
            else
            {
                RefreshShowView();
            }
            SView.Focus();
        }

        /// <summary>
        /// Re-evaluates the label with Eval_edit(true), reshows the attribute panels of content
        /// controls reached through the layer list, then forces a full redraw.
        /// </summary>
        public void RefreshDataAndView()
        {
            MyLabel.Eval_edit(true);

            //刷新属性视图表中的固定值
            foreach (LayerItem li in LayerItems)
            {
                BRAVATIXContentControl kmc = li.refctrl as BRAVATIXContentControl;
                if (kmc != null)
                {
                    kmc.ReshowAttr();
                }
            }

            RefreshShowView();
        }

        /// <summary>
        /// Marks eval and view dirty so the next draw re-evaluates and recreates every control at
        /// the current zoom.
        /// </summary>
        public void RefreshShowView()
        {
            isEvalDirty = true;
            isViewDirty = true;
            //更新需要基于最新的ScaleFactor
            InnerShowLabelWithCurrentScale();
        }

        public void MnuFile_Test(object sender, RoutedEventArgs e)
        {
            IsGray = true;
            TestDragHelper wdialog = new TestDragHelper();
            wdialog.ShowDialog();
            IsGray = false;
        }

        /// <summary>
        /// Closes only after CanBeClose agrees, clearing this path's edit cache first.
        /// </summary>
        public void MnuFile_Close(object sender, RoutedEventArgs e)
        {
            if (CanBeClose())
            {
                Global.G_mainView.ClearEditCache(m_path);
                RequestClose();
            }
        }

        public void MnuFile_CloseAll(object sender, RoutedEventArgs e)
        {
            Global.G_mainView.CloseAllLabelView();
        }

        /// <summary>
        /// 撤销操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void MnuEdit_Undo(object sender, RoutedEventArgs e)
        {
            // The scale is saved because the undo replaces MyLabel with a new instance loaded from
            // XML; it is restored before the redraw so the zoom does not jump.
            float saveScale = MyLabel.scale;
            if (ActionUndo())
            {
                MyLabel.scale = saveScale;
                isEvalDirty = true;
                isViewDirty = true;
                MNeedSaveUndo = false;
                InnerShowLabelWithCurrentScale();
                RefreshCurrentCtrl();

                Global.GFreeMemory();
                // SetUpdate raises MNeedSaveUndo, which is cleared again so the restored state is
                // not snapshotted as a fresh edit on the next panel switch.
                SetUpdate("撤销");
                MNeedSaveUndo = false;
            }
        }
        /// <summary>
        /// Redo mirrors undo: keep the scale, reload, redraw fully, restore the selection, then
        /// mark the label changed without leaving a snapshot pending.
        /// </summary>
        public void MnuEdit_Recover(object sender, RoutedEventArgs e)
        {
            float saveScale = MyLabel.scale;

            if (ActionRecover())
            {
                MyLabel.scale = saveScale;
                isEvalDirty = true;
                isViewDirty = true;
                MNeedSaveUndo = false;
                InnerShowLabelWithCurrentScale();
                RefreshCurrentCtrl();

                Global.GFreeMemory();
                SetUpdate("恢复");
                MNeedSaveUndo = false;
            }
        }

        //撤销或恢复后，需要刷新当前的选择状态(必须先完成视图刷新)
        private void RefreshCurrentCtrl()
        {
            MNeedSaveUndo = false;

            // The selection is found again by the ID of the element last shown in the attribute
            // panel, since every control and element is a new instance after a reload.
            if (lastECtrl != null && lastECtrl.m_ele != null)
            {
                string id = lastECtrl.m_ele.ID;
                if (id != null)
                {
                    ElementBase e = MyLabel.InnerElementFindById(id);
                    // When the element has a ParentID naming a table, the cell with this ID is
                    // looked up and a fresh cell control is built against that table's new control
                    // and shown.
                    if (e != null && !BRAVATIXString.IsNullOrEmpty(e.ParentID))
                    {
                        string PaId = e.ParentID;
                        ElementTable t1 = MyLabel.GetElementById(PaId) as ElementTable;
                        if (t1 != null)
                        {
                            KMCellBody cell = t1.GetCellByCellID(id);

                            //这时通过方法BuildCellCtrl重建出新的单元格控件
                            foreach (BRAVATIXBaseControl kmc in KMCtrlList)
                            {
                                if (kmc.m_ele != null && PaId.Equals(kmc.m_ele.ID))
                                {
                                    BRAVATIXBaseControl kmen = BRAVATIXCellControl.BuildCellCtrl(this, e, kmc, cell);
                                    ChangeCurrentCell(kmen);
                                    return;
                                }
                            }
                        }
                    }

                    // Otherwise the top-level control with the same ID becomes current.
                    foreach (BRAVATIXBaseControl kmc in KMCtrlList)
                    {
                        if (kmc.m_ele != null && id.Equals(kmc.m_ele.ID))
                        {
                            SetCurrentCtrl(kmc);
                            return;
                        }
                    }
                }

                // When the element no longer exists, the label layer is selected instead.
                if (LabelLayer != null)
                {
                    SetCurrentCtrl(LabelLayer);
                }
            }
            else
            {
                // When nothing, or only the label layer, was shown last, the panels on screen are
                // bound to the new MyLabel instance.
                foreach (var e in SView.StkAttr.Children)
                {
                    if (e is Attr_Base attr)
                    {
                        attr.SetLabelAttrs(MyLabel);
                    }
                }
            }
        }
        /// <summary>
        /// 跟踪标签元素集相关操作的历史(历史深度20) -- 修改、增加、删除
        /// </summary>
        public void InsertUndo()
        {
            // Each snapshot is the whole label serialized to XML. The last entry stands for the
            // state now shown, so undo drops it and reloads the one before.
            string nowxml = MyLabel.ToXml();

            // The history holds at most 20 entries, dropping the oldest first, so the baseline is
            // lost after enough edits.
            if (UndoHisLabels.Count >= 20)
            {
                UndoHisLabels.RemoveAt(0);
            }
            UndoHisLabels.Add(nowxml);
            // A new edit clears redo, so states that were undone cannot be recovered after it.
            RecoverHisLabels.Clear();
            ToolsRecoverEnabled = false;

            // Undo needs two entries, the current state and one to return to; a lone baseline
            // keeps it disabled and, through the early return, leaves the label unmarked.
            if (UndoHisLabels.Count > 1)
            {
                ToolsUndoEnabled = true;
            }

            if (UndoHisLabels.Count <= 1)
            {
                return;
            }
            SetUpdate("设置");
            MNeedSaveUndo = false;
        }

        /// <summary>
        /// Undo and redo stacks of XML snapshots, each with its top at the end of the list.
        /// </summary>
        public List<string> UndoHisLabels = new List<string>();
        public List<string> RecoverHisLabels = new List<string>();

        /// <summary>
        /// Moves the current snapshot to the redo list and reloads the previous one. E.g. undo
        /// [A,B,C] with redo []: redo becomes [C], undo [A,B], and B is loaded; a second undo
        /// leaves [A], loads A and disables undo. Returns false when undo is disabled or the list
        /// is empty.
        /// </summary>
        public bool ActionUndo()
        {

            if (!ToolsUndoEnabled)
            {
                return false;
            }

            if (UndoHisLabels.Count <= 0)
            {
                return false;
            }
            PelriRio.Utils.Clog.V(@"撤销：" + RecoverHisLabels.Count.ToString() + @"->" + UndoHisLabels.Count.ToString());



            // Redo history is capped at 99 entries, dropping the oldest first.
            if (RecoverHisLabels.Count >= 99)
            {
                RecoverHisLabels.RemoveAt(0);
            }
            string s = UndoHisLabels[UndoHisLabels.Count - 1];
            RecoverHisLabels.Add(s);
            UndoHisLabels.RemoveAt(UndoHisLabels.Count - 1);

            // Undo stays enabled only while two or more snapshots remain, since the last one is
            // the state being loaded.
            if (UndoHisLabels.Count <= 1)
            {
                ToolsUndoEnabled = false;
            }

            if (RecoverHisLabels.Count > 0)
            {
                ToolsRecoverEnabled = true;
            }

            // With the list now empty there is nothing to load, and false is returned after the
            // move.
            if (UndoHisLabels.Count <= 0)
            {
                return false;
            }

            // The reloaded model gets the current data table back, so undo keeps the attached
            // data.
            DataTable lastds = MyLabel?.dataSet;

            s = UndoHisLabels[UndoHisLabels.Count - 1];
            MyLabel = LabelModel.LoadFromXml(s);
            MyLabel.dataSet = lastds;

            return true;
        }

        /// <summary>
        /// Moves the newest redo snapshot back onto the undo list and loads it, keeping the current
        /// data table. E.g. undo [A] with redo [C,B]: B is loaded, undo becomes [A,B] and redo [C].
        /// </summary>
        public bool ActionRecover()
        {

            if (!ToolsRecoverEnabled)
            {
                return false;
            }

            if (RecoverHisLabels.Count <= 0)
            {
                return false;
            }
            PelriRio.Utils.Clog.V(@"恢复：" + RecoverHisLabels.Count.ToString() + @"->" + UndoHisLabels.Count.ToString());

            string s = RecoverHisLabels[RecoverHisLabels.Count - 1];
            RecoverHisLabels.RemoveAt(RecoverHisLabels.Count - 1);

            UndoHisLabels.Add(s);

            if (RecoverHisLabels.Count <= 0)
            {
                ToolsRecoverEnabled = false;
            }

            if (UndoHisLabels.Count > 0)
            {
                ToolsUndoEnabled = true;
            }

            DataTable lastds = MyLabel?.dataSet;
            MyLabel = LabelModel.LoadFromXml(s);
            MyLabel.dataSet = lastds;

            return true;
        }

        /// <summary>
        /// The toggle goes through PosSizeAttr.ViewToAttr rather than writing the element directly.
        /// </summary>
        public void MnuEdit_Lock(object sender, RoutedEventArgs e)
        {
            if (CurEditCtrl != null && CurEditCtrl.m_ele != null)
            {
                CurEditCtrl.PosSizeAttr.ViewToAttr("LocationAttrLock", !CurEditCtrl.m_ele.IsLock);
            }
        }

        public void MnuEdit_Rotate(object sender, RoutedEventArgs e)
        {
            if (CurEditCtrl != null && CurEditCtrl.m_ele != null)
            {
                // Rotation cycles through 0 to 3; e.g. 3 becomes 0.
                int newr = (CurEditCtrl.m_ele.Rotation + 1) % 4;
                CurEditCtrl.PosSizeAttr.ViewToAttr("LocationAttrRotation", newr);
            }
        }

        /// <summary>
        /// A successful group or ungroup is followed by a full control rebuild and then a snapshot.
        /// </summary>
        public void MnuEdit_Group(object sender, RoutedEventArgs e)
        {
            if (ElementCreate.MakeComposite(MyLabel))
            {
                RefreshShowView();
                InsertUndo();
            }
        }

        public void MnuEdit_Ungroup(object sender, RoutedEventArgs e)
        {
            if (ElementCreate.DisComposite(MyLabel))
            {
                RefreshShowView();
                InsertUndo();
            }
        }

        /// <summary>
        /// After deleting, the last entry of LayerItems becomes current; with the layer list's
        /// reversed order that is the bottom-most remaining control, or the label layer when none
        /// remain.
        /// </summary>
        public void MnuEdit_Remove(object sender, RoutedEventArgs e)
        {
            if (CutCopyPaste.DeleteElements(this, MyLabel))
            {
                InsertUndo();
                //删除后指向最后一个元素
                LayerItem li = LayerItems[LayerItems.Count - 1];

                BRAVATIXBaseControl KMCtrl = GetControlBase(li);
                if (KMCtrl != null)
                {
                    SetCurrentCtrl(KMCtrl);
                }
            }
        }

        /// <summary>
        /// A snapshot is taken only when CutCopyPaste reports the replacement happened.
        /// </summary>
        public void ReplaceElement(ElementBase srce, ElementBase newe)
        {
            if (CutCopyPaste.ReplaceElement(this, MyLabel, srce, newe))
            {
                InsertUndo();
            }
        }

        public void MnuEdit_Cut(object sender, RoutedEventArgs e)
        {
            if (CutCopyPaste.CutElements(this, MyLabel))
            {
                InsertUndo();
                //删除后指向最后一个元素
                LayerItem li = LayerItems[LayerItems.Count - 1];

                BRAVATIXBaseControl KMCtrl = GetControlBase(li);
                if (KMCtrl != null)
                {
                    SetCurrentCtrl(KMCtrl);
                }
            }
        }

        /// <summary>
        /// Copying leaves the label unchanged, so no snapshot is taken.
        /// </summary>
        public void MnuEdit_Copy(object sender, RoutedEventArgs e)
        {
            CutCopyPaste.CopyElements(MyLabel);
        }

        /// <summary>
        /// Paste is called with zero offsets; a snapshot follows only when it reports success.
        /// </summary>
        public void MnuEdit_Paste(object sender, RoutedEventArgs e)
        {
            if (CutCopyPaste.PasteElements(this, 0, 0, 0))
            {
                InsertUndo();
            }
        }

        /// <summary>
        /// 相对首个元素左对齐
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void MnuEdit_AlignLeft(object sender, RoutedEventArgs e)
        {
            SetAlign(1);
        }

        /// <summary>
        /// 横向相对首个元素水平中对齐
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void MnuEdit_AlignHCenter(object sender, RoutedEventArgs e)
        {
            SetAlign(3);
        }

        /// <summary>
        /// 相对首个元素右对齐 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void MnuEdit_AlignRight(object sender, RoutedEventArgs e)
        {
            SetAlign(2);
        }

        /// <summary>
        /// 横向相对均匀排列元素 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void MnuEdit_AlignHArrange(object sender, RoutedEventArgs e)
        {
            SetAlign(7);
        }

        /// <summary>
        /// 相对首个元素上对齐 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void MnuEdit_AlignTop(object sender, RoutedEventArgs e)
        {
            SetAlign(4);
        }

        /// <summary>
        /// 横向相对首个元素垂直中对齐 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void MnuEdit_AlignVCenter(object sender, RoutedEventArgs e)
        {
            SetAlign(6);
        }

        /// <summary>
        /// 相对首个元素下对齐 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void MnuEdit_AlignBottom(object sender, RoutedEventArgs e)
        {
            SetAlign(5);
        }

        /// <summary>
        /// 纵向相对均匀排列元素
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void MnuEdit_AlignVArrange(object sender, RoutedEventArgs e)
        {
            SetAlign(8);
        }

        /// <summary>
        /// Aligns the selected, unlocked element controls. One element is aligned against the
        /// label's edges, or against its table cell while a cell is edited; several are aligned
        /// against one another. Op codes: 1 left, 2 right, 3 horizontal center, 4 top, 5 bottom, 6
        /// vertical center, 7 and 8 horizontal and vertical distribution.
        /// </summary>
        private void SetAlign(int op)
        {
            if (KMCtrlList.Count == 0)
            {
                return;
            }

            List<BRAVATIXBaseControl> ecs = new List<BRAVATIXBaseControl>(); //显示元素列表

            foreach (BRAVATIXBaseControl KMCtrl in KMCtrlList)
            {
                if (KMCtrl.m_ele != null)
                {
                    if (KMCtrl.m_ele.IsSelected && !KMCtrl.m_ele.IsLock)
                    {
                        ecs.Add(KMCtrl);
                    }
                }
            }

            int cnt = ecs.Count;
            if (cnt == 0)
            {
                return;
            }
            //单一元素对齐使用模板
            if (cnt == 1)
            {
                BRAVATIXBaseControl KMCtrl = ecs[0];

                // With a table selected and a cell edited, the op rewrites the cell element's
                // ParentAlign: ops 1 to 3 replace the low four bits with 0, 2 or 1, ops 4 to 6
                // replace the next four bits with 0x00, 0x30 or 0x10. E.g. 0x0031 with op 2
                // becomes 0x0030 plus 2, 0x0032. Ops 7 and 8 leave it unchanged.
                if (KMCtrl.m_ele is ElementTable && CurEditCell != null)
                {
                    ElementBase e1 = CurEditCell.m_ele;
                    // Without a cell the method returns before any snapshot.
                    if (CurEditCell.m_cell == null)
                    {
                        return;
                    }

                    switch (op)
                    {
                        case 1:
                            //相对左对齐 
                            e1.ParentAlign &= 0xFFF0;
                            break;

                        case 2:
                            //横向相对右对齐
                            e1.ParentAlign &= 0xFFF0;
                            e1.ParentAlign += 0x0002;
                            break;

                        case 3:
                            //相对水平中对齐
                            e1.ParentAlign &= 0xFFF0;
                            e1.ParentAlign += 0x0001;
                            break;

                        case 4:
                            //相对上对齐 
                            e1.ParentAlign &= 0xFF0F;
                            break;

                        case 5:
                            //横向相对下对齐 
                            e1.ParentAlign &= 0xFF0F;
                            e1.ParentAlign += 0x0030;
                            break;

                        case 6:
                            //横向相对垂直中对齐
                            e1.ParentAlign &= 0xFF0F;
                            e1.ParentAlign += 0x0010;
                            break;
                    }

                    CurEditCell.PosSizeAttr.ViewToAttr("LocationAttrAlign", e1.ParentAlign);
                    KMCtrl.InvalidateVisual();
                }
                else
                {
                    // One element against the label: DispLeft or DispTop is moved to the label's
                    // edge or center. E.g. label left 50 and width 400 with an element 100 wide
                    // under op 3: left = 50 + (400 - 100) / 2 = 200.
                    float labelw = MyLabel.DisplayWidth();
                    float labelh = MyLabel.DisplayHeight();

                    switch (op)
                    {
                        case 1:
                            //相对左对齐
                            KMCtrl.m_ele.DispLeft = MyLabel.DispLeft();
                            break;

                        case 2:
                            //横向相对右对齐
                            KMCtrl.m_ele.DispLeft = MyLabel.DispLeft() + labelw - KMCtrl.m_ele.RWidth;
                            break;

                        case 3:
                            //相对水平中对齐
                            KMCtrl.m_ele.DispLeft = MyLabel.DispLeft() + (labelw - KMCtrl.m_ele.RWidth) / 2;
                            break;

                        case 4:
                            //相对上对齐
                            KMCtrl.m_ele.DispTop = MyLabel.DispTop();
                            break;

                        case 5:
                            //横向相对下对齐 
                            KMCtrl.m_ele.DispTop = MyLabel.DispTop() + labelh - KMCtrl.m_ele.RHeight;
                            break;

                        case 6:
                            //横向相对垂直中对齐
                            KMCtrl.m_ele.DispTop = MyLabel.DispTop() + (labelh - KMCtrl.m_ele.RHeight) / 2;
                            break;

                        // For one element, ops 7 and 8 stretch it to the label's full width or
                        // height and move it to the label's left or top edge.
                        case 7:
                            //相对左(右)对齐 
                            KMCtrl.m_ele.RWidth = labelw;
                            KMCtrl.PosSizeAttr.ViewToAttr("LocationAttrSize", new Point(KMCtrl.m_ele.ElementWidth, KMCtrl.m_ele.ElementHeight));
                            KMCtrl.m_ele.DispLeft = MyLabel.DispLeft();
                            break;

                        case 8:
                            //相对上(下)对齐
                            KMCtrl.m_ele.RHeight = labelh;
                            KMCtrl.PosSizeAttr.ViewToAttr("LocationAttrSize", new Point(KMCtrl.m_ele.ElementWidth, KMCtrl.m_ele.ElementHeight));
                            KMCtrl.m_ele.DispTop = MyLabel.DispTop();
                            break;
                    }

                    // After any single-element op the position panel gets both coordinates at
                    // once.
                    KMCtrl.PosSizeAttr.ViewToAttr("LocationAttrPos", new Point(KMCtrl.m_ele.ElementLeft, KMCtrl.m_ele.ElementTop));
                }
            }
            else
            {
                // KMCtrl marks the anchor element that keeps its position; the center cases never
                // set it, so every element moves there.
                BRAVATIXBaseControl KMCtrl = null;

                switch (op)
                {
                    case 1:
                        {
                            //横向相对左对齐
                            float xl3 = float.MaxValue;
                            // Left align: the element with the smallest left edge is the anchor
                            // and the others take its left edge. Right, top and bottom follow the
                            // same pattern with their own edge.
                            foreach (BRAVATIXBaseControl KMCtrl1 in ecs)
                            {
                                if (xl3 > KMCtrl1.m_ele.DispLeft)
                                {
                                    xl3 = KMCtrl1.m_ele.DispLeft;
                                    KMCtrl = KMCtrl1;
                                }
                            }
                            foreach (BRAVATIXBaseControl KMCtrl1 in ecs)
                            {
                                if (KMCtrl != KMCtrl1)
                                {
                                    KMCtrl1.m_ele.DispLeft = xl3;
                                }
                            }
                        }
                        break;

                    case 2:
                        {
                            //横向相对右对齐
                            float xl2 = float.MinValue;
                            // Right edges are matched by setting DispLeft to the anchor's right
                            // edge minus each element's own width.
                            foreach (BRAVATIXBaseControl KMCtrl1 in ecs)
                            {
                                if (xl2 < KMCtrl1.m_ele.DispRight)
                                {
                                    xl2 = KMCtrl1.m_ele.DispRight;
                                    KMCtrl = KMCtrl1;
                                }
                            }
                            foreach (BRAVATIXBaseControl KMCtrl1 in ecs)
                            {
                                if (KMCtrl != KMCtrl1)
                                {
                                    KMCtrl1.m_ele.DispLeft = xl2 - KMCtrl1.m_ele.RWidth;
                                }
                            }
                        }
                        break;

                    case 4:
                        {
                            //横向相对上对齐 
                            float xl4 = float.MaxValue;

                            foreach (BRAVATIXBaseControl KMCtrl1 in ecs)
                            {
                                if (xl4 > KMCtrl1.m_ele.DispTop)
                                {
                                    xl4 = KMCtrl1.m_ele.DispTop;
                                    KMCtrl = KMCtrl1;
                                }
                            }
                            foreach (BRAVATIXBaseControl KMCtrl1 in ecs)
                            {
                                if (KMCtrl != KMCtrl1)
                                {
                                    KMCtrl1.m_ele.DispTop = xl4;
                                }
                            }
                        }
                        break;

                    case 5:
                        {
                            //横向相对下对齐 
                            float xl1 = float.MinValue;

                            foreach (BRAVATIXBaseControl KMCtrl1 in ecs)
                            {
                                if (xl1 < KMCtrl1.m_ele.DispBottom)
                                {
                                    xl1 = KMCtrl1.m_ele.DispBottom;
                                    KMCtrl = KMCtrl1;
                                }
                            }
                            foreach (BRAVATIXBaseControl KMCtrl1 in ecs)
                            {
                                if (KMCtrl != KMCtrl1)
                                {
                                    KMCtrl1.m_ele.DispTop = xl1 - KMCtrl1.m_ele.RHeight;
                                }
                            }
                        }
                        break;

                    case 3:
                        {
                            //横向相对水平中对齐
                            float xl3 = float.MaxValue;
                            float xl2 = float.MinValue;

                            foreach (BRAVATIXBaseControl KMCtrl1 in ecs)
                            {
                                if (xl2 < KMCtrl1.m_ele.DispRight)
                                {
                                    xl2 = KMCtrl1.m_ele.DispRight;
                                }
                                if (xl3 > KMCtrl1.m_ele.DispLeft)
                                {
                                    xl3 = KMCtrl1.m_ele.DispLeft;
                                }
                            }

                            // Centers every element on the middle of the combined span. E.g. spans
                            // 10 to 50 and 30 to 110 give center 60, so a 40-wide element gets
                            // left 40.
                            float xall = (xl2 + xl3) / 2;
                            foreach (BRAVATIXBaseControl KMCtrl1 in ecs)
                            {
                                if (KMCtrl != KMCtrl1)
                                {
                                    KMCtrl1.m_ele.DispLeft = xall - KMCtrl1.m_ele.RWidth / 2;
                                }
                            }
                        }
                        break;

                    case 6:
                        {
                            //横向相对垂直中对齐 
                            float xl4 = float.MaxValue;
                            float xl1 = float.MinValue;

                            foreach (BRAVATIXBaseControl KMCtrl1 in ecs)
                            {
                                if (xl1 < KMCtrl1.m_ele.DispBottom)
                                {
                                    xl1 = KMCtrl1.m_ele.DispBottom;
                                }
                                if (xl4 > KMCtrl1.m_ele.DispTop)
                                {
                                    xl4 = KMCtrl1.m_ele.DispTop;
                                }
                            }

                            float xall = (xl1 + xl4) / 2;
                            foreach (BRAVATIXBaseControl KMCtrl1 in ecs)
                            {
                                if (KMCtrl != KMCtrl1)
                                {
                                    KMCtrl1.m_ele.DispTop = xall - KMCtrl1.m_ele.RHeight / 2;
                                }
                            }
                        }
                        break;

                    case 7:
                        //横向相对左右均分 
                        {
                            // Distribution needs at least three elements; with two there is
                            // nothing between the ends to space.
                            if (cnt <= 2)//表格元素至少三个才可均分
                            {
                                return;
                            }

                            // Sorted by left edge; the first and last elements stay put and only
                            // the inner ones move.
                            ecs.Sort(delegate(BRAVATIXBaseControl a, BRAVATIXBaseControl b) { return a.m_ele.DispLeft < b.m_ele.DispLeft ? -1 : 1; });

                            // Free space is the distance from the first element's right edge to
                            // the last one's left edge minus the inner widths, split into cnt - 1
                            // equal gaps. E.g. A spans 0 to 10, B is 20 wide, C starts at 100:
                            // (100 - 10 - 20) / 2 = 35, so B spans 45 to 65, leaving 35 before C.
                            float wall1 = ecs[cnt - 1].m_ele.DispLeft - ecs[0].m_ele.DispRight; //第一个最右边左边线 ― 最后一个的最左边右边线
                                                                                                //各元素的测量宽度
                            for (int i = 1; i < cnt - 1; i++)
                            {
                                wall1 -= ecs[i].m_ele.RWidth;
                            }

                            wall1 /= (cnt - 1);//间隙
                            for (int i = 1; i < cnt - 1; i++)
                            {
                                BRAVATIXBaseControl ej = ecs[i];
                                ej.m_ele.DispLeft = ecs[i - 1].m_ele.DispRight + wall1;
                            }
                        }
                        break;

                    case 8:
                        //横向相对上下均分 
                        {
                            if (cnt <= 2)//表格元素至少三个才可均分
                            {
                                return;
                            }

                            ecs.Sort(delegate(BRAVATIXBaseControl a, BRAVATIXBaseControl b) { return a.m_ele.DispTop < b.m_ele.DispTop ? -1 : 1; });

                            float wall1 = ecs[cnt - 1].m_ele.DispTop - ecs[0].m_ele.DispBottom; //第一个最上边线 ― 最后一个的最下边线
                                                                                                //各元素的测量高度
                            for (int i = 1; i < cnt - 1; i++)
                            {
                                wall1 -= ecs[i].m_ele.RHeight;
                            }

                            wall1 /= (cnt - 1);//间隙
                            for (int i = 1; i < cnt - 1; i++)
                            {
                                ecs[i].m_ele.DispTop = ecs[i - 1].m_ele.DispBottom + wall1;
                            }
                        }
                        break;
                }

                // Multi-element results are pushed to each element's X and Y attribute fields.
                foreach (BRAVATIXBaseControl KMCtrl1 in ecs)
                {
                    KMCtrl1.PosSizeAttr.ViewToAttr("LocationAttrX", KMCtrl1.m_ele.ElementLeft);
                    KMCtrl1.PosSizeAttr.ViewToAttr("LocationAttrY", KMCtrl1.m_ele.ElementTop);
                }
            }

            // Every alignment that gets this far ends with a snapshot and a ruler update.
            InsertUndo();

            if (CurEditCtrl != null && CurEditCtrl.m_ele != null)
            {
                SView.HorzRuler.SetSelectPos(true, (int)CurEditCtrl.m_ele.DispLeft, (int)CurEditCtrl.m_ele.RWidth);
                SView.VertRuler.SetSelectPos(true, (int)CurEditCtrl.m_ele.DispTop, (int)CurEditCtrl.m_ele.RHeight);
            }
        }

        /// <summary>
        /// 打开帮助文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void MnuHelp_Help(object sender, RoutedEventArgs e)
        {
            // Passes the address from BRAVATIXConfig.UrlHelp to Process.Start.
            ProcessStartInfo startInfo = new ProcessStartInfo(BRAVATIXConfig.UrlHelp());
            Process.Start(startInfo);
        }

        /// <summary>
        /// 显示跟踪记录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void MnuHelp_Log(object sender, RoutedEventArgs e)
        {
            WelviVia.dialog.WpfLogShow.ShowOrHide();
        }

        /// <summary>
        /// 显示配置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void MnuHelp_Config(object sender, RoutedEventArgs e)
        {
            WpfSystemConfig async = new WpfSystemConfig();
            async.ShowDialog();
        }

        /// <summary>
        /// 语言
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void MnuHelp_Language(object sender, RoutedEventArgs e)
        {
            DlgSetLanguage ldlg = new DlgSetLanguage();
            ldlg.ShowDialog();
        }

        /// <summary>
        /// 关于 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void MnuHelp_About(object sender, RoutedEventArgs e)
        {
            WpfAbout async = new WpfAbout();
            async.ShowDialog();
        }

        /// <summary>
        /// 检查打印机压缩支持
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void MnuHelp_CheckCompress(object sender, RoutedEventArgs e)
        {
            WpfShowCompressStatics async = new WpfShowCompressStatics(MyLabel);
            async.ShowDialog();
        }

        #endregion

        #region 字体的操作

        /// <summary>
        /// 字体选择
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void MnuFont_Font(object sender, RoutedEventArgs e)
        {
            // Font selection applies to the current element when it is an ElementFont, otherwise
            // to the edited cell of a current table. A confirmed choice notifies the font panel
            // and the control, then takes a snapshot.
            if (CurEditCtrl == null)
            {
                return;
            }

            ElementFont eb = CurEditCtrl.m_ele as ElementFont;
            if (eb != null)
            {
                WpfFontSelectDialog fontSelectView = new WpfFontSelectDialog()
                {
                    FontName = eb.FontName
                };

                if (fontSelectView.ShowDialog().Value)
                {
                    eb.FontName = fontSelectView.FontName;
                    PelriRio.Utils.Clog.V(@"FONT_AFTER_SELECT");

                    // Any control whose element is an ElementFont must be a BRAVATIXFontControl
                    // for this cast to work; the cell branch relies on the same rule.
                    BRAVATIXFontControl kmf = CurEditCtrl as BRAVATIXFontControl;
                    kmf.FontAttr.ViewToAttr("FontAttrChange", true, false);
                    CurEditCtrl.AttrToViewChanged("FontAttrChange", true);
                    InsertUndo();
                }
            }
            else
            {
                ElementTable et = CurEditCtrl.m_ele as ElementTable;
                if (et != null && CurEditCell != null)
                {
                    ElementFont cd = CurEditCell.m_ele as ElementFont;
                    if (cd != null)
                    {
                        WpfFontSelectDialog fontSelectView = new WpfFontSelectDialog()
                        {
                            FontName = cd.FontName
                        };
                        if (fontSelectView.ShowDialog().Value)
                        {
                            cd.FontName = fontSelectView.FontName;
                            PelriRio.Utils.Clog.V(@"FONT_AFTER_SELECT");

                            BRAVATIXFontControl kmf = CurEditCell as BRAVATIXFontControl;
                            kmf.FontAttr.ViewToAttr("FontAttrChange", true, false);
                            CurEditCell.AttrToViewChanged("FontAttrChange", true);
                            InsertUndo();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 放大字号
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void MnuFont_Larger(object sender, RoutedEventArgs e)
        {
            // Enlarges every selected, unlocked font element, then the edited table cell if there
            // is one. Styles 0 and 1 multiply FontSize by 1.1; other styles move one entry toward
            // index 0 of DrawsFont.fontSIZEs and take that entry's mmm size.
            bool bChanged = false;
            foreach (BRAVATIXBaseControl KMCtrl in KMCtrlList)
            {
                ElementBase e1 = KMCtrl.m_ele;
                if (e1 == null)
                {
                    continue;
                }
                if (!e1.IsSelected)
                {
                    continue;
                }

                if (e1.IsLock)
                {
                    continue;
                }

                ElementFont el1 = e1 as ElementFont;
                if (el1 != null)
                {
                    switch (el1.FontSizeStyle)
                    {
                        case 0:
                            // E.g. FontSize 10 becomes 11.
                            el1.FontSize *= 1.1f;
                            break;

                        case 1:
                            el1.FontSize *= 1.1f;
                            break;

                        default:
                            // At index 0 the method returns at once, leaving elements later in the
                            // list and the cell unchanged.
                            if (el1.FontIndex < 1)
                            {
                                return;
                            }

                            el1.FontIndex--;
                            el1.FontSize = DrawsFont.fontSIZEs[el1.FontIndex].mmm;
                            break;
                    }

                    // The bitmap is rebuilt before the width and height are read, so the position
                    // panel shows the size produced by the new font.
                    e1.RebuildBitmap();

                    BRAVATIXFontControl kmf = KMCtrl as BRAVATIXFontControl;
                    kmf.FontAttr.ViewToAttr("FontAttrChange", true, false);
                    KMCtrl.PosSizeAttr.ViewToAttr("LocationAttrWidth", e1.ElementWidth);
                    KMCtrl.PosSizeAttr.ViewToAttr("LocationAttrHeight", e1.ElementHeight);

                    bChanged = true;
                }
            }

            // CurEditCtrl is dereferenced here, so this command expects a current control.
            if (CurEditCtrl.m_ele is ElementTable && CurEditCell != null)
            {
                ElementFont el1 = CurEditCell.m_ele as ElementFont;
                if (el1 != null)
                {
                    switch (el1.FontSizeStyle)
                    {
                        case 0:
                            el1.FontSize *= 1.1f;
                            break;

                        case 1:
                            el1.FontSize *= 1.1f;
                            break;

                        default:
                            if (el1.FontIndex < 1)
                            {
                                return;
                            }

                            el1.FontIndex--;
                            el1.FontSize = DrawsFont.fontSIZEs[el1.FontIndex].mmm;
                            break;
                    }

                    CurEditCell.AttrToViewChanged("FontAttrChange", true);
                    bChanged = true;
                }
            }

            if (bChanged)
            {
                InsertUndo();
            }
        }

        /// <summary>
        /// 减小字号
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void MnuFont_Smaller(object sender, RoutedEventArgs e)
        {
            // Shrinks selected, unlocked font elements and then the edited cell: styles 0 and 1
            // multiply by 0.9 but refuse to go below 3 and 1 respectively, and other styles move
            // one entry toward the end of DrawsFont.fontSIZEs. E.g. 3.2 under style 0 would give
            // 2.88, below 3, so the method returns.
            bool bChanged = false;

            foreach (BRAVATIXBaseControl KMCtrl in KMCtrlList)
            {
                ElementBase e1 = KMCtrl.m_ele as ElementBase;
                if (e1 == null)
                {
                    continue;
                }
                if (!e1.IsSelected)
                {
                    continue;
                }

                if (e1.IsLock)
                {
                    continue;
                }

                ElementFont el1 = e1 as ElementFont;
                if (el1 != null)
                {
                    switch (el1.FontSizeStyle)
                    {
                        case 0:
                            if (el1.FontSize * 0.9f < 3)
                            {
                                return;
                            }
                            el1.FontSize *= 0.9f;
                            break;

                        case 1:
                            if (el1.FontSize * 0.9f < 1)
                            {
                                return;
                            }
                            el1.FontSize *= 0.9f;
                            break;

                        default:
                            if (el1.FontIndex + 1 >= DrawsFont.fontSIZEs.Length)
                            {
                                return;
                            }
                            el1.FontIndex++;
                            el1.FontSize = DrawsFont.fontSIZEs[el1.FontIndex].mmm;
                            break;
                    }

                    e1.RebuildBitmap();

                    BRAVATIXFontControl kmf = KMCtrl as BRAVATIXFontControl;
                    kmf.FontAttr.ViewToAttr("FontAttrChange", true, false);
                    KMCtrl.PosSizeAttr.ViewToAttr("LocationAttrWidth", e1.ElementWidth);
                    KMCtrl.PosSizeAttr.ViewToAttr("LocationAttrHeight", e1.ElementHeight);
                    bChanged = true;
                }
            }

            if (CurEditCtrl.m_ele is ElementTable && CurEditCell != null)
            {
                ElementFont el1 = CurEditCell.m_ele as ElementFont;
                if (el1 != null)
                {
                    switch (el1.FontSizeStyle)
                    {
                        case 0:
                            if (el1.FontSize * 0.9f < 3)
                            {
                                return;
                            }
                            el1.FontSize *= 0.9f;
                            break;

                        case 1:
                            if (el1.FontSize * 0.9f < 1)
                            {
                                return;
                            }
                            el1.FontSize *= 0.9f;
                            break;

                        default:
                            if (el1.FontIndex + 1 >= DrawsFont.fontSIZEs.Length)
                            {
                                return;
                            }
                            el1.FontIndex++;
                            el1.FontSize = DrawsFont.fontSIZEs[el1.FontIndex].mmm;
                            break;
                    }

                    CurEditCell.AttrToViewChanged("FontAttrChange", true);
                    bChanged = true;
                }
            }

            if (bChanged)
            {
                InsertUndo();
            }
        }

        /// <summary>
        /// 粗体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void MnuFont_Bold(object sender, RoutedEventArgs e)
        {
            // Toggles bold between 0 and 1 on the current font element, or on the edited cell when
            // the current control is a table.
            if (CurEditCtrl != null)
            {
                ElementFont eb = CurEditCtrl.m_ele as ElementFont;
                if (eb != null)
                {
                    eb.FontBold = eb.FontBold == 0 ? 1 : 0;

                    BRAVATIXFontControl kmf = CurEditCtrl as BRAVATIXFontControl;
                    kmf.FontAttr.ViewToAttr("FontAttrChange", true, false);
                    return;
                }
            }

            // Reached only when the current control holds no font element; the null-conditional
            // covers a missing current control.
            if (CurEditCtrl?.m_ele is ElementTable && CurEditCell != null)
            {
                ElementFont cd = CurEditCell.m_ele as ElementFont;
                if (cd != null)
                {
                    cd.FontBold = cd.FontBold == 0 ? 1 : 0;

                    BRAVATIXFontControl kmf = CurEditCell as BRAVATIXFontControl;
                    kmf.FontAttr.ViewToAttr("FontAttrChange", true, false);
                }
            }
        }

        /// <summary>
        /// 下划线
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void MnuFont_Underline(object sender, RoutedEventArgs e)
        {
            // Same toggle pattern as bold, applied to underline.
            if (CurEditCtrl != null)
            {
                ElementFont eb = CurEditCtrl.m_ele as ElementFont;
                if (eb != null)
                {
                    eb.FontUnderline = eb.FontUnderline == 0 ? 1 : 0;
                    BRAVATIXFontControl kmf = CurEditCtrl as BRAVATIXFontControl;
                    kmf.FontAttr.ViewToAttr("FontAttrChange", true, false);
                    return;
                }
            }

            if (CurEditCtrl?.m_ele is ElementTable && CurEditCell != null)
            {
                ElementFont cd = CurEditCell.m_ele as ElementFont;
                if (cd != null)
                {
                    cd.FontUnderline = cd.FontUnderline == 0 ? 1 : 0;

                    BRAVATIXFontControl kmf = CurEditCell as BRAVATIXFontControl;
                    kmf.FontAttr.ViewToAttr("FontAttrChange", true, false);
                }
            }
        }

        /// <summary>
        /// 斜体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void MnuFont_Italic(object sender, RoutedEventArgs e)
        {
            // Same toggle pattern as bold, applied to italic.
            if (CurEditCtrl != null)
            {
                ElementFont eb = CurEditCtrl.m_ele as ElementFont;
                if (eb != null)
                {
                    eb.FontItalic = eb.FontItalic == 0 ? 1 : 0;
                    BRAVATIXFontControl kmf = CurEditCtrl as BRAVATIXFontControl;
                    kmf.FontAttr.ViewToAttr("FontAttrChange", true, false);
                    return;
                }
            }

            if (CurEditCtrl?.m_ele is ElementTable && CurEditCell != null)
            {
                ElementFont cd = CurEditCell.m_ele as ElementFont;
                if (cd != null)
                {
                    cd.FontItalic = cd.FontItalic == 0 ? 1 : 0;

                    BRAVATIXFontControl kmf = CurEditCell as BRAVATIXFontControl;
                    kmf.FontAttr.ViewToAttr("FontAttrChange", true, false);
                }
            }
        }

        /// <summary>
        /// 空心
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void MnuFont_Hollow(object sender, RoutedEventArgs e)
        {
            // Same toggle pattern as bold, applied to the hollow style.
            if (CurEditCtrl != null)
            {
                ElementFont eb = CurEditCtrl.m_ele as ElementFont;
                if (eb != null)
                {
                    eb.FontHollow = eb.FontHollow == 0 ? 1 : 0;
                    BRAVATIXFontControl kmf = CurEditCtrl as BRAVATIXFontControl;
                    kmf.FontAttr.ViewToAttr("FontAttrChange", true, false);
                    return;
                }
            }

            if (CurEditCtrl?.m_ele is ElementTable && CurEditCell != null)
            {
                ElementFont cd = CurEditCell.m_ele as ElementFont;
                if (cd != null)
                {
                    cd.FontHollow = cd.FontHollow == 0 ? 1 : 0;

                    BRAVATIXFontControl kmf = CurEditCell as BRAVATIXFontControl;
                    kmf.FontAttr.ViewToAttr("FontAttrChange", true, false);
                }
            }
        }

        /// <summary>
        /// 字符左对齐
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void MnuFont_AlignLeft(object sender, RoutedEventArgs e)
        {
            // Horizontal text alignment codes written to HorzAlignMode: 0 here, 2 for right, 1 for
            // center and 3 for full. Only the current element is changed; table cells are not
            // reached by these commands.
            if (CurEditCtrl != null)
            {
                ElementFont eb = CurEditCtrl.m_ele as ElementFont;
                if (eb != null)
                {
                    eb.HorzAlignMode = 0;
                    BRAVATIXTextBoxControl kmf = CurEditCtrl as BRAVATIXTextBoxControl;
                    kmf.TextFormatAttr.ViewToAttr("TextFormatAttrChange", true, false);
                }
            }

            return;
        }

        /// <summary>
        /// 字符右对齐
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void MnuFont_AlignRight(object sender, RoutedEventArgs e)
        {
            if (CurEditCtrl != null)
            {
                ElementFont eb = CurEditCtrl.m_ele as ElementFont;
                if (eb != null)
                {
                    eb.HorzAlignMode = 2;
                    BRAVATIXTextBoxControl kmf = CurEditCtrl as BRAVATIXTextBoxControl;
                    kmf.TextFormatAttr.ViewToAttr("TextFormatAttrChange", true, false);
                }
            }

            return;
        }

        /// <summary>
        /// 字符中心对齐
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void MnuFont_AlignCenter(object sender, RoutedEventArgs e)
        {
            if (CurEditCtrl != null)
            {
                ElementFont eb = CurEditCtrl.m_ele as ElementFont;
                if (eb != null)
                {
                    eb.HorzAlignMode = 1;
                    BRAVATIXTextBoxControl kmf = CurEditCtrl as BRAVATIXTextBoxControl;
                    kmf.TextFormatAttr.ViewToAttr("TextFormatAttrChange", true, false);
                }
            }

            return;
        }

        /// <summary>
        /// 满占
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void MnuFont_AlignFull(object sender, RoutedEventArgs e)
        {
            if (CurEditCtrl != null)
            {
                ElementFont eb = CurEditCtrl.m_ele as ElementFont;
                if (eb != null)
                {
                    eb.HorzAlignMode = 3;
                    // Full alignment notifies FontAttr on a BRAVATIXFontControl, while the other
                    // horizontal modes notify TextFormatAttr on a BRAVATIXTextBoxControl.
                    BRAVATIXFontControl kmf = CurEditCtrl as BRAVATIXFontControl;
                    kmf.FontAttr.ViewToAttr("FontAttrChange", true, false);
                }
            }

            return;
        }
        /// <summary>
        /// 字符上对齐
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>

        public void MnuFont_AlignTop(object sender, RoutedEventArgs e)
        {
            if (CurEditCtrl != null)
            {
                ElementText eb = CurEditCtrl.m_ele as ElementText;
                if (eb != null)
                {
                    // Vertical modes apply only to ElementText: 0 here, 2 for bottom and 1 for
                    // center.
                    eb.VertAlignMode = 0;
                    BRAVATIXTextBoxControl kmf = CurEditCtrl as BRAVATIXTextBoxControl;
                    kmf.TextFormatAttr.ViewToAttr("TextFormatAttrChange", true, false);
                }
            }

            return;
        }


        /// <summary>
        /// 字符下对齐
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void MnuFont_AlignBottom(object sender, RoutedEventArgs e)
        {
            if (CurEditCtrl != null)
            {
                ElementText eb = CurEditCtrl.m_ele as ElementText;
                if (eb != null)
                {
                    eb.VertAlignMode = 2;
                    BRAVATIXTextBoxControl kmf = CurEditCtrl as BRAVATIXTextBoxControl;
                    kmf.TextFormatAttr.ViewToAttr("TextFormatAttrChange", true, false);
                }
            }

            return;
        }

        /// <summary>
        /// 字符中对齐
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void MnuFont_AlignVCenter(object sender, RoutedEventArgs e)
        {
            if (CurEditCtrl != null)
            {
                ElementText eb = CurEditCtrl.m_ele as ElementText;
                if (eb != null)
                {
                    eb.VertAlignMode = 1;
                    BRAVATIXTextBoxControl kmf = CurEditCtrl as BRAVATIXTextBoxControl;
                    kmf.TextFormatAttr.ViewToAttr("TextFormatAttrChange", true, false);
                }
            }

            return;
        }

        #endregion

        #region 绘制区域大小改变时需做的事件

        /// <summary>
        /// A canvas size change redraws at the current zoom, which also recomputes the centering
        /// origin; it is ignored until the view has loaded.
        /// </summary>
        public void CasDraw_SizeChanged(object sender, RoutedEventArgs e)
        {
            if (Loaded)
            {
                InnerShowLabelWithCurrentScale();
            }
        }

        public void MnuShow_ChangeScale(object sender, RoutedEventArgs e)
        {
            if (Loaded)
            {
                InnerShowLabelWithCurrentScale();
            }
        }

        /// <summary>
        /// Recomputes the allowed zoom range and jumps to its default.
        /// </summary>
        public void MnuShow_FullView(object sender, RoutedEventArgs e)
        {
            UpdateLabelSize(true);
        }

        public void MnuShow_RealView(object sender, RoutedEventArgs e)
        {
            // InnerShowLabelWithCurrentScale reads this value as scale 1.0.
            SView.VViewScale.Num = 100;
        }

        /// <summary>
        /// 更新库存模式的滚动条和显示比例转换
        /// </summary>
        public void UpdateLabelSize(bool bInit = false)
        {
            // Recomputes the scroll ranges and the allowed zoom range from the label and canvas
            // sizes; with bInit the zoom jumps to the fit default, otherwise the old zoom is
            // clamped into the new range.
            float oldVertHome = (float)SView.VVertScroll.Value;
            float oldHorzHome = (float)SView.VHorzScroll.Value;

            // Each scroll bar spans plus and minus 0.75 of the label's total size, with the full
            // size as viewport; e.g. THeight 60 gives -45 to 45 with viewport 60.
            SView.VVertScroll.Minimum = -0.75 * MyLabel.THeight;
            SView.VVertScroll.Maximum = 0.75 * MyLabel.THeight;

            SView.VHorzScroll.Minimum = -0.75 * MyLabel.TWidth;
            SView.VHorzScroll.Maximum = 0.75 * MyLabel.TWidth;

            SView.VVertScroll.ViewportSize = MyLabel.THeight;
            SView.VHorzScroll.ViewportSize = MyLabel.TWidth;

            // Old scroll values outside the new range are pulled to the nearer end.
            if (oldVertHome < SView.VVertScroll.Minimum)
            {
                SView.VVertScroll.Value = SView.VVertScroll.Minimum;
            }
            else if (oldVertHome > SView.VVertScroll.Maximum)
            {
                SView.VVertScroll.Value = SView.VVertScroll.Maximum;
            }

            if (oldHorzHome < SView.VHorzScroll.Minimum)
            {
                SView.VHorzScroll.Value = SView.VHorzScroll.Minimum;
            }
            else if (oldHorzHome > SView.VHorzScroll.Maximum)
            {
                SView.VHorzScroll.Value = SView.VHorzScroll.Maximum;
            }

            float oldScale = MyLabel.scale;

            // Measured at scale 1.0 for the unzoomed display size; MyLabel.scale stays 1.0 until
            // InnerShowLabelWithCurrentScale sets it from the zoom control.
            MyLabel.scale = 1.0f;
            float xw = MyLabel.DisplayTWidth();
            float yw = MyLabel.DisplayHeight();

            // 20 pixels are kept free around the label, and minScale is the largest zoom at which
            // it fits both ways.
            float xw1 = (float)SView.VCanvasDraw.ActualWidth - 20;
            float yw1 = (float)SView.VCanvasDraw.ActualHeight - 20;

            float xscale = xw1 / xw;
            float yscale = yw1 / yw;
            float minScale = Math.Min(xscale, yscale);

            // Zoom limits in percent: above 1 the range is 50 to 200 x minScale with default 87.5
            // x minScale; from 0.5 to 1 it is 20 x minScale to 200 with default 100 x minScale;
            // below 0.5 the maximum drops to 120. E.g. minScale 2 gives 50 to 400, default 175;
            // minScale 0.8 gives 16 to 200, default 80.
            int maxs, mins, defs;
            if (minScale > 1)
            {
                maxs = (int)(200 * minScale);
                mins = (int)((100 / 100) * 50);
                defs = (int)((87.5f * minScale));
            }
            else if (minScale >= 0.5)
            {
                maxs = 200;
                mins = (int)(minScale / 5 * 100);
                defs = (int)((100) * minScale);
            }
            else
            {
                maxs = 120;
                mins = (int)(minScale / 5 * 100);
                defs = (int)((100) * minScale);
            }

            SView.VViewScale.MaxNum = maxs;
            SView.VViewScale.MinNum = mins;

            if (bInit)
            {
                SView.VViewScale.Num = defs;
            }
            else
            {
                // The previous zoom is clamped into the new limits; e.g. 0.3 with a minimum of 50
                // becomes 0.5.
                if ((oldScale * 100) < mins)
                {
                    oldScale = mins / 100f;
                }
                else if ((oldScale * 100) > maxs)
                {
                    oldScale = maxs / 100f;
                }

                // This compares against the 1.0 set above, not the label's earlier scale: any
                // other value is written to the zoom control rounded up to a whole percent, while
                // exactly 1.0 redraws directly.
                if (MyLabel.scale != oldScale)
                {
                    int si10 = (int)Math.Ceiling(oldScale * 100);
                    SView.VViewScale.Num = si10;
                }
                else
                {
                    InnerShowLabelWithCurrentScale();
                }
            }
        }

        /// <summary>
        /// Applies the zoom control's value: sets the label scale and an origin that centers the
        /// label on the canvas, redraws, moves the rulers and scroll bars, restores the selection
        /// and rebuilds the bottom panel buttons. It does nothing before load or while already
        /// running.
        /// </summary>
        public void InnerShowLabelWithCurrentScale()
        {
            if (this.SView == null || !Loaded || InShowing)
            {
                return;
            }

            // InShowing makes nested calls return at once, and finally clears it even if drawing
            // throws.
            InShowing = true;
            float ss = SView.VViewScale.Num / 100.0f;
            try
            {
                PelriRio.Utils.Clog.V(@"视图进:" + ss.ToString());

                MyLabel.scale = ss;
                float xw = MyLabel.DisplayTWidth();
                float yw = MyLabel.DisplayHeight();

                //重新设定缩放后的新位置
                float nowHomex = -(float)(UnitConvert.Px2MM((SView.VCanvasDraw.ActualWidth - xw) / 2) / ss);
                // The origin centers the label: half the spare canvas width or height, converted
                // with Px2MM, divided by the zoom and negated. E.g. 200 spare pixels give
                // Px2MM(100) divided by the zoom as the negated origin.
                float nowHomey = -(float)(UnitConvert.Px2MM((SView.VCanvasDraw.ActualHeight - yw) / 2 / ss));

                PelriRio.Utils.Clog.V(@"设置缩放比例:");
                MyLabel.SetScalePos(ss, nowHomex, nowHomey, true);

                PelriRio.Utils.Clog.V(@"绘制:" + ss.ToString());
                DrawLabelOnView();

                PelriRio.Utils.Clog.V(@"修正标尺:" + ss.ToString());
                // The rulers take the new zoom and origin before the selection marks are placed on
                // them.
                SView.HorzRuler.SetZoomPos(ss, nowHomex);
                SView.VertRuler.SetZoomPos(ss, nowHomey);

                if (CurEditCtrl != null && CurEditCtrl.m_ele != null)
                {
                    SView.HorzRuler.SetSelectPos(true, (int)CurEditCtrl.m_ele.DispLeft, (int)CurEditCtrl.m_ele.RWidth);
                    SView.VertRuler.SetSelectPos(true, (int)CurEditCtrl.m_ele.DispTop, (int)CurEditCtrl.m_ele.RHeight);
                }
                else
                {
                    SView.HorzRuler.SetSelectPos(true, MyLabel.DispLeft(), MyLabel.DisplayTWidth());
                    SView.VertRuler.SetSelectPos(true, MyLabel.DispTop(), MyLabel.DisplayHeight());
                }

                // A centered origin can fall below the scroll minimum set by UpdateLabelSize, so
                // the minimum is lowered to hold it.
                MHomeX = nowHomex;
                MHomeY = nowHomey;
                if (nowHomex<SView.VHorzScroll.Minimum)
                {
                    SView.VHorzScroll.Minimum = nowHomex;
                }
                if (nowHomey < SView.VVertScroll.Minimum)
                {
                    SView.VVertScroll.Minimum = nowHomey;
                }
                SView.VHorzScroll.Value = nowHomex;
                SView.VVertScroll.Value = nowHomey;

                //刷新当前选中对象
                RefreshCurrentCtrl();

                //底部下拉菜单控制按钮------------------------------------------------------------------------------------
                SView.VPanelMisc.Children.Clear();
                // Bottom panel buttons are rebuilt on every redraw: one for the first RFID element
                // when RFID is on, one per serial node tagged with its name, and one per parameter
                // element tagged with its ID.
                if (MyLabel.RfidUse)
                {
                    ElementRfid rfidElement = MyLabel.FindFirstRfidElement();
                    Button b1 = new Button()
                    {
                        Content = rfidElement.Name,
                        Tag = rfidElement.Name,
                        Width = 80,
                        Margin = new Thickness(4, 0, 4, 0)
                    };

                    b1.Click += new RoutedEventHandler(OnRfidClick);
                    SView.VPanelMisc.Children.Add(b1);
                }

                // SerialSet is read without a null check, so the label must have one by this
                // point.
                foreach (SerialNode sn in MyLabel.SerialSet.ToList())
                {
                    Button b1 = new Button()
                    {
                        Content = sn.Name,
                        Tag = sn.Name,
                        Width = 80,
                        Margin = new Thickness(4, 0, 4, 0)
                    };

                    b1.Click += new RoutedEventHandler(OnSerialClick);

                    SView.VPanelMisc.Children.Add(b1);
                }

                foreach (ElementBase e in MyLabel.Elements)
                {
                    ElementParam e1 = e as ElementParam;
                    if (e1 != null)
                    {
                        Button b1 = new Button()
                        {
                            Content = e1.Name,
                            Tag = e1.ID,
                            Width = 80,
                            Margin = new Thickness(4, 0, 4, 0)
                        };

                        b1.Click += new RoutedEventHandler(OnVariableClick);

                        SView.VPanelMisc.Children.Add(b1);
                    }
                }

                //------------------------------------------------------------------------------------

            }
            finally
            {
                InShowing = false;
                PelriRio.Utils.Clog.V(@"视图出:" + ss.ToString());
            }
        }

        /// <summary>
        /// Scroll origin, starting at float.MinValue so the first real value always counts as a
        /// change.
        /// </summary>
        float _homeX = float.MinValue;

        public float MHomeX
        {
            get => _homeX;

            set
            {
                if (_homeX == value)
                {
                    return;
                }

                _homeX = value;
                OnPropertyChanged(nameof(MHomeX));
            }
        }

        float _homeY = float.MinValue;

        public float MHomeY
        {
            get => _homeY;

            set
            {
                if (_homeY == value)
                {
                    return;
                }

                _homeY = value;
                OnPropertyChanged(nameof(MHomeY));
            }
        }

        #endregion

        #region 视图滚动事件
        /// <summary>
        /// Resets the origin to 0 on both axes and reapplies both.
        /// </summary>
        public void OnScrollHome(object sender, RoutedEventArgs e)
        {
            SView.VVertScroll.Value = MHomeY = 0;
            SView.VHorzScroll.Value = MHomeX = 0;
            SetVertHome();
            SetHorzHome();
        }

        /// <summary>
        /// Moves everything vertically for the current MHomeY without changing the zoom:
        /// SetScalePos recomputes the display positions, then each canvas control, the mask image
        /// and the vertical ruler are placed from them. Only Top is touched; SetHorzHome does the
        /// same for Left.
        /// </summary>
        private void SetVertHome()
        {
            SView.VertRuler.SetHomePos(MHomeY);

            //沿用之前的缩放比例，只变动原点位置
            MyLabel.SetScalePos(MyLabel.scale, MHomeX, MHomeY);//重建根元素对象数据边界
            

            // The label layer, which has no element, follows the label's own display top.
            foreach (UIElement control in SView.VCanvasDraw.Children)
            {
                BRAVATIXBaseControl KMCtrl = control as BRAVATIXBaseControl;
                if (KMCtrl != null)
                {
                    ElementBase e2 = KMCtrl.m_ele;
                    if (e2 != null)
                    {
                        KMCtrl.SetValue(Canvas.TopProperty, (double)e2.DispTop);
                    }
                    else
                    {
                        KMCtrl.SetValue(Canvas.TopProperty, (double)MyLabel.DispTop());
                    }
                }
            }

            if (MyLabel.MaskOn)
            {
                foreach (UIElement control in SView.VCanvasShield.Children)
                {
                    Image img = control as Image;
                    if (img != null)
                    {
                        img.SetValue(Canvas.TopProperty, (double)MyLabel.DispTop());
                    }
                }
            }

            // The ruler marks the current element or, without one, the whole label.
            if (CurEditCtrl != null && CurEditCtrl.m_ele != null)
            {
                SView.VertRuler.SetSelectPos(true, (int)CurEditCtrl.m_ele.DispTop, (int)CurEditCtrl.m_ele.RHeight);
            }
            else
            {
                SView.VertRuler.SetSelectPos(true, MyLabel.DispTop(), MyLabel.DisplayHeight());
            }
        }

        private void SetHorzHome()
        {
            SView.HorzRuler.SetHomePos(MHomeX);

            //沿用之前的缩放比例，只变动原点位置
            MyLabel.SetScalePos(MyLabel.scale, MHomeX, MHomeY);//重建根元素对象数据边界

            foreach (UIElement control in SView.VCanvasDraw.Children)
            {
                BRAVATIXBaseControl KMCtrl = control as BRAVATIXBaseControl;
                if (KMCtrl != null)
                {
                    ElementBase e2 = KMCtrl.m_ele;
                    if (e2 != null)
                    {
                        KMCtrl.SetValue(Canvas.LeftProperty, (double)e2.DispLeft);
                    }
                    else
                    {
                        KMCtrl.SetValue(Canvas.LeftProperty, (double)MyLabel.DispLeft());
                    }
                }
            }

            if (MyLabel.MaskOn)
            {
                foreach (UIElement control in SView.VCanvasShield.Children)
                {
                    Image img = control as Image;
                    if (img != null)
                    {
                        img.SetValue(Canvas.LeftProperty, (double)MyLabel.DispLeft());
                    }
                }
            }

            if (CurEditCtrl != null && CurEditCtrl.m_ele != null)
            {
                SView.HorzRuler.SetSelectPos(true, (int)CurEditCtrl.m_ele.DispLeft, (int)CurEditCtrl.m_ele.RWidth);
            }
            else
            {
                SView.HorzRuler.SetSelectPos(true, MyLabel.DispLeft(), MyLabel.DisplayTWidth());
            }
        }

        /// <summary>
        /// Scroll values are origin values directly, so scrolling redefines the origin and moves
        /// only that axis.
        /// </summary>
        public void VVertScrollChanged(object sender, RoutedEventArgs e)
        {
            MHomeY = (float)SView.VVertScroll.Value;
            SetVertHome();
        }

        public void VHorzScrollChanged(object sender, RoutedEventArgs e)
        {
            MHomeX = (float)SView.VHorzScroll.Value;
            SetHorzHome();
        }

        /// <summary>
        /// Same result as OnScrollHome with the origin fields set before the scroll bars.
        /// </summary>
        public void OnGoHome_Click(object sender, RoutedEventArgs e)
        {
            MHomeX = (0);
            MHomeY = (0);

            SView.VHorzScroll.Value = (0);
            SView.VVertScroll.Value = (0);

            SetVertHome();
            SetHorzHome();
        }

        #endregion

        #region 数据集附加与删除
        /// <summary>
        /// 导入数据集
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void MnuData_Attach(object sender, RoutedEventArgs e)
        {
            // The navigator is refreshed after the data manager closes, whatever was done in it.
            IsGray = true;
            WpfDataManager wd = new WpfDataManager(this, MyLabel);
            wd.ShowDialog();
            ShowLabelDataNavigate();

            IsGray = false;
        }

        /// <summary>
        /// 移除数据集
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void MnuData_Detach(object sender, RoutedEventArgs e)
        {
            // Asks before detaching; the index then resets to the first record and the navigator
            // shows no data.
            if (!DialogAsk.Yes(LangUse.Get(@"T_AskClearData")))
            {
                return;
            }

            // With no data attached the method stops after the question.
            if (MyLabel.dataSet == null)
            {
                return;
            }

            MyLabel.dataSet = null;
            MyLabel.Dataidx = (0);

            ShowLabelDataNavigate();
        }

        /// <summary>
        /// 导航条
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void MnuData_Navigate(object sender, RoutedEventArgs e)
        {
            // Picks the record shown in the editor; only re-evaluation is forced, so controls are
            // reused and repainted rather than rebuilt, and the zoom and origin stay as they are.
            BRAVATIXNavigator nav = sender as BRAVATIXNavigator;
            if (nav != null)
            {
                int newv = nav.ValuePos;
                MyLabel.Dataidx = newv;

                isEvalDirty = true;
                DrawLabelOnView();
            }
        }

        public void MnuData_Refresh(object sender, RoutedEventArgs e)
        {
            ShowLabelDataNavigate();
        }

        #endregion

        #region 底部菜单事件

        public void OnClickPrinter(object sender, RoutedEventArgs e)
        {
            // The displayed printer name is read back from the model after ChangePrinter.
            MyLabel.ChangePrinter("AAAAA");
            MPrinterName = MyLabel.PrinterName;
        }


        /// <summary>
        /// 启用RFID
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnUseRFID(object sender, RoutedEventArgs e)
        {
            // Turns RFID on and keeps a single RFID element: an existing one is reused, otherwise
            // one named RFID is created, given an ID and evaluated.
            MyLabel.RfidUse = (true);
            MUseRFID = true;

            //如果有则使用第一个找到的，如果没有就增加一个
            //RFID不能手动指定，也只能有一个
            ElementRfid rfidElement = MyLabel.FindFirstRfidElement();
            if (rfidElement == null)
            {
                rfidElement = new ElementRfid(MyLabel);
                rfidElement.MkElementId();
                rfidElement.Name = "RFID";
                MyLabel.AddElement(rfidElement);
                rfidElement.Eval_edit();
            }

            // The redraw rebuilds element bitmaps, repaints the label layer and adds the RFID
            // button to the bottom panel.
            isLabelDirty = true;
            MyLabel.RebuildBitmap();
            InnerShowLabelWithCurrentScale();
        }

        /// <summary>
        /// 不使用 RFID
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnNoUseRFID(object sender, RoutedEventArgs e)
        {
            // Turning RFID off leaves any RFID element in the label; only the flag, the bitmaps
            // and the view change.
            MyLabel.RfidUse = (false);
            MUseRFID = false;
            isLabelDirty = true;
            MyLabel.RebuildBitmap();
            InnerShowLabelWithCurrentScale();
        }

        /// <summary>
        /// Resets the ThreadPreparePrintPages singleton.
        /// </summary>
        public void OnFreeMemClick(object sender, RoutedEventArgs e)
        {
            ThreadPreparePrintPages.GetInstance().Reset();
        }

        #endregion
        #region 图层相关

        /// <summary>
        /// 图层选择定位元素
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void SelectLayer(object sender, RoutedEventArgs e)
        {
            // The clicked item's DataContext is its LayerItem; when no control owns it, nothing
            // happens.
            LayerItem kmLayerItem = ((FrameworkElement)sender).DataContext as LayerItem;
            BRAVATIXBaseControl KMCtrl = GetControlBase(kmLayerItem);
            if (KMCtrl != null)
            {
                SetCurrentCtrl(KMCtrl);
            }
        }
        /// <summary>
        /// 由数据对象取控制对象
        /// </summary>
        /// <param name="layerItem"></param>
        /// <returns></returns>
        public BRAVATIXBaseControl GetControlBase(LayerItem layerItem)
        {
            // Linear search of KMCtrlList; returns null when no control owns the item.
            return KMCtrlList.Find(x => x.LayerItem == layerItem);
        }

        /// <summary>
        /// The menu item arrives as OriginalSource with the layer item as its DataContext; the
        /// event is marked handled so it stops here.
        /// </summary>
        public void Item_MoveTop_Click(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is MenuItem cb)
            {
                LayerItem li = cb.DataContext as LayerItem;
                if (li != null)
                {
                    DoMoveLayerTop(li);
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// Brings an element to the front in all three orders at once: layer item to index 1,
        /// canvas child and KMCtrlList entry to the end, model element to the end of
        /// MyLabel.Elements.
        /// </summary>
        public void DoMoveLayerTop(LayerItem li)
        {
            int sold = LayerItems.IndexOf(li);
            // Index 0 is the label layer and index 1 is already the front, so only higher indexes
            // move.
            if (sold > 1)
            {
                LayerItems.Move(sold, 1);

                //排序
                for (int i = 1; i < SView.VCanvasDraw.Children.Count; i++)
                {
                    BRAVATIXBaseControl BRAVATIXCtr = SView.VCanvasDraw.Children[i] as BRAVATIXBaseControl;
                    if (BRAVATIXCtr != null)
                    {
                        if (BRAVATIXCtr.LayerItem == li)
                        {
                            SView.VCanvasDraw.Children.RemoveAt(i);
                            SView.VCanvasDraw.Children.Add(BRAVATIXCtr);
                            break;
                        }
                    }
                }

                // The search starts at 1, skipping the label layer at index 0.
                for (int i = 1; i < KMCtrlList.Count; i++)
                {
                    BRAVATIXBaseControl BRAVATIXCtr = KMCtrlList[i];
                    if (BRAVATIXCtr.LayerItem == li)
                    {
                        KMCtrlList.RemoveAt(i);
                        KMCtrlList.Add(BRAVATIXCtr);
                        break;
                    }
                }

                //排序
                for (int i = 0; i < MyLabel.Elements.Count; i++)
                {
                    ElementBase e1 = MyLabel.Elements[i];
                    if (e1 == li.refctrl.m_ele)
                    {
                        MyLabel.Elements.RemoveAt(i);
                        MyLabel.Elements.Add(e1);
                        break;
                    }
                }
            }
        }

        public void Item_MoveBottom_Click(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is MenuItem cb)
            {
                LayerItem li = cb.DataContext as LayerItem;
                if (li != null)
                {
                    DoMoveLayerBottom(li);
                }
            }

            e.Handled = true;
        }

        public void Item_MoveUp_Click(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is MenuItem cb)
            {
                LayerItem li = cb.DataContext as LayerItem;
                if (li != null)
                {
                    DoMoveLayerUp(li);
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// Raises an element one step: the layer item moves one toward the front, the control one
        /// later on the canvas and in KMCtrlList, and the element one later in MyLabel.Elements.
        /// E.g. controls L, A, B, C with layers L, C, B, A: raising A gives controls L, B, A, C and
        /// layers L, C, A, B.
        /// </summary>
        public void DoMoveLayerUp(LayerItem li)
        {
            int sold = LayerItems.IndexOf(li);
            if (sold > 1)
            {
                LayerItems.Move(sold, sold - 1);

                //排序
                for (int i = 1; i < SView.VCanvasDraw.Children.Count - 1; i++)
                {
                    BRAVATIXBaseControl BRAVATIXCtr = SView.VCanvasDraw.Children[i] as BRAVATIXBaseControl;
                    if (BRAVATIXCtr != null)
                    {
                        if (BRAVATIXCtr.LayerItem == li)
                        {
                            SView.VCanvasDraw.Children.RemoveAt(i);
                            SView.VCanvasDraw.Children.Insert(i + 1, BRAVATIXCtr);
                            break;
                        }
                    }
                }

                // The search skips the label layer and stops before the last entry, which is
                // already on top.
                for (int i = 1; i < KMCtrlList.Count - 1; i++)
                {
                    BRAVATIXBaseControl BRAVATIXCtr = KMCtrlList[i];
                    if (BRAVATIXCtr.LayerItem == li)
                    {
                        KMCtrlList.RemoveAt(i);
                        KMCtrlList.Insert(i + 1, BRAVATIXCtr);
                        break;
                    }
                }

                //排序
                for (int i = 0; i < MyLabel.Elements.Count - 1; i++)
                {
                    ElementBase e1 = MyLabel.Elements[i];
                    if (e1 == li.refctrl.m_ele)
                    {
                        MyLabel.Elements.RemoveAt(i);
                        MyLabel.Elements.Insert(i + 1, e1);
                        break;
                    }
                }
            }
        }

        public void Item_MoveDown_Click(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is MenuItem cb)
            {
                LayerItem li = cb.DataContext as LayerItem;
                if (li != null)
                {
                    DoMoveLayerDown(li);
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// Lowers an element one step, the mirror of DoMoveLayerUp; the canvas and control searches
        /// start at 2 so nothing is placed beneath the label layer at index 0.
        /// </summary>
        public void DoMoveLayerDown(LayerItem li)
        {
            int sold = LayerItems.IndexOf(li);
            if (sold < LayerItems.Count - 1)
            {
                LayerItems.Move(sold, sold + 1);

                //排序
                for (int i = 2; i < SView.VCanvasDraw.Children.Count; i++)
                {
                    BRAVATIXBaseControl BRAVATIXCtr = SView.VCanvasDraw.Children[i] as BRAVATIXBaseControl;
                    if (BRAVATIXCtr != null)
                    {
                        if (BRAVATIXCtr.LayerItem == li)
                        {
                            SView.VCanvasDraw.Children.RemoveAt(i);
                            SView.VCanvasDraw.Children.Insert(i - 1, BRAVATIXCtr);
                            break;
                        }
                    }
                }

                // Starting at 2 means a control already just above the label layer stays where it
                // is.
                for (int i = 2; i < KMCtrlList.Count; i++)
                {
                    BRAVATIXBaseControl BRAVATIXCtr = KMCtrlList[i];
                    if (BRAVATIXCtr.LayerItem == li)
                    {
                        KMCtrlList.RemoveAt(i);
                        KMCtrlList.Insert(i - 1, BRAVATIXCtr);
                        break;
                    }
                }

                //排序
                for (int i = 1; i < MyLabel.Elements.Count; i++)
                {
                    ElementBase e1 = MyLabel.Elements[i];
                    if (e1 == li.refctrl.m_ele)
                    {
                        MyLabel.Elements.RemoveAt(i);
                        MyLabel.Elements.Insert(i - 1, e1);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Sends an element to the back: last in the layer list, index 1 on the canvas and in
        /// KMCtrlList just above the label layer, and index 0 in MyLabel.Elements.
        /// </summary>
        public void DoMoveLayerBottom(LayerItem li)
        {
            int sold = LayerItems.IndexOf(li);
            int lastpos = LayerItems.Count - 1;
            if (sold < lastpos)
            {
                LayerItems.Move(sold, lastpos);
                //排序
                for (int i = 1; i < SView.VCanvasDraw.Children.Count; i++)
                {
                    BRAVATIXBaseControl BRAVATIXCtr = SView.VCanvasDraw.Children[i] as BRAVATIXBaseControl;
                    if (BRAVATIXCtr != null)
                    {
                        if (BRAVATIXCtr.LayerItem == li)
                        {
                            SView.VCanvasDraw.Children.RemoveAt(i);
                            SView.VCanvasDraw.Children.Insert(1, BRAVATIXCtr);
                            break;
                        }
                    }
                }

                for (int i = 1; i < KMCtrlList.Count; i++)
                {
                    BRAVATIXBaseControl BRAVATIXCtr = KMCtrlList[i];
                    if (BRAVATIXCtr.LayerItem == li)
                    {
                        KMCtrlList.RemoveAt(i);
                        KMCtrlList.Insert(1, BRAVATIXCtr);
                        break;
                    }
                }

                //排序
                for (int i = 0; i < MyLabel.Elements.Count; i++)
                {
                    ElementBase e1 = MyLabel.Elements[i];
                    if (e1 == li.refctrl.m_ele)
                    {
                        MyLabel.Elements.RemoveAt(i);
                        MyLabel.Elements.Insert(0, e1);
                        break;
                    }
                }
            }
        }

        #endregion

        #region 扩展

        /// <summary>
        /// Extension commands keyed by the menu item's Tag parsed as an integer, with 0 as the
        /// default; 1001 fills the label with thin horizontal and vertical lines every 2 units. A
        /// snapshot is taken whatever the tag.
        /// </summary>
        public void Mnu_Expand(object sender, RoutedEventArgs ev)
        {
            MenuItem mnu = sender as MenuItem;
            if (mnu != null)
            {
                int n = BRAVATIXString.Str2Int((string)mnu.Tag, 0);
                if (n == 1001)
                {
                    float w = MyLabel.Width;
                    float h = MyLabel.Height;
                    int d = 1;
                    // One line per 2 units of height, named HLine1, HLine2 and so on; e.g. height
                    // 5 gives lines at 0, 2 and 4. The vertical pass restarts the counter at 1 and
                    // sets Rotation 1 on each line.
                    for (float x = 0; x < h; x += 2)
                    {
                        ElementLine dl = new ElementLine(MyLabel, 0, x, w, 0.1f, 0, 0.1f);
                        dl.Name = @"HLine" + (d++).ToString();
                        ElementBase e = dl as ElementBase;
                        MyLabel.AddElement(e);
                    }

                    d = 1;
                    for (float y = 0; y < w; y += 2)
                    {
                        ElementLine dl = new ElementLine(MyLabel, y, 0, h, 0.1f, 0, 0.1f);
                        dl.Name = @"VLine" + (d++).ToString();
                        dl.Rotation = 1;
                        ElementBase e = dl as ElementBase;
                        MyLabel.AddElement(e);
                    }
                    RefreshShowView();
                }

                InsertUndo();
            }
        }
        #endregion

        /// <summary>
        /// Set while InnerShowLabelWithCurrentScale runs.
        /// </summary>
        bool InShowing = false;

        /// <summary>
        /// Any press on the edit layer hides it and discards its children.
        /// </summary>
        public void OnEditLayerMouseDown(object sender, RoutedEventArgs e)
        {
            {
                SView.VCanvasEdit.Visibility = Visibility.Collapsed;
                SView.VCanvasEdit.Children.Clear();
            }
        }

        /// <summary>
        /// Applies the high-version menu rule again after settings change, showing the two menus
        /// when it is set and hiding them otherwise.
        /// </summary>
        public override void RefreshSetting()
        {
            base.RefreshSetting();

            if (!Global.gl_runHighVersion)
            {
                this.SView.MnuHelp_Config.Visibility = Visibility.Collapsed;
                this.SView.MnuExpand.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.SView.MnuHelp_Config.Visibility = Visibility.Visible;
                this.SView.MnuExpand.Visibility = Visibility.Visible;
            }
        }
    }
}
