/*
 * Backs the text-format side panel. The XAML binds its radio buttons, checkbox and number boxes
 * two-way to the Attr* properties, and this class keeps those properties in step with one
 * ElementText. SetAttrs and ViewToAttr copy the element's values into the properties with IsNotify
 * off, so the setters' DoGetAttr calls write nothing back. When the user edits a bound control
 * while IsNotify is on, the changed setter calls DoGetAttr, which writes the whole panel state
 * onto the element and raises the refresh events. Horizontal and vertical alignment take a
 * separate path: their Checked handlers write the element directly.
 */
#pragma warning disable
using System;
using System.Windows;
using System.Windows.Controls;
using PelriRio.core;
using PelriRio.Utils;

namespace WelviVia.Model.Attr
{
    /// <summary>
    /// AttrTextFormat.xaml 的交互逻辑
    /// </summary>
    public partial class TextFormatAttr : Attr_Base
    {
        public TextFormatAttr()
        {
            InitializeComponent();
            // Setting the panel itself as DataContext makes the XAML bindings resolve against the
            // Attr* properties of this instance.
            this.DataContext = this;

            // Hooks the base event so that a layout change made in the view reloads the panel from
            // the element.
            ViewToAttrEvent += ViewToAttr;
            // The expanded state lives in gl.Global, so every instance starts with the value the
            // last one left there, and AfterExpandChanged stores it back.
            this.IsExpand = gl.Global.g_AttrFormat_Expand;
        }

        /// <summary>
        /// Only the expanded state is re-read here. The format values change only through SetAttrs
        /// or ViewToAttr.
        /// </summary>
        public override void Refresh()
        {
            this.IsExpand = gl.Global.g_AttrFormat_Expand;
        }

        public override void AfterExpandChanged()
        {
            gl.Global.g_AttrFormat_Expand = this.IsExpand;
        }

        #region 视图到属性

        /// <summary>
        /// Both arguments are ignored, and every property is reloaded from m_etxt. This depends on
        /// SetAttrs having stored an element first. IsNotify stays off during the reload so that
        /// the setters' DoGetAttr calls do not write the same values back.
        /// </summary>
        private void ViewToAttr(string attrName, object attrValue)
        {
            //在视图中修改了文字布局，只调用文字的格式化刷新布局
            IsNotify = false;
            DoSetAttr(m_etxt);
            IsNotify = true;
            AttrToView("TextFormatChange", true);
        }

        #endregion

        /// <summary>
        /// The element being edited. It is assigned only in SetAttrs and is read by DoGetAttr,
        /// ViewToAttr and both alignment handlers.
        /// </summary>
        ElementText m_etxt = null;

        /// <summary>
        /// For an element that is not an ElementText, m_etxt keeps the previous element and the
        /// panel values stay as they were. IsNotify is restored to true in either case.
        /// </summary>
        public override void SetAttrs(ElementBase e, bool Notified = false)
        {
            IsNotify = false;
            if (e is ElementText)
            {
                m_etxt = e as ElementText;
                DoSetAttr(e as ElementText);
            }
            IsNotify = true;
        }

