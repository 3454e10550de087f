/*
 * Code-behind for a WPF dialog that shows a bitmap in a WinForms control and lets the user mark a
 * rectangle on it. On load it configures the shared ResizerHelper with the control's size and a
 * pen width of 3. While the clip tool (MCurTool 1) is active, it forwards the control's mouse
 * events to the helper and writes the coordinates and size into text fields after each move. A
 * context-menu entry resets the selection, and confirming copies the original image into
 * ResultImage and closes with a true result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Forms;

namespace WelviVia.dialog.ImageEdit
{
    public partial class WpfDlgImageEdit : INotifyPropertyChanged
    {
        /// <summary>
        /// 原始图片
        /// </summary>
        public Bitmap OriginImage
        {
            get => _originImage;
            set
            {
                // Bitmap does not override Equals, so this compares references: assigning the same
                // object again raises no notification.
                if (Equals(_originImage, value)) { return; }
                _originImage = value;
                OnPropertyChanged();
            }
        }
        private System.Drawing.Bitmap _originImage;
        
        /// <summary>
        /// 处理结束后的图片
        /// </summary>
        public Bitmap ResultImage
        {
            get => _resultImage;
            set
            {
                if (Equals(_resultImage, value)) { return; }
                _resultImage = value;
                OnPropertyChanged();
            }
        }
        private System.Drawing.Bitmap _resultImage;
        
        /// <summary>
        /// 当前状态下的工具（截图/重置等）枚举
        /// </summary>
        private int MCurTool
        {
            // 1 means the clip tool is active and 0 means no tool; the mouse handlers act only on
            // 1.
            get => _curTool;
            set
            {
                if (_curTool == value) { return; }
                _curTool = value;
                OnPropertyChanged();
            }
        }
        private int _curTool;
        
        /// <summary>
        /// 鼠标当前位置
        /// </summary>
        public string MMousePos {
            get => _mousePos;
            set
            {
                if (string.Equals(_mousePos, value, StringComparison.Ordinal)) { return; }
                _mousePos = value;
                OnPropertyChanged();
            }
        }
        private string _mousePos;
        
        /// <summary>
        /// 截图type
        /// </summary>
        private ResizerHelper Mhelpers;

        public event PropertyChangedEventHandler PropertyChanged;

        public WpfDlgImageEdit()
        {
            InitializeComponent();
            // The clip tool starts active, so marking works without pressing the toolbar button
            // first.
            MCurTool = 1;
            this.DataContext = this;
        }
        
        /// <summary>
        /// dialog的Loaded事件
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _photo.BackgroundImage = OriginImage;
            _photo.BackgroundImageLayout = ImageLayout.Center;
            // The helper's range is the control's size at load time. It has to exist before mouse
            // events arrive, because every ResizerHelper entry point returns early without a
            // control.
            Mhelpers = new ResizerHelper(_photo.Width, _photo.Height, 3, _photo);
            CreateContextMenu(_photo);
        }

        private void Vphoto_MouseDown(object sender, MouseEventArgs e)
        {
            // The position text is updated for every button, before the left-button filter.
            MMousePos = e.Location.ToString();
            if (e.Button != MouseButtons.Left)
            {
                return;
            }

            switch (MCurTool)
            {
                case 1:
                    ResizerHelper.MouseDown(e.Location);
                    break;
            }
        }

        private void Vphoto_MouseMove(object sender, MouseEventArgs e)
        {
            MMousePos = e.Location.ToString();
            // Moves are forwarded whatever the button state, so hovering can still update the
            // helper's cursor zone; Print then shows the current points and size.
            switch (MCurTool)
            {
                case 1:
                    ResizerHelper.MouseMove(e.Location);
                    Print();
                    break;
            }
        }

        private void Vphoto_MouseUp(object sender, MouseEventArgs e)
        {
            MMousePos = e.Location.ToString();
            if (e.Button != MouseButtons.Left)
            {
                return;
            }

            switch (MCurTool)
            {
                case 1:
                    ResizerHelper.MouseUp(e.Location);
                    break;
            }
        }
        
        private void Print()
        {
            // Width and height come from ResizerHelper, which reports the press-time size during a
            // whole-box move.
            _startX.Text = ResizerHelper.StartPoint.X.ToString();
            _startY.Text = ResizerHelper.StartPoint.Y.ToString();
            _endX.Text = ResizerHelper.EndPoint.X.ToString();
            _endY.Text = ResizerHelper.EndPoint.Y.ToString();
            _sizeW.Text = ResizerHelper.GetRectangleWidth().ToString();
            _sizeH.Text = ResizerHelper.GetRectangleHeight().ToString();
        }
        
        // 创建右击菜单 - 重置
        private void CreateContextMenu(Control control)
        {
            // Attaches a one-item WinForms context menu whose click calls ResizerHelper.Reset.
            var menus = new List<MenuItem>();
            var resetMenu = new MenuItem();
            resetMenu.Text = @"重置";
            resetMenu.Click += Menu_Click;
            menus.Add(resetMenu);
            var contextMenu = new ContextMenu(menus.ToArray());
            control.ContextMenu = contextMenu;
        }

        private void Menu_Click(object sender, EventArgs e)
        {
            ResizerHelper.Reset();
        }

        /// <summary>
        /// 底部工具栏按钮，截图事件
        /// </summary>
        private void OnStartClip(object sender, RoutedEventArgs e)
        {
            // Toggles between the clip tool (1) and no tool (0).
            if (MCurTool != 1)
            {
                MCurTool = 1;
            }else{
                MCurTool = 0;
            }
        }

        /// <summary>
        /// 底部工具栏按钮，放大事件
        /// </summary>
        private void OnZoomIn(object sender, RoutedEventArgs e)
        {
            
        }
        
        /// <summary>
        /// 底部工具栏按钮，缩小事件
        /// </summary>
        private void OnZoomOut(object sender, RoutedEventArgs e)
        {
            
        }
        
        /// <summary>
        /// 底部工具栏按钮，增亮事件
        /// </summary>
        private void OnEnLight(object sender, RoutedEventArgs e)
        {
            
        }
        
        /// <summary>
        /// 底部工具栏按钮，完成事件
        /// </summary>
        private void OnConfirm(object sender, RoutedEventArgs e)
        {
            // Clone gives ResultImage its own Bitmap object. Setting DialogResult closes a window
            // shown with ShowDialog and makes that call return true.
            ResultImage = (Bitmap)OriginImage.Clone();
            this.DialogResult = true;
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters call this without
        /// arguments.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
