/*
 * Base control for one editable field in the input dialog, pairing a display name FldKey and a
 * value FldValue with the ElementBase it edits. Derived editors override LoadValue and SaveValue
 * to move data between their controls and the element. They report edits, focus loss and attribute
 * changes through events. IsNotify gates the attribute events, and a derived editor can clear it
 * while filling its own controls. Property change notification lets XAML bindings on FldKey and
 * FldValue refresh.
 */
using GongSolutions.Wpf.DragDrop;
using GongSolutions.Wpf.DragDrop.Utilities;
using NPOI.SS.Formula.Functions;
using Stylet;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using PelriRio;
using PelriRio.core;

namespace WelviVia.dialog.InputValue
{
    public class InputBase : UserControl,System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Defaults to false, so AttrToView and AttrToAttr stay silent until something sets it
        /// true; OnValueChanged and LeaveEvent are not gated by it in this class.
        /// </summary>
        public bool IsNotify { get; set; }
        /// <summary>
        /// The element whose data this editor loads and saves; it is supplied once through the
        /// constructor.
        /// </summary>
        protected ElementBase m_ele;
        private string fldKey;
        private string fldValue;
        public InputBase(ElementBase ele)
        {
            m_ele = ele;
        }
        public delegate void LeaveEventHandler();
        public event LeaveEventHandler LeaveEvent;

        public delegate void ValueChangeEventHandler(string newvalue);
        /// <summary>
        /// 输入框的值发生变化时通过这个事件传递给前端
        /// </summary>
        public event ValueChangeEventHandler OnValueChanged;

        public delegate void AttrEventHandler(string attrName,object attrValue);
        /// <summary>
        /// 属性需要传递到前端
        /// </summary>
        public event AttrEventHandler AttrToViewEvent;
        /// <summary>
        /// 属性需要传递到后端
        /// </summary>
        public event AttrEventHandler AttrToAttrEvent;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// 将属性传递到前端
        /// </summary>
        /// <param name="attrName">属性名称</param>
        /// <param name="attrValue">属性值</param>
        protected void AttrToView(string attrName, object attrValue)
        {
            if (IsNotify)
            {
                AttrToViewEvent?.Invoke( attrName,  attrValue);
            }
        }
        /// <summary>
        /// 将属性传递到属性编辑界面
        /// </summary>
        /// <param name="attrName">属性名称</param>
        /// <param name="attrValue">属性值</param>
        public void AttrToAttr(string attrName, object attrValue)
        {
            if (IsNotify)
            {
                AttrToAttrEvent?.Invoke(attrName, attrValue);
            }
        }
        /// <summary>
        /// 刷新显示
        /// </summary>
        public virtual void Refresh()
        {

        }
        

        /// <summary>
        /// 输入框显示的名称
        /// </summary>
        public string FldKey
        {
            get { return fldKey; }
            set
            {
                // Ordinal comparison skips the event when the text is unchanged, including null to
                // null, so bindings are not told of sets that change nothing.
                if (string.Equals(fldKey, value, StringComparison.Ordinal))
                {
                    return;
                }
                fldKey = value;
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(FldKey)));
            }
        }
        /// <summary>
        /// 输入框的值
        /// </summary>
        public string FldValue
        {
            get { return fldValue; }
            set
            {
                if (string.Equals(fldValue, value, StringComparison.Ordinal))
                {
                    return;
                }
                fldValue = value;
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(FldValue)));
            }
        }
        /// <summary>
        /// For key Width and value 10 this returns Width=10; a null part becomes empty text, so a
        /// missing value gives Width=.
        /// </summary>
        public string GetKeyValue()
        {
            return FldKey + "=" + FldValue;
        }
        /// <summary>
        /// 触发失去焦点事件
        /// </summary>
        public void LeaveInput()
        {
            LeaveEvent?.Invoke();
        }
        /// <summary>
        /// 保存数据到PelriRio中的Element元素，方便传递到外部使用
        /// </summary>
        public virtual void SaveValue()
        {
            // Derived editors override this to take the value from their own controls rather than
            // from FldValue.
            m_ele.Content = FldValue;
        }
        /// <summary>
        /// 加载并显示数据在界面中。时机在为输入框设定了数据之后。
        /// </summary>
        public virtual void LoadValue()
        {
            // Setting FldValue through its property raises PropertyChanged only when the value
            // actually differs.
            FldValue = m_ele.data;
        }

        /// <summary>
        /// 触发值改变事件
        /// </summary>
        /// <param name="newvalue"></param>
        protected void ChangeValue(string newvalue)
        {
            // Raised by derived editors on each edit, carrying the new text to subscribers.
            OnValueChanged?.Invoke(newvalue);
        }

        protected void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }

    /// <summary>
    /// 元素的输入方式(ElementBase.InputMethod), 顺序同 EB_InputMethod
    /// </summary>
    public enum InputMethod
    {
        /// <summary>
        /// keyboard is value 0 as the first member, and WpfDialogInputData compares it with
        /// ElementBase.InputMethod as an int, so reordering would change which elements get an
        /// editor.
        /// </summary>
        keyboard,
    }
}
