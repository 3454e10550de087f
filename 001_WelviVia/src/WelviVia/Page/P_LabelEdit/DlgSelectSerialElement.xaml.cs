/*
 * A small popup asks which element type a serial number should be placed in: text, 1D barcode or
 * 2D barcode. Each entry shows a localized name and an icon. The window opens at the mouse cursor
 * and closes with the chosen type in SelectIDX when an entry is clicked.
 */
using Stylet;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WelviVia.dialog;
using WelviVia.gl;
using PelriRio.core;
using PelriRio.Utils;

namespace WelviVia.Page.P_LabelEdit
{
    /// <summary>
    /// Name is looked up through LangUse from the type's GetDescription text. Pic and BakPic are
    /// the normal and white icon paths, and both stay null for types the switch does not list.
    /// </summary>
    public class SelItem
    {
        public ELEMENTTYPE Type
        {
            get; set;
        }
        public string Name
        {
            get; set;
        }
        public string Pic
        {
            get; set;
        }
        public string BakPic
        {
            get; set;
        }
        public SelItem(ELEMENTTYPE etype) {
            Type = etype;
            Name = LangUse.Get(etype.GetDescription());
            switch (etype) {
                case ELEMENTTYPE.BARCODE1D: Pic = "../../Asset/Img/Button/条形码@3x.png"; BakPic = "../../Asset/Img/Button/白色/条形码@3x.png"; break;
                case ELEMENTTYPE.BARCODE2D: Pic = "../../Asset/Img/Button/二维码@3x.png"; BakPic = "../../Asset/Img/Button/白色/二维码@3x.png"; break;
                case ELEMENTTYPE.TEXT: Pic = "../../Asset/Img/Button/文本@3x.png"; BakPic = "../../Asset/Img/Button/白色/文本@3x.png"; break;
                case ELEMENTTYPE.LINE: Pic = "../../Asset/Img/Button/线条@3x.png"; BakPic = "../../Asset/Img/Button/白色/线条@3x.png"; break;
                case ELEMENTTYPE.SHAPE: Pic = "../../Asset/Img/Button/形状@3x.png"; BakPic = "../../Asset/Img/Button/白色/形状@3x.png"; break;
                case ELEMENTTYPE.IMAGE: Pic = "../../Asset/Img/Button/图片@3x.png"; BakPic = "../../Asset/Img/Button/白色/图片@3x.png"; break;
                case ELEMENTTYPE.TABLE: Pic = "../../Asset/Img/Button/表格@3x.png"; BakPic = "../../Asset/Img/Button/白色/表格@3x.png"; break;
                case ELEMENTTYPE.MODEL: Pic = "../../Asset/Img/Button/标签属性@2x.png"; BakPic = "../../Asset/Img/Button/白色/标签属性@2x.png"; break;
            }
        }
    }

    /// <summary>
    /// DlgSelectSerialElement.xaml 的交互逻辑
    /// </summary>
    public partial class DlgSelectSerialElement:Window
    {
        public ELEMENTTYPE SelectIDX
        {
            get; internal set;
        }
        public BindableCollection<SelItem> LayerItems { get; set; } = new BindableCollection<SelItem>();
        public DlgSelectSerialElement() {
            InitializeComponent();
            LayerItems.Add(new SelItem(ELEMENTTYPE.TEXT));
            LayerItems.Add(new SelItem(ELEMENTTYPE.BARCODE1D));
            LayerItems.Add(new SelItem(ELEMENTTYPE.BARCODE2D));
            // Binding the window to itself lets the XAML list bind to LayerItems directly.
            this.DataContext = this;
            Owner = Application.Current.MainWindow;
        }
        /// <summary>
        /// The cursor position arrives in screen pixels and is converted with
        /// UnitConvert.PxToWpfDpi before it is used as Left and Top. Manual startup location makes
        /// WPF keep these coordinates.
        /// </summary>
        private void OnWindowLoaded(object sender, System.EventArgs e) {
            System.Drawing.Point p = System.Windows.Forms.Control.MousePosition;
            System.Console.WriteLine(p.X.ToString() + "," + p.Y.ToString());
            double x = UnitConvert.PxToWpfDpi(p.X);
            double y = UnitConvert.PxToWpfDpi(p.Y);
            this.WindowStartupLocation = WindowStartupLocation.Manual;
            this.Left = x;
            this.Top = y;
        }

        private void OnSelectLayer(object sender, MouseButtonEventArgs e) {
            SelItem chooseItem = (sender as FrameworkElement).DataContext as SelItem;
            this.SelectIDX = chooseItem.Type;
            // Setting DialogResult on a window shown with ShowDialog closes it and makes
            // ShowDialog return true, which ElementCreate checks.
            this.DialogResult = true;
        }
    }
}
