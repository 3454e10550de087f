/*
 * Runs a modal window in which the user picks one data source and one data transformer for the
 * field of a given label. The constructor receives the candidate lists and the current pair, keeps
 * that pair in the Old properties, points DataContext at the window itself and preselects the
 * matching rows. Item handlers clear the other items when one is selected and copy the selected
 * item into MCurBindSrc or MCurDataTran. The check button searches for transformers that fit the
 * source columns and the label's field. Every property raises PropertyChanged only when its value
 * actually changes, so assigning the same value again raises no event.
 */
using PropertyChanged;
using Stylet;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using WelviVia.dialog.PkgMng;
using PelriRio.core;
using static WelviVia.dialog.PkgMng.BeanPkgDataTran;
using static PelriRio.core.LabelModel;

namespace WelviVia.Page.P_PkgUse
{
    /// <summary>
    /// PkgDataBindSelect.xaml 的交互逻辑
    /// </summary>
    public partial class PkgDataBindSelect : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Package database handed in by the caller; it is used only to open the transformer
        /// manager and to save a generated default transformer.
        /// </summary>
        private WelviVia.db.YinIDDBPkg m_pkgdb;

        //可用转换器
        private BindableCollection<BeanPkgDataTran> m_Prop_ListTrans;
        /// <summary>
        /// Candidate transformers, stored by reference from the caller, so the IsSelected flags
        /// changed here are changed on the caller's items too.
        /// </summary>
        public BindableCollection<BeanPkgDataTran> MListTran { get => m_Prop_ListTrans; set { if (Object.Equals(m_Prop_ListTrans, value)) return; m_Prop_ListTrans = value; this.OnPropertyChanged(nameof(MListTran)); } }

        //备选数据源
        private BindableCollection<BeanPkgBindBase> m_Prop_ListBindSrc;
        public BindableCollection<BeanPkgBindBase> MListBindSrc { get => m_Prop_ListBindSrc; set { if (Object.Equals(m_Prop_ListBindSrc, value)) return; m_Prop_ListBindSrc = value; this.OnPropertyChanged(nameof(MListBindSrc)); } }

        //当前转换器
        private BeanPkgDataTran m_Prop_CurDataTran;
        public BeanPkgDataTran MCurDataTran { get => m_Prop_CurDataTran; set { if (Object.Equals(m_Prop_CurDataTran, value)) return; m_Prop_CurDataTran = value; this.OnPropertyChanged(nameof(MCurDataTran)); } }

        //当前数据源
        private BeanPkgBindBase m_Prop_CurBindSrc;
        public BeanPkgBindBase MCurBindSrc { get => m_Prop_CurBindSrc; set { if (Object.Equals(m_Prop_CurBindSrc, value)) return; m_Prop_CurBindSrc = value; this.OnPropertyChanged(nameof(MCurBindSrc)); } }


        /// <summary>
        /// Sizes of the two candidate lists, taken once in the constructor; they are not updated if
        /// a list changes later.
        /// </summary>
        private int m_Prop_SrcNum;
        public int MSrcNum { get => m_Prop_SrcNum; set { if (m_Prop_SrcNum == value) return; m_Prop_SrcNum = value; this.OnPropertyChanged(nameof(MSrcNum)); } }

        private int m_Prop_TranNum;
        public int MTranNum { get => m_Prop_TranNum; set { if (m_Prop_TranNum == value) return; m_Prop_TranNum = value; this.OnPropertyChanged(nameof(MTranNum)); } }
        //所有匹配的转换器
        private BindableCollection<BeanPkgDataTran> m_Prop_ListMatchedTran = new BindableCollection<BeanPkgDataTran>();
        /// <summary>
        /// Created non-null so DoFindMatchTrans can clear and refill it without first assigning a
        /// collection.
        /// </summary>
        public BindableCollection<BeanPkgDataTran> MListMatchedTran { get => m_Prop_ListMatchedTran; set { if (Object.Equals(m_Prop_ListMatchedTran, value)) return; m_Prop_ListMatchedTran = value; this.OnPropertyChanged(nameof(MListMatchedTran)); } }


        private string m_Prop_CurDataSrcName;
        public string MCurDataSrcName { get => m_Prop_CurDataSrcName; set { if (string.Equals(m_Prop_CurDataSrcName, value, StringComparison.Ordinal)) return; m_Prop_CurDataSrcName = value; this.OnPropertyChanged(nameof(MCurDataSrcName)); } }