        /**
        * 该方法执行之后，容易引起notify反馈
        */
        private void DoSetAttr(ElementText et)
        {
            // Each numeric code becomes a set of mutually exclusive flags for a radio group. For
            // example, TextMode 1 sets only AttrTextModeMultiByChar. A code outside 0–2 leaves all
            // three flags false, and the same holds outside 0–4 for horizontal and 0–3 for
            // vertical alignment.
            AttrTextModeSingle = et.TextMode == 0;
            AttrTextModeMultiByChar = et.TextMode == 1;
            AttrTextModeMultiByWord = et.TextMode == 2;

            AttrAlignLeft = et.HorzAlignMode == 0;
            AttrAlignCenter = et.HorzAlignMode == 1;
            AttrAlignRight = et.HorzAlignMode == 2;
            AttrAlignFull = et.HorzAlignMode == 3;
            AttrAlignStretch = et.HorzAlignMode == 4;

            AttrAlignTop = et.VertAlignMode == 0;
            AttrAlignVCenter = et.VertAlignMode == 1;
            AttrAlignBottom = et.VertAlignMode == 2;
            AttrAlignVFull = et.VertAlignMode == 3;

            // The remaining values are copied as they are. Any setter whose value changes calls
            // DoGetAttr, which writes nothing because both callers turn IsNotify off first.
            AttrLineSpaceMode = et.LineSpaceMode;
            AttrLineSpace = et.LineSpace;
            AttrSectionSpace = et.SectionSpace;
            AttrSectionIndent = et.SectionIndentWord;
            AttrMaxNumLine = et.MaxLineNum;
            AttrMaxNumWord = et.MaxCharNum;

            AttrCheckAdjust = et.ChkAdjust;
            AttrCheckManual = et.ChkManual;

            AttrAutoWidth = et.AutoWidth;
            AttrAutoHeight = et.AutoHeight;

            IsVertical = et.Vertical;
        }

        #region 标识定义

        /// <summary>
        /// The three text-mode flags back one RadioButton group. Each setter returns early when the
        /// value is unchanged, so reassigning the same value neither writes to the element nor
        /// queues a notification.
        /// </summary>
        private bool _AttrTextModeSingle = false;

        /**标识 - AttrTextModeSingle */

        public bool AttrTextModeSingle
        {
            get { return this._AttrTextModeSingle; }
            set
            {
                if (_AttrTextModeSingle == value)
                {
                    return;
                }
                _AttrTextModeSingle = value;
                // DoGetAttr runs before the notification is queued, so the element already holds
                // the new mode when the view is told about the change.
                OnAttrTextModeSingleChanged(); EnqueueNotification(PropertyName.AttrTextModeSingle);
            }
        }

        /**值处理 - OnAttrTextModeSingleChanged */
        public void OnAttrTextModeSingleChanged()
        {
            DoGetAttr();
        }

        private bool _AttrTextModeMultiByChar = false;

        /**标识 - AttrTextModeMultiByChar */

        public bool AttrTextModeMultiByChar
        {
            get { return this._AttrTextModeMultiByChar; }
            set
            {
                if (_AttrTextModeMultiByChar == value)
                {
                    return;
                }
                _AttrTextModeMultiByChar = value;
                OnAttrTextModeMultiByCharChanged(); EnqueueNotification(PropertyName.AttrTextModeMultiByChar);
            }
        }

        /**值处理 - OnAttrTextModeMultiByCharChanged */
        public void OnAttrTextModeMultiByCharChanged()
        {
            DoGetAttr();
        }

        private bool _AttrTextModeMultiByWord = false;

        /**标识 - AttrTextModeMultiByWord */

        public bool AttrTextModeMultiByWord
        {
            get { return this._AttrTextModeMultiByWord; }
            set
            {
                if (_AttrTextModeMultiByWord == value)
                {
                    return;
                }
                _AttrTextModeMultiByWord = value;
                OnAttrTextModeMultiByWordChanged(); EnqueueNotification(PropertyName.AttrTextModeMultiByWord);
            }
        }

        /**值处理 - OnAttrTextModeMultiByWordChanged */
        public void OnAttrTextModeMultiByWordChanged()
        {
            DoGetAttr();
        }

        /// <summary>
        /// The alignment flags only queue a notification and never call DoGetAttr. The element's
        /// alignment codes are written by OnCheckAlign and OnCheckVAlign instead.
        /// </summary>
        private bool _AttrAlignLeft;

        /**标识 - AttrAlignLeft */

        public bool AttrAlignLeft
        {
            get { return this._AttrAlignLeft; }
            set
            {
                if (_AttrAlignLeft == value)
                {
                    return;
                }
                _AttrAlignLeft = value;
                EnqueueNotification(PropertyName.AttrAlignLeft);
            }
        }

