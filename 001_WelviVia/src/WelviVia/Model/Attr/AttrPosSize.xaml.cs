/*
 * Edits an element's position, size, rotation, mirroring, alignment, background, printing, lock,
 * inversion, cell sizing, SVG use and the element it follows. SetAttrs loads an ElementBase into
 * the properties with IsNotify cleared. After that, X, Y, size, rotation, mirror and alignment
 * changes go to the view through AttrToView under the property name. The flag properties instead
 * write onto the element first and then send "LocationChange". Values from the view arrive through
 * ViewToAttrEvent in ViewToAttr and pass the same setters, and the expanded state is shared
 * through Global.g_AttrLocation_Expand.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;
using PelriRio.Utils;
using PelriRio.core;
using WelviVia.gl;

namespace WelviVia.Model.Attr
{
    /// <summary>
    /// AttrPosSize.xaml 的交互逻辑
    /// </summary>
    public partial class AttrPosSize : Attr_Base
    {
        /// <summary>
        /// This is the element being edited. SetAttrs sets it, and the flag handlers and
        /// OnSelectElement write to it directly.
        /// </summary>
        ElementBase m_ele;
        /// <summary>
        /// This is true when the element has a non-empty ParentID. It only drives the view and
        /// sends nothing on change.
        /// </summary>
        private bool _MIsCell = false;
        public bool MIsCell
        {
            get => _MIsCell;
            set
            {
                if (_MIsCell == value)
                {
                    return;
                }
                _MIsCell = value;
                OnPropertyChanged(nameof(MIsCell));
            }
        }
        private bool _MAsCell = false;
        public bool MAsCell
        {
            get => _MAsCell;
            set
            {
                if (_MAsCell == value)
                {
                    return;
                }
                _MAsCell = value;
                OnMAsCellChanged();
                OnPropertyChanged(nameof(MAsCell));
            }
        }
        private bool _MUseSVG = false;
        public bool MUseSVG
        {
            get => _MUseSVG;
            set
            {
                if (_MUseSVG == value)
                {
                    return;
                }
                _MUseSVG = value;
                OnMUseSVGChanged();
                OnPropertyChanged(nameof(MUseSVG));
            }
        }
        /// <summary>
        /// _X and _Y hold the element's left and top edges, loaded from ElementLeft and ElementTop.
        /// </summary>
        float _X = 0;
        public float LocationAttrX
        {
            get => _X;
            set
            {
                if (_X == value)
                {
                    return;
                }
                // The value is passed through BRAVATIXInteger.GetValidValue with the ElementMinPos and
                // ElementMaxPos bounds before storing. The equality check above ran on the raw
                // value, so an input that maps back to the current X still fires the change
                // handler.
                value = (float)BRAVATIXInteger.GetValidValue(value, BRAVATIXConfig.ElementMinPos, BRAVATIXConfig.ElementMaxPos);
                _X = value;
                OnLocationAttrXChanged();
                OnPropertyChanged(nameof(LocationAttrX));
            }
        }
        float _Y = 0;
        public float LocationAttrY
        {
            get => _Y;
            set
            {
                if (_Y == value)
                {
                    return;
                }
                value = (float)BRAVATIXInteger.GetValidValue(value, BRAVATIXConfig.ElementMinPos, BRAVATIXConfig.ElementMaxPos);
                _Y = value;
                OnLocationAttrYChanged();
                OnPropertyChanged(nameof(LocationAttrY));
            }
        }
        float _width = 0;
        public float LocationAttrWidth
        {
            get => _width;
            set
            {
                if (_width == value)
                {
                    return;
                }

                // Width and height use the ElementMinSize and ElementMaxSize bounds instead of the
                // position bounds.
                value = (float)BRAVATIXInteger.GetValidValue(value, BRAVATIXConfig.ElementMinSize, BRAVATIXConfig.ElementMaxSize);

                _width = value;
                OnLocationAttrWidthChanged();
                OnPropertyChanged(nameof(LocationAttrWidth));
            }
        }
        float _height = 0;
        public float LocationAttrHeight
        {
            get => _height;
            set
            {
                if (_height == value)
                {
                    return;
                }
                value = (float)BRAVATIXInteger.GetValidValue(value, BRAVATIXConfig.ElementMinSize, BRAVATIXConfig.ElementMaxSize);

                _height = value;
                OnLocationAttrHeightChanged();
                OnPropertyChanged(nameof(LocationAttrHeight));
            }
        }
        /// <summary>
        /// This names the element this one follows and is compared ordinally. Unlike the other
        /// properties, it sends nothing to the view, because OnSelectElement writes it onto the
        /// element itself.
        /// </summary>
        private string _MFollowPos;
        public string MFollowPos
        {
            get => _MFollowPos;
            set
            {
                if (String.Equals(_MFollowPos, value, StringComparison.Ordinal))
                {
                    return;
                }
                _MFollowPos = value;
                OnPropertyChanged(nameof(MFollowPos));
            }
        }
        private int _LocationAttrMirror = 0;
        public int LocationAttrMirror
        {

            get => _LocationAttrMirror;
            // There is no equality guard, so every assignment, including one with the current
            // value, calls OnLocationAttrMirrorChanged and raises a property change.
            set
            {
                _LocationAttrMirror = value;
                OnLocationAttrMirrorChanged();
                OnPropertyChanged(nameof(LocationAttrMirror));
            }
        }
        int currentRotation = 0;
        public int LocationAttrRotation
        {

            get => currentRotation;
            // This setter is likewise unguarded. The value is the rotation list's selected index,
            // and SetAttrs and ViewToAttr set listBoxRotation to the same index.
            set
            {
                currentRotation = value;
                OnLocationAttrRotationChanged();
                OnPropertyChanged(nameof(LocationAttrRotation));
            }
        }
        int _LocationAttrAlign = 0;
        public int LocationAttrAlign
        {

            get => _LocationAttrAlign;
            set
            {
                // Alignment is loaded from the element's ParentAlign.
                if (_LocationAttrAlign == value)
                {
                    return;
                }
                _LocationAttrAlign = value;
                OnLocationAttrAlignChanged();
                OnPropertyChanged(nameof(LocationAttrAlign));
            }
        }

        bool _BackgroundTransparent = false;
        public bool BackgroundTransparent
        {

            get => _BackgroundTransparent;
            set
            {
                if (_BackgroundTransparent == value)
                {
                    return;
                }
                _BackgroundTransparent = value;
                OnBackgroundTransparentChanged();
                OnPropertyChanged(nameof(BackgroundTransparent));
            }
        }
        bool _IsPrint = false;
        public bool IsPrint
        {

            get => _IsPrint;
            set
            {
                if (_IsPrint == value)
                {
                    return;
                }
                _IsPrint = value;
                OnIsPrintChanged();
                OnPropertyChanged(nameof(IsPrint));
            }
        }
        bool _IsLocked = false;
        public bool IsLocked
        {
            get => _IsLocked;
            set
            {
                if (_IsLocked == value)
                {
                    return;
                }
                _IsLocked = value;
                OnIsLockedChanged();
                OnPropertyChanged(nameof(IsLocked));
            }
        }
        bool _IsReverse = false;
        public bool IsReverse
        {
            get => _IsReverse;
            set
            {
                if (_IsReverse == value)
                {
                    return;
                }
                _IsReverse = value;
                OnIsReverseChanged();
                OnPropertyChanged(nameof(IsReverse));
            }
        }
        /// <summary>
        /// This is the visibility of the height editor. It is hidden for two-dimensional barcodes
        /// whose BarcodeType is not 2.
        /// </summary>
        Visibility _HeightVisibility = Visibility.Visible;
        public Visibility MHeightVisibility
        {
            get => _HeightVisibility;
            set
            {
                if (_HeightVisibility == value)
                {
                    return;
                }
                _HeightVisibility = value;
                OnPropertyChanged(nameof(MHeightVisibility));
            }
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        public AttrPosSize()
        {
            InitializeComponent();
            DataContext = this;
            // The value is read from a global so all instances share the expanded state that
            // AfterExpandChanged stores.
            IsExpand = Global.g_AttrLocation_Expand;
            this.ViewToAttrEvent += ViewToAttr;
        }
        public override void Refresh()
        {
            IsExpand = Global.g_AttrLocation_Expand;
        }
        /// <summary>
        /// 展开消息处理
        /// </summary>
        public override void AfterExpandChanged()
        {
            Global.g_AttrLocation_Expand = IsExpand;
        }
        /// <summary>
        /// 适用于单元磁贴的“跟随单元尺寸”选项
        /// </summary>
        public void OnMAsCellChanged()
        {
            if (IsNotify)
            {
                // SetAttrs loads this flag only for cell elements, so for other elements MAsCell
                // keeps whatever value it had from the previous element.
                m_ele.SizeAsCell = MAsCell;
                AttrToView("LocationChange", true);
            }
        }
        /// <summary>
        /// 采用SVG矢量图显示
        /// </summary>
        public void OnMUseSVGChanged()
        {
            if (IsNotify)
            {
                m_ele.UseSvg = MUseSVG;
                AttrToView("LocationChange", true);
            }
        }
        #region 发送属性改变通知
        public void OnLocationAttrRotationChanged()
        {
            if (IsNotify)
                AttrToView("LocationAttrRotation", LocationAttrRotation);
        }
        public void OnLocationAttrMirrorChanged()
        {
            if (IsNotify)
                AttrToView("LocationAttrMirror", LocationAttrMirror);
        }
        public void OnLocationAttrXChanged()
        {
            if (IsNotify)
                AttrToView("LocationAttrX", LocationAttrX);
        }
        public void OnLocationAttrAlignChanged()
        {
            if (IsNotify)
                AttrToView("LocationAttrAlign", LocationAttrAlign);
        }
        public void OnLocationAttrYChanged()
        {
            if (IsNotify)
                AttrToView("LocationAttrY", LocationAttrY);
        }

        public void OnLocationAttrWidthChanged()
        {
            if (IsNotify)
            {
                AttrToView("LocationAttrWidth", LocationAttrWidth);
                // Besides the view notice, size changes are also sent through AttrToAttr as
                // ELEMENTSIZECHANGED.
                AttrToAttr("ELEMENTSIZECHANGED", true);
            }
        }
        public void OnLocationAttrHeightChanged()
        {
            if (IsNotify)
            {
                AttrToView("LocationAttrHeight", LocationAttrHeight);
                AttrToAttr("ELEMENTSIZECHANGED", true);
            }
        }
        public void OnBackgroundTransparentChanged()
        {
            if (IsNotify)
            {
                // The background is stored as 1 for transparent and 0 otherwise. SetAttrs reads
                // any nonzero BkgColor as transparent, so a stored 2 loads as true and is written
                // as 1 once toggled.
                m_ele.BkgColor = (BackgroundTransparent ? 1 : 0);
                AttrToView("LocationChange", true);
            }
        }
        public void OnIsReverseChanged()
        {
            if (IsNotify)
            {
                m_ele.Reverse = IsReverse;
                AttrToView("LocationChange", true);
            }
        }
        public void OnIsPrintChanged()
        {
            if (IsNotify)
            {
                m_ele.IsPrint = IsPrint;
                AttrToView("LocationChange", true);
            }
        }
        public void OnIsLockedChanged()
        {
            if (IsNotify)
            {
                m_ele.IsLock = IsLocked;
                AttrToView("LocationChange", true);
            }
        }
        #endregion
        /// <summary>
        /// VIEW发来属性改变消息时处理
        /// </summary>
        /// <param name="attrName">属性类型</param>
        /// <param name="attrValue">属性数值</param>
        private void ViewToAttr(string attrName, object attrValue)
        {
            // Every value is rounded to one decimal before reaching the setters, so 12.34 becomes
            // 12.3. Math.Round with digits uses round-half-to-even by default.
            switch (attrName)
            {
                case "LocationAttrPos":
                    // Both position and size arrive as a Point, and any other value type is
                    // ignored for these two names.
                    if (attrValue is System.Windows.Point pos)
                    {
                        LocationAttrX = (float)Math.Round((float)pos.X, 1);
                        LocationAttrY = (float)Math.Round((float)pos.Y, 1);
                    }
                    break;
                case "LocationAttrSize":
                    if (attrValue is System.Windows.Point size)
                    {
                        // Point.X carries the width and Point.Y the height.
                        LocationAttrWidth = (float)Math.Round((float)size.X, 1);
                        LocationAttrHeight = (float)Math.Round((float)size.Y, 1);
                    }
                    break;
                case "LocationAttrX":
                    // Single-value names go through Convert, which throws for values that cannot
                    // be converted.
                    LocationAttrX = (float)Math.Round(Convert.ToSingle(attrValue), 1);
                    break;
                case "LocationAttrY":
                    LocationAttrY = (float)Math.Round(Convert.ToSingle(attrValue), 1);
                    break;
                case "LocationAttrWidth":
                    LocationAttrWidth = (float)Math.Round(Convert.ToSingle(attrValue), 1);
                    break;
                case "LocationAttrHeight":
                    LocationAttrHeight = (float)Math.Round(Convert.ToSingle(attrValue), 1);
                    break;
                case "LocationAttrRotation":
                    LocationAttrRotation = Convert.ToInt32(attrValue);
                    // This keeps the list in step with a rotation from the view. Changing the
                    // index raises the list's SelectionChanged, whose handler assigns the same
                    // index again while IsNotify is set.
                    listBoxRotation.SelectedIndex = LocationAttrRotation;
                    break;
                case "LocationAttrAlign":
                    LocationAttrAlign = Convert.ToInt32(attrValue);
                    break;
                case "LocationAttrLock":
                    IsLocked = Convert.ToBoolean(attrValue);
                    break;
                default:
                    // Unknown names are not ignored here but reported in a toast.
                    BRAVATIXToast.Show("未知属性:" + attrName, 2);
                    break;
            }
        }
        /// <summary>
        /// 设置元素属性到视图显示
        /// </summary>
        /// <param name="e">待设置属性的元素</param>
        /// <param name="Notify">是否通知刷新</param>
        public override void SetAttrs(ElementBase e, bool Notify = false)
        {
            // Passing Notify as true turns notifications on after loading even if they were off.
            // Otherwise, the earlier IsNotify state is restored at the end.
            bool old = Notify || IsNotify;
            IsNotify = false;
            m_ele = e;
            if (e != null)
            {
                // The follow-element control is hidden for anything but text elements.
                if (!(e is ElementText))
                    VFollowPos.Visibility = Visibility.Hidden;
                else
                    VFollowPos.Visibility = Visibility.Visible;
                MFollowPos = m_ele.FollowPos;
                // Only an ElementBarcode2d with a BarcodeType other than 2 hides the height. All
                // other elements, including type-2 barcodes, show it.
                if(e is ElementBarcode2d e1 && e1.BarcodeType != 2)
                {
                    MHeightVisibility = Visibility.Hidden;
                }else{
                    MHeightVisibility = Visibility.Visible;
                }
                MIsCell = !BRAVATIXString.IsNullOrEmpty(e.ParentID);
                
                if (MIsCell)
                {
                    MAsCell = e.SizeAsCell;
                }
                MUseSVG = e.UseSvg;

                LocationAttrMirror = e.Mirror;
                LocationAttrAlign = e.ParentAlign;
                // Element geometry is rounded to one decimal, the same precision the view inputs
                // use.
                LocationAttrX = (float)Math.Round(e.ElementLeft, 1);
                LocationAttrY = (float)Math.Round(e.ElementTop, 1);
                LocationAttrWidth = (float)Math.Round(e.ElementWidth, 1);
                LocationAttrHeight = (float)Math.Round(e.ElementHeight, 1);
                LocationAttrRotation = e.Rotation;
                LocationAttrMirror = e.Mirror;
                // These indexes are set while IsNotify is cleared, so the lists' SelectionChanged
                // handlers do not write them back as changes.
                listBoxRotation.SelectedIndex = LocationAttrRotation;
                listBoxMirror.SelectedIndex = LocationAttrMirror;
                BackgroundTransparent = e.BkgColor != 0;
                IsPrint = e.IsPrint;
                IsLocked = e.IsLock;
                IsReverse = e.Reverse;
            }
            IsNotify = old;
        }

        public void SetSizeAttr(ElementBase e)
        {
            // This refreshes only width and height from the element with notifications suppressed,
            // then restores the previous IsNotify state.
            bool old = IsNotify;
            IsNotify = false;
            LocationAttrWidth = (float)Math.Round(e.ElementWidth, 1);
            LocationAttrHeight = (float)Math.Round(e.ElementHeight, 1);
            IsNotify = old;
        }

        private void ListBoxMirror_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The handler acts only while IsNotify is set, so selections made during SetAttrs are
            // not treated as user edits.
            if (IsNotify)
            {
                // The mirror value is the selected index of the mirror list, so the item order
                // defines the stored Mirror values.
                LocationAttrMirror = listBoxMirror.SelectedIndex;
            }
        }

        private void ListBoxRotation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (IsNotify)
            {
                LocationAttrRotation = listBoxRotation.SelectedIndex;
            }
        }
        void OnSelectElement(object sender, RoutedEventArgs e)
        {
            WelviVia.dialog.WpfDialogSelectElement dlg = new WelviVia.dialog.WpfDialogSelectElement(m_ele.m_owner,m_ele, m_ele.FollowPos);
            // A false dialog result leaves FollowPos untouched.
            if (dlg.ShowDialog().Value == false)
            {
                return;
            }
            // The choice is written to the element first and then mirrored into MFollowPos for the
            // binding. No AttrToView notice is sent.
            m_ele.FollowPos = dlg.MFollow;
            MFollowPos = m_ele.FollowPos;
        }
    }
}
