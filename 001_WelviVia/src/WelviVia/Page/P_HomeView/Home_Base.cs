/*
 * Holds the state shared by the home category sources: a category tree, a bindable list of file
 * beans, a loaded flag and the current category. Subclasses fill the tree in LoadTree and the list
 * in LoadModels. ModelCategory is the tree node; of its members, only Children raises
 * PropertyChanged itself.
 */
using Stylet;

using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using WelviVia.cloud;
using WelviVia.gl;
using PelriRio.Utils;
using PelriRio.json;
using PelriRio.net;

using PropertyChanged;

namespace WelviVia.Page.P_HomeView
{
	public abstract class Home_Base
	{
        public bool m_Loaded;

		/// <summary>
		/// 当前项目，有可能是当前进入，也有可能是最后一次进入的类别
		/// </summary>
		public ModelCategory m_curitem;

		/// <summary>
		/// Subclasses may assign a new list here instead of clearing the old one. A caller that
		/// kept an earlier GetTree result then still holds the old list. m_Models can be replaced
		/// the same way.
		/// </summary>
		protected List<ModelCategory> m_Tree = new List<ModelCategory>();
		public List<ModelCategory> GetTree()
		{
			return m_Tree;
		}

		protected BindableCollection<BeanFile> m_Models = new BindableCollection<BeanFile>();
		public BindableCollection<BeanFile> GetModels()
		{
			return m_Models;
		}

		public abstract void LoadTree(bool bRefresh = false);

		public abstract void LoadModels(string cid,string name);

		/// <summary>
		/// 刷新
		/// </summary>
		public virtual void RefreshTree()
		{
			// Passing true forces a reload past any loaded-flag check in the subclass.
			LoadTree(true);
		}
	}

	#region 分类模型
	/// <summary>
	/// 分类项目
	/// </summary>
	public class ModelCategory: INotifyPropertyChanged
	{
		public ModelCategoryType Type;
		public string Name { get; set; }
		public string Cid { get; set; }
		public bool IsSelected { get; set; }	//选中状态 判断变色
		public bool IsExpand { get; set; }		//是否展开子节点
		public bool IsLoaded { get; set; }		//是否已经加载

		public List<ModelCategory> Children
		{
			get { return _Children; }
			set
			{
				if (Equals(_Children, value))
				{
					return;
				}

				_Children = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Children)));
            }
		}

		private List<ModelCategory> _Children;

		public event PropertyChangedEventHandler PropertyChanged;
	}
	#endregion
}