        private string m_Prop_CurDataTranName;
        public string MCurDataTranName { get => m_Prop_CurDataTranName; set { if (string.Equals(m_Prop_CurDataTranName, value, StringComparison.Ordinal)) return; m_Prop_CurDataTranName = value; this.OnPropertyChanged(nameof(MCurDataTranName)); } }

        //之前的数据源和转换器
        private BeanPkgBindBase m_Prop_OldBindSrc;
        /// <summary>
        /// OldBindSrc and OldDataTran hold the pair passed to the constructor; the MCur properties
        /// start equal to them and then follow the user's choices.
        /// </summary>
        public BeanPkgBindBase OldBindSrc { get => m_Prop_OldBindSrc; set { if (Object.Equals(m_Prop_OldBindSrc, value)) return; m_Prop_OldBindSrc = value; this.OnPropertyChanged(nameof(OldBindSrc)); } }

        private BeanPkgDataTran m_Prop_OldDataTran;
        public BeanPkgDataTran OldDataTran { get => m_Prop_OldDataTran; set { if (Object.Equals(m_Prop_OldDataTran, value)) return; m_Prop_OldDataTran = value; this.OnPropertyChanged(nameof(OldDataTran)); } }

        private string m_Prop_CurBindStatus;
        /// <summary>
        /// Status text, written only by DoFindMatchTrans.
        /// </summary>
        public string MBindStatus { get => m_Prop_CurBindStatus; set { if (string.Equals(m_Prop_CurBindStatus, value, StringComparison.Ordinal)) return; m_Prop_CurBindStatus = value; this.OnPropertyChanged(nameof(MBindStatus)); } }


