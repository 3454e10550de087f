using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Win32;
using System.Windows.Media;
using System.Windows.Ink;
using Image = System.Windows.Controls.Image;
using WinColor = System.Windows.Media.Color;
using System.Windows.Controls.Primitives;
using PelriRio.animation;
using Stylet;

namespace WelviVia.dialog.ImageEdit
{
    public enum CursorStyleEnum
    {
        /// <summary>
        /// 中间移动光标的标识符
        /// </summary>
        Middle = 1,
        /// <summary>
        /// 左箭头
        /// </summary>
        Left,
        /// <summary>
        /// 上箭头
        /// </summary>
        Up,
        /// <summary>
        /// 右箭头
        /// </summary>
        Right,
        /// <summary>
        /// 下箭头
        /// </summary>
        Down,
        /// <summary>
        /// 东北箭头
        /// </summary>
        NE,
        /// <summary>
        /// 西北箭头
        /// </summary>
        NW,
        /// <summary>
        /// 西南箭头
        /// </summary>
        SW,
        /// <summary>
        /// 东南箭头
        /// </summary>
        SE,
        /// <summary>
        /// 箭头
        /// </summary>
        Arrow
    }
}
