/*
 * Lets the user pick one model from several sources, each shown as a page. On load it reads
 * settings from the MODELPRINT ini section and opens the saved page. Each page name maps to an
 * object returned by a Home_ class's GetInstance, which supplies a category tree and a model list.
 * Picking a tree node reloads the list on a worker thread, passes it back through the shared
 * newreadyItems field, and rebinds it on the UI thread. Clicking an item stores it in
 * MSelectedBean and ends the dialog with a true result.
 */
using Newtonsoft.Json;
using Stylet;
using Svg;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using WelviVia.cloud;
using WelviVia.cwidget;
using WelviVia.gl;
using WelviVia.net;
using WelviVia.Page.P_HomeView;
using PelriRio.json;
using PelriRio.net;
using PelriRio.Utils;

namespace WelviVia.Page.P_ModelPrint
{
    /// <summary>
    /// 云印系统选型窗体
    /// </summary>
    public partial class DialogSelectModel : Window, INotifyPropertyChanged
    {
        public List<ModelCategory> MTreeCur
        {
            get => _mTreeCur;
            set
            {
                if (Equals(_mTreeCur, value)) return;
                _mTreeCur = value;
                OnPropertyChanged();
            }
        }

        public BindableCollection<BeanFile> MListModel
        {
            get => _mListModel;
            set
            {
                if (Equals(_mListModel, value)) return;
                _mListModel = value;
                OnPropertyChanged();
            }
        }

