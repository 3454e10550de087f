/*
 * Binds the content side panel to one ElementBase. SetAttrs copies the element's content settings
 * into bindable properties with IsNotify cleared, and from then on each property setter calls a
 * change handler that writes the edited value back to the element. Most handlers go through
 * ChangeContentAttr, which pushes every field at once, calls Eval_edit and copies m_ele.data into
 * ElementData for the preview box. The data type index picks which group of inputs the XAML shows.
 * The date format list index and the date format text keep each other in step, and the bound-field
 * string is reparsed into the element's Binding list. Button handlers open the field, formula,
 * date format and help dialogs and feed their results through the same properties.
 */
using HandyControl.Controls;
using Stylet;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using WelviVia.dialog;
using WelviVia.dialog.InputValue;
using PelriRio.core;
using PelriRio.Utils;

namespace WelviVia.Model.Attr
{
    /// <summary>
    /// AttrContentValue.xaml 的交互逻辑
    /// </summary>
    public partial class AttrContentValue : Attr_Base
    {
        /// <summary>
        /// The element being edited. SetAttrs assigns it, and ChangeContentAttr, the data type
        /// handler, the field and formula buttons and ChangeValDisp all read from or write to it.
        /// SetAttrs must therefore run with a non-null element before the panel is used.
        /// </summary>
        ElementBase m_ele;