        private LabelModel m_Prop_label;
        public LabelModel MCurLabel { get => m_Prop_label; set { if (Object.Equals(m_Prop_label, value)) return; m_Prop_label = value; this.OnPropertyChanged(nameof(MCurLabel)); } }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }


        /// <summary>
        /// listBindSrc and listDataTran must not be null, because their Count is read at once; the
        /// current source and transformer may be null, which leaves the names null and nothing
        /// preselected.
        /// </summary>
        public PkgDataBindSelect(WelviVia.db.YinIDDBPkg pkgdb, LabelModel Label, BindableCollection<BeanPkgBindBase> listBindSrc, BindableCollection<BeanPkgDataTran> listDataTran, BeanPkgBindBase mCurBindSrc, BeanPkgDataTran mCurDataTrans)
        {
            InitializeComponent();
            m_pkgdb = pkgdb;
            MCurLabel = Label;
            MListTran = listDataTran;
            MListBindSrc = listBindSrc;
            MSrcNum = MListBindSrc.Count;
            MTranNum = MListTran.Count;
            OldBindSrc = MCurBindSrc = mCurBindSrc;
            OldDataTran = MCurDataTran = mCurDataTrans;
            MCurDataSrcName = mCurBindSrc?.TableTitle;
            MCurDataTranName = mCurDataTrans?.TransName;
            // Binds the XAML to this window's own properties.
            this.DataContext = this;
            if (MCurBindSrc != null)
            {
                // Selects the first row whose UUID equals the current source's UUID; for example,
                // a match at index 2 sets SelectedIndex to 2, and with no match the list's
                // selection is left as it was.
                for (int i = 0; i < MListBindSrc.Count; i++)
                {
                    if (MListBindSrc[i].UUID.Equals(MCurBindSrc.UUID))
                    {
                        VListDataBind.SelectedIndex = i;
                        break;
                    }
                }
            }
            if (MCurDataTran != null)
            {
                // Transformers are matched by TransID rather than by UUID.
                for (int i = 0; i < MListTran.Count; i++)
                {
                    if (MListTran[i].TransID.Equals(MCurDataTran.TransID))
                    {
                        VListBoxTrans.SelectedIndex = i;
                        break;
                    }
                }
            }
        }

        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
        }

        public void OnChangeTrans(object sender, RoutedEventArgs e)
        {
            // Senders that are not controls are ignored; the control's DataContext must be a
            // BeanPkgDataTran, or the cast throws.
            Control ctl = sender as Control; if (ctl == null) return;
            BeanPkgDataTran tran = (BeanPkgDataTran)ctl.DataContext;
            // When the clicked item has just become selected, every other item is cleared, which
            // gives single selection by hand. Example: A is selected and the user selects C, so A
            // and B are cleared and the scan below returns C.
            if (tran.IsSelected)
                foreach (var pkgbindbase in MListTran)
                {
                    if (pkgbindbase != tran)
                    {
                        pkgbindbase.IsSelected = false;
                    }
                }
            // Raises a collection reset so that item views re-read the IsSelected values changed
            // above.
            MListTran.Refresh();
            BeanPkgDataTran tmp = null;
            foreach (var pkgbindbase in MListTran)
            {
                if (pkgbindbase.IsSelected)
                {
                    tmp = pkgbindbase;
                    break;
                }
            }
            // If the click deselected the only selected item, nothing is selected, and the
            // previous current transformer is kept rather than cleared.
            if (tmp == null) return;
            MCurDataTran = tmp;
            MCurDataTranName = tmp.TransName;
        }

        public void OnTransMngClick(object sender, RoutedEventArgs e)
        {
            // Opens the transformer manager modally with empty and zero arguments; the lists in
            // this window are not reloaded afterwards.
            WpfPkgDataTrans dlg = new WpfPkgDataTrans(m_pkgdb, "", 0, "");
            dlg.ShowDialog();
        }

        private void OnChangedBindSrc(object sender, RoutedEventArgs e)
        {
            Control ctl = sender as Control; if (ctl == null) return;
            BeanPkgBindBase tran = (BeanPkgBindBase)ctl.DataContext;
            // Same single-selection rule as for transformers, applied to data sources.
            if (tran.IsSelected)
                foreach (var pkgbindbase in MListBindSrc)
                {
                    if (pkgbindbase != tran)
                    {
                        pkgbindbase.IsSelected = false;
                    }
                }
            MListBindSrc.Refresh();
            BeanPkgBindBase tmp = null;
            foreach (var pkgbindbase in MListBindSrc)
            {
                if (pkgbindbase.IsSelected)
                {
                    tmp = pkgbindbase;
                    break;
                }
            }
            // A source without a DataTable is never made current, because matching reads its
            // columns; selecting one leaves the current source unchanged.
            if (tmp == null || tmp.DataTable == null) return;
            MCurBindSrc = tmp;
            MCurDataSrcName = tmp.TableTitle;
        }

        public void OnTransCheckClick(object sender, RoutedEventArgs e)
        {
            // Matching needs the columns of the source's DataTable, so the check does nothing
            // until such a source is current.
            if (MCurBindSrc == null || MCurBindSrc.DataTable == null) return;
            DoFindMatchTrans();
        }



        private void OnConfirmClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window when it was opened with ShowDialog.
            this.DialogResult = true;
        }

        private void OnRemoveClick(object sender, RoutedEventArgs e)
        {
            // Does the same as the confirm button: it only sets DialogResult to true.
            this.DialogResult = true;
        }
        /// <summary>
        /// 根据选定的行以及数据源，找到所有的匹配的数据转换器
        /// </summary>
        private void DoFindMatchTrans()
        {
            // Status starts as the not-found message and is overwritten only when a transformer
            // qualifies.
            bool found = false;
            MBindStatus = "未找到匹配的转换器";
            MListMatchedTran.Clear();
            var dstname = MCurLabel.DatafieldName;
            // FindMatchTrans, imported statically from BeanPkgDataTran, narrows all transformers
            // by the source columns and the label's field name. The first of those whose
            // MatchTrans accepts the field name becomes current.
            MListMatchedTran.AddRange(FindMatchTrans(MListTran, MCurBindSrc.DataTable.Columns, dstname));
            foreach (var tran in MListMatchedTran)
            {
                if (tran.MatchTrans(dstname))
                {
                    MCurDataTran = tran;
                    found = true;
                    MBindStatus = "找到一个";
                    break;
                }
            }
            // With no match, a default transformer is built under a fresh short id, with both
            // source and destination fields set to the label's field, and saved to the package
            // database. It is neither added to MListTran nor made current, so MCurDataTran keeps
            // its earlier value.
            if (!found)
            {

                BeanPkgDataTran tran = new BeanPkgDataTran
                {
                    PkgID = "",
                    Version = 0,
                    TransID = PelriRio.Utils.BRAVATIXString.GenShortUuid(),
                    TransName = "默认转换器",
                    Description = "默认转换器",
                    SrcFields = MCurLabel.DatafieldName,
                    DstFields = MCurLabel.DatafieldName
                };
                tran.BuildDefaultTrans();
                BeanPkgDataTran.SaveDataTrans(m_pkgdb, tran);
            }
            // Refreshes the displayed transformer name from whatever transformer is current after
            // the search.
            DoShowTrans();
        }

        private void DoShowTrans()
        {
            // Leaves the name unchanged when no transformer is current.
            if (MCurDataTran != null)
                MCurDataTranName = MCurDataTran.TransName;
        }
    }
}
