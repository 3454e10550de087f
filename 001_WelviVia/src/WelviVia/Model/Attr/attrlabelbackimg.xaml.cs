/*
 * Edits a label's background and mask pictures, how the background is drawn, and whether the mask
 * is on. Picking or clearing a picture updates the preview at once and sends it to the view as
 * "LabelBkgBmp" or "LabelMaskBmp"; the mode goes as "LabelBkgMode" and the mask switch as
 * "LabelBkgMaskOn". BkgBmpIsDirty decides whether SetLabelAttrs rebuilds the previews from the
 * LabelModel. Every picture change sets it and the rebuild clears it, so previews are reloaded
 * from the label once after each change and otherwise kept.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PelriRio.Utils;
using WelviVia.dialog;
using PelriRio.core;

namespace WelviVia.Model.Attr
{
    /// <summary>
    /// AttrLabelBackImg.xaml 的交互逻辑
    /// </summary>
    public partial class AttrLabelBackImg : Attr_Base
    {
        #region property

        private bool _MMaskOn;
        public bool MMaskOn
        {
            get { return _MMaskOn; }
            set
            {
                if (_MMaskOn == value) return;
                _MMaskOn = value;
                OnMMaskOnChanged();
                AttrChanged(AttrFlag.MMaskOn);
            }
        }
        
        private ImageSource _AttrBkgBitmap;
        public ImageSource AttrBkgBitmap
        {
            get { return _AttrBkgBitmap; }
            set
            {
                if (object.Equals(_AttrBkgBitmap, value)) return;
                _AttrBkgBitmap = value;
                AttrChanged(AttrFlag.AttrBkgBitmap);
            }
        }
        
        private ImageSource _AttrMaskBitmap;
        public ImageSource AttrMaskBitmap
        {
            get { return _AttrMaskBitmap; }
            set
            {
                if (object.Equals(_AttrMaskBitmap, value)) return;
                _AttrMaskBitmap = value;
                AttrChanged(AttrFlag.AttrMaskBitmap);
            }
        }


        /// <summary>
        /// Public and initially true, so the first SetLabelAttrs loads both previews.
        /// </summary>
        public bool BkgBmpIsDirty = true;

        #endregion

        public void OnMMaskOnChanged()
        {
            // Guarded, so the value loaded by SetLabelAttrs is not echoed to the view.
            if (this.IsNotify == true)
            {
                AttrToView("LabelBkgMaskOn", MMaskOn);
            }
        }

        public AttrLabelBackImg()
        {
            InitializeComponent();

            this.DataContext = this;
            IsExpand = true;
        }


        public override void SetLabelAttrs(LabelModel m_label)
        {
            IsNotify = false;
            if (BkgBmpIsDirty == true)
            {
                AttrBkgBitmap = BRAVATIXBitmapImage.GetImageSouceFromContent(m_label.BkgContent);
                AttrMaskBitmap = BRAVATIXBitmapImage.GetImageSouceFromContent(m_label.MaskContent);
                BkgBmpIsDirty = false;
            }
            // IsOriginBMP true selects the second item (index 1), false the first (index 0). A
            // changed index fires OnChangeRadio_BkgMode_Selection, which sends nothing while IsNotify is false.
            Radio_BkgMode.SelectedIndex = (m_label.IsOriginBMP == true) ? 1 : 0;
            MMaskOn = m_label.MaskOn;
            IsNotify = true;

        }

        #region AttrListener
        private void OnBtnClearBkgBmp(object sender, RoutedEventArgs e)
        {
            // The preview is always cleared; the dirty flag and the notification follow only when
            // IsNotify is true.
            AttrBkgBitmap = null;
            if (IsNotify == true)
            {
                BkgBmpIsDirty = true;
                AttrToView("LabelBkgBmp", null);
            }

        }

        private void OnBkgBmp_SelectImage(object sender, RoutedEventArgs e)
        {
            WpfSelectIconOrPic Sel = new WpfSelectIconOrPic();
            // Cancelling leaves the preview and the label unchanged.
            if (Sel.ShowDialog().Value == false)
                return;

            string selBmp = Sel.MSelBmpContent;

            if (selBmp != null)
            {
                AttrBkgBitmap = BRAVATIXBitmapImage.GetImageSouceFromContent(selBmp);
                // Unlike the clear handlers, selecting has no IsNotify check.
                BkgBmpIsDirty = true;
                AttrToView("LabelBkgBmp", selBmp);
            }
        }

        private void OnBtnClearMaskBmp(object sender, RoutedEventArgs e)
        {
            AttrMaskBitmap = null;
            // Going through the setter, this sends "LabelBkgMaskOn" false (when IsNotify is on and
            // the mask was on) before "LabelMaskBmp" null.
            MMaskOn = false;
            if (IsNotify == true)
            {
                BkgBmpIsDirty = true;
                AttrToView("LabelMaskBmp", null);
            }
        }

        private void OnMaskBmp_SelectImage(object sender, RoutedEventArgs e)
        {
            WpfSelectIconOrPic Sel = new WpfSelectIconOrPic();
            if (Sel.ShowDialog().Value == false)
                return;

            string selBmp = Sel.MSelBmpContent;

            if (selBmp != null)
            {
                AttrMaskBitmap = BRAVATIXBitmapImage.GetImageSouceFromContent(selBmp);
                BkgBmpIsDirty = true;
                AttrToView("LabelMaskBmp", selBmp);
            }
        }

        private void OnChangeRadio_BkgMode_Selection(object sender, RoutedEventArgs e)
        {
            // Sends the raw index; per SetLabelAttrs, 1 corresponds to IsOriginBMP true.
            if (IsNotify == true)
            {
                AttrToView("LabelBkgMode", Radio_BkgMode.SelectedIndex);
            }
        }

        #endregion

    }
}
