/*
 * A paging navigator control that keeps a current position, ValuePos, between ValueMin and
 * ValueMin + ValueNum - 1 and shows it to the user as a 1-based number in ValueDisp. Mouse-down
 * handlers for first, previous, next and last step the position. A text box lets the user type a
 * number, which is checked and applied when the box loses focus. Every assignment to ValuePos
 * raises the bubbling ValuePosChanged routed event and PropertyChanged, and the control's XAML
 * binds to the control itself.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace WelviVia.cwidget
{
    /// <summary>
    /// BRAVATIXNavigator.xaml 的交互逻辑
    /// </summary>
    public partial class BRAVATIXNavigator : UserControl, INotifyPropertyChanged
    {
        string _Img;
        public string Img
        {
            get => _Img;
            set
            {
                if (_Img == value)
                    return;
                _Img = value;
                OnPropertyChanged();
            }
        }

        double _BtnWidth = 50;
        public double BtnWidth
        {
            get => _BtnWidth;
            set
            {
                if (_BtnWidth == value)
                    return;
                _BtnWidth = value;
                OnPropertyChanged();
            }
        }

        double _BtnHeight = 50;
        public double BtnHeight
        {
            get => _BtnHeight;
            set
            {
                if (_BtnHeight == value)
                    return;
                _BtnHeight = value;
                OnPropertyChanged();
            }
        }

        bool _IsLock;
        public bool IsLock
        {
            get => _IsLock;
            set
            {
                if (_IsLock == value)
                    return;
                _IsLock = value;
                OnPropertyChanged();
            }
        }

        private int _ValuePos;
        public int ValuePos
        {
            get { return _ValuePos; }
            set
            {
                // Unlike the other setters there is no equality check, so assigning the same
                // position again still raises ValuePosChanged and rewrites ValueDisp.
                _ValuePos = value;
                OnValuePosChanged();
                OnPropertyChanged();

                // The display is 1-based and does not add ValueMin, so position 0 shows "1" and
                // position 4 shows "5". With ValueNum 0 a fixed placeholder is shown instead, and
                // LastValidStr is kept in step with whatever is shown.
                if (_ValueNum == 0)
                    ValueDisp = "无";
                else
                    ValueDisp = (_ValuePos + 1).ToString();   //使用0 base
                LastValidStr = ValueDisp;
            }
        }

        private int _ValueMin = 0;

        public int ValueMin
        {
            get { return _ValueMin; }
            set
            {
                if (_ValueMin == value)
                    return;
                _ValueMin = value;
                OnPropertyChanged();
                // Notification for ValueMin is sent before this clamp, which raises the position's
                // own change event when it moves the position up into the new range.
                if (ValuePos < _ValueMin)
                    ValuePos = _ValueMin;

                SetNumDigit();
            }
        }

        private int _ValueNum;
        public int ValueNum
        {
            get { return _ValueNum; }
            set
            {
                if (_ValueNum == value)
                    return;
                _ValueNum = value;
                OnPropertyChanged();
                // Clamps the position down to the last index: with ValueMin 0 and ValueNum 10, a
                // position of 12 becomes 9.
                if (ValuePos >= _ValueMin + _ValueNum)
                    ValuePos = _ValueMin + _ValueNum - 1;

                SetNumDigit();
            }
        }

        void SetNumDigit()
        {
            // The limit is the digit count of the upper bound plus two: ValueMin 0 and ValueNum
            // 120 give "120", so MaxNumDigit is 5.
            String s = (_ValueMin + _ValueNum).ToString();
            MaxNumDigit = s.Length + 2;
        }

        /// <summary>
        /// Stays 0 until ValueMin or ValueNum is set to a different value, because only those
        /// setters call SetNumDigit and both return early on an unchanged value.
        /// </summary>
        private int MaxNumDigit;

        string _ValueDisp;
        public string ValueDisp
        {
            get => _ValueDisp;
            set
            {
                if (_ValueDisp == value)
                    return;
                _ValueDisp = value;
                OnPropertyChanged();
            }
        }

        string _Title;
        public string Title
        {
            get => _Title;
            set
            {
                if (_Title == value)
                    return;
                _Title = value;
                OnPropertyChanged();
            }
        }

        Visibility _TitleVisibility;
        public Visibility TitleVisibility
        {
            get => _TitleVisibility;
            set
            {
                if (_TitleVisibility == value)
                    return;
                _TitleVisibility = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Holds the last text accepted by OnChangeText or written by the ValuePos setter; it is
        /// put back into the text box when handling a text change throws.
        /// </summary>
        private String LastValidStr = "";
        public BRAVATIXNavigator()
        {
            InitializeComponent();
            // Makes the XAML bindings resolve against this control's own properties, which is why
            // the class implements INotifyPropertyChanged itself.
            DataContext = this;
        }

        private void First_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ValuePos = ValueMin;
        }

        private void Prev_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // These guards keep Prev and Next inside the range, so clicks at either end change
            // nothing and raise no event.
            if (ValuePos > ValueMin)
                ValuePos -= 1;
        }

        private void Next_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ValuePos < ValueMin + ValueNum - 1)
                ValuePos += 1;
        }

        private void Last_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ValuePos = ValueMin + ValueNum - 1;
        }

        public event RoutedEventHandler ValuePosChanged
        {
            // Forwards handlers to the routed event, so handlers on this control or on any
            // ancestor receive it as it bubbles.
            add { this.AddHandler(ValuePosChangeEvent, value); }
            remove { this.RemoveHandler(ValuePosChangeEvent, value); }
        }

        // Using a RoutedEvent
        public static readonly RoutedEvent ClearClickEvent = EventManager.RegisterRoutedEvent(
            "Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BRAVATIXNavigator));

        public static readonly RoutedEvent ValuePosChangeEvent = EventManager.RegisterRoutedEvent(
           "ValuePosChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BRAVATIXAddSubControl));

        public void OnValuePosChanged()
        {
            RoutedEventArgs args = new RoutedEventArgs(ValuePosChangeEvent, this);
            RaiseEvent(args);
        }

        private void OnChangeText(object sender, TextChangedEventArgs e)
        {
            TextBox tBox = sender as TextBox;

            try
            {
                // Setting Text to the shortened string raises TextChanged again. On that second
                // pass the text fits and is stored in LastValidStr.
                if (tBox.Text.Length > MaxNumDigit)
                {
                    tBox.Text = tBox.Text.Substring(0, MaxNumDigit);
                    e.Handled = true;
                }
                else
                    this.LastValidStr = tBox.Text;
            }
            catch
            {
                tBox.Text = LastValidStr;
                e.Handled = true;
            }
        }

        private void OnLostFocus(object sender, RoutedEventArgs e)
        {
            TextBox tBox = sender as TextBox;
            if (tBox != null)
            {
                String text = tBox.Text;
                // Empty or whitespace-only text is left as it is, with no position change and no
                // restore.
                if (!String.IsNullOrWhiteSpace(text))
                {
                    int val;
                    // The parse result is not checked, so non-numeric text leaves val at 0, which
                    // becomes -1 after the decrement.
                    int.TryParse(text, out val);
                    // Converts the typed 1-based number back to a position: typing "5" gives 4,
                    // which is applied only if ValueMin <= 4 < ValueMin + ValueNum. Otherwise the
                    // text is reset from the current position.
                    val--;
                    if (val >= ValueMin && val < (ValueMin + ValueNum))
                        ValuePos = val;
                    else
                    {
                        //恢复文本的值
                        ValueDisp = (this._ValuePos + 1).ToString();
                    }
                }
            }
            return;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // CallerMemberName fills in the calling property's name, so the setters call this
            // without an argument.
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
