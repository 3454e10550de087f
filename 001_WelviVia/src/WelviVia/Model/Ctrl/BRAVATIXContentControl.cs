/*
 * Base for controls whose element carries editable content. It adds a content-value panel at
 * construction, and a double-click opens a small keyboard input box below the control on the
 * editor's edit canvas. Typed text returns through the panel as ElementContent and reaches
 * AttrToViewChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WelviVia.Model.Attr;
using PelriRio.core;
using WelviVia.dialog.InputValue;
using WelviVia.Page.P_LabelEdit;
using PelriRio;

namespace WelviVia.Model.Ctrl
{
    public class BRAVATIXContentControl : BRAVATIXBaseControl
    {
        public BRAVATIXContentControl(ElementBase e, Page.P_LabelEdit.LabelEditViewModel owner, BRAVATIXBaseControl parent) : base(e, owner, parent)
        {
            ShowAttrs(e);

            Double_Click += KMTextBoxControl_Double_Click;
        }

        public override void ReshowAttr()
        {
            base.ReshowAttr();
            ContentValueAttr?.SetAttrs(m_ele, true);
        }

        public Attr.AttrContentValue ContentValueAttr
        {
            get;
            set;
        } = new AttrContentValue();

        /// <summary>
        /// Images, and content-bearing elements whose data type is not constant, are not edited
        /// here. The input box is created once and reused, and it is added to the edit canvas again
        /// whenever the canvas has been cleared.
        /// </summary>
        private void KMTextBoxControl_Double_Click(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            if (m_ele is ElementImage) { return; }
            if (m_ele.NeedContent() && m_ele.DataType != DATATYPE.CONSTANT) { return; }
            m_editor.SView.VCanvasEdit.Visibility = Visibility.Visible;
            if (UInput == null)
            {
                UInput = new WpfInputByKeyboardSimple(m_ele);
                UInput.LeaveEvent += OnLeaveInput;
                UInput.OnValueChanged += OnValueChanged;
            }
            if (m_editor.SView.VCanvasEdit.Children.IndexOf(UInput) < 0)
            {
                m_editor.SView.VCanvasEdit.Children.Add(UInput);
            }
            UInput.LoadValue();
            UInput.SetValue(Canvas.LeftProperty, GetValue(Canvas.LeftProperty));
            // Places the box right under the control; Top 40 with Height 15 gives 55.
            UInput.SetValue(Canvas.TopProperty, (double)GetValue(Canvas.TopProperty) + Height);
            UInput.MText.Focus();
        }

        private WpfInputByKeyboardSimple UInput;

        /// <summary>
        /// Hides the edit canvas and removes all of its children, input box included.
        /// </summary>
        private void OnLeaveInput()
        {
            m_editor.SView.VCanvasEdit.Visibility = Visibility.Collapsed;
            m_editor.SView.VCanvasEdit.Children.Clear();
        }

        /// <summary>
        /// Routes the typed text through the content panel, which raises ElementContent.
        /// </summary>
        private void OnValueChanged(string newValue)
        {
            ContentValueAttr.ViewToAttr("ElementContent", newValue, true);
        }

        private void ShowAttrs(ElementBase e)
        {
            Attrs.Add(ContentValueAttr);
            ContentValueAttr.AttrToViewEvent += AttrToViewChanged;
            ContentValueAttr.SetAttrs(e);
        }
    }
}
