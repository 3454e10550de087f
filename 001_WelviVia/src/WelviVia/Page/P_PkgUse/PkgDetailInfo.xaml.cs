/*
 * Shows a print project's details in a dialog. The constructor stores the folder and project,
 * turns the project image into a BitmapImage when one exists, and reads the current user info, all
 * before DataContext is set so the first binding sees them.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Media.Imaging;
using PelriRio.Utils;

namespace WelviVia.Page.P_PkgUse
{
    /// <summary>
    /// PkgDetailInfo.xaml 的交互逻辑
    /// </summary>
    public partial class PkgDetailInfo : Window
    {
        public string PkgDir { get; set; }
        public pkg.bean.BeanPkgProjectUse PkgInfo { get; set; }
        public BitmapImage MPkgImage { get; set; }
        public string CurUserInfo { get; set; }
        public PkgDetailInfo(string pkgDir, pkg.bean.BeanPkgProjectUse pkgInfo)
        {
            this.PkgDir = pkgDir;
            this.PkgInfo = pkgInfo;

            if (PkgInfo != null && PkgInfo.PkgImage != null)
            {
                using (Bitmap bitmap = new Bitmap(PkgInfo.PkgImage))
                {
                    this.MPkgImage = BRAVATIXBitmapImage.BitmapToBitmapImage(bitmap);
                }
            }
            this.CurUserInfo = BRAVATIXApplication.GetInstance().GetUserInfo().ToString();

            InitializeComponent();

            DataContext = this;
            // Combined with CenterOwner in the markup, this centers the dialog over the main
            // window.
            Owner = Application.Current.MainWindow;
        }
    }
}
