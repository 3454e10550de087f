/*
 * Loads the cloud template categories and their models through synchronous HTTP calls, as a lazily
 * created singleton. LoadTree checks the network and GETs the first-level category names.
 * LoadSecond then GETs one object mapping each first-level name to a JSON array of second-level
 * names, attaches those as children, picks a selection and calls LoadModels. LoadModels POSTs for
 * that category's models and turns each one into a BeanFile. The selected id is restored from the
 * ini store at construction, and it is written back whenever LoadModels is called for a different
 * category.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using Stylet;

using WelviVia.cloud;
using WelviVia.gl;
using PelriRio.net;
using PelriRio.Utils;
using PelriRio.json;

namespace WelviVia.Page.P_HomeView
{
	/// <summary>
	/// 网络常用模型标签
	/// </summary>
	class Home_ModelCloud : Home_Base
	{
		/// <summary>
		/// 单例模式
		/// </summary>
		static Home_ModelCloud m_instance;

		/// <summary>
		/// There is no locking. The first call constructs the instance, which loads the tree
		/// immediately.
		/// </summary>
		public static Home_ModelCloud GetInstance()
		{
			if (m_instance == null)
			{
				m_instance = new Home_ModelCloud();
			}
			return m_instance;
		}

		const string httppath_modellistFirst = "/model/listFirst";
		const string httppath_modellistSecond = "/model/listSecond";

		private string UrlCloudModelListFirst
		{
			get { return BRAVATIXConfig.HttpServerUrl + httppath_modellistFirst; }
		}
		private string UrlCloudModelListSecond
		{
			get { return BRAVATIXConfig.HttpServerUrl + httppath_modellistSecond; }
		}

		private string curCategory;

		/// <summary>
		/// 加载树的目录数据
		/// </summary>
        public Home_ModelCloud()
		{
			// An empty saved id matches no child, so the first child found will be selected.
			curCategory = IMJini.GetInstance().GetString("HOME", "COMMONCATEGORYID", "");
			LoadTree(false);
		}
		
		/// <summary>
		/// 加载树
		/// </summary>
		/// <param name="refresh"></param>
		public override void LoadTree(bool refresh = false)
		{
			// A loaded tree is kept unless refresh is requested. m_Loaded is set only after full
			// success, so an offline or failed attempt is retried on the next call.
			if (m_Loaded && ((!refresh)))
			{
				return;
			}

			//1. 检查网络
			string err;
			if (!PelriRio.net.BRAVATIXNetUtils.IsNetConnected(out err))
			{
				BRAVATIXToast.Show(LangUse.Get("T_UNABLETOLOADCLOUD"), 2);
				return;
			}

			//2. 加载网络url
			m_Tree = new List<ModelCategory>();
			try
			{
				//2. 获取一级类别						 
				string url = UrlCloudModelListFirst;
				BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
				args.Put("zone", BRAVATIXConfig.GetCurZone());
				string jsonstr;
				NetEffect e;
				jsonstr = HttpSyncUtils.RequestByGet(url, args, out e);
				if (e.Error)
				{
					BRAVATIXToast.Show(LangUse.Get("T_UNABLETOLOADCLOUD"), 2);
					return;
				}

				//3.加载一级类别
				JSONObject jsonobj = new JSONObject(jsonstr);
				JSONArray jsonlist = jsonobj.GetJSONArray("data");
				for (int i = 0; i < jsonlist.Length(); i++)
				{
					// Each entry is cast to string and used as both Cid and Name. A non-string
					// entry throws into the catch below.
					string str = (string)jsonlist.Get(i);
					ModelCategory bean = new ModelCategory()
					{
						Cid = str,
						Name = str,
						IsExpand = true,
						Type = ModelCategoryType.T_CLOUDMODEL
					};
					m_Tree.Add(bean);
				}
				// LoadSecond has no outer catch of its own. Its exceptions land in this catch,
				// which leaves m_Loaded false.
				LoadSecond(curCategory);
			}
			catch (Exception ex)
			{
				Clog.V("LoadTree:" + ex.Message);
				BRAVATIXToast.Show(LangUse.Get("T_UNABLETOLOADCLOUD"), 2);
				return;
			}

			m_Loaded = true;
		}

		private void LoadSecond(string selectCid)
		{
			string url = UrlCloudModelListSecond;
			BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
			args.Put("zone", BRAVATIXConfig.GetCurZone());
			// The category is left empty, and the response holds the children of every first-level
			// name at once.
			args.Put("category", "");
			args.Put("token", BRAVATIXApplication.GetInstance().GetToken());
			string jsonstr;
			NetEffect e;
			jsonstr = HttpSyncUtils.RequestByGet(url, args, out e);

			if (e.Error)
			{
				BRAVATIXToast.Show(e.Message, 2);
				return;
			}

			JSONObject jsonobj = new JSONObject(jsonstr);
			jsonobj = jsonobj.GetJSONObject("data");

			//遍历第一棵树，挂接第二棵树
			int count = m_Tree.Count;
			ModelCategory firstBean = null;
			bool isTrue = false;
			for (int i = 0; i < count; i++)
			{
				ModelCategory bean = m_Tree[i];

				//取树可一级节点的子节点
				string CName = bean.Name;
				string CId = bean.Cid;
				//根据当前的一级节点找到对应的二级节点
				string jsonstr2 = jsonobj.GetString(CName);
				if (BRAVATIXString.IsNullOrEmpty(jsonstr2))
				{
					continue;
				}
				try
				{
					JSONArray ro2 = new JSONArray(jsonstr2);
					if (bean.Children == null)
					{
						bean.Children = new List<ModelCategory>();
					}
					for (int j = 0; j < ro2.Length(); j++)
					{
						string str = (string)ro2.Get(j);
						ModelCategory bean2 = new ModelCategory()
						{
							Cid = CId + "_" + str,
							Name = str,
							Type = ModelCategoryType.T_CLOUDMODEL
						};
						if (string.Equals(selectCid, bean2.Cid))
							isTrue = true;

						bean2.IsSelected = string.Equals(selectCid, bean2.Cid);
						bean.Children.Add(bean2);

						// firstBean ends up as the first child of the first first-level node that
						// has any children.
						if (firstBean == null)
							firstBean = bean2;
					}
				}
				catch (Exception ex)
				{
					// A malformed array is logged, and only that node's children are skipped.
					Clog.V("LoadSecond:"+ex.Message);
				}
			}
			//没有选中的情况
			if (!isTrue)
			{
				if (firstBean != null)
				{
					selectCid = firstBean.Cid;
					firstBean.IsSelected = true;
				}
			}
			LoadModels(selectCid, "");
		}

		public override void LoadModels(string CategoryId, string CategoryName)
		{
			// The collection is replaced before the request. A null response leaves it empty and
			// curCategory unchanged.
			m_Models = new BindableCollection<BeanFile>();
			string url = BRAVATIXConfig.HttpServerUrl + "/model/listModel";
			BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
			args.Put("zone", BRAVATIXConfig.GetCurZone());
			// The composite Cid is sent as categoryName, and CategoryName only fills each bean's
			// Category.
			args.Put("categoryName", CategoryId);
			args.Put("token", BRAVATIXApplication.GetInstance().GetToken());

			Cjson jsonobj = HttpSyncUtils.RequestJsonByPost(url, args);
			if(jsonobj==null)
			{
				return;
			}
			JSONArray list = jsonobj.GetArray("data");

			//2. 将list转换为bean
			for (int i = 0; i < list.Length(); i++)
			{
				JSONObject jsobj = (JSONObject)list.Get(i);
				var bean = new BeanFile()
				{
					FileId = jsobj.GetString("id"),
					Name = BRAVATIXString.GetShortStr(jsobj.GetString("name"), 25),
					Category = CategoryName,
					FilePath = jsobj.GetString("id"),//获取云端的
					Spec = jsobj.GetString("size"),
					Description = jsobj.GetString("description"),
					url = jsobj.GetString("url"),
					UrlBkg = jsobj.GetString("img"),
					
					UrlPreview = jsobj.GetString("preview"),
					HasPic = false//是否存在图片
				};

				if(BRAVATIXString.IsNullOrEmpty(bean.UrlPreview))
				{
					// With no preview, a url containing '?' gives a preview from the server's /img
					// endpoint, built from the url up to the '?'. For example, "x/y.png?s=1" gives
					// HttpServerUrl + "/img?url=x/y.png". Otherwise a non-empty background image
					// is used as the preview.
					int first = bean.url.IndexOf("?");
					if (first >= 0)
					{
						bean.UrlPreview = BRAVATIXConfig.HttpServerUrl + "/img?url=" + bean.url.Substring(0, first);
					}
					else if (!BRAVATIXString.IsNullOrEmpty(bean.UrlBkg))
					{
						bean.UrlPreview = bean.UrlBkg;
					}
				}
				// A background that is empty, or whose text starts with "null", falls back to the
				// preview.
				if (BRAVATIXString.IsNullOrEmpty(bean.UrlBkg) || bean.UrlBkg.StartsWith("null"))
				{
					bean.UrlBkg = bean.UrlPreview;
				}
				// An empty url marks the model as XLSD, otherwise as PNG. ItemClick creates a
				// label from a template for both.
				bean.TypId = (BRAVATIXString.IsNullOrEmpty(bean.url) ? BeanFileType.CLOUD_MODEL_XLSD : BeanFileType.CLOUD_MODEL_PNG);

				m_Models.Add(bean);
			}

			// The ini entry is written and committed only when the category actually changes.
			if (!string.Equals(curCategory, CategoryId))
			{
				curCategory = CategoryId;
				IMJini.GetInstance().PutString("HOME", "COMMONCATEGORYID", curCategory).Commit();
			}
		}
	}
}
