/*
 * Shows and edits the selected element's name, ID, title, type and order, and offers buttons that
 * replace the element with a text, 1D or 2D barcode element. Every property setter skips unchanged
 * values and reports the new one to the view through AttrToView under its own name. Values coming
 * back from the view arrive through ViewToAttrEvent and are routed into the same setters. SetAttrs
 * stores the element, loads its fields and hides the conversion button for the element's current
 * type. A conversion builds a new element for the same owner, passes it to the current element's
 * ElementBaseCopy, names it and hands it off with "ReplaceElement".
 */
using System.Windows;
using WelviVia.Page.P_LabelEdit;
using PelriRio.core;

namespace WelviVia.Model.Attr
{
    /// <summary>
    ///     AttrBasicInfo.xaml 的交互逻辑
    /// </summary>
    public partial class AttrBasicInfo : Attr_Base
    {
        private string _basicAttrName;

        private string _basicAttrTitle;

        private string _basicAttrType;

        private string _basicAttrID;
        private int _basicAttrSeq;

        /// <summary>
        /// The element last passed to SetAttrs; the conversion buttons read its owner and copy from
        /// it.
        /// </summary>
        private ElementBase m_ele;

        public string BasicAttrName
        {
            get => _basicAttrName;
            set
            {
                if (string.Equals(_basicAttrName, value)) return;
                _basicAttrName = value;
                OnBasicAttrNameChanged();
                OnPropertyChanged(nameof(BasicAttrName));
            }
        }

        public string BasicAttrTitle
        {
            get => _basicAttrTitle;
            set
            {
                if (string.Equals(_basicAttrTitle, value)) return;
                _basicAttrTitle = value;
                OnBasicAttrTitleChanged();
                OnPropertyChanged(nameof(BasicAttrTitle));
            }
        }

        public string BasicAttrType
        {
            get => _basicAttrType;
            set
            {
                if (string.Equals(_basicAttrType, value)) return;
                _basicAttrType = value;
                OnBasicAttrTypeChanged();
                OnPropertyChanged(nameof(BasicAttrType));
            }
        }

        public string BasicAttrID
        {
            get => _basicAttrID;
            set
            {
                if (string.Equals(_basicAttrID, value)) return;
                _basicAttrID = value;
                OnBasicAttrIDChanged();
                OnPropertyChanged(nameof(BasicAttrID));
            }
        }

        public int BasicAttrSeq
        {
            get => _basicAttrSeq;
            set
            {
                if (_basicAttrSeq == value) return;
                _basicAttrSeq = value;
                OnBasicAttrSeqChanged();
                OnPropertyChanged(nameof(BasicAttrSeq));
            }
        }

        public void OnBasicAttrNameChanged()
        {
            // No IsNotify check is made here, so each changed value goes straight to AttrToView.
            AttrToView("BasicAttrName", BasicAttrName);
        }

        public void OnBasicAttrTitleChanged()
        {
            AttrToView("BasicAttrTitle", BasicAttrTitle);
        }

        public void OnBasicAttrIDChanged()
        {
            AttrToView("BasicAttrID", BasicAttrID);
        }

        public void OnBasicAttrTypeChanged()
        {
            AttrToView("BasicAttrType", BasicAttrType);
        }

        public void OnBasicAttrSeqChanged()
        {
            AttrToView("BasicAttrSeq", BasicAttrSeq);
        }

        public AttrBasicInfo()
        {
            InitializeComponent();
            DataContext = this;
            IsExpand = false;

            // Lets the view push values back into this panel; they pass through the setters, so
            // unchanged values stop at the equality check.
            ViewToAttrEvent += ViewToAttr;
        }

        private void ViewToAttr(string attrName, object attrValue)
        {
            switch (attrName)
            {
                case "BasicAttrName":
                    // Convert.ToString turns a null value into an empty string.
                    BasicAttrName = System.Convert.ToString(attrValue);
                    break;
                case "BasicAttrID":
                    BasicAttrID = System.Convert.ToString(attrValue);
                    break;
                case "BasicAttrTitle":
                    BasicAttrTitle = System.Convert.ToString(attrValue);
                    break;
                case "BasicAttrType":
                    BasicAttrType = System.Convert.ToString(attrValue);
                    break;
                case "BasicAttrSeq":
                    // Convert.ToInt16 throws OverflowException for numbers outside -32768 to 32767
                    // and returns 0 for null.
                    BasicAttrSeq = System.Convert.ToInt16(attrValue);
                    break;
                // Unmatched names are ignored.
                default:
                    break;
            }
        }

        public override void SetAttrs(ElementBase e, bool Notify = false)
        {
            m_ele = e;
            var old = Notify || IsNotify;
            
            IsNotify = false;
            if (e != null)
            {
                BasicAttrName = e.Name;
                BasicAttrID = e.ID;
                BasicAttrTitle = e.Title;
                // The enum's ToString gives the member name, e.g. TEXT for a text element.
                BasicAttrType = e.Type.ToString();
                BasicAttrSeq = e.Index;
            }

            // All three buttons are made visible first, so a button hidden for the previous
            // element's type reappears.
            VToText.Visibility = Visibility.Visible;
            VToBar1D.Visibility = Visibility.Visible;
            VToBar2D.Visibility = Visibility.Visible;

            // Only the button for the current type is hidden: a BARCODE1D element keeps To text
            // and To 2D barcode, and any other type hides the whole button row.
            switch (e?.Type)
            {
                case ELEMENTTYPE.TEXT:
                    VToBtns.Visibility = Visibility.Visible;
                    VToText.Visibility = Visibility.Collapsed;
                    break;
                case ELEMENTTYPE.BARCODE1D:
                    VToBtns.Visibility = Visibility.Visible;
                    VToBar1D.Visibility = Visibility.Collapsed;
                    break;
                case ELEMENTTYPE.BARCODE2D:
                    VToBtns.Visibility = Visibility.Visible;
                    VToBar2D.Visibility = Visibility.Collapsed;
                    break;
                default:
                    VToBtns.Visibility = Visibility.Collapsed;
                    break;
            }

            IsNotify = old;
        }

        void OnToText(object sender, RoutedEventArgs e)
        {
            // The new element shares the current element's owner, and the current element's
            // ElementBaseCopy is called with the new element before the swap.
            var ebx = ElementCreate.NewElementText(m_ele.m_owner);
            m_ele.ElementBaseCopy(ebx);
            ReplaceElementWith(ebx);
        }
        void OnToBar1D(object sender, RoutedEventArgs e)
        {
            var ebx = ElementCreate.NewElementB1D(m_ele.m_owner);
            m_ele.ElementBaseCopy(ebx);
            ReplaceElementWith(ebx);
        }
        void OnToBar2D(object sender, RoutedEventArgs e)
        {
            var ebx = ElementCreate.NewElementB2D(m_ele.m_owner);
            m_ele.ElementBaseCopy(ebx);
            ReplaceElementWith(ebx);
        }

        void ReplaceElementWith(ElementBase e)
        {
            //根据类型设置不同的元素名
            ElementCreate.MkElementNewName(e);
            // Naming runs first, so whatever handles ReplaceElement receives the element with its
            // final name; this panel does not swap anything itself.
            AttrToView("ReplaceElement", e);
        }
    }
}