        private bool _AttrAlignCenter;

        /**标识 - AttrAlignCenter */

        public bool AttrAlignCenter
        {
            get { return this._AttrAlignCenter; }
            set
            {
                if (_AttrAlignCenter == value)
                {
                    return;
                }
                _AttrAlignCenter = value;
                EnqueueNotification(PropertyName.AttrAlignCenter);
            }
        }

        private bool _AttrAlignRight;

        /**标识 - AttrAlignRight */

        public bool AttrAlignRight
        {
            get { return this._AttrAlignRight; }
            set
            {
                if (_AttrAlignRight == value)
                {
                    return;
                }
                _AttrAlignRight = value;
                EnqueueNotification(PropertyName.AttrAlignRight);
            }
        }

        private bool _AttrAlignFull;

        /**标识 - AttrAlignFull */

        public bool AttrAlignFull
        {
            get { return this._AttrAlignFull; }
            set
            {
                if (_AttrAlignFull == value)
                {
                    return;
                }
                _AttrAlignFull = value;
                EnqueueNotification(PropertyName.AttrAlignFull);
            }
        }

        private bool _AttrAlignStretch;

        /**标识 - AttrAlignStretch */

        public bool AttrAlignStretch
        {
            get { return this._AttrAlignStretch; }
            set
            {
                if (_AttrAlignStretch == value)
                {
                    return;
                }
                _AttrAlignStretch = value;
                EnqueueNotification(PropertyName.AttrAlignStretch);
            }
        }

        private bool _AttrAlignTop;

        /**标识 - AttrAlignTop */

        public bool AttrAlignTop
        {
            get { return this._AttrAlignTop; }
            set
            {
                if (_AttrAlignTop == value)
                {
                    return;
                }
                _AttrAlignTop = value;
                EnqueueNotification(PropertyName.AttrAlignTop);
            }
        }

        private bool _AttrAlignVCenter;

        /**标识 - AttrAlignVCenter */

        public bool AttrAlignVCenter
        {
            get { return this._AttrAlignVCenter; }
            set
            {
                if (_AttrAlignVCenter == value)
                {
                    return;
                }
                _AttrAlignVCenter = value;
                EnqueueNotification(PropertyName.AttrAlignVCenter);
            }
        }

        private bool _AttrAlignBottom;

        /**标识 - AttrAlignBottom */

        public bool AttrAlignBottom
        {
            get { return this._AttrAlignBottom; }
            set
            {
                if (_AttrAlignBottom == value)
                {
                    return;
                }
                _AttrAlignBottom = value;
                EnqueueNotification(PropertyName.AttrAlignBottom);
            }
        }

        private bool _AttrAlignVFull;

        /**标识 - AttrAlignVFull */

        public bool AttrAlignVFull
        {
            get { return this._AttrAlignVFull; }
            set
            {
                if (_AttrAlignVFull == value)
                {
                    return;
                }
                _AttrAlignVFull = value;
                EnqueueNotification(PropertyName.AttrAlignVFull);
            }
        }

        /// <summary>
        /// From here on, each setter that sees a changed value triggers a full write of the panel
        /// state through DoGetAttr.
        /// </summary>
        private int _AttrLineSpaceMode = 0;

        /**标识 - AttrLineSpaceMode */

        public int AttrLineSpaceMode
        {
            get { return this._AttrLineSpaceMode; }
            set
            {
                if (_AttrLineSpaceMode == value)
                {
                    return;
                }
                _AttrLineSpaceMode = value;
                OnAttrLineSpaceModeChanged(); EnqueueNotification(PropertyName.AttrLineSpaceMode);
            }
        }

        /**值处理 - OnAttrLineSpaceModeChanged */
        public void OnAttrLineSpaceModeChanged()
        {
            DoGetAttr();
        }

