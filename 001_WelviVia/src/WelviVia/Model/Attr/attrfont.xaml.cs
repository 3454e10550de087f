/*
 * Edits the font of one selected element through a set of bound properties that are kept in step
 * with an ElementFont. SetAttrs and ViewToAttr copy the element into the properties with IsNotify
 * off, so nothing is written back while loading. Once IsNotify is on, each setter's change handler
 * copies the new value into the element and calls AttrToView("FontAttrChange", true). Size has
 * three styles: 0 points, 1 millimetres, 2 a step in DrawsFont.fontSIZEs. Changing the style
 * converts the current size into the new form. SetAttrs must run before any edit, because m_efont
 * stays null until then.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using HandyControl.Tools.Extension;
using WelviVia.dialog;
using WelviVia.gl;
using PelriRio.draws;
using PelriRio.core;
using PelriRio.Utils;

namespace WelviVia.Model.Attr
{
    /// <summary>
    /// attrfont.xaml 的交互逻辑
    /// </summary>
    public partial class FontAttr : Attr_Base
    {
        /// <summary>
        /// The element being edited. It is assigned only in SetAttrs, and every change handler
        /// below writes through it.
        /// </summary>
        private ElementFont m_efont;
        public FontAttr()
        {
            InitializeComponent();
            this.DataContext = this;

            // The expanded state is kept in Global rather than in the panel. It is read back here
            // and in Refresh, so every font panel shares it.
            IsExpand = WelviVia.gl.Global.g_AttrFont_Expand;
            // A ViewToAttrEvent reloads every property from the element.
            ViewToAttrEvent += ViewToAttr;
        }

        public override void Refresh()
        {
            IsExpand = WelviVia.gl.Global.g_AttrFont_Expand;
        }

        public override void AfterExpandChanged()
        {
            // Store the new state so the next font panel, or the next Refresh, opens the same way.
            WelviVia.gl.Global.g_AttrFont_Expand = IsExpand;
        }

        #region 数据与UI绑定
        private string attrFontName;
        public string AttrFontName
        {
            get { return attrFontName; }
            set
            {
                // Returning early on an unchanged value keeps a repeated binding update from
                // writing to the element and calling AttrToView again. The other setters follow
                // the same pattern.
                if (string.Equals(attrFontName, value)) return;
                attrFontName = value;
                OnAttrFontNameChanged();
                RaisePropertyChanged(nameof(AttrFontName));
            }
        }
        /// <summary>
        /// 0 means points, 1 millimetres and 2 a named step. It is bound two-way to
        /// listBoxSizeStyle's SelectedIndex.
        /// </summary>
        private int attrFontSizeStyle;
        public int AttrFontSizeStyle
        {
            get { return attrFontSizeStyle; }
            set
            {
                if (attrFontSizeStyle == value) return;
                attrFontSizeStyle = value;
                OnAttrFontSizeStyleChanged();
                RaisePropertyChanged(nameof(AttrFontSizeStyle));
            }
        }
        /// <summary>
        /// Holds the size in the unit chosen by AttrFontSizeStyle; the number box that shows it is
        /// collapsed while the style is 2.
        /// </summary>
        private float attrFontSize;
        public float AttrFontSize
        {
            get { return attrFontSize; }
            set
            {
                // The float comparison is exact, so a value that differs only by rounding still
                // counts as a change.
                if (attrFontSize == value) return;
                attrFontSize = value;
                OnAttrFontSizeChanged();
                RaisePropertyChanged(nameof(AttrFontSize));
            }
        }
        /// <summary>
        /// Index into DrawsFont.fontSIZEs, and also into FontSizeList, which is filled in the same
        /// order. Its setter has no change handler, so code that changes it writes
        /// m_efont.FontIndex itself where needed.
        /// </summary>
        private int attrFontIndex;
        public int AttrFontIndex
        {
            get { return attrFontIndex; }
            set
            {
                if (attrFontIndex == value) return;
                attrFontIndex = value;
                RaisePropertyChanged(nameof(AttrFontIndex));
            }
        }
        /// <summary>
        /// Display text for the current step: the tip of fontSIZEs[AttrFontIndex], shown read-only
        /// in TB_FontIndex.
        /// </summary>
        private string attrFontIndexName;
        public string AttrFontIndexName
        {
            get { return attrFontIndexName; }
            set
            {
                if (string.Equals(attrFontIndexName, value)) return;
                attrFontIndexName = value;
                RaisePropertyChanged(nameof(AttrFontIndexName));
            }
        }
        private bool attrFontBold;
        public bool AttrFontBold
        {
            get { return attrFontBold; }
            set
            {
                if (attrFontBold == value) return;
                attrFontBold = value;
                OnAttrFontBoldChanged();
                RaisePropertyChanged(nameof(AttrFontBold));
            }
        }
        private bool attrFontItalic;
        public bool AttrFontItalic
        {
            get { return attrFontItalic; }
            set
            {
                if (attrFontItalic == value) return;
                attrFontItalic = value;
                OnAttrFontItalicChanged();
                RaisePropertyChanged(nameof(AttrFontItalic));
            }
        }
        private bool attrFontUnderline;
        public bool AttrFontUnderline
        {
            get { return attrFontUnderline; }
            set
            {
                if (attrFontUnderline == value) return;
                attrFontUnderline = value;
                OnAttrFontUnderlineChanged();
                RaisePropertyChanged(nameof(AttrFontUnderline));
            }
        }
        private bool attrFontHollow;
        public bool AttrFontHollow
        {
            get { return attrFontHollow; }
            set
            {
                if (attrFontHollow == value) return;
                attrFontHollow = value;
                OnAttrFontHollowChanged();
                RaisePropertyChanged(nameof(AttrFontHollow));
            }
        }
        private double attrFontWordScale;
        public double AttrFontWordScale
        {
            get { return attrFontWordScale; }
            set
            {
                if (attrFontWordScale == value) return;
                attrFontWordScale = value;
                OnAttrFontWordScaleChanged();
                RaisePropertyChanged(nameof(AttrFontWordScale));
            }
        }
        /// <summary>
        /// Filled from the element's UseDot, where 0 is false and any other value is true. Its
        /// setter has no change handler.
        /// </summary>
        private bool attrUseDot;
        public bool AttrUseDot
        {
            get { return attrUseDot; }
            set
            {
                if (attrUseDot == value) return;
                attrUseDot = value;
                RaisePropertyChanged(nameof(AttrUseDot));
            }
        }
        private double attrWordDistance;
        public double AttrWordDistance
        {
            get { return attrWordDistance; }
            set
            {
                if (attrWordDistance == value) return;
                attrWordDistance = value;
                OnAttrWordDistanceChanged();
                RaisePropertyChanged(nameof(AttrWordDistance));
            }
        }
        /// <summary>
        /// Shown read-only and changed only by OnSelectElement after the dialog is confirmed.
        /// </summary>
        private string _mFollowFont;
        public string MFollowFont
        {
            get { return _mFollowFont; }
            set
            {
                if (string.Equals(_mFollowFont, value)) return;
                _mFollowFont = value;
                RaisePropertyChanged(nameof(MFollowFont));
            }
        }
        public void OnAttrFontNameChanged()
        {
            // IsNotify is false while the panel loads from the element, so values that came from
            // the element are not written back to it.
            if (IsNotify)
            {
                m_efont.FontName = AttrFontName;
                AttrToView("FontAttrChange", true);
            }
        }
        public void OnAttrFontSizeStyleChanged()
        {
            if (IsNotify)
            {
                // When entering step mode from points or millimetres, pick the step that matches
                // the element's current size. m_efont.FontSizeStyle still holds the old style
                // here, because it is overwritten below. For example, 0 to 2 calls FindIndexByPaud
                // with the element's point size. Any other old style leaves FontIndex unchanged.
                if (AttrFontSizeStyle == 2 && m_efont.FontSizeStyle != 2)
                {
                    switch (m_efont.FontSizeStyle)
                    {
                        case 0:
                            m_efont.FontIndex = DrawsFont.FindIndexByPaud(m_efont.FontSize);
                            break;
                        case 1:
                            m_efont.FontIndex = DrawsFont.FindIndexByMMM(m_efont.FontSize);
                            break;
                    }
                }
                m_efont.FontSizeStyle = AttrFontSizeStyle;
                AttrToView("FontAttrChange", true);
            }
        }
        public void OnAttrFontSizeChanged()
        {
            if (IsNotify)
            {
                m_efont.FontSize = AttrFontSize;
                AttrToView("FontAttrChange", true);
            }
        }
        public void OnAttrFontBoldChanged()
        {
            if (IsNotify)
            {
                // The element stores each flag as 1 or 0.
                m_efont.FontBold = AttrFontBold ? 1 : 0;
                AttrToView("FontAttrChange", true);
            }
        }
        public void OnAttrFontItalicChanged()
        {
            if (IsNotify)
            {
                m_efont.FontItalic = AttrFontItalic ? 1 : 0;
                AttrToView("FontAttrChange", true);
            }
        }
        public void OnAttrFontHollowChanged()
        {
            if (IsNotify)
            {
                m_efont.FontHollow = AttrFontHollow ? 1 : 0;
                AttrToView("FontAttrChange", true);
            }
        }
        public void OnAttrFontUnderlineChanged()
        {
            if (IsNotify)
            {
                m_efont.FontUnderline = AttrFontUnderline ? 1 : 0;
                AttrToView("FontAttrChange", true);
            }

        }
        public void OnAttrWordDistanceChanged()
        {
            if (IsNotify)
            {
                // The element keeps spacing and scale as float, so the bound double is narrowed
                // here.
                m_efont.WordSpace = (float)AttrWordDistance;
                AttrToView("FontAttrChange", true);
            }
        }
        public void OnAttrFontWordScaleChanged()
        {
            if (IsNotify)
            {
                m_efont.WordScale = (float)AttrFontWordScale;
                AttrToView("FontAttrChange", true);
            }
        }
        /// <summary>
        /// Font names, filled once on the first SetAttrs. A row index in List_FontName is used
        /// directly as an index into this list.
        /// </summary>
        private List<string> _FontNameList = new List<string>();
        public List<string> FontNameList
        {
            get
            {
                return _FontNameList;
            }
            set
            {
                if (Equals(_FontNameList, value))
                {
                    return;
                }
                _FontNameList = value;
                RaisePropertyChanged(nameof(FontNameList));
            }
        }
        /// <summary>
        /// Tips of DrawsFont.fontSIZEs in array order, so a row index here is also a fontSIZEs
        /// index.
        /// </summary>
        private List<string> _FontSizeList = new List<string>();
        public List<string> FontSizeList
        {
            get
            {
                return _FontSizeList;
            }
            set
            {
                if (Equals(_FontSizeList, value))
                {
                    return;
                }
                _FontSizeList = value;
                RaisePropertyChanged(nameof(FontSizeList));
            }
        }

        #endregion

        #region 事件

        public void ListBoxFontName_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // A negative index means nothing is selected, for example after the selection is
            // cleared. Nothing changes in that case.
            int index = List_FontName.SelectedIndex;
            if (index < 0) return;
            // When IsNotify is on, the setter already writes the name and calls AttrToView. The
            // next two lines write and notify even while IsNotify is false.
            AttrFontName = FontNameList[index];
            m_efont.FontName = AttrFontName;
            AttrToView("FontAttrChange", true);
        }
        public void ListBoxFontSize_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            int index = List_FontSize.SelectedIndex;
            if (index < 0) return;
            // The selected row equals the step index because FontSizeList was filled in fontSIZEs
            // order.
            AttrFontIndex = List_FontSize.SelectedIndex;
            AttrFontIndexName = DrawsFont.fontSIZEs[AttrFontIndex].tip;
            m_efont.FontIndex = AttrFontIndex;
            AttrToView("FontAttrChange", true);
        }
        /// <summary>
        /// The style that AttrFontSize and AttrFontIndex are currently expressed in. SetAttrs and
        /// ViewToAttr reset it to the element's style, and the handler below compares against it to
        /// pick the conversion.
        /// </summary>
        private int lastSizeStyle;
        public void ListBoxFontSizeStyle_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // AttrFontSizeStyle is read as the newly chosen style and lastSizeStyle as the old
            // one. If they match, nothing is converted.
            if (lastSizeStyle == AttrFontSizeStyle) return;

            switch (AttrFontSizeStyle)
            {
                case 0:
                    switch (lastSizeStyle)
                    {
                        case 1:
                            // When IsNotify is on, setting AttrFontSize also writes the converted
                            // size to the element through OnAttrFontSizeChanged.
                            AttrFontSize = DrawsFont.FontMM2Paud(AttrFontSize);
                            break;
                        case 2:
                            // Leaving step mode takes the point size stored for the current step.
                            // For example, with AttrFontIndex 3 the size becomes
                            // fontSIZEs[3].paud.
                            AttrFontSize = DrawsFont.fontSIZEs[AttrFontIndex].paud;
                            break;
                    }
                    break;
                case 1:
                    switch (lastSizeStyle)
                    {
                        case 0:
                            AttrFontSize = DrawsFont.FontPaud2MM(AttrFontSize);
                            break;
                        case 2:
                            AttrFontSize = DrawsFont.fontSIZEs[AttrFontIndex].mmm;
                            break;
                    }
                    break;
                case 2:
                    switch (lastSizeStyle)
                    {
                        case 0:
                            // Only the panel's index is set here. When IsNotify is on,
                            // OnAttrFontSizeStyleChanged has already computed the element's
                            // FontIndex from its own size.
                            AttrFontIndex = DrawsFont.FindIndexByPaud(AttrFontSize);
                            break;
                        case 1:
                            AttrFontIndex = DrawsFont.FindIndexByMMM(AttrFontSize);
                            break;
                    }

                    // The step name is refreshed on every change into style 2, whatever the
                    // previous style was.
                    AttrFontIndexName = DrawsFont.fontSIZEs[AttrFontIndex].tip;
                    break;
            }
            // Record the style so the next change converts from the right unit. The element's
            // style is then set directly, without calling AttrToView.
            lastSizeStyle = AttrFontSizeStyle;
            m_efont.FontSizeStyle = AttrFontSizeStyle;

            // Show the controls that belong to the new style.
            CheckFontSizeStyle();
        }
        #endregion

        /// <summary>
        /// 从数据更新到ui
        /// </summary>
        /// <param name="attrName"></param>
        /// <param name="attrValue"></param>
        private void ViewToAttr(string attrName, object attrValue)
        {
            // Does the same copying as SetAttrs, but it does not load the lists or touch the
            // follow-font row. IsNotify stays false throughout, so the setters do not write the
            // element's own values back.
            IsNotify = false;
            AttrFontName = m_efont.FontName;
            AttrFontSizeStyle = m_efont.FontSizeStyle;
            AttrFontSize = m_efont.FontSize;
            AttrFontIndex = m_efont.FontIndex;
            // lastSizeStyle must match the element's style so that the next style change converts
            // from the element's unit.
            lastSizeStyle = m_efont.FontSizeStyle;
            // FontIndex must be a valid fontSIZEs index here, or the lookup throws.
            AttrFontIndexName = DrawsFont.fontSIZEs[AttrFontIndex].tip;
            AttrFontBold = m_efont.FontBold == 0 ? false : true;
            AttrFontItalic = m_efont.FontItalic == 0 ? false : true;
            AttrFontHollow = m_efont.FontHollow == 0 ? false : true;
            AttrFontUnderline = m_efont.FontUnderline == 0 ? false : true;
            AttrUseDot = m_efont.UseDot == 0 ? false : true;
            AttrWordDistance = m_efont.WordSpace;
            AttrFontWordScale = m_efont.WordScale;
            CheckFontSizeStyle();
            IsNotify = true;
            // This call is made only after IsNotify is back on, and it uses the name
            // "LocationChange" rather than "FontAttrChange".
            AttrToView("LocationChange", true);
        }

        /// <summary>
        /// True after the font and size lists have been filled. Later calls to SetAttrs keep the
        /// lists already loaded.
        /// </summary>
        private bool BeLoaded;
        public override void SetAttrs(ElementBase e, bool Notified = false)
        {
            IsNotify = false;
            // The cast throws InvalidCastException when e is not an ElementFont.
            m_efont = (ElementFont)e;
            if (BeLoaded == false)
            {
                LoadFontListAndSizeList();
                BeLoaded = true;
            }
            // Only text elements show the follow-font row. For any other element it is collapsed.
            if (e is ElementText)
            {
                MFollowFont = e.FollowFont;
                VFollowFont.Visibility = Visibility.Visible;
            }
            else
            {
                VFollowFont.Visibility = Visibility.Collapsed;
            }
            AttrFontName = m_efont.FontName;
            AttrFontSizeStyle = m_efont.FontSizeStyle;
            AttrFontSize = m_efont.FontSize;
            AttrFontIndex = m_efont.FontIndex;
            lastSizeStyle = m_efont.FontSizeStyle;
            AttrFontIndexName = DrawsFont.fontSIZEs[AttrFontIndex].tip;
            AttrFontBold = m_efont.FontBold == 0 ? false : true;
            AttrFontItalic = m_efont.FontItalic == 0 ? false : true;
            AttrFontHollow = m_efont.FontHollow == 0 ? false : true;
            AttrFontUnderline = m_efont.FontUnderline == 0 ? false : true;
            AttrUseDot = m_efont.UseDot == 0 ? false : true;
            AttrWordDistance = m_efont.WordSpace;
            AttrFontWordScale = m_efont.WordScale;
            CheckFontSizeStyle();
            IsNotify = true;

        }

        private void LoadFontListAndSizeList()
        {
            // Entries keep the order returned by FontHelper, which List_FontName's indexes rely
            // on.
            var fontList = FontHelper.LoadFontNameList();
            FontNameList.Clear();
            FontNameList.AddRange(fontList);
            FontSizeList.Clear();
            for (int i = 0; i < DrawsFont.fontSIZEs.Length; i++)
            {
                FontSizeList.Add(DrawsFont.fontSIZEs[i].tip);
            }
        }

        /// <summary>
        /// Points and millimetres show the number box and its unit label. Step mode shows the
        /// read-only step name and the step list. Any other value leaves the controls as they are.
        /// </summary>
        private void CheckFontSizeStyle()
        {
            switch (AttrFontSizeStyle)
            {
                case 0:
                    // The point label comes from LangUse, while the millimetre label is fixed
                    // text.
                    LABEL_UNIT.Content = LangUse.Get("EF_Paud");
                    TB_FontSize.Show(); LABEL_UNIT.Show(); TB_FontIndex.Collapse(); List_FontSize.Hide();
                    break;
                case 1:
                    LABEL_UNIT.Content = "mm";
                    TB_FontSize.Show(); LABEL_UNIT.Show(); TB_FontIndex.Collapse(); List_FontSize.Hide();
                    break;
                case 2:
                    TB_FontSize.Collapse(); LABEL_UNIT.Collapse(); TB_FontIndex.Show(); List_FontSize.Show();
                    break;
            }
        }

        /// <summary>
        /// 跟随字体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSelectElement(object sender, RoutedEventArgs e)
        {
            // The dialog receives the element's owner, the element itself and its current follow
            // target.
            WpfDialogSelectElement wint = new WpfDialogSelectElement(m_efont.m_owner, m_efont, m_efont.FollowFont);
            bool? vv = wint.ShowDialog();
            // ShowDialog returns null or false when the dialog is cancelled. Only true stores the
            // choice, first on the element and then in the shown text.
            if (vv != null && vv.Value)
            {
                m_efont.FollowFont = wint.MFollow;
                MFollowFont = m_efont.FollowFont;
            }
        }
    }
}
