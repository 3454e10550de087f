/*
 * Edits the label's width, height, corner radius and print rotation and forwards each accepted
 * change through AttrToView under the property's name. Values typed in the view arrive through
 * ViewToAttrEvent in ViewToAttr and pass through the same property setters, so the same range
 * checks apply to both paths. SetLabelAttrs loads a LabelModel with IsNotify cleared, so loading
 * updates the bound fields without sending anything back. The width and height setters call
 * CheckCornerValid, which keeps the radius within half the smaller side and sets the radius
 * control's maximum.
 */
using System;
using System.Windows.Controls;
using System.Windows;

namespace WelviVia.Model.Attr
{
    /// <summary>
    /// AttrLabelSpec.xaml 的交互逻辑
    /// </summary>
    public partial class AttrLabelSpec : Attr_Base
    {
        /// <summary>
        /// Print rotation is the index of the selected rotation list item, and the setter applies
        /// no range check.
        /// </summary>
        private int _LabelAttrRotation = 0;
        public int LabelAttrRotation
        {
            get => _LabelAttrRotation;
            set
            {
                if(_LabelAttrRotation == value)
                {
                    return;
                }
                _LabelAttrRotation = value;
                OnLabelAttrRotationChanged();
                OnPropertyChanged(nameof(LabelAttrRotation));
            }
        }
        private float _LabelAttrWidth = 0;
        public float LabelAttrWidth
        {
            get => _LabelAttrWidth;
            set
            {
                if (_LabelAttrWidth == value)
                {
                    return;
                }
                // Only values in (0, 500] are stored and announced. Zero, negative or larger
                // values leave the old width, but CheckCornerValid still runs.
                if (value > 0f && value <= 500f)
                {
                    _LabelAttrWidth = value;
                    OnLabelAttrWidthChanged();
                    OnPropertyChanged(nameof(LabelAttrWidth));
                }
                CheckCornerValid();
            }
        }
        private float _LabelAttrHeight = 0;
        public float LabelAttrHeight
        {
            get => _LabelAttrHeight;
            set
            {
                if (_LabelAttrHeight == value)
                {
                    return;
                }
                if (value>0f && value<= 500f)
                {
                    _LabelAttrHeight = value;
                    OnLabelAttrHeightChanged();
                    OnPropertyChanged(nameof(LabelAttrHeight));
                }
                CheckCornerValid();
            }
        }
        private float _LabelAttrCornerRadius = 0;
        public float LabelAttrCornerRadius
        {
            get => _LabelAttrCornerRadius;
            set
            {
                if (_LabelAttrCornerRadius == value)
                {
                    return;
                }
                // The radius is stored only within [0, 200]. A negative value is ignored
                // and the old radius stays.
                if (value >= 0f && value<=200f)
                {
                    _LabelAttrCornerRadius = value;
                    OnLabelAttrCornerRadiusChanged();
                    OnPropertyChanged(nameof(LabelAttrCornerRadius));
                }
            }
        }
        void CheckCornerValid()
        {
            // The cast applies to Min before halving, so integer division follows. For example,
            // width 50.7 and height 31.4 give (int)31.4 = 31, and 31 / 2 = 15.
            int maxRadius = (int)Math.Min(LabelAttrWidth, LabelAttrHeight)/2;
            if (LabelAttrCornerRadius > maxRadius)
            {
                // This goes through the radius setter, so the lowered value is sent to the view
                // when IsNotify is set.
                LabelAttrCornerRadius = maxRadius;
            }
            VCornerRadius.Maximum = maxRadius;
        }
        public void OnLabelAttrWidthChanged()
        {
            if (IsNotify)
            {
                AttrToView("LabelAttrWidth", LabelAttrWidth);
            }
        }
        public void OnLabelAttrHeightChanged()
        {
            if (IsNotify)
            {
                AttrToView("LabelAttrHeight", LabelAttrHeight);
            }
        }
        public void OnLabelAttrCornerRadiusChanged()
        {
            if (IsNotify)
            {
                AttrToView("LabelAttrCornerRadius", LabelAttrCornerRadius);
            }
        }
        public void OnLabelAttrRotationChanged()
        {
            if (IsNotify)
            {
                AttrToView("LabelAttrRotation", LabelAttrRotation);
            }
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        public AttrLabelSpec()
        {
            InitializeComponent();
            DataContext = this;
            this.IsExpand = true;
            this.ViewToAttrEvent += ViewToAttr;
        }
        
        public override void SetLabelAttrs(PelriRio.core.LabelModel m)
        {
            // IsNotify is cleared while loading so the change handlers skip AttrToView. It is set
            // back to true afterwards, not to its earlier value.
            IsNotify = false;
            LabelAttrWidth = m.Width;
            LabelAttrHeight = m.Height;
            LabelAttrCornerRadius = m.RoundRadius;
            LabelAttrRotation = m.printerInfo.PrintDirect;
            IsNotify = true;
        }

        private void ViewToAttr(string attrName, object attrValue)
        {
            // Names other than these three are ignored, and rotation only changes through the
            // rotation list. Convert.ToSingle throws if the value cannot be converted.
            switch (attrName)
            {
                case "LabelAttrWidth":
                    LabelAttrWidth = Convert.ToSingle(attrValue);
                    break;
                case "LabelAttrHeight":
                    LabelAttrHeight = Convert.ToSingle(attrValue);
                    break;
                case "LabelAttrCornerRadius":
                    LabelAttrCornerRadius = Convert.ToSingle(attrValue);
                    break;
            }
        }

        private void ListBoxRotation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // List changes are ignored while IsNotify is cleared.
            if (IsNotify)
            {
                LabelAttrRotation = VListBoxRotation.SelectedIndex;
            }
        }
    }
}