        /// <summary>
        /// The early return compares floats exactly, so any difference at all, however small,
        /// counts as a change and is written through.
        /// </summary>
        private float _AttrLineSpace = 0;

        /**标识 - AttrLineSpace */

        public float AttrLineSpace
        {
            get { return this._AttrLineSpace; }
            set
            {
                if (_AttrLineSpace == value)
                {
                    return;
                }
                _AttrLineSpace = value;
                OnAttrLineSpaceChanged(); EnqueueNotification(PropertyName.AttrLineSpace);
            }
        }

        /**值处理 - OnAttrLineSpaceChanged */
        public void OnAttrLineSpaceChanged()
        {
            DoGetAttr();
        }

        private float _AttrSectionSpace = 0;

        /**标识 - AttrSectionSpace */

        public float AttrSectionSpace
        {
            get { return this._AttrSectionSpace; }
            set
            {
                if (_AttrSectionSpace == value)
                {
                    return;
                }
                _AttrSectionSpace = value;
                OnAttrSectionSpaceChanged(); EnqueueNotification(PropertyName.AttrSectionSpace);
            }
        }

        /**值处理 - OnAttrSectionSpaceChanged */
        public void OnAttrSectionSpaceChanged()
        {
            DoGetAttr();
        }

        private int _AttrSectionIndent = 0;

        /**标识 - AttrSectionIndent */

        public int AttrSectionIndent
        {
            get { return this._AttrSectionIndent; }
            set
            {
                if (_AttrSectionIndent == value)
                {
                    return;
                }
                _AttrSectionIndent = value;
                OnAttrSectionIndentChanged(); EnqueueNotification(PropertyName.AttrSectionIndent);
            }
        }

        /**值处理 - OnAttrSectionIndentChanged */
        public void OnAttrSectionIndentChanged()
        {
            DoGetAttr();
        }

        /// <summary>
        /// This value is bound to a TextBox with UpdateSourceTrigger=PropertyChanged. Every
        /// keystroke whose text converts to an int reaches this setter, and through it DoGetAttr.
        /// </summary>
        private int _AttrMaxNumLine;

        /**标识 - AttrMaxNumLine */

        public int AttrMaxNumLine
        {
            get { return this._AttrMaxNumLine; }
            set
            {
                if (_AttrMaxNumLine == value)
                {
                    return;
                }
                _AttrMaxNumLine = value;
                OnAttrMaxNumLineChanged(); EnqueueNotification(PropertyName.AttrMaxNumLine);
            }
        }

        /**值处理 - OnAttrMaxNumLineChanged */
        public void OnAttrMaxNumLineChanged()
        {
            DoGetAttr();
        }

        private int _AttrMaxNumWord;

        /**标识 - AttrMaxNumWord */

        public int AttrMaxNumWord
        {
            get { return this._AttrMaxNumWord; }
            set
            {
                if (_AttrMaxNumWord == value)
                {
                    return;
                }
                _AttrMaxNumWord = value;
                OnAttrMaxNumWordChanged(); EnqueueNotification(PropertyName.AttrMaxNumWord);
            }
        }

        /**值处理 - OnAttrMaxNumWordChanged */
        public void OnAttrMaxNumWordChanged()
        {
            DoGetAttr();
        }

        /// <summary>
        /// Unlike AttrCheckManual, this value is an int and is passed through to ChkAdjust
        /// unchanged.
        /// </summary>
        private int _AttrCheckAdjust = 0;

        /**标识 - AttrCheckAdjust */

        public int AttrCheckAdjust
        {
            get { return this._AttrCheckAdjust; }
            set
            {
                if (_AttrCheckAdjust == value)
                {
                    return;
                }
                _AttrCheckAdjust = value;
                OnAttrCheckAdjustChanged(); EnqueueNotification(PropertyName.AttrCheckAdjust);
            }
        }

        /**值处理 - OnAttrCheckAdjustChanged */
        public void OnAttrCheckAdjustChanged()
        {
            DoGetAttr();
        }

