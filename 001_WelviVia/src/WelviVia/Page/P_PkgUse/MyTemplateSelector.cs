/*
 * Chooses the editor DataTemplate for each KMVarEntity shown in an items control, based on the
 * entity's UIType. The seven templates are plain settable properties, filled in by whoever
 * declares the selector, usually in XAML resources. Each UIType case maps to one template.
 */
using System.Windows;
using System.Windows.Controls;

namespace WelviVia.Page.P_PkgUse
{
    // 界面模板选择器
    public class MyTemplateSelector : DataTemplateSelector
    {
        public DataTemplate TextTemplate { get; set; }
        public DataTemplate IntNumTemplate { get; set; }
        public DataTemplate FloatNumTemplate { get; set; }
        public DataTemplate CheckBoxTemplate { get; set; }
        public DataTemplate DropListTemplate { get; set; }
        public DataTemplate DatePickerTemplate { get; set; }
        public DataTemplate SlideTemplate { get; set; }
        /// <summary>
        /// WPF calls this once per item. The item is cast straight to KMVarEntity, so any other
        /// item type throws InvalidCastException.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            DataTemplate template;
            var view = (KMVarEntity)item;
            switch (view.UIType)
            {
                case UIElementType.TextBox:
                    template = TextTemplate;    // 通用UI变量转换成字符串模式
                    break;
                case UIElementType.NumberBoxInt:
                    template = IntNumTemplate;
                    break;
                case UIElementType.NumberBoxFloat:
                    template = FloatNumTemplate;
                    break;
                case UIElementType.DropdownList:
                    template = DropListTemplate;
                    break;
                case UIElementType.SlideBar:
                    template = SlideTemplate;
                    break;
                case UIElementType.CheckBox:
                    template = CheckBoxTemplate;
                    break;
                case UIElementType.DatePicker:
                    template = DatePickerTemplate;
                    break;
                // Any UIType value without its own case falls back to the text template, the same
                // result as TextBox.
                default:
                    template = TextTemplate;
                    break;
            }
            return template;
        }
    }
}
