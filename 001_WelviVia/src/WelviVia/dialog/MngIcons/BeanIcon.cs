/*
 * Holds one icon record and talks to the server's icon-management endpoints on its behalf. Each
 * property setter compares the incoming value with the stored one (ordinal text comparison for
 * strings) and raises a change notification through np only when the value really changes. Most
 * properties carry a BRAVATIXNetField attribute whose Name is not always the property name;
 * Description, for example, is tagged "mark". The action methods post this bean's UUID, plus a few
 * fields, asynchronously and show the reply's message in a toast. Reload refills this same
 * instance from the reply. NewIcon instead waits for the server and builds a fresh bean.
 */
using System;
using WelviVia.db;
using WelviVia.gl;
using PelriRio.core;
using PelriRio.json;
using PelriRio.net;
using PelriRio.Utils;
using static WelviVia.dialog.MngIcons.BeanIconField;

namespace WelviVia.dialog.MngIcons
{
    public class BeanIcon : BeanBase
    {
        /// <summary>
        /// Shorthand used by every setter below, so that each one notifies with a single call.
        /// </summary>
        void np(string propertyName) => OnPropertyChanged(propertyName);

        string categoryId;

        [BRAVATIXNetField(Name = "categoryId")]
        public string CategoryId
        {
            get => this.categoryId;
            set
            {
                // With ordinal equality, setting the same text or null over null raises nothing,
                // but null and an empty string count as different, so switching between them does
                // notify.
                if (string.Equals(this.categoryId, value, StringComparison.Ordinal))
                    return;
                this.categoryId = value;
                // The property name passed for notification comes from fm, the same pattern used
                // by every setter in this class.
                this.np(fm.CategoryId);
            }
        }

        string name;

        [BRAVATIXNetField(Name = "name")]
        public string Name
        {
            get => this.name;
            set
            {
                if (string.Equals(this.name, value, StringComparison.Ordinal))
                    return;
                this.name = value;
                this.np(fm.Name);
            }
        }

        string ossUrl;

        [BRAVATIXNetField(Name = "ossurl")]
        public string OssUrl
        {
            get => this.ossUrl;
            set
            {
                if (string.Equals(this.ossUrl, value, StringComparison.Ordinal))
                    return;
                this.ossUrl = value;
                this.np(fm.OssUrl);
            }
        }

        string description;

        [BRAVATIXNetField(Name = "mark")]
        public string Description
        {
            get => this.description;
            set
            {
                if (string.Equals(this.description, value, StringComparison.Ordinal))
                    return;
                this.description = value;
                this.np(fm.Description);
            }
        }

        string icon;

        /// <summary>
        /// Icon, Url and Params have no BRAVATIXNetField attribute, unlike the other properties.
        /// </summary>
        public string Icon
        {
            get => this.icon;
            set
            {
                if (string.Equals(this.icon, value, StringComparison.Ordinal))
                    return;
                this.icon = value;
                this.np(fm.Icon);
            }
        }

        string url;

        public string Url
        {
            get => this.url;
            set
            {
                if (string.Equals(this.url, value, StringComparison.Ordinal))
                    return;
                this.url = value;
                this.np(fm.Url);
            }
        }

        string srcPath;

        [BRAVATIXNetField(Name = "srcpath")]
        public string SrcPath
        {
            get => this.srcPath;
            set
            {
                if (string.Equals(this.srcPath, value, StringComparison.Ordinal))
                    return;
                this.srcPath = value;
                this.np(fm.SrcPath);
            }
        }

        string paramsText;

        public string Params
        {
            get => this.paramsText;
            set
            {
                if (string.Equals(this.paramsText, value, StringComparison.Ordinal))
                    return;
                this.paramsText = value;
                this.np(fm.Params);
            }
        }

        int score;

        [BRAVATIXNetField(Name = "score", Type = "Integer")]
        public int Score
        {
            get => this.score;
            set
            {
                // Integer properties compare directly, so assigning the current value is a no-op
                // with no notification.
                if (this.score == value)
                    return;
                this.score = value;
                this.np(fm.Score);
            }
        }

        int visitAccount;

        [BRAVATIXNetField(Name = "visitaccount")]
        public int VisitAccount
        {
            get => this.visitAccount;
            set
            {
                if (this.visitAccount == value)
                    return;
                this.visitAccount = value;
                this.np(fm.VisitAccount);
            }
        }

        int flag;

        [BRAVATIXNetField(Name = "flag", Type = "Integer")]
        public int Flag
        {
            get => this.flag;
            set
            {
                if (this.flag == value)
                    return;
                this.flag = value;
                this.np(fm.Flag);
            }
        }

        string createTime;

        /// <summary>
        /// Tagged as a date string but stored as plain text, so no parsing or formatting happens in
        /// this class.
        /// </summary>
        [BRAVATIXNetField(Name = "createTime", Type = "DateString")]
        public string CreateTime
        {
            get => this.createTime;
            set
            {
                if (string.Equals(this.createTime, value, StringComparison.Ordinal))
                    return;
                this.createTime = value;
                this.np(fm.CreateTime);
            }
        }

        string updateTime;

        [BRAVATIXNetField(Name = "updateTime", Type = "DateString")]
        public string UpdateTime
        {
            get => this.updateTime;
            set
            {
                if (string.Equals(this.updateTime, value, StringComparison.Ordinal))
                    return;
                this.updateTime = value;
                this.np(fm.UpdateTime);
            }
        }