        private bool _AttrCheckManual;

        /**标识 - AttrCheckManual */

        public bool AttrCheckManual
        {
            get { return this._AttrCheckManual; }
            set
            {
                if (_AttrCheckManual == value)
                {
                    return;
                }
                _AttrCheckManual = value;
                OnAttrCheckManualChanged(); EnqueueNotification(PropertyName.AttrCheckManual);
            }
        }

        /**值处理 - OnAttrCheckManualChanged */
        public void OnAttrCheckManualChanged()
        {
            DoGetAttr();
        }

        private bool _AttrAutoWidth;

        /**标识 - AttrAutoWidth */

        public bool AttrAutoWidth
        {
            get { return this._AttrAutoWidth; }
            set
            {
                if (_AttrAutoWidth == value)
                {
                    return;
                }
                _AttrAutoWidth = value;
                OnAttrAutoWidthChanged(); EnqueueNotification(PropertyName.AttrAutoWidth);
            }
        }

        /**值处理 - OnAttrAutoWidthChanged */
        public void OnAttrAutoWidthChanged()
        {
            DoGetAttr();
        }

        private bool _AttrAutoHeight;

        /**标识 - AttrAutoHeight */

        public bool AttrAutoHeight
        {
            get { return this._AttrAutoHeight; }
            set
            {
                if (_AttrAutoHeight == value)
                {
                    return;
                }
                _AttrAutoHeight = value;
                OnAttrAutoHeightChanged(); EnqueueNotification(PropertyName.AttrAutoHeight);
            }
        }

        /**值处理 - OnAttrAutoHeightChanged */
        public void OnAttrAutoHeightChanged()
        {
            DoGetAttr();
        }

        /// <summary>
        /// Bound to the VIsVertical checkbox.
        /// </summary>
        private bool _IsVertical;

        /**标识 - IsVertical */

        public bool IsVertical
        {
            get { return this._IsVertical; }
            set
            {
                if (_IsVertical == value)
                {
                    return;
                }
                _IsVertical = value;
                OnIsVerticalChanged(); EnqueueNotification(PropertyName.IsVertical);
            }
        }

        /**值处理 - OnIsVerticalChanged */
        public void OnIsVerticalChanged()
        {
            DoGetAttr();
        }

        #endregion 标识定义

        #region 内部方法

        /// <summary>
        /// Writes every panel value onto m_etxt, not only the one that changed. Each flag group
        /// collapses by priority: the first true flag wins, and when none is true the last code is
        /// used. For example, with all horizontal flags false HorzAlignMode becomes 4, and with
        /// only AttrAlignFull true it becomes 3. The IsNotify guard lets the loaders fill the
        /// properties without feeding values back.
        /// </summary>
        private void DoGetAttr()
        {
            if (IsNotify)
            {
                m_etxt.TextMode = AttrTextModeSingle ? 0 :
                    (AttrTextModeMultiByChar ? 1 : 2);
                m_etxt.HorzAlignMode = AttrAlignLeft ? 0 : (AttrAlignCenter ? 1 : (AttrAlignRight ? 2 : (AttrAlignFull ? 3 : 4)));
                m_etxt.VertAlignMode = AttrAlignTop ? 0 : (AttrAlignVCenter ? 1 : (AttrAlignBottom ? 2 : 3));

                m_etxt.LineSpaceMode = AttrLineSpaceMode;
                m_etxt.LineSpace = AttrLineSpace;
                m_etxt.SectionSpace = AttrSectionSpace;
                m_etxt.SectionIndentWord = AttrSectionIndent;
                m_etxt.MaxCharNum = AttrMaxNumWord;
                m_etxt.MaxLineNum = AttrMaxNumLine;

                m_etxt.ChkAdjust = AttrCheckAdjust;
                m_etxt.ChkManual = AttrCheckManual;
                m_etxt.AutoHeight = AttrAutoHeight;
                m_etxt.AutoWidth = AttrAutoWidth;

                m_etxt.Vertical = IsVertical;

                // The view is refreshed first, and only then is CONTENTCHANGED sent to the other
                // attribute panels.
                AttrToView("TextFormatChanged", true);
                AttrToAttr("CONTENTCHANGED", true);
            }
        }

