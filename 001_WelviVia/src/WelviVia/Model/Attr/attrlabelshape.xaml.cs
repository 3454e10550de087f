/*
 * Edits the label's shape: style index, ring depth, tail length and tail position. Each property
 * forwards its value to the view under its own name through AttrToView. These handlers do not
 * check IsNotify, so the values loaded in SetLabelAttrs are sent too. The style also sets IsFlag
 * and IsRing, which the XAML turns into the visibility of the ring and flag editors.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PelriRio.core;

namespace WelviVia.Model.Attr
{
    /// <summary>
    /// AttrLabelShape.xaml 的交互逻辑
    /// </summary>
    public partial class AttrLabelShape : Attr_Base
    {
        #region properties
        private int currentStyle = 0;
        /// <summary>
        /// There is no equality guard, so every assignment forwards "LabelStyle" and raises
        /// AttrChanged, even for an unchanged value.
        /// </summary>
        public int LabelStyle
        {
            get { return currentStyle; }
            set
            {
                currentStyle = value;
                OnLabelStyleChanged();
                AttrChanged(AttrFlag.LabelStyle);
                // 0 clears both flags, 1 sets only IsFlag, 2 sets only IsRing, and any other value
                // clears both. The flags change after the style has been sent to the view.
                IsFlag = (currentStyle == 1 ? true : false);
                IsRing = (currentStyle == 2 ? true : false);
            }
        }

        
        private bool _IsRing = false;
        public bool IsRing
        {
            get { return _IsRing; }
            set
            {
                if (object.Equals(_IsRing, value)) return;
                _IsRing = value;
                AttrChanged(AttrFlag.IsRing);
            }
        }


        private bool _IsFlag = false;
        public bool IsFlag
        {
            get { return _IsFlag; }
            set
            {
                if (object.Equals(_IsFlag, value)) return;
                _IsFlag = value;
                AttrChanged(AttrFlag.IsFlag);
            }
        }

        private double _dd;
        public double LabelAttrDepth
        {
            get { return _dd; }
            set
            {
                if (_dd == value) return;
                // Only values in (0, 1000] are accepted. For example, 0 or 1500 is dropped and the
                // previous depth is kept with no notification, so the spinner's minimum of 0 never
                // reaches the view.
                if (value > 0 && value <= 1000)
                {
                    _dd = value;
                    OnLabelAttrDepthChanged();
                    AttrChanged(AttrFlag.LabelAttrDepth);
                }
            }
        }

        private double _ll;
        public double LabelAttrTailLen
        {
            get { return _ll; }
            set
            {
                if (_ll == value) return;
                // The same (0, 1000] range applies to the tail length.
                if (value > 0 && value <=1000)
                {
                    _ll = value;
                    OnLabelAttrTailLenChanged();
                    AttrChanged(AttrFlag.LabelAttrTailLen);
                }
            }
        }
       
        private int _tp = 0;
        public int LabelAttrTailPos
        {
            get { return _tp; }
            set
            {
                if (_tp == value) return;
                _tp = value;
                OnLabelAttrTailPosChanged();
                AttrChanged(AttrFlag.LabelAttrTailPos);
            }
        }



        #endregion

        #region OnAttrValueChanged event

        public void OnLabelStyleChanged()
        {
            AttrToView("LabelStyle", this.LabelStyle);
        }

        public void OnLabelAttrDepthChanged()
        {
            AttrToView("LabelAttrDepth", this.LabelAttrDepth);
        }

        public void OnLabelAttrTailLenChanged()
        {
            AttrToView("LabelAttrTailLen", this.LabelAttrTailLen);
        }

        public void OnLabelAttrTailPosChanged()
        {
            AttrToView("LabelAttrTailPos", this.LabelAttrTailPos);
        }
        #endregion

        public AttrLabelShape()
        {
            InitializeComponent();

            this.DataContext = this;
            IsExpand = true;

        }

        public override void SetLabelAttrs(LabelModel m)
        {
            IsNotify = false;
            if (m != null)
            {
                // Style goes first so IsFlag and IsRing are set before the values they reveal.
                this.LabelStyle = m.Style;
                _ll = m.TailLength;
                OnLabelAttrTailLenChanged();
                AttrChanged(AttrFlag.LabelAttrTailLen);
                this.LabelAttrTailPos = m.TailPos;
                // RingDepth and TailLength are stored as loaded, even outside (0, 1000], so no
                // value from the previously loaded label is kept.
                _dd = m.RingDepth;
                OnLabelAttrDepthChanged();
                AttrChanged(AttrFlag.LabelAttrDepth);
                // The combo box index is also set directly, in addition to its binding to
                // LabelAttrTailPos.
                LabelTailPos.SelectedIndex = m.TailPos;
            }
            IsNotify = true;
        }


        #region Attr Listenner
        public void ChangeSetting(object sender, RoutedEventArgs e)
        {
            // Copies the combo index into LabelAttrTailPos, which forwards it only if it differs.
            LabelAttrTailPos = LabelTailPos.SelectedIndex;
        }
        #endregion
    }
}
