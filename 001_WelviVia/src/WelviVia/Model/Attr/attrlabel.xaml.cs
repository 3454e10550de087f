/*
 * Panel for the label's name, with a button that opens the full label dialog. The name travels
 * both ways: user edits go to the view as "AttrLabelName", and the view pushes names back through
 * ViewToAttrEvent into the same property. The ordinal equality guard stops a name the panel
 * already holds from being sent again. The advanced button greys the edit view, runs the new-label
 * dialog on its label, and on OK refreshes the label attribute control and the view.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WelviVia.gl;
using PelriRio.core;
using PelriRio.Utils;
using static WelviVia.Config.Boot;

namespace WelviVia.Model.Attr
{
    /// <summary>
    /// AttrLabel.xaml 的交互逻辑
    /// </summary>
    public partial class AttrLabel : Attr_Base
    {
        #region property

        private string _AttrLabelName;
        public string AttrLabelName
        {
            get { return _AttrLabelName; }
            set
            {
                if (string.Equals(_AttrLabelName, value, StringComparison.Ordinal)) return;
                _AttrLabelName = value;
                OnAttrLabelNameChanged();
                AttrChanged(AttrFlag.AttrLabelName);
            }
        }

        /// <summary>
        /// The edit view passed to the constructor; OnClickAdvance does nothing while it is null.
        /// </summary>
        private readonly Page.P_LabelEdit.LabelEditViewModel MEditView;

        #endregion

        public void OnAttrLabelNameChanged()
        {
            // Runs for every changed name, whether typed or pushed by the view. Unlike the other
            // panels, there is no IsNotify check.
            AttrToView("AttrLabelName", AttrLabelName);
        }

        public AttrLabel(Page.P_LabelEdit.LabelEditViewModel view)
        {
            InitializeComponent();
            MEditView = view;

            this.DataContext = this;
            IsExpand = true;

            // Lets the view set the name through ViewToAttr.
            ViewToAttrEvent += ViewToAttr;
        }

        #region ViewToAttr
        private void ViewToAttr(string attrName, object attrValue)
        {
            if (attrName == "AttrLabelName")
            {
                AttrLabelName = System.Convert.ToString(attrValue);
            }
        }

        #endregion

        private void OnClickAdvance(object sender, RoutedEventArgs e)
        {
            if (MEditView == null)
                return;
            // IsGray is set before the dialog and cleared after the try/catch, so it is also reset
            // when the dialog or the refresh throws.
            MEditView.IsGray = true;
            try
            {
                Page.NewLabel.NewLabelViewModel nlView = new Page.NewLabel.NewLabelViewModel(Global.G_mainView, MEditView.MyLabel);
                if(Manager.ShowDialog(nlView).Value == true)
                {
                    // Uses the first entry of KMCtrlList. If it is not an BRAVATIXLabelAttr the refresh
                    // steps are skipped; an empty list throws, and the catch below logs it.
                    var pmab = MEditView.KMCtrlList[0] as WelviVia.Model.Ctrl.BRAVATIXLabelAttr;
                    if (pmab != null)
                    {
                        // Order kept: reload the attributes, update the status, record the update,
                        // then redraw.
                        pmab.ShowAttrs(MEditView.MyLabel);
                        MEditView.UpdateLabelStatus();
                        MEditView.SetUpdate("标签属性对话窗");
                        MEditView.RefreshShowView();
                    }
                }
          

            }
            catch(Exception ex)
            {
                Clog.E(ex,"进标签属性窗口："+ex.Message);
            }

            MEditView.IsGray = false;
        }

    }
}