        private void OnCheckTextMode(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Runs when a horizontal-alignment RadioButton becomes checked, and turns the button's
        /// x:Name into a code. Any name other than the first four maps to 4, which is AlignStretch.
        /// </summary>
        private void OnCheckAlign(object sender, RoutedEventArgs e)
        {
            RadioButton rdb = sender as RadioButton;

            if (rdb != null)
            {
                int alignMode = "AlignLeft".Equals(rdb.Name) ? 0 : ("AlignCenter".Equals(rdb.Name) ? 1 : ("AlignRight".Equals(rdb.Name) ? 2 : ("AlignFull".Equals(rdb.Name) ? 3 : 4)));
                // Comparing with the element's current code first means that re-checking the
                // button for the current mode, for instance while SetAttrs loads the flags,
                // triggers no refresh.
                if (m_etxt.HorzAlignMode != alignMode)
                {
                    m_etxt.HorzAlignMode = alignMode;
                    // Stretch forces single-line mode. The flag is set with IsNotify off, so the
                    // DoGetAttr call inside the setter writes nothing, and only the panel's flag
                    // changes here.
                    if (alignMode == 4)
                    {
                        IsNotify = false;
                        AttrTextModeSingle = true;
                        IsNotify = true;
                    }
                    AttrToView("TextFormatChanged", true);
                }
            }
        }

        /// <summary>
        /// Same scheme for vertical alignment. A name other than AlignTop, AlignVCenter or
        /// AlignBottom maps to 3.
        /// </summary>
        private void OnCheckVAlign(object sender, RoutedEventArgs e)
        {
            RadioButton rdb = sender as RadioButton;

            if (rdb != null)
            {
                int alignMode = "AlignTop".Equals(rdb.Name) ? 0 : ("AlignVCenter".Equals(rdb.Name) ? 1 : ("AlignBottom".Equals(rdb.Name) ? 2 : 3));
                if (m_etxt.VertAlignMode != alignMode)
                {
                    m_etxt.VertAlignMode = alignMode;
                    AttrToView("TextFormatChanged", true);
                }
            }
        }

        /// <summary>
        /// Shared by the max-lines and max-chars TextBoxes. Each branch replaces the text and
        /// returns. Assigning Text raises TextChanged again, so the handler runs once more on the
        /// new text: "007" becomes "07" and then "7", and "12345" becomes "1234".
        /// </summary>
        private void OnChangedNumText(object sender, TextChangedEventArgs e)
        {
            TextBox tbx = sender as TextBox;

            if (tbx == null)
                return;

            try
            {
                string cpTxt = tbx.Text;
                int val;

                // Text that does not parse as an int, such as an empty box or "a", is replaced by
                // "0".
                if (!int.TryParse(cpTxt, out val))
                {
                    tbx.Text = "0";
                    e.Handled = true;
                    return;
                }

                // This check runs only on text that parsed. A single "0" is kept, and only a
                // leading zero followed by more characters is dropped.
                if (tbx.Text.StartsWith("0") && tbx.Text.Length > 1)
                {
                    tbx.Text = cpTxt.Substring(1);
                    e.Handled = true;
                    return;
                }

                // The length limit counts every character, including a sign. For example, "-1234"
                // becomes "-123".
                if (tbx.Text.Length > 4)
                {
                    tbx.Text = cpTxt.Substring(0, 4);
                    e.Handled = true;
                    return;
                }
            }
            catch
            {
                // Any exception while rewriting the text resets the box to "0".
                tbx.Text = "0";
                e.Handled = true;
            }
        }

        #endregion 内部方法

    }
}
