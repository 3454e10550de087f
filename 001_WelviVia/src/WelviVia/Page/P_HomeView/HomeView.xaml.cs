/*
 * Home screen code-behind: choosing a mode picks one Home_Base source, shows its category tree and
 * hands its model list to HomeViewModel.InvokeMainThreadMethod. Selecting a tree category loads
 * that category's models on a worker thread, then hands the list back on the UI thread through the
 * dispatcher. The shared newItems field always holds the collection last taken from a source, and
 * m_curHome holds the source the tree belongs to. The isRunning flag holds back tree selections
 * made while a load is still in progress; the latest one is loaded when that load ends.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows;
using WelviVia.Model;
using PelriRio.Bean;
using PelriRio.Utils;
using Newtonsoft.Json;
using Stylet;
using WelviVia.cloud;

namespace WelviVia.Page.P_HomeView
{
    /// <summary>
    /// HomeView.xaml 的交互逻辑
    /// </summary>
    public partial class HomeView : UserControl
    {

        private bool isRunning = false;

        private Home_Base m_curHome;

        public HomeView()
        {
            InitializeComponent();
            // Lifts ShieldLayer to Z index 9 so it draws above sibling elements with a lower
            // index.
            Panel.SetZIndex(ShieldLayer, 9);
        }

        



    /// <summary>
    /// 用递归方式将树全部展开
    /// </summary>
    /// <param name="treeView"></param>
    public static void ExpandAll(TreeView treeView)
    {
        ExpandInternal(treeView);
    }
    /// <summary>
    /// Only containers that are already realized are expanded; UpdateLayout forces a just-expanded
    /// item to generate its child containers so the recursive call can find them. When no container
    /// exists for an item, treeItem is null and the recursive call returns at the null check.
    /// </summary>
    private static void ExpandInternal(ItemsControl targetItemContainer)
    {
        ItemsControl item = targetItemContainer;
        if (item == null || item.ItemsSource == null)
        {
            return;
        }
        foreach (object con in item.ItemsSource)
        {
            TreeViewItem treeItem = item.ItemContainerGenerator.ContainerFromItem(con) as TreeViewItem;
            if (treeItem != null)
            {
                treeItem.IsExpanded = true;
                if (treeItem.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                {
                    treeItem.UpdateLayout();
                }
            }
            ExpandInternal(treeItem);
        }
    }



    private Stylet.BindableCollection<BeanFile> newItems =new Stylet.BindableCollection<BeanFile>();
        private async void TreeCategory_SelectedItemChanged
            (object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Read on the UI thread before Task.Run, because WPF controls cannot be accessed from
            // the worker thread.
            var t = TreeCategory.SelectedItem;

            // Checked on the UI thread: a selection made while the previous load runs is logged
            // and dropped here; the running load picks it up when it ends.
            if (isRunning)
            {
                Clog.D("点击太快了");
                e.Handled = true;
                return;
            }
            isRunning = true;
            var home = m_curHome;

            try
            {
            //整个过程放入子线程，主线程单次通知
            await Task.Run(()=> 
            {
                isRunning = true;
                try
                {

                    if (t != null)
                    {
                        PrepareModelList(t);
                    }

                    // Invoke blocks the worker until the view model has received the list on the
                    // UI thread, and the finally block then clears the flag even if loading threw.
                    Dispatcher.Invoke(() =>
                    {
                        if (m_curHome != home)
                        {
                            newItems = m_curHome?.GetModels();
                            return;
                        }
                        if (this.DataContext is HomeViewModel mcontest)
                        {
                            mcontest.InvokeMainThreadMethod(newItems);
                        }
                    });
                }
                finally
                {
                    isRunning = false;
                }
            });
            }
            catch (Exception ex)
            {
                Clog.D(ex.ToString());
            }
            if (!Equals(TreeCategory.SelectedItem, t))
            {
                TreeCategory_SelectedItemChanged(sender, e);
            }


            
            e.Handled = true;
        }

        /// <summary>
        /// Runs on the worker thread when called from the selection handler; each case loads the
        /// category into its singleton and then takes that source's collection. A non-category
        /// item, or an unhandled type, which only shows a toast with name, ID and type, leaves
        /// newItems unchanged, so the previous list is handed on again.
        /// </summary>
        public void PrepareModelList(object t)
        {


            if (t is ModelCategory category)
            {
                switch (category.Type)
                {
                    case ModelCategoryType.T_PRIVATE:
                        Home_Private.GetInstance().LoadModels(category.Cid,category.Name);

                        newItems =Home_Private.GetInstance().GetModels();
                        break;
                    case ModelCategoryType.T_HISTORY:
                        Home_History.GetInstance().LoadModels(category.Cid,category.Name);

                        newItems =Home_History.GetInstance().GetModels();
                        break;

                    case ModelCategoryType.T_LOCALPATH:
                        Home_LocalPath.GetInstance().LoadModels(category.Cid, category.Name);

                        newItems = Home_LocalPath.GetInstance().GetModels();
                        break;

                    case ModelCategoryType.T_LOCALMODEL:
                        Home_ModelLocal.GetInstance().LoadModels(category.Cid, category.Name);

                        newItems = Home_ModelLocal.GetInstance().GetModels();
                        break;
                    case ModelCategoryType.T_CLOUDMODEL:
                        Home_ModelCloud.GetInstance().LoadModels(category.Cid, category.Name);

                        newItems = Home_ModelCloud.GetInstance().GetModels();
                        break;
                    case ModelCategoryType.T_SHARE:
                        Home_ModelShare.GetInstance().LoadModels(category.Cid, category.Name);
                        newItems = Home_ModelShare.GetInstance().GetModels();

                        break;
                    case ModelCategoryType.T_CLOUDPROJECT:
                        Home_PkgUse.getInstance().LoadModels(category.Cid, category.Name);
                        newItems = Home_PkgUse.getInstance().GetModels();

                        break;
                    default:
                        PelriRio.Utils.BRAVATIXToast.Show("选中" + category.Name + "("+ category.Cid + 
                            "-" + category.Type + ")");
                        break;
                }
            }

        }






        /// <summary>
        /// 修改首页选中的模式
        /// </summary>
        /// <param name="Mode"></param>
        public void DoChangeModelPage(string Mode)
        {
            // The mode is saved under HOME/MODE before anything is loaded, including for
            // unrecognised modes.
            IMJini.GetInstance().PutString("HOME", "MODE", Mode).Commit();
            newItems = null;

            switch (Mode)
            {
                // Favourites has no category tree: it loads everything with empty ID and name,
                // hides the tree and returns before the shared tree path.
                case "TypeFavorite":
                    m_curHome = Home_Favorite.GetInstance();
                    m_curHome.LoadModels("","");
                    TreeCategory.Visibility = Visibility.Hidden;
                    newItems =m_curHome.GetModels();

                    if (this.DataContext is HomeViewModel mcontest)
                    {
                        mcontest.InvokeMainThreadMethod(newItems);
                    }

                    
                    return;
                case "TypeHistory":
                    m_curHome = Home_History.GetInstance();
                break;
                case "TypeLocalPath":
                    m_curHome = Home_LocalPath.GetInstance();
                    break;
                 case "TypeMyLabel":
                    m_curHome = Home_Private.GetInstance();
                    break;
                case "TypeModelLocal":
                        m_curHome = Home_ModelLocal.GetInstance();
                    break;
                case "TypeModelCloud":
                        m_curHome = Home_ModelCloud.GetInstance();
                    break;
                case "TypeModelShare":
                        m_curHome = Home_ModelShare.GetInstance();
                    break;

                case "TypePrintItem":
                    m_curHome = Home_PkgUse.getInstance();
                    break;
                // An unknown mode leaves m_curHome unchanged, so the previous source is shown
                // again; on a first call it stays null and nothing is displayed.
                default:
                    
                    break;
            }

            if (m_curHome != null)
            {
                // The tree may have been hidden by the favourites mode.
                if (!TreeCategory.IsVisible)
                {
                    TreeCategory.Visibility = Visibility.Visible;
                }

                // Each source's tree is built only once; RefreshTree is the path that rebuilds it.
                if (!m_curHome.m_Loaded) {
                    m_curHome.LoadTree(false);
                }

                TreeCategory.ItemsSource = m_curHome.GetTree();
                
                newItems =m_curHome.GetModels();

                if (this.DataContext is HomeViewModel mcontest)
                {
                    mcontest.InvokeMainThreadMethod(newItems);
                }
            }
        }







        /// <summary>
        /// Rebuilds and rebinds the current source's tree; before any mode is chosen it does
        /// nothing.
        /// </summary>
        internal void RefreshTree()
        {
            if (m_curHome!=null)
            {
                m_curHome.RefreshTree();
                TreeCategory.ItemsSource = m_curHome.GetTree();
            }
         
        }
    }
}