        //-----------------------------------------
        #region 数据
        public string ElementData
        {
            get => _elementData;
            // Unlike the other setters there is no equality check, so every assignment, even of an
            // equal value, goes on to the rn call.
            set
            {
                _elementData = value;
                rn(fm.ElementData);
            }
        }
        #endregion
        #region 类型
        /// <summary>
        /// Index into MListDataType. TrIndex2DataType and TrDataType2Index map it to and from
        /// DATATYPE, and the XAML DataTriggers on values 1 to 6 show the matching group of inputs.
        /// The change handler runs before rn, so the element is already retyped and re-evaluated
        /// when the new index is announced.
        /// </summary>
        public int ElementDataTypeIndex
        {
            get { return _elementDataTypeIndex; }
            set
            {
                if (_elementDataTypeIndex == value) return;
                _elementDataTypeIndex = value;
                OnElementDataTypeIndexChanged();

                rn(fm.ElementDataTypeIndex);
            }
        }
        public BindableCollection<string> MListDataType
        {
            get { return _listDataType; }
            set
            {
                if (Equals(_listDataType, value)) return;
                _listDataType = value;

                rn(fm.MListDataType);
            }
        }
        #endregion
        #region 文字及扩展格式
        /// <summary>
        /// Display entries for the date formats. An entry may carry a label before a full-width or
        /// ASCII colon, which DateFormat2Idx and ChangeDateFormat cut off to get the format itself.
        /// </summary>
        public BindableCollection<string> MListDateFormat
        {
            get { return _listDateFormat; }
            set
            {
                if (Equals(_listDateFormat, value)) return;
                _listDateFormat = value;

                rn(fm.MListDateFormat);
            }
        }
        public BindableCollection<string> MListUserInfo
        {
            get => _listUserInfo;
            set
            {
                if (Equals(_listUserInfo, value)) return;
                _listUserInfo = value;
                rn(fm.MListUserInfo);
            }
        }
        public BindableCollection<string> MListSystemInfo
        {
            get => _listSystemInfo;
            set
            {
                if (Equals(_listSystemInfo, value)) return;
                _listSystemInfo = value;
                rn(fm.MListSystemInfo);
            }
        }
        public BindableCollection<string> MListInputMethod
        {
            get { return _listInputMethod; }
            set
            {
                if (Equals(_listInputMethod, value)) return;
                _listInputMethod = value;

                rn(fm.MListInputMethod);
            }
        }
        public BindableCollection<string> MCodeTypeList
        {
            get => _codeTypeList;
            set
            {
                if (Equals(_codeTypeList, value)) return;
                _codeTypeList = value;
                rn(fm.MCodeTypeList);
            }
        }
        /// <summary>
        /// Text typed into MContent arrives here through OnChangeText. The comparison is ordinal,
        /// so a change in letter case alone still counts as a change and is passed on by
        /// OnElementContentChanged.
        /// </summary>
        public string ElementContent
        {
            get { return _elementContent; }
            set
            {

                if (string.Equals(_elementContent, value, StringComparison.Ordinal)) return;
                _elementContent = value;
                OnElementContentChanged();

                rn(fm.ElementContent);
            }
        }
        /// <summary>
        /// The bound fields as one string. Every real change reparses it into m_ele.Binding in
        /// OnAttrDataFieldsChanged, even while IsNotify is false, so this text and the element's
        /// list stay in step.
        /// </summary>
        public string AttrDataFields
        {
            get { return _attrDataFields; }
            set
            {
                if (string.Equals(_attrDataFields, value, StringComparison.Ordinal)) return;
                _attrDataFields = value;
                OnAttrDataFieldsChanged();

                rn(fm.AttrDataFields);
            }
        }
        /// <summary>
        /// The formula box updates on every keystroke, so each character lands here. The handler
        /// stores the formula on the element but does not re-evaluate; the preview follows on the
        /// next ChangeValDisp or ChangeContentAttr.
        /// </summary>
        public string AttrDataFormat
        {
            get { return _attrDataFormat; }
            set
            {

                if (string.Equals(_attrDataFormat, value, StringComparison.Ordinal)) return;
                _attrDataFormat = value;
                OnAttrDataFormatChanged();


                rn(fm.AttrDataFormat);
            }
        }
        /// <summary>
        /// Selected index in MListDateFormat. Picking index 3 writes the format of entry 3, and
        /// ChangeContentAttr then maps that format back to an index. If an earlier entry gives the
        /// same format, the index settles on that earlier entry, and the equality checks stop the
        /// loop after one round.
        /// </summary>
        public int AttrContentDateTimeAttr
        {
            get { return _attrContentDateTimeAttr; }
            set
            {
                if (_attrContentDateTimeAttr == value) return;
                _attrContentDateTimeAttr = value;
                OnAttrContentDateTimeAttrChanged();

                rn(fm.AttrContentDateTimeAttr);

            }
        }
        /// <summary>
        /// Set by the date box, ChangeDateFormat, OnSelDateFormat or the data type handler. Each
        /// real change pushes every panel field to the element through ChangeContentAttr.
        /// </summary>
        public string AttrContentDateFormat
        {
            get => _attrContentDateFormat;
            set
            {
                if (string.Equals(_attrContentDateFormat, value, StringComparison.Ordinal)) return;
                _attrContentDateFormat = value;
                OnAttrContentDateFormatChanged();

                rn(fm.AttrContentDateFormat);
            }
        }
        /// <summary>
        /// The offset text is passed to m_ele.DateOffset as it stands; this panel does no parsing
        /// of it.
        /// </summary>
        public string AttrContentDateOffset
        {
            get => _attrContentDateOffset;
            set
            {
                if (string.Equals(_attrContentDateOffset, value, StringComparison.Ordinal)) return;
                _attrContentDateOffset = value;
                OnAttrContentDateOffsetChanged();

                rn(fm.AttrContentDateOffset);
            }
        }
        // 属性改变处理
        public void OnAttrContentDateTimeAttrChanged()
        {
            ChangeDateFormat();
        }
        public void OnAttrContentDateFormatChanged()
        {
            ChangeContentAttr();
        }
        public void OnAttrContentDateOffsetChanged()
        {
            ChangeContentAttr();
        }
        public int AttrContentUserInfo
        {
            get => _attrContentUserInfo;
            set
            {
                if (_attrContentUserInfo == value) return;
                _attrContentUserInfo = value;
                OnAttrContentUserInfoChanged();

                rn(fm.AttrContentUserInfo);
            }
        }
        public int AttrContentDeviceInfo
        {
            get => _attrContentDeviceInfo;
            set
            {
                if (_attrContentDeviceInfo == value) return;
                _attrContentDeviceInfo = value;
                OnAttrContentDeviceInfoChanged();

                rn(fm.AttrContentDeviceInfo);
            }
        }
        // 属性改变处理
        public void OnAttrContentUserInfoChanged()
        {
            ChangeContentAttr();
        }
        public void OnAttrContentDeviceInfoChanged()
        {
            ChangeContentAttr();
        }
        /// <summary>
        /// The cloud texts reach the element unchanged. Because their boxes update per keystroke,
        /// ChangeContentAttr and Eval_edit run once for each character typed.
        /// </summary>
        public string AttrContentCloudRequest
        {
            get { return _attrContentCloudRequest; }
            set
            {
                if (string.Equals(_attrContentCloudRequest, value, StringComparison.Ordinal)) return;
                _attrContentCloudRequest = value;
                OnAttrContentCloudRequestChanged();

                rn(fm.AttrContentCloudRequest);
            }
        }
        public string AttrContentCloudRespond
        {
            get { return _attrContentCloudRespond; }
            set
            {
                if (string.Equals(_attrContentCloudRespond, value, StringComparison.Ordinal)) return;
                _attrContentCloudRespond = value;
                OnAttrContentCloudRespondChanged();

                rn(fm.AttrContentCloudRespond);
            }
        }
        public string AttrContentCloudParam
        {
            get { return _attrContentCloudParam; }
            set
            {
                if (string.Equals(_attrContentCloudParam, value, StringComparison.Ordinal)) return;
                _attrContentCloudParam = value;
                OnAttrContentCloudParamChanged();

                rn(fm.AttrContentCloudParam);
            }
        }
        // 属性改变处理
        public void OnAttrContentCloudRequestChanged()
        {
            ChangeContentAttr();
        }
        public void OnAttrContentCloudRespondChanged()
        {
            ChangeContentAttr();
        }
        public void OnAttrContentCloudParamChanged()
        {
            ChangeContentAttr();
        }
        /// <summary>
        /// Title, prompt, method index and parameter follow the same path as the cloud texts, with
        /// each edit triggering a full ChangeContentAttr.
        /// </summary>
        public string AttrContentInputTitle
        {
            get { return _attrContentInputTitle; }
            set
            {
                if (string.Equals(_attrContentInputTitle, value, StringComparison.Ordinal)) return;
                _attrContentInputTitle = value;
                OnAttrContentInputTitleChanged();

                rn(fm.AttrContentInputTitle);
            }
        }
        public string AttrContentInputPrompt
        {
            get { return _attrContentInputPrompt; }
            set
            {
                if (string.Equals(_attrContentInputPrompt, value, StringComparison.Ordinal)) return;
                _attrContentInputPrompt = value;
                OnAttrContentInputPromptChanged();

                rn(fm.AttrContentInputPrompt);
            }
        }
        public int AttrContentInputMethod
        {
            get => _attrContentInputMethod;
            set
            {
                if (_attrContentInputMethod == value) return;
                _attrContentInputMethod = value;
                OnAttrContentInputMethodChanged();

                rn(fm.AttrContentInputMethod);
            }
        }
        public string AttrContentInputParam
        {
            get { return _attrContentInputParam; }
            set
            {
                if (string.Equals(_attrContentInputParam, value, StringComparison.Ordinal)) return;
                _attrContentInputParam = value;
                OnAttrContentInputParamChanged();

                rn(fm.AttrContentInputParam);
            }
        }
        // 属性改变处理
        public void OnAttrContentInputTitleChanged()
        {
            ChangeContentAttr();
        }
        public void OnAttrContentInputPromptChanged()
        {
            ChangeContentAttr();
        }
        public void OnAttrContentInputMethodChanged()
        {
            ChangeContentAttr();
        }
        public void OnAttrContentInputParamChanged()
        {
            ChangeContentAttr();
        }
        /// <summary>
        /// Copies every content setting from the panel onto m_ele, then re-evaluates. It returns at
        /// once while IsNotify is false, which is how SetAttrs and the data type handler set values
        /// without writing them straight back.
        /// </summary>
        private void ChangeContentAttr()
        {
            if (!IsNotify) return;

            m_ele.Formula = AttrDataFormat;
            // Re-deriving the index from the current format keeps the combo box in step with a
            // typed format. A format that matches no entry gives index 0, which ChangeDateFormat
            // ignores, so the typed text survives. If the setter does reach ChangeDateFormat, the
            // format it writes equals the one already here, so this method is not entered again.
            AttrContentDateTimeAttr = DateFormat2Idx(AttrContentDateFormat, MListDateFormat);
            m_ele.DatetimeFormat = AttrContentDateFormat;
            m_ele.DateOffset = AttrContentDateOffset;

            m_ele.Deviceattr = AttrContentDeviceInfo;
            m_ele.Userattr = AttrContentUserInfo;

            m_ele.CloudRequest = AttrContentCloudRequest;
            m_ele.CloudRespond = AttrContentCloudRespond;
            m_ele.CloudParam = AttrContentCloudParam;

            m_ele.InputMethod = AttrContentInputMethod;
            m_ele.InputArgs = AttrContentInputParam;
            m_ele.InputPrompt = AttrContentInputPrompt;
            m_ele.InputTitle = AttrContentInputTitle;

            // Eval_edit runs only after every field above is on the element. The element's data is
            // then copied into ElementData, which the read-only preview box binds to.
            m_ele.Eval_edit();
            ElementData = m_ele.data;

            AttrToView("ElementContentAttr", true);
        }
        public void OnElementContentChanged()
        {
            // This handler has no IsNotify check, so loading an element through SetAttrs also
            // passes its content to AttrToView.
            AttrToView("ElementContent", ElementContent);
        }
        public void OnAttrDataFormatChanged()
        {
            // While IsNotify is false, as during SetAttrs, the loaded formula is only shown and is
            // not written back.
            if (IsNotify)
            {
                m_ele.Formula = AttrDataFormat;
                AttrToView("ElementData", true);
            }
        }
        public void OnElementDataTypeIndexChanged()
        {
            if (IsNotify)
            {
                // Clearing IsNotify first keeps the default date format assignment below from
                // running ChangeContentAttr, which would push every panel field and evaluate
                // before the type change is complete.
                IsNotify = false;
                m_ele.DataType = TrIndex2DataType(ElementDataTypeIndex);  // 改为新的类型

                if ((DATATYPE)m_ele.DataType == DATATYPE.DATETIME)
                {
                    // Only an empty format is replaced, so switching away from the date type and
                    // back keeps a format already set. The default is the first ';'-separated
                    // piece of the EB_DateFormatList text, written to both the panel and the
                    // element.
                    if (BRAVATIXString.IsNullOrEmpty(AttrContentDateFormat))
                    {
                        string[] gDateFormatList = (gl.LangUse.Get("EB_DateFormatList")).Split(';');
                        if (gDateFormatList.Length > 0)
                        {
                            m_ele.DatetimeFormat = AttrContentDateFormat = gDateFormatList[0];
                        }
                    }
                }

                // The flag is restored before evaluating, so later edits reach the element again
                // and the preview is computed with the new type.
                IsNotify = true;
                m_ele.Eval_edit();
                ElementData = m_ele.data;

                AttrToView("ElementData", true);

            }
        }

