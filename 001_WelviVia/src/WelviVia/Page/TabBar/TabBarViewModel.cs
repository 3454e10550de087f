/*
 * Builds the first tabs and handles clicks on the tab bar. Load must run after
 * MainViewModel.OnActionLoad has set Global.G_mainView. It adds the home tab, opens a startup file
 * if one was named, then reopens cached edits. Click handlers activate, close or add tabs through
 * the main view model and mark the mouse event handled.
 */
using WelviVia.Model;
using WelviVia.Page.P_HomeView;
using WelviVia.Page.Main;
using Stylet;
using System.Windows.Controls;
using System.Windows.Input;
using WelviVia.gl;
using WelviVia.Page.P_LabelEdit;
using PelriRio.Utils;
namespace WelviVia.Page.TabBar
{
    public class TabBarViewModel : Screen
    {

        /// <summary>
        /// 添加属性
        /// </summary>
        private MainViewModel _mainView;

        public MainViewModel G_mainView
        {
            get => _mainView;
            set
            {
                if (Equals(_mainView, value))
                {
                    return;
                }

                _mainView = value;
                NotifyOfPropertyChange(() => G_mainView);
            }
        }


        public void Load()
        {
            G_mainView = Global.G_mainView;
            //插入主菜单窗体
            HomeViewModel view = new HomeViewModel();
            view.TabItemModel = new TabItemModel();
            view.TabItemModel.Text = "首页";
            view.TabItemModel.IsMainLabel = true;

            Global.G_mainView.ActivateItem(view);

            if (!BRAVATIXString.IsNullOrEmpty(Global.g_initOpenFileName))
            {
                Clog.V("加载初始模板");
                Global.G_mainView.DoOpenLocalModelWithPath(Global.g_initOpenFileName);
            }

            // Cached edits are restored after the startup file, so recovered tabs are added after
            // it.
            Global.G_mainView.OpenCachedLabelFile();
        }

        public void BarActiveItem(object sender, MouseButtonEventArgs e)
        {
            if (sender is Grid)
            {
                Grid item = (Grid)sender;
                var dc = item.DataContext;
                if (dc is Screen)
                {
                    Global.G_mainView.ActivateItem(dc as Screen);
                }
            }
            // Marking the event handled stops it from routing on to parent elements.
            e.Handled = true;
        }

        public void BarCloseItem(object sender, MouseButtonEventArgs e)
        {
            if (sender is TextBlock)
            {
                TextBlock item = (TextBlock)sender;
                var dc = item.DataContext;
                var v1 = dc as LabelEditViewModel;
                if (v1 != null)
                {
                    // A label tab closes only if CanBeClose agrees. Its cache file is then
                    // deleted, so a closed label is not recovered on the next start.
                    if (!v1.CanBeClose())
                    {
                        e.Handled = true;
                        return;
                    }

                    Global.G_mainView.CloseItem(v1);
                    Global.G_mainView.ClearEditCache(v1.m_path);

                }
                else
                {
                    //homeview直接关掉就终结了吧
                    if (!(dc is HomeViewModel))
                    {
                        Global.G_mainView.CloseItem(dc as Screen);
                    }

                }
                Global.GFreeMemory();
            }
            e.Handled = true;

        }

        public void BarAddItem(object sender, MouseButtonEventArgs e)
        {
            Global.G_mainView.DoNewLabelModel();
            e.Handled = true;
        }
    }
}
