/*
 * Mirrors one ElementImage's settings (filter, threshold, dithering, size handling and picture)
 * into bindable properties for the image-format panel, and writes the user's edits back to that
 * element. SetAttrs loads an element with IsNotify cleared, so the property setters only refresh
 * bindings through AttrChanged. Once IsNotify is set again, each setter's On...Changed handler
 * copies the new value into m_img and raises "ImageAttrChanged" through AttrToView. Choosing a
 * picture and the size buttons act on m_img directly and then raise their own notifications. The
 * expanded state lives in Global.g_AttrFormat_Expand, so every instance of the panel opens the
 * same way.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Stylet;
using WelviVia.dialog;
using WelviVia.gl;
using PelriRio.core;
using PelriRio.Utils;
using static WelviVia.Config.Boot;

namespace WelviVia.Model.Attr
{
    /// <summary>
    /// AttrImageFormat.xaml 的交互逻辑
    /// </summary>
    public partial class ImageFormatAttr : Attr_Base
    {
        /// <summary>
        /// The element being edited. Only SetAttrs assigns it, and every handler below writes into
        /// it, so SetAttrs must have been given an element before the user can edit anything.
        /// </summary>
        private ElementImage m_img = null;
        #region property
        
        /// <summary>
        /// Items shown by the filter combo box. The setter compares by reference, so changing the
        /// items inside the collection raises no AttrChanged; only assigning another collection
        /// does.
        /// </summary>
        private BindableCollection<string> listFilters = new BindableCollection<string>();
        
        public BindableCollection<string> ListFilters
        {
            get { return listFilters; }
            set
            {
                if (object.Equals(listFilters, value)) return;
                listFilters = value;
                AttrChanged(AttrFlag.ListFilters);
            }
        }
        
        /// <summary>
        /// Preview converted from m_img.GetImage(). It is refreshed in SetAttrs and after a new
        /// picture is chosen, not when filter or threshold settings change.
        /// </summary>
        private ImageSource _AttrBitmap;
        
        public ImageSource AttrBitmap
        {
            get { return _AttrBitmap; }
            set
            {
                if (object.Equals(_AttrBitmap, value)) return;
                _AttrBitmap = value;
                AttrChanged(AttrFlag.AttrBitmap);
            }
        }

        
        private string _AttrBmpPath;
        
        public string AttrBmpPath
        {
            get { return _AttrBmpPath; }
            set
            {
                if (string.Equals(_AttrBmpPath, value, StringComparison.Ordinal)) return;
                _AttrBmpPath = value;
                AttrChanged(AttrFlag.AttrBmpPath);
            }
        }

        
        /// <summary>
        /// Raw text of the filter combo box; the element receives only the trimmed part after a
        /// colon (see OnAttrFilterChanged).
        /// </summary>
        private string _AttrFilter;
        
        public string AttrFilter
        {
            get { return _AttrFilter; }
            set
            {
                if (string.Equals(_AttrFilter, value, StringComparison.Ordinal)) return;
                _AttrFilter = value;
                // The field is stored before the handler runs because OnAttrFilterChanged reads
                // AttrFilter rather than the incoming value; the same order holds in the setters
                // below.
                OnAttrFilterChanged();
                AttrChanged(AttrFlag.AttrFilter);
            }
        }
        
        private int _AttrThreshHold;
        
        public int AttrThreshHold
        {
            get { return _AttrThreshHold; }
            set
            {
                // Assigning an equal value returns here, so it neither writes to m_img nor raises
                // any notification.
                if (_AttrThreshHold == value) return;
                _AttrThreshHold = value;
                OnAttrThreshHoldChanged();
                AttrChanged(AttrFlag.AttrThreshHold);
            }
        }

        
        private int _AttrDitherWidth;
        
        public int AttrDitherWidth
        {
            get { return _AttrDitherWidth; }
            set
            {
                if (_AttrDitherWidth == value) return;
                _AttrDitherWidth = value;
                OnAttrDitherWidthChanged();
                AttrChanged(AttrFlag.AttrDitherWidth);
            }
        }

        
        private bool _AttrKeepSize;
        
        public bool AttrKeepSize
        {
            get { return _AttrKeepSize; }
            set
            {
                if (_AttrKeepSize == value) return;
                _AttrKeepSize = value;
                OnAttrKeepSizeChanged();
                AttrChanged(AttrFlag.AttrKeepSize);
            }
        }

        
        private bool _AttrKeepProporation;
        
        public bool AttrKeepProporation
        {
            get { return _AttrKeepProporation; }
            set
            {
                if (_AttrKeepProporation == value) return;
                _AttrKeepProporation = value;
                OnAttrKeepProporationChanged();
                AttrChanged(AttrFlag.AttrKeepProporation);
            }
        }

        
        private bool _AttrUseDither;
        
        public bool AttrUseDither
        {
            get { return _AttrUseDither; }
            set
            {
                if (_AttrUseDither == value) return;
                _AttrUseDither = value;
                OnAttrUseDitherChanged();
                AttrChanged(AttrFlag.AttrUseDither);
            }
        }

        
        /// <summary>
        /// Compared by reference like ListFilters, so changes made inside the list raise nothing.
        /// </summary>
        private List<string> filterStrs = new List<string>();
        
        public List<string> FilterStrs
        {
            get { return filterStrs; }
            set
            {
                if (object.Equals(filterStrs, value)) return;
                filterStrs = value;
                AttrChanged(AttrFlag.FilterStrs);
            }
        }

        #endregion

        #region ICtrlView_Override

        public ImageFormatAttr()
        {
            InitializeComponent();

            // Bindings in the XAML resolve against this panel's own properties.
            this.DataContext = this;
            // Reads the shared expand state, so a recreated panel opens as the last one was left;
            // AfterExpandChanged writes it back.
            IsExpand = Global.g_AttrFormat_Expand;
            // ListFilters is handed to LangUse.SetList with the key "EP_OPList" before the combo
            // box binds to it.
            LangUse.SetList(ListFilters, "EP_OPList");
        }
        public override void Refresh()
        {
            // Refresh re-reads only the expand state; the element values stay as they are.
            IsExpand = Global.g_AttrFormat_Expand;
        }

        public override void AfterExpandChanged()
        {
            Global.g_AttrFormat_Expand = IsExpand;
        }

        #endregion

        public override void SetAttrs(ElementBase e, bool Notified = false)
        {
            // With IsNotify false the setters still reach their On...Changed handlers, but those
            // skip m_img and AttrToView, so loading is not echoed back to the element.
            IsNotify = false;

            if (e != null)
            {
                // A direct cast: an element that is not an ElementImage throws
                // InvalidCastException. When e is null nothing is loaded and m_img keeps the
                // previous element.
                m_img = (ElementImage)e;

                AttrBitmap = BRAVATIXBitmapImage.BitmapToBitmapImage(m_img.GetImage());

                AttrBmpPath = m_img.ImageUrl;
                AttrFilter = m_img.ImageFilter;
                MFilter.Text = m_img.ImageFilter;

                AttrThreshHold = m_img.ThreshHold;
                AttrDitherWidth = m_img.DitherWidth;
                AttrKeepSize    = m_img.KeepSize;
                AttrKeepProporation = m_img.KeepProporation;
                AttrUseDither = m_img.UseDither;

            }

            // Restored only after every value is loaded, so later edits are written back again.
            IsNotify = true;
        }

        #region Attrs_Update

        public void OnAttrFilterChanged()
        {
            if (IsNotify == true)
            {
                string szVal = AttrFilter;
                // Example: "3: Gray " contains ":", Split gives ["3", " Gray "], index 1 is " Gray
                // ", and Trim stores "Gray". With several colons only the text between the first
                // and second colon is kept; text without a colon is only trimmed.
                if (szVal.Contains(":"))
                    szVal = szVal.Split(':')[1];

                m_img.ImageFilter = szVal.Trim();
                AttrToView("ImageAttrChanged", true);
            }
        }

        public void OnAttrThreshHoldChanged()
        {
            if (IsNotify == true)
            {
                m_img.ThreshHold = AttrThreshHold;
                AttrToView("ImageAttrChanged", true);
            }
        }

        public void OnAttrDitherWidthChanged()
        {
            if (IsNotify == true)
            {
                m_img.DitherWidth = AttrDitherWidth;
                AttrToView("ImageAttrChanged", true);
            }
        }

        public void OnAttrKeepSizeChanged()
        {
            if (IsNotify == true)
            {
                m_img.KeepSize = AttrKeepSize;
                AttrToView("ImageAttrChanged", true);
            }
        }

        public void OnAttrKeepProporationChanged()
        {
            if (IsNotify == true)
            {
                m_img.KeepProporation = AttrKeepProporation;
                AttrToView("ImageAttrChanged", true);
            }
        }

        public void OnAttrUseDitherChanged()
        {
            if (IsNotify == true)
            {
                m_img.UseDither = AttrUseDither;
                AttrToView("ImageAttrChanged", true);
            }
        }

        public void ImageBmp_ImageSelected(object sender, RoutedEventArgs e)
        {
            WpfSelectIconOrPic Select = new WpfSelectIconOrPic();
            // Cancelling the dialog returns without touching the element.
            if (Select.ShowDialog().Value == false)
                return;

            string szSel = Select.MSelBmpContent;
            if (szSel != null)
            {
                // The content is set first, so GetImage below renders the new picture.
                m_img.SetImageContent(szSel);
                // No IsNotify check here. With IsNotify true and dithering previously on, this
                // runs OnAttrUseDitherChanged: m_img.UseDither becomes false and an extra
                // "ImageAttrChanged" is raised before the one below.
                AttrUseDither = false;
                AttrBitmap = BRAVATIXBitmapImage.BitmapToBitmapImage(m_img.GetImage());
                AttrToView("ImageAttrChanged", true);
            }

        }
        public void OnKeepPropClick(object sender, RoutedEventArgs e)
        {
            // Guarded, so nothing happens while SetAttrs is loading.
            if (IsNotify == true)
            {
                // SVG content is first turned into a bitmap with Svg2Bitmap, which is handed to
                // UseImageProp; any other content passes null.
                if (BRAVATIXBitmap.IsSvgStr(m_img.ImageContent))
                {
                    System.Drawing.Bitmap img = BRAVATIXBitmap.Svg2Bitmap(m_img.ImageContent, 0f, 0f, 96);
                    m_img.UseImageProp(img);
                    img?.Dispose();
                }
                else
                {
                    m_img.UseImageProp(null);
                }

                // Two notifications are raised: "SizeAttrChange" through AttrToView and
                // "ELEMENTSIZECHANGED" through AttrToAttr.
                AttrToView("SizeAttrChange", true);
                AttrToAttr("ELEMENTSIZECHANGED", true);
            }
        }

        /// <summary>
        /// Same flow as OnKeepPropClick but calls UseImageSize; the XAML wires it to the
        /// original-size button.
        /// </summary>
        public void OnKeepSizeClick(object sender, RoutedEventArgs e)
        {
            if (IsNotify == true)
            {
                if(BRAVATIXBitmap.IsSvgStr(m_img.ImageContent))
                {
                    System.Drawing.Bitmap img = BRAVATIXBitmap.Svg2Bitmap(m_img.ImageContent, 0f, 0f, 96);
                    m_img.UseImageSize(img);
                    img?.Dispose();
                }else
                {
                    m_img.UseImageSize(null);
                }

                AttrToView("SizeAttrChange", true);
                AttrToAttr("ELEMENTSIZECHANGED", true);
            }
        }

        public void OnEditImageClick(object sender, RoutedEventArgs e)
        {
            var dlg = new WelviVia.dialog.ImageEdit.WpfDlgImageEdit { OriginImage = m_img.GetImage() };
            if (dlg.ShowDialog() == true && dlg.ResultImage != null)
            {
                m_img.SetImageContent(BRAVATIXBitmap.BitmapToBase64String(dlg.ResultImage));
                AttrBitmap = BRAVATIXBitmapImage.BitmapToBitmapImage(m_img.GetImage());
                AttrToView("ImageAttrChanged", true);
            }
        }
        #endregion
    }
}