        public void OnAttrDataFieldsChanged()
        {
            // There is no IsNotify check here, so a load in SetAttrs reparses the '|'-joined text
            // built from e.Binding and assigns the result back to the element's Binding.
            m_ele.Binding = BRAVATIXString.StrToListStr(AttrDataFields);
            AttrToView("ElementData", true);
        }
        private string _elementData;
        private int _elementDataTypeIndex;
        private BindableCollection<string> _listDataType = new BindableCollection<string>();
        private BindableCollection<string> _listDateFormat = new BindableCollection<string>();

        private BindableCollection<string> _listUserInfo = new BindableCollection<string>();
        private BindableCollection<string> _listSystemInfo = new BindableCollection<string>();
        private BindableCollection<string> _listInputMethod = new BindableCollection<string>();
        private BindableCollection<string> _codeTypeList = new BindableCollection<string>();
        private string _elementContent;
        private string _attrDataFields;
        private string _attrDataFormat;
        private int _attrContentDateTimeAttr;
        private string _attrContentDateFormat;
        private string _attrContentDateOffset;
        private int _attrContentUserInfo;
        private int _attrContentDeviceInfo;
        private string _attrContentCloudRequest;
        private string _attrContentCloudRespond;
        private string _attrContentCloudParam;
        private string _attrContentInputTitle;
        private string _attrContentInputPrompt;
        private int _attrContentInputMethod;
        private string _attrContentInputParam;
        #endregion
        /// <summary>
        /// DataContext is set to the control itself, so every XAML binding resolves against the
        /// properties declared here. DoInit then passes the collections already bound to the combo
        /// boxes to SetList, each with its key.
        /// </summary>
        public AttrContentValue()
        {
            InitializeComponent();
            this.DataContext = this;

            IsExpand = gl.Global.g_AttrContent_Expand;
            ViewToAttrEvent += ViewToAttr;
            DoInit();
        }
        private void DoInit()
        {
            gl.LangUse.SetList(MListDataType, "EB_DataTypeList");
            gl.LangUse.SetList(MListDateFormat, "EB_DateFormatList");
            gl.LangUse.SetList(MListUserInfo, "EB_UserAttrList");
            gl.LangUse.SetList(MListSystemInfo, "EB_SystemAttrList");
            gl.LangUse.SetList(MListInputMethod, "EB_InputMethod");
            gl.LangUse.SetList(MCodeTypeList, "EB_SerialTypeList");
        }
        /// <summary>
        /// Refresh reads back the value that AfterExpandChanged stores in
        /// gl.Global.g_AttrContent_Expand, the same value the constructor starts from.
        /// </summary>
        public override void Refresh()
        {
            IsExpand = gl.Global.g_AttrContent_Expand;
        }
        public override void AfterExpandChanged()
        {
            gl.Global.g_AttrContent_Expand = IsExpand;
        }
        /// <summary>
        /// Handles ViewToAttrEvent, and only the ElementContent key is used. Convert.ToString turns
        /// a null value into an empty string, and the setter's equality check drops a value that
        /// already matches.
        /// </summary>
        private void ViewToAttr(string attrName, object attrValue)
        {
            if (attrName == "ElementContent")
            {
                ElementContent = Convert.ToString(attrValue);
            }
        }
        /// <summary>
        /// Loads an element with IsNotify cleared, so the handlers that check the flag neither
        /// write back nor evaluate, and the element's stored data is shown as it is. A null element
        /// leaves m_ele and every field untouched; the call then only sets IsNotify back to true.
        /// </summary>
        public override void SetAttrs(ElementBase e, bool Notified = false)
        {
            IsNotify = false;
            if (e != null)
            {
                m_ele = e;

                ElementDataTypeIndex = TrDataType2Index(e.DataType);
                ElementContent = e.Content;
                ElementData = e.data;
                AttrDataFields = BRAVATIXString.ListStrToStr(e.Binding, "|");
                AttrDataFormat = e.Formula;
                // Order matters here. Setting the index first lets ChangeDateFormat write the list
                // entry's format, and the next line replaces it with the element's own format, so
                // a custom format, or one shared by two entries, is kept exactly.
                AttrContentDateTimeAttr = DateFormat2Idx(e.DatetimeFormat, MListDateFormat);
                AttrContentDateFormat = e.DatetimeFormat;
                AttrContentDateOffset = e.DateOffset;
                AttrContentDeviceInfo = e.Deviceattr;
                AttrContentUserInfo = e.Userattr;

                AttrContentCloudRequest = e.CloudRequest;
                AttrContentCloudRespond = e.CloudRespond;
                AttrContentCloudParam = e.CloudParam;

                AttrContentInputMethod = e.InputMethod;
                AttrContentInputParam = e.InputArgs;
                AttrContentInputPrompt = e.InputPrompt;
                AttrContentInputTitle = e.InputTitle;

                // Runs last, once m_ele and its Binding are in place, to show or hide the serial
                // button.
                ChangeFields();
            }
            IsNotify = true;
        }
        /// <summary>
        /// Returns the first entry whose format part equals datetimeFormat, compared ordinally. The
        /// label is cut at the first full-width colon if there is one, otherwise at the first ASCII
        /// colon. Checking the full-width colon first means 'Time：HH:mm' yields 'HH:mm' and not
        /// 'mm'. No match, or a null format, returns 0, the same result as matching the first
        /// entry.
        /// </summary>
        private int DateFormat2Idx(string datetimeFormat, BindableCollection<string> mListDateFormat)
        {
            int idx = 0;
            foreach (string v in mListDateFormat)
            {
                var vv = v;
                if (vv.Contains("："))
                {
                    int sidx = vv.IndexOf("：");
                    vv = vv.Substring(sidx + 1);
                }
                else if (vv.Contains(":"))
                {
                    int sidx = vv.IndexOf(":");
                    vv = vv.Substring(sidx + 1);
                }
                if (vv.Equals(datetimeFormat))
                {
                    return idx;
                }
                idx++;
            }
            return 0;
        }
        /// <summary>
        /// Index 0 never changes the format. Choosing the first entry, or the 0 that DateFormat2Idx
        /// returns for an unmatched format, therefore leaves the typed format in place. Any other
        /// index takes the entry's text after its first full-width colon or, failing that, its
        /// first ASCII colon.
        /// </summary>
        private void ChangeDateFormat()
        {
            if (AttrContentDateTimeAttr != 0)
            {
                string attrcontentDateFormat = MListDateFormat[AttrContentDateTimeAttr];
                if (attrcontentDateFormat.Contains("："))
                {
                    int sidx = attrcontentDateFormat.IndexOf("：");
                    attrcontentDateFormat = attrcontentDateFormat.Substring(sidx + 1);
                }
                else if (attrcontentDateFormat.Contains(":"))
                {
                    int sidx = attrcontentDateFormat.IndexOf(":");
                    attrcontentDateFormat = attrcontentDateFormat.Substring(sidx + 1);
                }
                AttrContentDateFormat = attrcontentDateFormat;
            }
        }
        /// <summary>
        /// This order must match the DataTrigger values in the XAML and the position of each type
        /// in MListDataType, since the combo box selects by this index. An unknown type shows as
        /// index 0.
        /// </summary>
        private int TrDataType2Index(DATATYPE dataType)
        {
            switch (dataType)
            {
                case DATATYPE.CONSTANT:
                    return 0;
                case DATATYPE.DATASOURCE:
                    return 1;
                case DATATYPE.DATETIME:
                    return 2;
                case DATATYPE.DEVICEINFO:
                    return 3;
                case DATATYPE.USERINFO:
                    return 4;
                case DATATYPE.CLOUD:
                    return 5;
                case DATATYPE.INPUT:
                    return 6;
                default:
                    return 0;
            }
        }
        /// <summary>
        /// Inverse of TrDataType2Index. An index outside 0 to 6, such as -1 from a cleared
        /// selection, becomes CONSTANT.
        /// </summary>
        private DATATYPE TrIndex2DataType(int elementDataTypeIndex)
        {
            switch (elementDataTypeIndex)
            {
                case 0:
                    return DATATYPE.CONSTANT;
                case 1:
                    return DATATYPE.DATASOURCE;
                case 2:
                    return DATATYPE.DATETIME;
                case 3:
                    return DATATYPE.DEVICEINFO;
                case 4:
                    return DATATYPE.USERINFO;
                case 5:
                    return DATATYPE.CLOUD;
                case 6:
                    return DATATYPE.INPUT;
                default:
                    return DATATYPE.CONSTANT;
            }
        }
        /// <summary>
        /// The dialog starts from the element's current Binding. On OK the selected array is
        /// stored. AttrDataFields is then set to the dialog's field text, and its setter reparses
        /// that text into Binding again whenever it differs from the previous text. The formula box
        /// is enabled here and disabled again by the clear button.
        /// </summary>
        private void BtnSelectField_Click(object sender, RoutedEventArgs e)
        {
            WpfDialogSelectFields dlg = new WpfDialogSelectFields(m_ele.m_owner, m_ele.Name, m_ele.Binding);
            if (dlg.ShowDialog() == true)
            {
                m_ele.Binding = (dlg.selectArr.ToList());
                AttrDataFields = dlg.MBindFields;
                TB_DataFormat.IsEnabled = true;

                ChangeFields();
                ChangeValDisp();
            }

        }

