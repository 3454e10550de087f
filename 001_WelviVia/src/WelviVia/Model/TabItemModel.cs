/*
 * Holds the display state of one label tab: its text, whether it is the main label or selected,
 * and the text width, margin, eight outline points and size used to draw it. The PropertyChanged
 * weaver adds INotifyPropertyChanged, and each setter returns early on an equal value, so
 * unchanged assignments raise nothing. Setting IsSelect to a new value calls OnIsSelectChanged,
 * which recomputes the geometry. The constructor fetches the shared LabelEditViewModel from the
 * IOC container.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using PropertyChanged;
using static WelviVia.Config.Boot;

namespace WelviVia.Model
{
    [AddINotifyPropertyChangedInterface]
    public class TabItemModel
    {
        private string _text;
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        public string Text
        {
            get => _text;
            set
            {
                // The comparison is ordinal, so a change of letter case alone still counts as a
                // new value.
                if (string.Equals(_text, value, StringComparison.Ordinal)) return;
                _text = value;
            }
        }

        private bool _isMainLabel;
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        public bool IsMainLabel
        {
            get => _isMainLabel;
            set
            {
                if (_isMainLabel == value) return;
                _isMainLabel = value;
            }
        }


        private bool _isSelect;
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        public bool IsSelect
        {
            get => _isSelect;
            set
            {
                if (_isSelect == value) return;
                _isSelect = value;
                // This runs only when the value actually changes, so reassigning the same
                // selection does not recompute the layout.
                OnIsSelectChanged();
            }
        }


        /// <summary>
        /// Width 80 and zero margin match the unselected values that OnIsSelectChanged assigns.
        /// </summary>
        private double _txtWidth = 80;

        public double TxtWidth
        {
            get => _txtWidth;
            set
            {
                if (_txtWidth == value) return;
                _txtWidth = value;
            }
        }


        private Thickness _txtMargin = new Thickness(0, 0, 0, 0);

        public Thickness TxtMargin
        {
            get => _txtMargin;
            set
            {
                if (_txtMargin == value) return;
                _txtMargin = value;
            }
        }

        public Page.P_LabelEdit.LabelEditViewModel LabelEditViewModel { get; set; }

        public TabItemModel()
        {
            LabelEditViewModel = IOC.Get<Page.P_LabelEdit.LabelEditViewModel>();
        }

        #region #标签页背景跟随选中状态变化

        /// <summary>
        /// Taken in order, P1 to P8 trace an outline from (0,40) up through 10-unit diagonal steps
        /// to a flat top between x 20 and 140, then back down to (160,40).
        /// </summary>
        private Point _p1 = new Point(0, 40);

        public Point P1
        {
            get => _p1;
            set
            {
                if (Equals(_p1, value)) return;
                _p1 = value;
            }
        }

        private Point _p2 = new Point(10, 30);

        public Point P2
        {
            get => _p2;
            set
            {
                if (Equals(_p2, value)) return;
                _p2 = value;
            }
        }

        private Point _p3 = new Point(10, 10);

        public Point P3
        {
            get => _p3;
            set
            {
                if (Equals(_p3, value)) return;
                _p3 = value;
            }
        }

        private Point _p4 = new Point(20, 0);

        public Point P4
        {
            get => _p4;
            set
            {
                if (Equals(_p4, value)) return;
                _p4 = value;
            }
        }

        private Point _p5 = new Point(140, 0);

        public Point P5
        {
            get => _p5;
            set
            {
                if (Equals(_p5, value)) return;
                _p5 = value;
            }
        }

        private Point _p6 = new Point(150, 10);

        public Point P6
        {
            get => _p6;
            set
            {
                if (Equals(_p6, value)) return;
                _p6 = value;
            }
        }

        private Point _p7 = new Point(150, 30);

        public Point P7
        {
            get => _p7;
            set
            {
                if (Equals(_p7, value)) return;
                _p7 = value;
            }
        }

        private Point _p8 = new Point(160, 40);

        public Point P8
        {
            get => _p8;
            set
            {
                if (Equals(_p8, value)) return;
                _p8 = value;
            }
        }

        /// <summary>
        /// Defaults to the unselected size; OnIsSelectChanged changes only its width and keeps the
        /// current height.
        /// </summary>
        private Size _s1 = new Size(120, 40);

        public Size S1
        {
            get => _s1;
            set
            {
                if (Size.Equals(_s1, value)) return;
                _s1 = value;
            }
        }


        public void OnIsSelectChanged()
        {
            // Every call resets the points to the same values as their defaults (with addx at 100,
            // P5 is 140 and P8 is 160), so only S1, TxtMargin and TxtWidth differ between states.
            var addx = 100;
            P1 = new Point(0, 40);
            P2 = new Point(10, 30);
            P3 = new Point(10, 10);
            P4 = new Point(20, 0);
            P5 = new Point(40 + addx, 0);
            P6 = new Point(50 + addx, 10);
            P7 = new Point(50 + addx, 30);
            P8 = new Point(60 + addx, 40);
            // When selected, the width is 100 + 60 = 160 and the text is shifted 30 right and made
            // 90 wide; when unselected, the width is 120 with no margin and the text is 80 wide.
            S1 = IsSelect ? new Size(addx + 60, S1.Height) : new Size(120, S1.Height);
            TxtMargin = IsSelect ? new Thickness(30, 0, 0, 0) : new Thickness(0, 0, 0, 0);
            TxtWidth = IsSelect ? 90 : 80;
        }

        #endregion
    }
}
