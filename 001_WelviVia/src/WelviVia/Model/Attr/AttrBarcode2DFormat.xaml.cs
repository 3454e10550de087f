/*
 * Edits the selected 2D barcode element from a side panel. Each bound property setter ignores
 * unchanged values. It then lets its OnXxxChanged handler write into the held ElementBarcode2d,
 * which calls AttrToView with "Format", true, and finally raises PropertyChanged. SetAttrs must
 * run first: it stores the element every handler writes to, and it loads the element's values
 * while IsNotify is false so loading never writes back. The logo handlers change LogoContent and
 * the preview image together, and the expanded state is shared through Global.g_AttrFormat_Expand.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Controls;
using WelviVia.dialog;
using WelviVia.gl;
using PelriRio.core;
using PelriRio.Utils;
using Image = System.Windows.Controls.Image;
using Path = System.Windows.Shapes.Path;
using RadioButton = System.Windows.Controls.RadioButton;


namespace WelviVia.Model.Attr
{
    /// <summary>
    /// Interaction logic for AttrBarcode2DFormat.xaml
    /// </summary>
    public partial class AttrBarcode2DFormat : Attr_Base
    {
        /// <summary>
        /// Element that the handlers write into. Only SetAttrs sets it, and only when it receives
        /// an ElementBarcode2d; any other element type leaves it unchanged.
        /// </summary>
        private ElementBarcode2d m_b2d;

        private int _attrB2DStyle;
        /// <summary>
        /// Combo box index that is written unchanged as BarcodeType, so it depends on the order of
        /// ListB2DStyle: 0 QR code, 1 DataMatrix, 2 PDF417.
        /// </summary>
        public int AttrB2DStyle
        {
            get => _attrB2DStyle;
            set
            {
                // The equality check stops a repeated write and view refresh when the view sets
                // the value it already holds.
                if (_attrB2DStyle == value) return;
                _attrB2DStyle = value;
                OnAttrB2DStyleChanged();
                OnPropertyChanged(nameof(AttrB2DStyle));
            }
        }
        private int _attrB2DCode;
        public int AttrB2DCode
        {
            get => _attrB2DCode;
            set
            {
                if (_attrB2DCode == value) return;
                _attrB2DCode = value;
                OnAttrB2DCodeChanged();
                OnPropertyChanged(nameof(AttrB2DCode));
            }
        }
        private int _attrB2DErrorLevel;
        public int AttrB2DErrorLevel
        {
            get => _attrB2DErrorLevel;
            set
            {
                if (_attrB2DErrorLevel == value) return;
                _attrB2DErrorLevel = value;
                OnAttrB2DErrorLevelChanged();
                OnPropertyChanged(nameof(AttrB2DErrorLevel));
            }
        }
        private bool _attrB2DExpand;
        /// <summary>
        /// Mirrors the element's integer Autoexpand as a bool: any nonzero value reads as true, and
        /// true is written back as 1.
        /// </summary>
        public bool AttrB2DExpand
        {
            get => _attrB2DExpand;
            set
            {
                if (_attrB2DExpand == value) return;
                _attrB2DExpand = value;
                OnAttrB2DExpandChanged();
                OnPropertyChanged(nameof(AttrB2DExpand));
            }
        }
        private int _attrB2DVersion;
        public int AttrB2DVersion
        {
            get => _attrB2DVersion;
            set
            {
                if (_attrB2DVersion == value) return;
                _attrB2DVersion = value;
                OnAttrB2DVersionChanged();
                OnPropertyChanged(nameof(AttrB2DVersion));
            }
        }
        private float _attrB2DMargin;
        public float AttrB2DMargin
        {
            get => _attrB2DMargin;
            set
            {
                if (_attrB2DMargin == value) return;
                _attrB2DMargin = value;
                OnAttrB2DMarginChanged();
                OnPropertyChanged(nameof(AttrB2DMargin));
            }
        }
        /// <summary>
        /// Preview only: it has no change handler, so setting it never touches the element; the
        /// logo handlers set LogoContent themselves.
        /// </summary>
        private System.Windows.Media.ImageSource _attrLogoBitmap;
        public System.Windows.Media.ImageSource AttrLogoBitmap
        {
            get => _attrLogoBitmap;
            set
            {
                if (Equals(_attrLogoBitmap, value)) return;
                _attrLogoBitmap = value;
                OnPropertyChanged(nameof(AttrLogoBitmap));
            }
        }
        private List<string> _listB2DStyle;
        public List<string> ListB2DStyle
        {
            get => _listB2DStyle;
            set
            {
                if (Equals(_listB2DStyle, value)) return;
                _listB2DStyle = value;
                OnPropertyChanged(nameof(ListB2DStyle));
            }
        }

        public void OnAttrB2DStyleChanged()
        {
            // While SetAttrs loads values IsNotify is false, so the element is not rewritten with
            // what it already holds.
            if (IsNotify)
            {
                m_b2d.BarcodeType = AttrB2DStyle;
                AttrToView("Format", true);
            }
        }

        public void OnAttrB2DCodeChanged()
        {
            if (IsNotify)
            {
                m_b2d.Encoding = AttrB2DCode;
                AttrToView("Format", true);
            }
        }
        public void OnAttrB2DErrorLevelChanged()
        {
            if (IsNotify)
            {
                m_b2d.ErrorCorrectionLevel = AttrB2DErrorLevel;
                AttrToView("Format", true);
            }
        }
        public void OnAttrB2DExpandChanged()
        {
            if (IsNotify)
            {
                m_b2d.Autoexpand = AttrB2DExpand ? 1 : 0;
                AttrToView("Format", true);
            }
        }
        public void OnAttrB2DVersionChanged()
        {
            if (IsNotify)
            {
                m_b2d.Version = AttrB2DVersion;
                AttrToView("Format", true);
            }
        }
        public void OnAttrB2DMarginChanged()
        {
            if (IsNotify)
            {
                m_b2d.Margin = AttrB2DMargin;
                AttrToView("Format", true);
            }
        }

        public void LogoBmp_ImageSelect(object sender, RoutedEventArgs e)
        {
            var dlg = new WpfSelectIconOrPic();
            // A false or null dialog result leaves the logo unchanged.
            if (dlg.ShowDialog() != true) return;
            var config = dlg.MSelBmpContent;
            // A confirmed dialog with no selected content also changes nothing; otherwise the
            // content is stored on the element and converted into an ImageSource for the preview.
            if (config != null)
            {
                m_b2d.LogoContent = config;

                AttrLogoBitmap = BRAVATIXBitmapImage.GetImageSouceFromContent(config);
                AttrToView("Format", true);
            }
        }

        public void LogoImg_ImageClear(object sender, RoutedEventArgs e)
        {
            // Clearing writes to the element and refreshes the view whatever IsNotify is.
            m_b2d.LogoContent = null;
            AttrLogoBitmap = null;
            AttrToView("Format", true);
        }
        public AttrBarcode2DFormat()
        {
            // The entry order defines which BarcodeType value each combo box choice writes.
            ListB2DStyle = new List<string>();
            ListB2DStyle.Add("QR code");
            ListB2DStyle.Add("DataMatrix");
            ListB2DStyle.Add("PDF417");

            InitializeComponent();
            DataContext = this;
            // The expanded state comes from a global that AttrBarcodeFormat also reads and writes,
            // so both Format panels take the same state on Refresh.
            IsExpand = Global.g_AttrFormat_Expand;
        }
       

        public override void Refresh()
        {
            IsExpand = Global.g_AttrFormat_Expand;
        }

        /// <summary>
        /// Stores the user's expand choice back into the shared global, so the next Refresh of
        /// either Format panel picks it up.
        /// </summary>
        public override void AfterExpandChanged()
        {
            Global.g_AttrFormat_Expand = IsExpand;
        }

        public override void SetAttrs(ElementBase e, bool Notify = false)
        {
            // Records whether handlers stay active afterwards; passing Notify true turns them on
            // even if they were off.
            var old = Notify || IsNotify;
            
            // Handlers are silenced while the element's values are copied into the properties, so
            // loading neither writes them back nor calls AttrToView.
            IsNotify = false;
            
            if (e is ElementBarcode2d b1d)
            {
                m_b2d = b1d;
                // Get Attr Values
                AttrB2DStyle = b1d.BarcodeType;
                AttrB2DCode = b1d.Encoding;
                AttrB2DErrorLevel = b1d.ErrorCorrectionLevel;
                AttrB2DExpand = b1d.Autoexpand != 0;
                AttrB2DVersion = b1d.Version;
                AttrB2DMargin = b1d.Margin;

                // A null LogoContent clears the preview, so a logo from the previously shown
                // element does not linger.
                if (b1d.LogoContent != null)
                {
                    AttrLogoBitmap = BRAVATIXBitmapImage.GetImageSouceFromContent(b1d.LogoContent);
                }
                else
                {
                    AttrLogoBitmap = null;
                }
            }

            IsNotify = old;
        }
    }
}