        /// <summary>
        /// Emptying AttrDataFields reparses an empty string into Binding. The Clear that follows
        /// empties whatever list is there, including when the text was already empty and the setter
        /// returned early.
        /// </summary>
        private void BtnClearField_Click(object sender, RoutedEventArgs e)
        {
            AttrDataFields = "";
            m_ele.Binding?.Clear();
            TB_DataFormat.IsEnabled = false;

            ChangeFields();
            ChangeValDisp();

        }
        /// <summary>
        /// Shows the serial button for the first bound field that names a node in the owner's
        /// SerialSet, and stores that node's name in the button's Tag for BtnEditSerial_Click. With
        /// no owner it returns before touching the button, which keeps its last visibility.
        /// </summary>
        private void ChangeFields()
        {
           if (m_ele.m_owner == null) return;
           

            VBtnEditSerial.Visibility = Visibility.Collapsed;

            if (m_ele.m_owner.HasSerial())
            {
                foreach(string fname in m_ele.Binding)
                {
                    SerialNode msn = m_ele.m_owner.SerialSet.Get(fname);
                    if (msn != null)
                    {
                        VBtnEditSerial.Visibility = Visibility.Visible;
                        VBtnEditSerial.Tag = msn.Name;
                        return;
                    }

                }
            }
        }
        /// <summary>
        /// Re-evaluates using whatever is already on m_ele without copying the panel fields first,
        /// so each caller must write its change to the element before calling it.
        /// </summary>
        private void ChangeValDisp()
        {
            m_ele.Eval_edit();
            ElementData = m_ele.data;
        }

