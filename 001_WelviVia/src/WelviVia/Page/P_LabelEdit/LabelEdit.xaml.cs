/*
 * Declares MOUSE_STATUS, five pointer interaction states, and LABELFROM, the sources a label can
 * be loaded from. Both use implicit values counted from zero, so None and LOCAL_FILE are their
 * defaults.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using Stylet;
using MessageBox = System.Windows.MessageBox;
using MenuItem = System.Windows.Controls.MenuItem;
using ContextMenu = System.Windows.Controls.ContextMenu;
using HandyControl.Controls;
using WelviVia.Model.Attr;
using WelviVia.Model.Ctrl;
using PelriRio;
using PelriRio.Primitive;
using PelriRio.Print;
using PelriRio.core;
using System.Windows.Input.StylusPlugIns;
using System.Printing;
using PelriRio.Utils;
using Image = System.Windows.Controls.Image;
using Thumb = System.Windows.Controls.Primitives.Thumb;
using System.Windows.Ink;
using Brushes = System.Windows.Media.Brushes;
using Point = System.Windows.Point;
using Color = System.Drawing.Color;
using Rectangle = System.Windows.Shapes.Rectangle;
using WelviVia.cloud;
using System.Xml;
using Formatting = Newtonsoft.Json.Formatting;
using HttpClient = System.Net.Http.HttpClient;
using System.Security.Cryptography;
using WelviVia.dialog.ImageEdit;
using System.Windows.Forms;
using static NPOI.HSSF.Util.HSSFColor;
using Control = System.Windows.Controls.Control;
using RichTextBox = System.Windows.Controls.RichTextBox;
using PelriRio.animation;

namespace WelviVia.Page.P_LabelEdit
{
    /// <summary>
    /// The five states, None through Rotate, are numbered 0 to 4 in declaration order.
    /// </summary>
    public enum MOUSE_STATUS
    {
        /// <summary>
        /// None is zero, so a field of this type holds None until it is set.
        /// </summary>
        None,
        Select,
        Move,
        Size,
        Rotate
    }
    /// <summary>
    /// 初始化页面的标签数据来源类型
    /// </summary>
    public enum LABELFROM   
    {
        /// <summary>
        /// LOCAL_FILE is zero and is the default. Adding a source anywhere but the end renumbers
        /// the sources after it.
        /// </summary>
        LOCAL_FILE,//从本地XML文件加载
        LOCAL_DB,//从本地SQLite加载
        REMOTE_FILE,//从网络加载远程文件地址：实现被分享打开，或者类似。
        REMOTE_STRING,//从网络加载远程字符串内容：实现被分享打开，或者类似。
        MEMORY,//从输入标签字符串内容：实现从API调用的场合。
    }
}
