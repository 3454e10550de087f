/*
 * Binds the format panel's controls to a selected shape element and copies each edit into it.
 * SetAttrs loads the shape's values into the Attr properties with IsNotify off. Each property
 * setter runs its On...Changed handler before raising PropertyChanged. Once IsNotify is back on,
 * those handlers write the value to m_shape and send ShapeAttrChange through AttrToView. The fill
 * picture does not go through a property: the picker and the clear button write FillImageContent
 * directly and keep the BkgBmp preview in step.
 */
using System.Windows;

namespace WelviVia.Model.Attr
{
    using HandyControl.Controls;
    using System;
    using System.Windows.Controls;
    using System.Windows.Media;
    using WelviVia.dialog;
    using PelriRio.core;
    using PelriRio.Utils;
    using WelviVia.gl;
    public partial class AttrShapeFormat
    {
        /// <summary>
        /// Shape being edited; set only by SetAttrs when it receives an ElementShape, and read by
        /// every handler and button, so those rely on SetAttrs having run first.
        /// </summary>
        private ElementShape m_shape;
        /// <summary>
        /// Bound to the SelectedIndex of the shape list, so 0, 1 and 2 follow the item order in the
        /// markup.
        /// </summary>
        public int AttrShapeType
        {
            get { return m_shapeType; }
            set
            {
                // Assigning the current value does nothing, so reloading an unchanged shape fires
                // no handler.
                if (m_shapeType != value)
                {
                    m_shapeType = value;
                    this.OnAttrShapeTypeChanged();
                    this.OnPropertyChanged(nameof(AttrShapeType));
                }
            }
        }
        public double AttrRoundRadius
        {
            get { return m_roundRadius; }
            set
            {
                if (m_roundRadius != value)
                {
                    m_roundRadius = value;
                    this.OnAttrRoundRadiusChanged();
                    this.OnPropertyChanged(nameof(AttrRoundRadius));
                }
            }
        }
        public int AttrLineFormat
        {
            get { return m_lineFormat; }
            set
            {
                if (m_lineFormat != value)
                {
                    m_lineFormat = value;
                    this.OnAttrLineFormatChanged();
                    this.OnPropertyChanged(nameof(AttrLineFormat));
                }
            }
        }
        public double AttrLineWidth
        {
            get { return m_lineWidth; }
            set
            {
                if (m_lineWidth != value)
                {
                    m_lineWidth = value;
                    this.OnAttrLineWidthChanged();
                    this.OnPropertyChanged(nameof(AttrLineWidth));
                }
            }
        }
        public string AttrDashFormat
        {
            get { return m_dashFormat; }
            set
            {
                // Ordinal comparison treats two nulls as equal, so a shape with no dash format
                // loads without firing the handler.
                if (!string.Equals(m_dashFormat, value, StringComparison.Ordinal))
                {
                    m_dashFormat = value;
                    this.OnAttrDashFormatChanged();
                    this.OnPropertyChanged(nameof(AttrDashFormat));
                }
            }
        }
        public int AttrFillStyle
        {
            get { return m_fillStyle; }
            set
            {
                if (m_fillStyle != value)
                {
                    m_fillStyle = value;
                    this.OnAttrFillStyleChanged();
                    this.OnPropertyChanged(nameof(AttrFillStyle));
                }
            }
        }
        public void OnAttrShapeTypeChanged()
        {
            // Like the other handlers, this one writes back and sends ShapeAttrChange only when
            // IsNotify is on, so a load in SetAttrs leaves the shape untouched.
            if (IsNotify)
            {
                m_shape.ShapeType = this.AttrShapeType;
                AttrToView("ShapeAttrChange", true);
            }
        }
        public void OnAttrLineFormatChanged()
        {
            if (IsNotify)
            {
                m_shape.LineFormat = this.AttrLineFormat;
                AttrToView("ShapeAttrChange", true);
            }
        }
        public void OnAttrLineWidthChanged()
        {
            if (IsNotify)
            {
                // Caps the stroke at a third of the shorter side: a 30 by 12 element allows at
                // most 4, so entering 6 stores 4. Assigning the cap re-enters the setter and this
                // handler, which writes 4 and notifies, and then the outer call does the same
                // again.
                float s = Math.Min(m_shape.ElementWidth, m_shape.ElementHeight) / 3;
                if (AttrLineWidth > s)
                    AttrLineWidth = s;
                m_shape.LineStrokeWidth = (float)AttrLineWidth;
                AttrToView("ShapeAttrChange", true);
            }
        }
        public void OnAttrDashFormatChanged()
        {
            if (IsNotify)
            {
                m_shape.DashFormat = AttrDashFormat;
                AttrToView("ShapeAttrChange", true);
            }
        }
        public void OnAttrRoundRadiusChanged()
        {
            if (IsNotify)
            {
                m_shape.RoundRadius = (float)AttrRoundRadius;
                AttrToView("ShapeAttrChange", true);
            }
        }
        public void OnAttrFillStyleChanged()
        {
            if (IsNotify)
            {
                m_shape.FillStyle = this.AttrFillStyle;
                AttrToView("ShapeAttrChange", true);
            }
        }
        private int m_shapeType;
        private double m_roundRadius;
        private int m_lineFormat;
        private double m_lineWidth;
        private string m_dashFormat;
        private int m_fillStyle;
        /// <summary>
        /// Tells SetAttrs to rebuild the BkgBmp preview from FillImageContent; starts true so the
        /// first load fills the preview, and is set again after a picture is picked or cleared.
        /// </summary>
        private bool BkgBmpIsDirty = true;
        public AttrShapeFormat()
        {
            InitializeComponent();
            // Makes the panel itself the binding source for the Attr properties in the markup.
            this.DataContext = this;
            // The expanded state is shared with the table panel through
            // Global.g_AttrFormat_Expand; Refresh re-reads it and AfterExpandChanged writes it
            // back.
            IsExpand = Global.g_AttrFormat_Expand;
        }
        public override void Refresh()
        {
            IsExpand = Global.g_AttrFormat_Expand;
        }
        public override void AfterExpandChanged()
        {
            Global.g_AttrFormat_Expand = IsExpand;
        }
        public override void SetAttrs(ElementBase e, bool Notified = false)
        {
            // Elements that are not ElementShape are ignored, leaving m_shape and the shown values
            // as they were.
            if (e is ElementShape s)
            {
                if (!ReferenceEquals(m_shape, s))
                    BkgBmpIsDirty = true;
                m_shape = s;
                // With IsNotify off, the assignments below only update the panel instead of
                // writing each value back into the shape.
                IsNotify = false;
                if (BkgBmpIsDirty)
                {
                    if (s.FillImageContent!=null)
                    {
                        BkgBmp.Stretch = System.Windows.Media.Stretch.Uniform;
                        BkgBmp.Source = BRAVATIXBitmapImage.GetImageSouceFromContent(s.FillImageContent);
                    }
                    else
                    {
                        BkgBmp.Source = null;
                    }
                    BkgBmpIsDirty = false;
                }
                AttrShapeType = s.ShapeType;
                AttrRoundRadius = s.RoundRadius;
                AttrFillStyle = s.FillStyle;
                AttrLineFormat = s.LineFormat;
                AttrLineWidth = s.LineStrokeWidth;
                AttrDashFormat = s.DashFormat;
                IsNotify = true;
            }
        }
        private void AttrShapeFillBmp_ImageSelected(object sender, RoutedEventArgs e)
        {
            WpfSelectIconOrPic selectIconOrPic = new WpfSelectIconOrPic();
            // A cancelled dialog leaves the shape untouched, and an empty selection is ignored as
            // well.
            if (!selectIconOrPic.ShowDialog().Value)return;
            var str = selectIconOrPic.MSelBmpContent;
            if (!BRAVATIXString.IsNullOrEmpty(str))
            {
                m_shape.FillImageContent =str;
                BkgBmp.Source = BRAVATIXBitmapImage.GetImageSouceFromContent(str);
                BkgBmpIsDirty = true;
                AttrToView("ShapeAttrChanged", true);
            }
        }
        private void OnBtnClear(object sender, RoutedEventArgs e)
        {
            BkgBmp.Source = null;
            m_shape.FillImageContent = null;
            // The picture is always removed from the shape and the preview; only the dirty flag
            // and the notification depend on IsNotify.
            if (IsNotify)
            {
                BkgBmpIsDirty = true;
                AttrToView("ShapeAttrChanged", true);
            }
        }
    }
}