        /// <summary>
        /// Forwards the serial node name that ChangeFields stored in the Tag, under the key
        /// EditSerial.
        /// </summary>
        private void BtnEditSerial_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn)
            {
                AttrToView("EditSerial", btn.Tag);
            }

        }

        /// <summary>
        /// The cursor position inside the clicked button is turned into screen pixels and passed
        /// through UnitConvert.PxToWpfDpi. The picker is then placed with its right edge at the
        /// cursor and its top 20 units below it. A chosen format sets AttrContentDateFormat, which
        /// updates the element and the list index through ChangeContentAttr.
        /// </summary>
        private void OnSelDateFormat(object sender, RoutedEventArgs e)
        {
            var p = Mouse.GetPosition(e.Source as FrameworkElement);
            var position = (e.Source as FrameworkElement).PointToScreen(p);
            double x = UnitConvert.PxToWpfDpi(position.X);
            double y = UnitConvert.PxToWpfDpi(position.Y);
            WpfInputBySelect dlg = new WpfInputBySelect("EB_DateFormatList", AttrContentDateFormat)
            {
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.Manual
            };
            dlg.Left = x - dlg.Width;
            dlg.Top = y + 20;

            if (dlg.ShowDialog() == true)
            {
                AttrContentDateFormat = dlg.lastSelection;
            }

        }
        /// <summary>
        /// A selected formula sets AttrDataFormat, whose handler stores it on m_ele while IsNotify
        /// is true. ChangeValDisp then refreshes the preview, which typing in the formula box alone
        /// does not do.
        /// </summary>
        private void OnSelectEmbedFunc(object sender, RoutedEventArgs e)
        {

            WpfDialogSelectFormula dlg = new WpfDialogSelectFormula(m_ele.m_owner, m_ele.Formula);
            if (dlg.ShowDialog() == true)
            {
                AttrDataFormat = dlg.MSelFormula;
                ChangeValDisp();
            }
        }

        /// <summary>
        /// Fires on every change of MContent's text, including changes made by its binding, and
        /// ignores them while IsNotify is false, as during SetAttrs. Otherwise the text goes
        /// through ElementContent to AttrToView and the preview is recomputed.
        /// </summary>
        private void OnChangeText(object sender, TextChangedEventArgs e)
        {
            if (IsNotify)
            {
                ElementContent = MContent.Text;
                ChangeValDisp();
            }
        }
        /// <summary>
        /// The button's Tag selects the help text key: '1' for the date format, '2' for the serial
        /// format, and any other Tag shows nothing. The text is looked up with Clang.Get and shown
        /// at the cursor's screen position.
        /// </summary>
        private void OnShowHelp(object sender, RoutedEventArgs e)
        {
            var p = Mouse.GetPosition(e.Source as FrameworkElement);
            var position = (e.Source as FrameworkElement).PointToScreen(p);
            double x = UnitConvert.PxToWpfDpi(position.X);
            double y = UnitConvert.PxToWpfDpi(position.Y);
            string tag = (string)((sender as Button).Tag);
            string key = "";
            switch (tag)
            {
                case "1":
                    key = "HelpDateFormat";
                    break;
                case "2":
                    key = "HelpSerialFormat";
                    break;
                default:
                    return;
            }

            WpfShowHelp.ShowHelpMsg(Clang.Get(key), x, y);

        }
    }
}
