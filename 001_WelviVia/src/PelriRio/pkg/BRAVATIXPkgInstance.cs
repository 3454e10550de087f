using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PelriRio.pkg
{
    class BRAVATIXPkgInstance
    {
        public static List<String> keylist;
        public static List<BRAVATIXPkgCondition> listPkgConditions;

        public static void LoadPath(String pkgpath)
        {
            Utils.BRAVATIXFile.g_pkgmode = 1;
            Utils.BRAVATIXFile.g_pkgpath = pkgpath;
            LoadDefault();
        }

        public static void LoadEmbed()
        {
            Utils.BRAVATIXFile.g_pkgmode = 0;
            LoadDefault();
        }

        public static void LoadDefault()
        {
            keylist = new List<String>();
            listPkgConditions = new List<BRAVATIXPkgCondition>();

            //读入基础定义、字段、词组文字
            String smpdefs;
            Utils.Clog.V("初始标签资源表");
            smpdefs = Utils.BRAVATIXFile.LoadStringFromFile("kmlabeltype.json");
            json.JSONArray jsonarray;
            try
            {
                jsonarray = new json.JSONArray(smpdefs);
            }
            catch (Exception e)
            {
                Utils.Clog.V("装入标签资源表：" + e.Message);
                return;
            }
            for (int i = 0; i < jsonarray.Length(); i++)
            {
                //提取一个条件的JSON文本
                json.JSONObject jsonobj = jsonarray.GetJSONObject(i);
                //提取每个元素成为一个Key
                List<string> keys = jsonobj.GetKeys();
                //初始化一个条件
                BRAVATIXPkgCondition condition = new BRAVATIXPkgCondition();

                foreach (String key in keys)
                {
                    if (key.Equals("")) continue;
                    if (key.Equals("fa2105bc-073b-4545-b436-d3d578a2e73f") || key.Equals("entities"))
                    {
                        //提取出实体数组
                        json.JSONArray jsonentities = jsonobj.GetJSONArray(key);
                        for (int j = 0; j < jsonentities.Length(); j++)
                        {
                            json.JSONObject jentity = jsonentities.GetJSONObject(j);
                            condition.AddEntity(jentity);
                        }
                    }
                    else
                    {
                        if (!keylist.Contains(key))
                        {
                            keylist.Add(key);
                        }
                        //该条件的具体值（集合）
                        String value = jsonobj.GetString(key);
                        condition.AddKeyVal(key, value);
                    }
                }
                //加入该条件
                listPkgConditions.Add(condition);
            }
            Utils.Clog.V(String.Format("完成标签资源表构造，共有{0}个资源", listPkgConditions.Count()));
        }

        //在所有条件中寻找匹配的条件实体
        public static List<BRAVATIXPkgEntity> FindLabel(core.BRAVATIXArgs args)
        {
            //尚未装入时，从当前的包(或内嵌资源)装入
            if (listPkgConditions == null)
            {
                LoadDefault();
            }
            for (int i=0;i<listPkgConditions.Count();i++)
            {
                BRAVATIXPkgCondition condition = listPkgConditions[i];
                //遍历
                if(condition.Match(args))
                {
                    return condition.GetAll();
                }
            }
            Utils.Clog.V("无匹配实体");
            return null;
        }
    }
}
