/*
 * Holds one icon category record: properties tagged with network field names carry the server
 * data, and the untagged ones below hold tree and view state such as loading, selection,
 * expansion, children and parent links. Every setter compares the old and new value and raises
 * OnPropertyChanged only on a real change, so bound views hear of each change once. The network
 * methods post to icon management endpoints under the configured server URL. LoadFromCloud and
 * SaveNew block until the reply and report through toasts, while Remove and SaveUpdate return at
 * once and later show the server's message.
 */
using System;
using System.Collections.Generic;
using WelviVia.db;
using WelviVia.gl;
using PelriRio.Utils;
using PelriRio.core;
using PelriRio.net;

namespace WelviVia.dialog.MngIcons
{
    /// <summary>
    /// 图片分类数据结构
    /// </summary>
    public class BeanIconCategoryNode : BeanBase
    {
        /// <summary>
        /// 图片分类ID
        /// </summary>
        [BRAVATIXNetField(Name = "id")]
        public string CategoryID
        {
            get => mCategoryID;
            set
            {
                // Ordinal comparison treats null as equal to null, so assigning null over null
                // raises nothing, while a change in letter case counts as a change.
                if (string.Equals(mCategoryID, value, StringComparison.Ordinal))
                    return;
                mCategoryID = value;
                OnPropertyChanged(nameof(CategoryID));
            }
        }

        /// <summary>
        /// 游戏区服
        /// </summary>
        [BRAVATIXNetField(Name = "zone")]
        public string Zone
        {
            get => mZone;
            set
            {
                if (string.Equals(mZone, value, StringComparison.Ordinal))
                    return;

                mZone = value;
                OnPropertyChanged(nameof(Zone));
            }
        }

        /// <summary>
        /// 图片分类父级ID
        /// </summary>
        [BRAVATIXNetField(Name = "parentid")]
        public string ParentID
        {
            get => mParentID;
            set
            {
                if (string.Equals(mParentID, value, StringComparison.Ordinal))
                    return;
                mParentID = value;
                OnPropertyChanged(nameof(ParentID));
            }
        }

