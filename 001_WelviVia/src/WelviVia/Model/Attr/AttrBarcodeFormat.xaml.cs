/*
 * Edits the selected 1D barcode element. Each bound property setter ignores unchanged values. It
 * then lets its OnXxxChanged handler, when IsNotify is set, write the value into the held
 * ElementBarcode1d and call AttrToView with "Format", true, and finally raises PropertyChanged.
 * SetAttrs stores the element and loads its values into the properties, so it must run before any
 * handler can write. The Type combo box lists DrawsBarcode1D.bar1d_names and maps the chosen index
 * through bar1d_vals. Three radio buttons show and set the text alignment, and the expanded state
 * is shared with the 2D panel through Global.g_AttrFormat_Expand.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using WelviVia.gl;
using PelriRio.core;
using PelriRio.draws;
using Path = System.Windows.Shapes.Path;
using RadioButton = System.Windows.Controls.RadioButton;


namespace WelviVia.Model.Attr
{
    /// <summary>
    /// Interaction logic for AttrBarcodeFormat.xaml
    /// </summary>
    public partial class AttrBarcodeFormat : Attr_Base
    {
        /// <summary>
        /// Target of every handler; it is replaced only when SetAttrs receives an ElementBarcode1d.
        /// </summary>
        private ElementBarcode1d m_e1d;


        private List<string> _listB1DStyle = new List<string>();
        public List<string> ListB1DStyle
        {
            get => _listB1DStyle;
            set
            {
                if (Equals(_listB1DStyle, value)) return;
                _listB1DStyle = value;
                OnPropertyChanged(nameof(ListB1DStyle));
            }
        }
        private float _attrB1DTextHeight;
        public float AttrB1DTextHeight
        {
            get => _attrB1DTextHeight;
            set
            {
                if (_attrB1DTextHeight == value) return;
                _attrB1DTextHeight = value;
                OnAttrB1DTextHeightChanged();
                OnPropertyChanged(nameof(AttrB1DTextHeight));
            }
        }
        private float _attrB1DTextDistance;
        public float AttrB1DTextDistance
        {
            get => _attrB1DTextDistance;
            set
            {
                if (_attrB1DTextDistance == value) return;
                _attrB1DTextDistance = value;
                OnAttrB1DTextDistanceChanged();
                OnPropertyChanged(nameof(AttrB1DTextDistance));
            }
        }
        private int _attrB1DTextPosition;
        public int AttrB1DTextPosition
        {
            get => _attrB1DTextPosition;
            set
            {
                if (_attrB1DTextPosition == value) return;
                _attrB1DTextPosition = value;
                OnAttrB1DTextPositionChanged();
                OnPropertyChanged(nameof(AttrB1DTextPosition));
            }
        }
        private int _attrB1DTextAlign;
        /// <summary>
        /// Alignment code stored on the element: 1 left, 0 center, 2 right, the same mapping that
        /// SetAttrs and OnCheckAlign use.
        /// </summary>
        public int AttrB1DTextAlign
        {
            get => _attrB1DTextAlign;
            set
            {
                if (_attrB1DTextAlign == value) return;
                _attrB1DTextAlign = value;
                OnAttrB1DTextAlignChanged();
                OnPropertyChanged(nameof(AttrB1DTextAlign));
            }
        }
        private int _attrB1DStyle;
        /// <summary>
        /// An index into the name and value tables, not the barcode type itself; SetAttrs converts
        /// the type with BType2Idx and the handler converts it back through bar1d_vals.
        /// </summary>
        public int AttrB1DStyle
        {
            get => _attrB1DStyle;
            set
            {
                if (_attrB1DStyle == value) return;
                _attrB1DStyle = value;
                OnAttrB1DStyleChanged();
                OnPropertyChanged(nameof(AttrB1DStyle));
            }
        }
        private bool _attrB1DAutoexpand;
        public bool AttrB1DAutoexpand
        {
            get => _attrB1DAutoexpand;
            set
            {
                if (_attrB1DAutoexpand == value) return;
                _attrB1DAutoexpand = value;
                OnAttrB1DAutoexpandChanged();
                OnPropertyChanged(nameof(AttrB1DAutoexpand));
            }
        }
        /// <summary>
        /// Display-only flags bound one-way to the radio buttons; they have no change handlers, and
        /// only SetAttrs sets them.
        /// </summary>
        private bool _attrAlignLeft;
        public bool AttrAlignLeft
        {
            get => _attrAlignLeft;
            set
            {
                if (_attrAlignLeft == value) return;
                _attrAlignLeft = value;
                OnPropertyChanged(nameof(AttrAlignLeft));
            }
        }
        private bool _attrAlignCenter;
        public bool AttrAlignCenter
        {
            get => _attrAlignCenter;
            set
            {
                if (_attrAlignCenter == value) return;
                _attrAlignCenter = value;
                OnPropertyChanged(nameof(AttrAlignCenter));
            }
        }
        private bool _attrAlignRight;
        public bool AttrAlignRight
        {
            get => _attrAlignRight;
            set
            {
                if (_attrAlignRight == value) return;
                _attrAlignRight = value;
                OnPropertyChanged(nameof(AttrAlignRight));
            }
        }

        public void OnAttrB1DTextHeightChanged()
        {
            if (IsNotify)
            {
                m_e1d.TextHeight = AttrB1DTextHeight;
                AttrToView("Format", true);
            }
        }

        public void OnAttrB1DTextDistanceChanged()
        {
            if (IsNotify)
            {
                m_e1d.TextOffset = AttrB1DTextDistance;
                AttrToView("Format", true);
            }
        }
        public void OnAttrB1DTextPositionChanged()
        {
            if (IsNotify)
            {
                m_e1d.TextPlace = AttrB1DTextPosition;
                AttrToView("Format", true);
            }
        }
        public void OnAttrB1DTextAlignChanged()
        {
            if (IsNotify)
            {
                m_e1d.TextAlign = AttrB1DTextAlign;
                AttrToView("Format", true);
            }
        }
        public void OnAttrB1DStyleChanged()
        {
            // The range check skips the write when the combo box reports no selection (index -1)
            // or an index past the end of bar1d_vals, for example index 5 when there are only 5
            // values.
            if (IsNotify && AttrB1DStyle >= 0 && AttrB1DStyle < DrawsBarcode1D.bar1d_vals.Length)
            {
                m_e1d.BarcodeType = DrawsBarcode1D.bar1d_vals[AttrB1DStyle];
                AttrToView("Format", true);
            }
        }
        public void OnAttrB1DAutoexpandChanged()
        {
            if (IsNotify)
            {
                // True is stored as 1 and false as 0; SetAttrs reads any nonzero value as true.
                m_e1d.AutoExpand = AttrB1DAutoexpand ? 1 : 0;
                AttrToView("Format", true);
            }
        }

        public AttrBarcodeFormat()
        {
            // The names are copied in table order, so each combo box index equals the matching
            // bar1d_vals index.
            foreach (var name in DrawsBarcode1D.bar1d_names)
            {
                ListB1DStyle.Add(name);
            }

            InitializeComponent();
            DataContext = this;
            // Reads the expand state shared with AttrBarcode2DFormat.
            IsExpand = Global.g_AttrFormat_Expand;
        }

        public override void Refresh()
        {
            IsExpand = Global.g_AttrFormat_Expand;
        }

        public override void AfterExpandChanged()
        {
            // Saves the expand choice into the global that both Format panels read on Refresh.
            Global.g_AttrFormat_Expand = IsExpand;
        }

        public override void SetAttrs(ElementBase e, bool Notify = false)
        {
            // Records whether handlers stay active after loading; Notify true enables them even if
            // IsNotify was false.
            var old = Notify || IsNotify;
            IsNotify = false;

            if (e is ElementBarcode1d b1d)
            {
                m_e1d = b1d;
                // Get Attr Values
                AttrB1DStyle = DrawsBarcode1D.BType2Idx(b1d.BarcodeType);
                AttrB1DTextPosition = b1d.TextPlace;
                // Offset and height are rounded to one decimal for display, e.g. 2.46 becomes 2.5.
                AttrB1DTextDistance = (float)Math.Round(b1d.TextOffset, 1);
                AttrB1DTextHeight = (float)Math.Round(b1d.TextHeight, 1);
                AttrB1DTextAlign = b1d.TextAlign;
                AttrB1DAutoexpand = b1d.AutoExpand != 0;
                // Set Text Align
                AttrAlignLeft = AttrB1DTextAlign == 1;
                AttrAlignCenter = AttrB1DTextAlign == 0;
                AttrAlignRight = AttrB1DTextAlign == 2;
            }

            IsNotify = old;
        }

        void OnCheckAlign(object sender, RoutedEventArgs e)
        {
            // Handles each radio button's Checked event, and the button's x:Name selects the code;
            // any name other than AlignLeft or AlignCenter gives 2. When SetAttrs checks a button,
            // the code written here already equals AttrB1DTextAlign, so the setter returns without
            // writing.
            if (sender is RadioButton rb)
            {
                if ("AlignLeft".Equals(rb.Name)) AttrB1DTextAlign = 1;
                else if ("AlignCenter".Equals(rb.Name)) AttrB1DTextAlign = 0;
                else AttrB1DTextAlign = 2;
            }
        }
    }
}
