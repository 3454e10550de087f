/*
 * Bindable item for one element: a display name, a normal and a white-variant icon path, and a
 * selection flag, each raising PropertyChanged only when its value actually changes. The
 * constructor picks both icon paths from the element type and stores the control it is given.
 * Element is a plain field that the constructor does not set, so callers assign it.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using PelriRio.core;

namespace WelviVia.Model
{
    public class LayerItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Strings compare ordinally, so a value that differs only in case still counts as a change
        /// and notifies, while assigning null over null is ignored.
        /// </summary>
        public string Name { get { return name; } set { if (String.Equals(name, value, StringComparison.Ordinal)) return; name = value; OnPropertyChanged(); } }
        public string Pic { get { return pic; } set { if (String.Equals(pic, value, StringComparison.Ordinal)) return; pic = value; OnPropertyChanged(); } }
        public string BakPic { get { return bakpic; } set { if (String.Equals(bakpic, value, StringComparison.Ordinal)) return; bakpic = value; OnPropertyChanged(); } }
        public bool IsSelect { get { return isselect; } set { if (isselect == value) return; isselect = value; OnPropertyChanged(); } }

        private string name;
        private string pic;
        private string bakpic;
        private bool isselect;

        public ElementBase Element;
        public Ctrl.BRAVATIXBaseControl refctrl;

        public LayerItem(ELEMENTTYPE etype, Ctrl.BRAVATIXBaseControl refctrl)
        {
            this.refctrl = refctrl;

            // Only the eight listed element types get icons; any other value leaves Pic and BakPic
            // null. Setting them here raises PropertyChanged before any handler can be attached.
            switch (etype)
            {
                case ELEMENTTYPE.BARCODE1D:
                    Pic = "../../Asset/Img/Button/条形码@3x.png";
                    BakPic = "../../Asset/Img/Button/白色/条形码@3x.png";
                    break;
                case ELEMENTTYPE.BARCODE2D:
                    Pic = "../../Asset/Img/Button/二维码@3x.png";
                    BakPic = "../../Asset/Img/Button/白色/二维码@3x.png";
                    break;
                case ELEMENTTYPE.TEXT:
                    Pic = "../../Asset/Img/Button/文本@3x.png";
                    BakPic = "../../Asset/Img/Button/白色/文本@3x.png";
                    break;
                case ELEMENTTYPE.LINE:
                    Pic = "../../Asset/Img/Button/线条@3x.png";
                    BakPic = "../../Asset/Img/Button/白色/线条@3x.png";
                    break;
                case ELEMENTTYPE.SHAPE:
                    Pic = "../../Asset/Img/Button/形状@3x.png";
                    BakPic = "../../Asset/Img/Button/白色/形状@3x.png";
                    break;
                case ELEMENTTYPE.IMAGE:
                    Pic = "../../Asset/Img/Button/图片@3x.png";
                    BakPic = "../../Asset/Img/Button/白色/图片@3x.png";
                    break;
                case ELEMENTTYPE.TABLE:
                    Pic = "../../Asset/Img/Button/表格@3x.png";
                    BakPic = "../../Asset/Img/Button/白色/表格@3x.png";
                    break;
                case ELEMENTTYPE.MODEL:
                    Pic = "../../Asset/Img/Button/标签属性@2x.png";
                    BakPic = "../../Asset/Img/Button/白色/标签属性@2x.png";
                    break;
            }
        }

        /// <summary>
        /// Keeps the event's delegate field out of serialization, so subscribed handlers are not
        /// serialized along with the item.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
