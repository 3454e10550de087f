using HandyControl.Controls;
using Stylet;
using System.Windows;
using System.Windows.Controls;
using WelviVia.cloud;
using WelviVia.Page.P_LabelEdit;
using System.Web;
using System.Printing;
using PelriRio;
using System.Management;
using MessageBox = System.Windows.MessageBox;
using FlowDirection = System.Windows.FlowDirection;
using TextBox = System.Windows.Controls.TextBox;
using UserControl = System.Windows.Controls.UserControl;
using Button = System.Windows.Controls.Button;
using System.Security.Cryptography;
using System.Drawing;
using PelriRio.Print;
using Image = System.Windows.Controls.Image;
using System.Windows.Media.Media3D;
using NPOI.Util;

namespace WelviVia.Page.P_HomeView
{
    /// <summary>
    /// 主页菜单类目类型
    /// </summary>
    public enum ModelCategoryType
    {
        /// <summary>
        /// 历史
        /// </summary>
        T_HISTORY,

        /// <summary>
        /// 个人
        /// </summary>
        T_PRIVATE,

        /// <summary>
        /// 本地目录
        /// </summary>
        T_LOCALPATH,

        /// <summary>
        /// 本地模板
        /// </summary>
        T_LOCALMODEL,

        /// <summary>
        /// 种云模板
        /// </summary>
        T_CLOUDMODEL,

        /// <summary>
        /// 共享
        /// </summary>
        T_SHARE,

        /// <summary>
        /// 线上项目
        /// </summary>
        T_CLOUDPROJECT,

        /// <summary>
        /// 列举子项目
        /// </summary>
        T_SUBTREE,
    }
}