        /// <summary>
        /// 图片分类名称
        /// </summary>
        [BRAVATIXNetField(Name = "categoryName")]
        public string Name
        {
            get => mName;
            set
            {
                if (string.Equals(mName, value, StringComparison.Ordinal))
                    return;
                mName = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// 图片分类说明
        /// </summary>
        [BRAVATIXNetField(Name = "mark")]
        public string Description
        {
            get => mDescription;
            set
            {
                if (string.Equals(mDescription, value, StringComparison.Ordinal))
                    return;
                mDescription = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        /// <summary>
        /// 图片前缀类型(0不要前缀 1分类类型 2分类类型[机型][版本])
        /// </summary>
        [BRAVATIXNetField(Name = "prefixType")]
        public string PrefixType
        {
            // The codes listed above are kept as text and compared ordinally, so "1" and "01" are
            // different values here.
            get => mPrefixType;
            set
            {
                if (string.Equals(mPrefixType, value, StringComparison.Ordinal))
                    return;
                mPrefixType = value;
                OnPropertyChanged(nameof(PrefixType));
            }
        }

        /// <summary>
        /// 图片后缀类型(0不要后缀 1版本编译时间 2YYYYmmdd后缀)
        /// </summary>
        [BRAVATIXNetField(Name = "suffixType")]
        public string SuffixType
        {
            get => mSuffixType;
            set
            {
                if (string.Equals(mSuffixType, value, StringComparison.Ordinal))
                    return;
                mSuffixType = value;
                OnPropertyChanged(nameof(SuffixType));
            }
        }

        /// <summary>
        /// 图片分类所有人
        /// </summary>
        [BRAVATIXNetField(Name = "owner")]
        public string Owner
        {
            get => mOwner;
            set
            {
                if (string.Equals(mOwner, value, StringComparison.Ordinal))
                    return;
                mOwner = value;
                OnPropertyChanged(nameof(Owner));
            }
        }

        /// <summary>
        /// 创建时间
        /// </summary>
        [BRAVATIXNetField(Name = "createTime")]
        public string CreateTime
        {
            get => mCreateTime;
            set
            {
                if (string.Equals(mCreateTime, value, StringComparison.Ordinal))
                    return;
                mCreateTime = value;
                OnPropertyChanged(nameof(CreateTime));
            }
        }

        /// <summary>
        /// 更新时间
        /// </summary>
        [BRAVATIXNetField(Name = "updateTime")]
        public string UpdateTime
        {
            get => mUpdateTime;
            set
            {
                if (string.Equals(mUpdateTime, value, StringComparison.Ordinal))
                    return;
                mUpdateTime = value;
                OnPropertyChanged(nameof(UpdateTime));
            }
        }

        /// <summary>
        /// 标记位
        /// </summary>
        [BRAVATIXNetField(Name = "flag")]
        public int Flag
        {
            get => mFlag;
            set
            {
                // Plain integer comparison, so writing the same flag value again raises no
                // notification.
                if (mFlag == value)
                    return;
                mFlag = value;
                OnPropertyChanged(nameof(Flag));
            }
        }

        /// <summary>
        /// Unlike the properties above, this one carries no network field name.
        /// </summary>
        public bool IsLoaded
        {
            get => mIsLoaded;
            set
            {
                if (mIsLoaded == value)
                    return;
                mIsLoaded = value;
                OnPropertyChanged(nameof(IsLoaded));
            }
        }

        public bool IsSelected
        {
            get => mIsSelected;
            set
            {
                if (mIsSelected == value)
                    return;
                mIsSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        public bool IsExpand
        {
            get => mIsExpand;
            set
            {
                if (mIsExpand == value)
                    return;
                mIsExpand = value;
                OnPropertyChanged(nameof(IsExpand));
            }
        }

        public List<BeanIconCategoryNode> Children
        {
            get => mChildren;
            set
            {
                // Static object.Equals on two lists compares references. A new list with the same
                // items still raises a change, while adding or removing items in the current list
                // raises nothing.
                if (Equals(mChildren, value))
                    return;
                mChildren = value;
                OnPropertyChanged(nameof(Children));
            }
        }

        public BeanIconCategoryNode ParentNode
        {
            get => mParentNode;
            set
            {
                // Compared by reference. Nothing here keeps ParentNode, ParentID and ParentName in
                // agreement; each is set on its own.
                if (Equals(mParentNode, value))
                    return;
                mParentNode = value;
                OnPropertyChanged(nameof(ParentNode));
            }
        }

        public string ParentName
        {
            get => mParentName;
            set
            {
                if (string.Equals(mParentName, value, StringComparison.Ordinal))
                    return;
                mParentName = value;
                OnPropertyChanged(nameof(ParentName));
            }
        }

        /// <summary>
        /// 加载指定的分类基础信息
        /// </summary>
        public void LoadFromCloud()
        {
            // The category's own ID is sent under the key "category". The request below is
            // synchronous, so the calling thread waits for the server.
            var args = new BRAVATIXHttpArgs();
            args.Put("category", CategoryID);

            var respond = Cjson.ChkNetRespond(HttpSyncUtils.RequestByPost(BRAVATIXConfig.HttpServerUrl +
                                "/iconmng/getCategory", args), false);
            // When ChkNetRespond yields null, every field stays as it was and this method shows no
            // toast of its own.
            if (respond != null)
            {
                BRAVATIXToast.Show("刷新成功", 2);
                // Only the "data" object of the reply is handed to FromJson, which refreshes this
                // record in place.
                var data = respond.GetJsonObject("data");
                FromJson(data);
            }
        }

        internal void Remove()
        {
            // Only the ID is sent. This object and any parent's Children list are left untouched
            // here, so removing the node from the tree is up to the caller.
            var args = new BRAVATIXHttpArgs();
            args.Put("id", CategoryID);
            // The request is asynchronous: this method returns before the server answers, and
            // OnRespondCommon runs when the reply arrives.
            HttpAsyncUtils.RequestByPost(BRAVATIXConfig.HttpServerUrl +
                                         "/iconmng/categoryRemove", args, OnRespondCommon);
        }

        internal bool SaveNew()
        {
            /*
             上传分类信息到网络
             */
            var args = new BRAVATIXHttpArgs();
            // The op value chooses the operation on the shared saveCategory endpoint: 1 here, 2 in
            // SaveUpdate. Both send only Id, parentId and name, so Zone, Description, PrefixType,
            // SuffixType and Owner are not uploaded.
            args.Put("op", 1);
            args.Put("Id", CategoryID);
            args.Put("parentId", ParentID);
            args.Put("name", Name);

            // This request is synchronous so that the result can be returned: true lets the caller
            // go on, for example by adding the node, and false means the upload failed.
            var respond = Cjson.ChkNetRespond(HttpSyncUtils.RequestByPost(BRAVATIXConfig.HttpServerUrl +
                "/iconmng/saveCategory", args), false);
            if (respond != null)
            {
                BRAVATIXToast.Show("上传成功", 2);
                return true;
            }
            // Reached whenever ChkNetRespond returns null, whatever the cause of the failure.
            BRAVATIXToast.Show("上传失败", 2);
            return false;
        }

        internal void SaveUpdate()
        {
            /*
             上传分类信息到网络
             */
            var args = new BRAVATIXHttpArgs();
            // Same fields and endpoint as SaveNew, but with op 2 and an asynchronous request, so
            // the caller gets no result and cannot tell whether the update succeeded.
            args.Put("op", 2);
            args.Put("Id", CategoryID);
            args.Put("parentId", ParentID);
            args.Put("name", Name);
            HttpAsyncUtils.RequestByPost(BRAVATIXConfig.HttpServerUrl +
                                         "/iconmng/saveCategory", args, OnRespondCommon);
        }

        private void OnRespondCommon(Cjson json)
        {
            // Shows the server's "msg" text for both Remove and SaveUpdate, whether the server
            // reports success or failure. No field of this object is changed by the reply.
            BRAVATIXToast.Show(json.GetStr("msg"), 2);
        }

        /// <summary>
        /// Backing fields start at their defaults: strings and references are null, Flag is 0 and
        /// the bools are false.
        /// </summary>
        private string mCategoryID;
        private string mZone;
        private string mParentID;
        private string mName;
        private string mDescription;
        private string mPrefixType;
        private string mSuffixType;
        private string mOwner;
        private string mCreateTime;
        private string mUpdateTime;
        private int mFlag;
        private bool mIsLoaded;
        private bool mIsSelected;
        private bool mIsExpand;
        /// <summary>
        /// Stays null until a list is assigned, so code that walks the tree must check it before
        /// iterating.
        /// </summary>
        private List<BeanIconCategoryNode> mChildren;
        private BeanIconCategoryNode mParentNode;
        private string mParentName;
    }
}
