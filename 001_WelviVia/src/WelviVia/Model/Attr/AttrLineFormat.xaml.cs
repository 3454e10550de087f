/*
 * Edits the line style, line format, dash pattern and stroke thickness of the ElementLine passed
 * to SetAttrs. SetAttrs copies the line's values into the properties with IsNotify cleared. After
 * that, each setter writes its value straight back onto that same line and signals the view with
 * AttrToView("LineFormat", true). Line type 0 hides the thickness editor and shows a note instead.
 * The expanded state is read from and written back to Global.g_AttrFormat_Expand.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WelviVia.gl;
using PelriRio.Utils;
using PelriRio.core;
namespace WelviVia.Model.Attr
{
    /// <summary>
    /// AttrLineFormat.xaml 的交互逻辑
    /// </summary>
    public partial class AttrLineFormat : Attr_Base
    {
        /// <summary>
        /// This is the line being edited. It is set only by SetAttrs when it receives an
        /// ElementLine, and every change handler uses it while IsNotify is set.
        /// </summary>
        ElementLine m_line;
        private int _AttrLineType = 0;
        public int AttrLineType
        {
            get => _AttrLineType;
            set
            {
                if (_AttrLineType == value)
                {
                    return;
                }
                _AttrLineType = value;
                OnAttrLineTypeChanged();
                OnPropertyChanged(nameof(AttrLineType));
            }
        }
        private int _MLineFormat = 0;
        public int MLineFormat
        {
            get => _MLineFormat;
            set
            {
                if (_MLineFormat == value)
                {
                    return;
                }
                _MLineFormat = value;
                OnMLineFormatChanged();
                OnPropertyChanged(nameof(MLineFormat));
            }
        }
        private double _AttrLineThick = 0;
        public double AttrLineThick
        {
            get => _AttrLineThick;
            set
            {
                if (_AttrLineThick == value)
                {
                    return;
                }
                _AttrLineThick = value;
                OnAttrLineThickChanged();
                OnPropertyChanged(nameof(AttrLineThick));
            }
        }
        private string _AttrDashFormat;
        public string AttrDashFormat
        {
            get => _AttrDashFormat;
            set
            {
                if (String.Equals(_AttrDashFormat, value, StringComparison.Ordinal))
                {
                    return;
                }
                _AttrDashFormat = value;
                OnAttrDashFormatChanged();
                OnPropertyChanged(nameof(AttrDashFormat));
            }
        }
        public void OnAttrLineTypeChanged()
        {
            if (IsNotify)
            {
                m_line.LineType = AttrLineType;
                AttrToView("LineFormat", true);
            }
            // This runs whether or not IsNotify is set, so the thickness panel follows the type
            // during loading as well.
            ChangeAtrrView();
        }
        public void OnMLineFormatChanged()
        {
            if (IsNotify)
            {
                m_line.LineFormat = MLineFormat;
                AttrToView("LineFormat", true);
            }
        }
        public void OnAttrDashFormatChanged()
        {
            if (IsNotify)
            {
                m_line.DashFormat = AttrDashFormat;
                AttrToView("LineFormat", true);
            }
        }
        public void OnAttrLineThickChanged()
        {
            if (IsNotify)
            {
                // The line gets the value as processed by BRAVATIXInteger.GetValidValue against the
                // thickness control's Minimum and Maximum, while AttrLineThick keeps what was
                // entered.
                double v = BRAVATIXInteger.GetValidValue(AttrLineThick, VLineThick.Minimum,VLineThick.Maximum);
                // The comparison is done as float, so a change that yields the width already
                // stored sends no LineFormat notice.
                if (m_line.LineStrokeWidth != (float)v)
                {
                    m_line.LineStrokeWidth = (float)v;
                    AttrToView("LineFormat", true);
                }
            }
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        public AttrLineFormat()
        {
            InitializeComponent();
            DataContext = this;
            // IsExpand comes from a global, so every instance shares one expanded state, which
            // AfterExpandChanged writes back.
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
            IsNotify = false;
            if (e is ElementLine )
            {
                m_line = e as ElementLine;
                AttrLineType = m_line.LineType;
                MLineFormat = m_line.LineFormat;
                AttrDashFormat = m_line.DashFormat;
                AttrLineThick = m_line.LineStrokeWidth;
                // This call is needed besides the one in OnAttrLineTypeChanged. The type field
                // starts at 0, so loading a type-0 line returns early in the setter and never
                // reaches that handler.
                ChangeAtrrView();
            }
            // IsNotify is set to true afterwards, regardless of the Notified argument.
            IsNotify = true;
        }
        void ChangeAtrrView()
        {
            if(AttrLineType == 0)
            {
                VLineThickPanel.Visibility = Visibility.Hidden;
                VLineThickNote.Visibility = Visibility.Visible;
            }
            else
            {
                VLineThickPanel.Visibility = Visibility.Visible;
                VLineThickNote.Visibility = Visibility.Hidden;
            }

        }
    }
}
