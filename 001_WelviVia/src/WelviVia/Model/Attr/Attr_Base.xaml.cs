/*
 * Base class for the collapsible attribute panels. It raises property-change notifications for
 * their bindings. It also holds IsNotify, which derived panels check before writing edits to the
 * model, and IsExpand, whose changes swap the header's GeometryData between two configured shapes.
 * Clicking the header toggles IsExpand and then calls the AfterExpandChanged hook; Refresh,
 * SetAttrs and SetLabelAttrs are empty hooks for derived panels.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using PelriRio.core;

namespace WelviVia.Model.Attr
{



    public class Attr_Base : UserControl, INotifyPropertyChanged
    {
        #region 属性

        /// <summary>
        /// This defaults to false. Derived panels turn it off while loading values, so their
        /// setters don't write back, and turn it on again afterward.
        /// </summary>
        public bool IsNotify { get; set; }//是否触发属性更改事件

        public bool IsExpand { get => _isExpand; set { if (_isExpand == value) return; _isExpand = value; OnIsExpandChanged(); OnPropertyChanged(nameof(IsExpand)); } }//是否展开属性控件
        public Geometry GeometryData { get => _geometryData; set { if (Equals(_geometryData, value)) return; _geometryData = value; OnPropertyChanged(nameof(GeometryData)); } }//折叠属性控件的路径



        #endregion

        #region 变量
        private bool _isExpand;
        /// <summary>
        /// Starts with the shapeOpen path, which matches IsExpand's default of false. Each change
        /// to IsExpand parses the matching shape from BRAVATIXConfig again.
        /// </summary>
        private Geometry _geometryData = Geometry.Parse(WelviVia.gl.BRAVATIXConfig.shapeOpen);


        #endregion

        #region 属性改变后要执行的代码

        /*
         * 当数据改变后会自动回调以下函数
         */

        private void OnIsExpandChanged()
        {
            GeometryData = Geometry.Parse(IsExpand ? WelviVia.gl.BRAVATIXConfig.shapeClose : WelviVia.gl.BRAVATIXConfig.shapeOpen);
        }




        #endregion




        #region //属性回调

        //*回调方法
        public event AttrEventHandler AttrToViewEvent;
        public event AttrEventHandler AttrToAttrEvent;
        public event AttrEventHandler ViewToAttrEvent;

        public void AttrToView(string attrName, Object attrValue)//当前属性修改后修改视图
        {
            // AttrToView and AttrToAttr raise their events only while IsNotify is true.
            if (IsNotify)
            {
                AttrToViewEvent?.Invoke(attrName, attrValue);
            }
        }
        public void AttrToAttr(string attrName, Object attrValue)//修改一些关联属性
        {
            if (IsNotify)
            {
                AttrToAttrEvent?.Invoke(attrName, attrValue);
            }
        }
        public void ViewToAttr(string attrName, Object attrValue, bool Notified = false)//视图到属性转换
        {
            // Raises ViewToAttrEvent with IsNotify set to Notified, so by default the
            // handlers' writes don't echo back through the notify-gated paths. Afterward IsNotify
            // is always true, even if it was false before the call.
            this.IsNotify = Notified;
            ViewToAttrEvent?.Invoke(attrName, attrValue);
            this.IsNotify = true;
        }

        //——回调方法 end——


        #endregion


        public void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a header click calls AfterExpandChanged; setting IsExpand from code, as Refresh
            // does, does not.
            IsExpand = !IsExpand;
            this.AfterExpandChanged();
        }

        public virtual void Refresh()
        {

        }

        public virtual void AfterExpandChanged()
        {

        }

        public virtual void SetAttrs(ElementBase e, bool Notified = false)
        {

        }
        public virtual void SetLabelAttrs(LabelModel m)
        {

        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        // The panels raise their notifications under these names too.
        protected void RaisePropertyChanged(string propertyName) => OnPropertyChanged(propertyName);

        protected void EnqueueNotification(string propertyName) => OnPropertyChanged(propertyName);

        protected void AttrChanged(string propertyName) => OnPropertyChanged(propertyName);

        protected void rn(string propertyName) => OnPropertyChanged(propertyName);

        protected void NotifyOfPropertyChange<T>(Expression<Func<T>> property)
        {
            OnPropertyChanged(((MemberExpression)property.Body).Member.Name);
        }

    }
}