        public string MCurCategory
        {
            get => _mCurCategory;
            set {
                if (string.Equals(_mCurCategory, value)) return;
                _mCurCategory = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// In this dialog only OnItemClick assigns it, right before setting DialogResult to true.
        /// </summary>
        public BeanFile MSelectedBean;
        private List<ModelCategory> _mTreeCur = new List<ModelCategory>();

        /// <summary>
        /// Ini section that holds this dialog's saved mode, category ids and directory.
        /// </summary>
        private const string sec = "MODELPRINT";

        private string _mCurCategory = "";

        private BindableCollection<BeanFile> _mListModel = new BindableCollection<BeanFile>();
        public ModelCategory m_curitem = null;
        private string MCurCommonCategroy;
        private string MCurShareCategory;
        private string MCurVIPCategory;
        private string MCurSelfCategory;
        private string MCurDir;
        private bool m_Loaded;

        public event PropertyChangedEventHandler PropertyChanged;

        public DialogSelectModel()
        {
            InitializeComponent();
            this.Owner = System.Windows.Application.Current.MainWindow;
            // Binding to the dialog itself makes the properties above bindable, and while this
            // holds the HomeViewModel casts in DoChangeModelPage yield null.
            this.DataContext = this;
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            m_Loaded = true;
            IMJini ini = IMJini.GetInstance();
             MCurCommonCategroy = ini.GetString(sec, "COMMON", "");
             MCurShareCategory = ini.GetString(sec, "SHARE", "");
             MCurVIPCategory = ini.GetString(sec, "VIP", "");
             MCurSelfCategory = ini.GetString(sec, "SELF", "");
             MCurDir = ini.GetString(sec, "DIR", "");
             // Falls back to TypeFavorite when no mode was saved, so the first opening shows
             // favorites.
             Mode = PelriRio.Utils.IMJini.GetInstance().GetString(sec, "MODE", "TypeFavorite");
            DoChangeModelPage(Mode);
        }


        private string _mode;
        private Home_Base m_curHome;
        /// <summary>
        /// Holds the list from the most recent page or category load. It starts null and is later
        /// handed to the view as MListModel.
        /// </summary>
        private BindableCollection<BeanFile> newreadyItems;

        public string Mode
        {
            get => _mode;
            set {
                if (string.Equals(_mode, value)) return;
                _mode = value;
                OnPropertyChanged();
            }
        }


        public void ChangeCategoryPage(object sender, MouseButtonEventArgs e)
        {
            Border image = sender as Border;
            if (image != null)
            {
                // The Border's Name is used as the mode key, so each clickable Border must be
                // named after one of the case labels in DoChangeModelPage.
                Mode = image.Name;
                DoChangeModelPage(Mode);
            }
        }

        public void DoChangeModelPage(string Mode)
        {
            // The mode is saved before the switch, so Window_Loaded restores it next time, even
            // when the name matches no case.
            PelriRio.Utils.IMJini.GetInstance().PutString(sec, "MODE", Mode).Commit();
             switch (Mode)
             {
                 // Favorites have no tree: all favorites load with an empty category id and name,
                 // the tree is hidden, and the method returns before the shared tree handling
                 // below.
                 case "TypeFavorite":
                     m_curHome = Home_Favorite.GetInstance();
                     m_curHome.LoadModels("", "");
                    TreeCategory.Visibility = Visibility.Collapsed;
                    newreadyItems = m_curHome.GetModels();
                    // While DataContext is still the dialog set in the constructor, this cast
                    // gives null, and the list is bound directly in the else branch.
                    HomeViewModel homeViewModel = this.DataContext as HomeViewModel;
                    if (homeViewModel != null)
                    {
                        homeViewModel.InvokeMainThreadMethod(newreadyItems);
                    }
                    else
                    {
                        MListModel = newreadyItems;
                        VItemsControl.ItemsSource = MListModel;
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
             }
             // If Mode matches no case, m_curHome keeps the page from the previous call; on the
             // first call it stays null and nothing is bound.
             if (m_curHome != null)
             {
                 // This reverses the collapse done by the favorites page.
                 if (!TreeCategory.IsVisible)
                 {
                    TreeCategory.Visibility = Visibility.Visible;
                 }
                 // The tree is built only once per page object, and later visits reuse it through
                 // GetTree.
                 if (!m_curHome.m_Loaded)
                 {
                     m_curHome.LoadTree();
                 }
                 TreeCategory.ItemsSource = m_curHome.GetTree();
                newreadyItems  = m_curHome.GetModels();
                HomeViewModel sm = this.DataContext as HomeViewModel;
                if (sm != null)
                {
                    sm.InvokeMainThreadMethod(newreadyItems);
                }
                else
                {
                    MListModel = newreadyItems;
                    VItemsControl.ItemsSource = MListModel;
                }
            }
        }

        private async void TreeCategory_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The selection is read on the UI thread before Task.Run, because WPF controls may
            // only be touched by the thread that owns them.
            object t = TreeCategory.SelectedItem;
            if (t == null)
            {
                return;
            }
             await  Task.Run(() =>
             {
                 // Loading runs off the UI thread so the window stays responsive, and the result
                 // comes back in newreadyItems rather than as a return value.
                 PrepareModelList(t); 
                 // Invoke moves the rebinding back to the UI thread, which owns VItemsControl and
                 // the bindings on MListModel.
                 this.Dispatcher.Invoke(() =>
                 {
                    MListModel = newreadyItems;
                     VItemsControl.ItemsSource = MListModel;
                 });
             });
        }

         public void PrepareModelList(object t)
         {
             // A node that is not a ModelCategory is ignored, and newreadyItems keeps its previous
             // list.
             ModelCategory meuitem = t as ModelCategory;
             if (meuitem != null)
             {
                 // Each category type goes to the page object that serves it, and the node's Cid
                 // and Name become that page's category filter.
                 switch (meuitem.Type)
                 {
                     case ModelCategoryType.T_PRIVATE:
                         Home_Private.GetInstance().LoadModels(meuitem.Cid, meuitem.Name);
                        newreadyItems = Home_Private.GetInstance().GetModels();
                         break;
                     case ModelCategoryType.T_LOCALMODEL:
                         Home_ModelLocal.GetInstance().LoadModels(meuitem.Cid, meuitem.Name);
                        newreadyItems = Home_ModelLocal.GetInstance().GetModels();
                        
                        break;
                     case ModelCategoryType.T_CLOUDMODEL:
                         Home_ModelCloud.GetInstance().LoadModels(meuitem.Cid, meuitem.Name);
                        newreadyItems = Home_ModelCloud.GetInstance().GetModels();
                         break;
                     case ModelCategoryType.T_SHARE:
                         Home_ModelShare.GetInstance().LoadModels(meuitem.Cid, meuitem.Name);
                        newreadyItems = Home_ModelShare.GetInstance().GetModels();
                         break;
                     case ModelCategoryType.T_CLOUDPROJECT:
                         Home_PkgUse.getInstance().LoadModels(meuitem.Cid, meuitem.Name);
                        newreadyItems = Home_PkgUse.getInstance().GetModels();
                         break;
                     default:
                         // Other types only show a toast with the node's name, Cid and type, so
                         // the caller rebinds the unchanged previous list.
                         BRAVATIXToast.Show("选中" + meuitem.Name + "(" + meuitem.Cid + "-" + meuitem.Type.ToString() + ")",2);
                         break;
                 }
             }
         }

         public void LoadModels(string CategoryId, string CategoryName)
         {
            // newreadyItems must already be set by a page or category load, because the field
            // starts null.
            newreadyItems.Clear();
             string url = BRAVATIXConfig.HttpServerUrl + "/model/listModel";
             BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
             args.Put("zone", BRAVATIXConfig.GetCurZone());
             // The server's categoryName parameter receives the category id; CategoryName only
             // labels the items built below.
             args.Put("categoryName", CategoryId);
             args.Put("token", BRAVATIXApplication.GetInstance().GetToken());
             Cjson json = HttpSyncUtils.RequestJsonByPost(url, args);
             // When the request fails, the list stays empty after the Clear above and the saved
             // category is not updated.
             if (json == null)
             {
                 return;
             }
             JSONArray array = json.GetArray("data");
             for (int i = 0; i < array.Length(); i++)
             {
                 JSONObject js = (JSONObject)array.Get(i);
                 // The name is cut by GetShortStr with a limit of 25, FilePath reuses the id, and
                 // HasPic starts false.
                 BeanFile model = new BeanFile
                 {
                     FileId = js.GetString("id"),
                     Name = BRAVATIXString.GetShortStr(js.GetString("name"), 25),
                     Category = CategoryName,
                     FilePath = js.GetString("id"),
                     Spec = js.GetString("size"),
                     Description = js.GetString("description"),
                     url = js.GetString("url"),
                     UrlBkg = js.GetString("img"),
                     UrlPreview = js.GetString("preview"),
                     HasPic = false
                 };
                 // With no preview given, one is built from the part of url before the first '?'.
                 // For example, url "a/b.png?x=1" has pos 7 and gives HttpServerUrl +
                 // "/img?url=a/b.png". If url has no '?', a non-empty background image is used
                 // instead.
                 if (BRAVATIXString.IsNullOrEmpty(model.UrlPreview))
                 {
                     int pos = model.url.IndexOf("?");
                     if (pos >= 0)
                     {
                         model.UrlPreview = BRAVATIXConfig.HttpServerUrl + "/img?url=" + model.url.Substring(0, pos);
                     }
                     else if (!BRAVATIXString.IsNullOrEmpty(model.UrlBkg))
                     {
                         model.UrlPreview = model.UrlBkg;
                     }
                 }

                 // A background that is missing or starts with the text "null" takes the preview
                 // url instead.
                 if (BRAVATIXString.IsNullOrEmpty(model.UrlBkg) || model.UrlBkg.StartsWith("null"))
                 {
                     model.UrlBkg = model.UrlPreview;
                 }
                 // An entry without a url is treated as a folder; any other entry is a model.
                 model.TypId = BRAVATIXString.IsNullOrEmpty(model.url) ? BeanFileType.T_FOLDER : BeanFileType.T_MODEL;
                newreadyItems.Add(model);
             }
             // The ini entry COMMONCATEGORYID is written only when the category id differs from
             // the current one.
             if (!Equals(MCurCategory, CategoryId))
             {
                 MCurCategory = CategoryId;
                PelriRio.Utils.IMJini.GetInstance().PutString(sec, "COMMONCATEGORYID", MCurCategory).Commit();
             }
         }

        /// <summary>
        /// 选中单个项目
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnItemClick(object sender, RoutedEventArgs e)
        {
             KMItemLabel item = sender as KMItemLabel;
             if (item != null)
             {
                 // The clicked label's DataContext is the BeanFile bound to that item.
                 this.MSelectedBean = (BeanFile) item.DataContext;
                 // For a dialog opened with ShowDialog, setting DialogResult closes it and makes
                 // ShowDialog return true, after which the caller can read MSelectedBean.
                 this.DialogResult = true;
             }
             // The event is marked handled even when the sender is not a KMItemLabel, so the click
             // stops bubbling here.
             e.Handled = true;
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters call this with no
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
