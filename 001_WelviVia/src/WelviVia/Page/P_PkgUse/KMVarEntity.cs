/*
 * Holds one bindable variable entry for WPF data binding. Each property setter compares the new
 * value with its backing field and, only when the two differ, stores the value and raises
 * PropertyChanged so bound views refresh. The first group of properties, BindVarName through Id,
 * notifies through OnPropertyChanged, which gets its name from CallerMemberName. The second group,
 * UIType through MaxValue, also calls OnChangeMyProperty with the property name spelled out.
 * UIType is the value MyTemplateSelector reads to pick an editor template.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace WelviVia.Page.P_PkgUse
{
    // 数据绑定实体类
    public class KMVarEntity : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        #region 原始数据绑定
        /// <summary>
        /// 数据绑定变量名
        /// </summary>
        public string BindVarName { get { return MBindVarName; } set { if (!string.Equals(MBindVarName, value)) { MBindVarName = value; OnPropertyChanged(); } } }
        public string BindType { get { return MBindType; } set { if (!string.Equals(MBindType, value)) { MBindType = value; OnPropertyChanged(); } } }

        public string BindMethod { get { return MBindMethod; } set { if (!string.Equals(MBindMethod, value)) { MBindMethod = value; OnPropertyChanged(); } } }

        public string BindParam { get { return MBindParam; } set { if (!string.Equals(MBindParam, value)) { MBindParam = value; OnPropertyChanged(); } } }
        public bool IsGray { get { return MIsGray; } set { if (MIsGray != value) { MIsGray = value; OnPropertyChanged(); } } }
        public int Id { get { return MId; } set { if (MId != value) { MId = value; OnPropertyChanged(); } } }
        private string MBindVarName;
        private string MBindType;
        private string MBindMethod;
        private string MBindParam;
        /// <summary>
        /// Starts false, the same as the default for bool, so IsGray first notifies when it is set
        /// to true.
        /// </summary>
        private bool MIsGray = false;
        private int MId;
        #endregion

        private string _fldname;
        private string _Value;
        private bool _required;
        private UIElementType _uiType;
        private string _listItems;
        private int _minvalue;
        private int _maxvalue;
        public UIElementType UIType { get { return _uiType; } set { if (_uiType != value) { _uiType = value; OnPropertyChanged(); OnChangeMyProperty("UIType"); } } }
        public string BindFldName { get { return _fldname; } set { if (!string.Equals(_fldname, value)) { _fldname = value; OnPropertyChanged(); OnChangeMyProperty("BindFldName"); } } }
        public string BindValue { get { return _Value; } set { if (!string.Equals(_Value, value)) { _Value = value; OnPropertyChanged(); OnChangeMyProperty("BindValue"); } } }
        public bool Required { get { return _required; } set { if (_required != value) { _required = value; OnPropertyChanged(); OnChangeMyProperty("Required"); } } }
        public string ListStr { get { return _listItems; } set { if (!string.Equals(_listItems, value)) { _listItems = value; OnPropertyChanged(); OnChangeMyProperty("ListStr"); } } }
        public int MinValue { get { return _minvalue; } set { if (_minvalue != value) { _minvalue = value; OnPropertyChanged(); OnChangeMyProperty("MinValue"); } } }
        public int MaxValue { get { return _maxvalue; } set { if (_maxvalue != value) { _maxvalue = value; OnPropertyChanged(); OnChangeMyProperty("MaxValue"); } } }
        /// <summary>
        /// Raises PropertyChanged with an explicit name, and drops a null or empty name instead of
        /// sending it. OnPropertyChanged passes on whatever name it gets, and in WPF an empty name
        /// means that all properties changed.
        /// </summary>
        private void OnChangeMyProperty([CallerMemberName] string propertyName = null)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                return;
            }
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));

        }

        /// <summary>
        /// With no argument, CallerMemberName supplies the calling property's name, for example
        /// BindType when it is called from that setter.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