        string owner;

        [BRAVATIXNetField(Name = "owner")]
        public string Owner
        {
            get => this.owner;
            set
            {
                if (string.Equals(this.owner, value, StringComparison.Ordinal))
                    return;
                this.owner = value;
                this.np(fm.Owner);
            }
        }

        string manager;

        [BRAVATIXNetField(Name = "manager")]
        public string Manager
        {
            get => this.manager;
            set
            {
                if (string.Equals(this.manager, value, StringComparison.Ordinal))
                    return;
                this.manager = value;
                this.np(fm.Manager);
            }
        }

        /// <summary>
        /// Wraps the raw JSON object in a Cjson and hands it to the instance FromJson, so both
        /// entry points fill a bean the same way.
        /// </summary>
        internal static BeanIcon FromJson(JSONObject json)
        {
            BeanIcon bean = new BeanIcon();
            bean.FromJson(new Cjson(json));
            return bean;
        }

        /// <summary>
        /// 保存到云端
        /// </summary>
        public void SaveToCloud()
        {
            // Only id, name, mark and srcpath are sent. Local changes to score, flag, category or
            // the other fields are not saved by this call.
            BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
            args.Put("id", this.UUID);
            args.Put("name", this.Name);
            args.Put("mark", this.Description);
            args.Put("srcpath", this.SrcPath);
            HttpAsyncUtils.RequestByPost(BRAVATIXConfig.HttpServerUrl + "/iconmng/iconUpdateInfo", args, OnRespondActionCommon);

        }

        /// <summary>
        /// 启用停用。0停用，1启用
        /// </summary>
        /// <param name="flag"></param>
        public void SetOnOff(int flag)
        {
            BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
            args.Put("id", this.UUID);
            // Sends the given flag, not the Flag property, and leaves the local Flag unchanged;
            // the bean shows the new state only after Reload.
            args.Put("flag", flag);
            HttpAsyncUtils.RequestByPost(BRAVATIXConfig.HttpServerUrl + "/iconmng/iconSetFlag", args, OnRespondActionCommon);
        }
        /// <summary>
        /// 图标移动到新的目录
        /// </summary>
        /// <param name="categoryid"></param>
        public void MoveToCategory(string categoryid)
        {
            BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
            args.Put("id", this.UUID);
            // The server key here is "category", while the category property is tagged
            // "categoryId". The local CategoryId is not updated by this call.
            args.Put("category", categoryid);
            HttpAsyncUtils.RequestByPost(BRAVATIXConfig.HttpServerUrl + "/iconmng/iconToCateory", args, OnRespondActionCommon);
        }

        public void Delete()
        {
            BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
            args.Put("id", this.UUID);
            HttpAsyncUtils.RequestByPost(BRAVATIXConfig.HttpServerUrl + "/iconmng/iconDelete", args, OnRespondActionCommon);
        }

        /// <summary>
        /// Shared reply handler for the fire-and-forget actions: a null reply shows nothing, and
        /// any other reply shows its "msg" text.
        /// </summary>
        private void OnRespondActionCommon(Cjson json)
        {
            if (json != null)
            {
                BRAVATIXToast.Show(json.GetStr("msg"));
            }
        }
        internal void Reload()
        {
            BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
            args.Put("id", this.UUID);
            // Unlike the other actions, the reply goes to OnRespondLoad, which writes into this
            // instance rather than showing a toast.
            HttpAsyncUtils.RequestByPost(BRAVATIXConfig.HttpServerUrl + "/iconmng/iconLoad", args, OnRespondLoad);
        }

        void OnRespondLoad(Cjson json)
        {
            // The null-conditional means that a missing reply or a reply without "data" leaves
            // every property as it was.
            json = json?.GetJsonObject("data");
            if (json != null)
            {
                FromJson(json);
            }
        }
        internal void ClearScore()
        {
            BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
            args.Put("id", this.UUID);
            HttpAsyncUtils.RequestByPost(BRAVATIXConfig.HttpServerUrl + "/iconmng/iconClearScore", args, OnRespondActionCommon);
        }

        internal void AddScore()
        {
            BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
            args.Put("id", this.UUID);
            // Always asks for a fixed increment of 100, whatever the current Score is. The local
            // Score is not changed here.
            args.Put("score", 100);
            HttpAsyncUtils.RequestByPost(BRAVATIXConfig.HttpServerUrl + "/iconmng/iconAddScore", args, OnRespondActionCommon);
        }

        /// <summary>
        /// Creates the icon on the server under the given category with a fixed default name, then
        /// builds the bean from the returned "data" object.
        /// </summary>
        public static BeanIcon NewIcon(string categoryid)
        {
            BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
            args.Put("category", categoryid);
            args.Put("name", "新增图标");
            // The response is returned directly rather than through a callback, so the caller
            // waits for the server. ChkNetRespond yields null when it rejects the reply, and the
            // method then returns null.
            Cjson json = Cjson.ChkNetRespond(HttpSyncUtils.RequestByPost(BRAVATIXConfig.HttpServerUrl + "/iconmng/iconAdd", args));
            if (json != null)
            {
                json = json.GetJsonObject("data");
                var bean = new BeanIcon();
                bean.FromJson(json);
                return bean;
            }
            return null;

        }

    }
}
