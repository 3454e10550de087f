/*
 * Edits an RFID element's type and password through two bound properties. Each setter ignores an
 * equal value, then writes both values into the element given to the constructor, but only while
 * IsNotify is true. SetRfidAttrs loads an element's values with IsNotify off, so loading never
 * writes back, and then turns it on. IsNotify starts false, so edits made before SetRfidAttrs or
 * SetAttrs has run are not written. The panel's expanded state is kept in a global flag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using WelviVia.Page.P_LabelEdit;
using PelriRio.core;

namespace WelviVia.Model.Attr
{
    /// <summary>
    /// AttrRfidFormat.xaml 的交互逻辑
    /// </summary>
    public partial class AttrRfidFormat : Attr_Base
    {
        /*
         * 文本中的变量与属性一一对应,当变量被改变时,属性也会随之改变
         */

        #region 属性

        private LabelEditViewModel m_view;
        private ElementRfid m_er;
        private LabelModel m_label;

        public int MRfidType { get => _rfidType; set { if (_rfidType == value) return; _rfidType = value; OnMRfidTypeChanged(); OnPropertyChanged(nameof(MRfidType)); } }
        public string MRfidPswd { get => _rfidPswd; set { if (string.Equals(_rfidPswd, value)) return; _rfidPswd = value; OnMRfidPswdChanged(); OnPropertyChanged(nameof(MRfidPswd)); } }
        #endregion

        #region 变量
        private int _rfidType;
        private string _rfidPswd;
        #endregion



        #region 属性改变后要执行的代码

        /*
         * 当数据改变后会自动回调以下函数
         */
        public void OnMRfidTypeChanged()
        {
            ChangeRfidAttr();
        }
        public void OnMRfidPswdChanged()
        {
            ChangeRfidAttr();
        }

        #endregion

        /// <summary>
        /// Both values are written together, so a change to either one also writes the other from
        /// the panel.
        /// </summary>
        private void ChangeRfidAttr()
        {
            if (IsNotify)
            {
                m_er.RfidPswd = MRfidPswd;
                m_er.RfidType = MRfidType;
            }
        }
        public AttrRfidFormat(ElementRfid er, LabelModel label, LabelEditViewModel editor)
        {
            InitializeComponent();
            DataContext = this;


            // Changing IsExpand makes Attr_Base swap GeometryData to the shapeClose path that the
            // header binds to.
            IsExpand = true;

            m_label = label;
            m_view = editor;
            m_er = er;
        }

        /// <summary>
        /// 通过メタデータ设置属性
        /// </summary>
        /// <param name="er"></param>
        public void SetRfidAttrs(ElementRfid er)
        {
            IsNotify = false;
            if (er != null)
            {
                base.SetAttrs(er);
                MRfidType = er.RfidType;
                MRfidPswd = er.RfidPswd;
            }
            IsNotify = true;
        }

        public override void Refresh()
        {
            // Reads the flag that AfterExpandChanged stores when the header is clicked; the serial
            // panel reads and stores the same flag, so collapsing either panel affects both on
            // their next Refresh.
            IsExpand = WelviVia.gl.Global.g_AttrFormat_Expand;
        }

        public override void AfterExpandChanged()
        {
            WelviVia.gl.Global.g_AttrFormat_Expand = IsExpand;
        }

        public override void SetAttrs(ElementBase e, bool Notified = false)
        {
            IsNotify = false;

            m_label = e.m_owner;

            IsNotify = true;
        }
        private void ChangeAtrrView()
        {
        }
    }
}
