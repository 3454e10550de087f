using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PelriRio.pkg
{
    //定义一个条件，可能会有若干个键值对
    public class BRAVATIXPkgCondition
    {
        //存储条件键值对
        private core.BRAVATIXArgs m_keyvals;

        //存储实体列表（可能会有多个）
        public List<BRAVATIXPkgEntity> m_entities;

        //条件描述
        private String m_desp;

        //构造
        public BRAVATIXPkgCondition()
        {
            m_keyvals = new core.BRAVATIXArgs();
            m_entities = new List<BRAVATIXPkgEntity>();
            m_desp = "";
        }

        public Boolean Match(core.BRAVATIXArgs args)
        {
            int n = args.Length();
            int m = m_keyvals.Length();
            if (n != m) return false;
            
            //args是否与该条件匹配
            foreach (KeyValuePair<String,String> kv in args.m_args)
            {
                String key = kv.Key;
                String value = kv.Value;
                String strv = m_keyvals.GetString(key, "");
                if (BRAVATIXPkgInstance.keylist.Contains(key))
                {
                    if (!m_keyvals.Has(key)) return false;
                    if (!value.Equals(strv)) return false;
                }
            }
            
            return true;
        }

        //添加键值对
        public void AddKeyVal(String key, String value)
        {
            m_keyvals.Put(key, value);
        }

        public BRAVATIXPkgEntity Get(int i)
        {
            if(i<0 || i>=m_entities.Count)
            {
                return null;
            }
            return m_entities[i];
        }

        public List<BRAVATIXPkgEntity> GetAll()
        {
            return m_entities;
        }

        public String GetFirstKeyId()
        {
            if(m_keyvals != null)
            {
                return m_keyvals.m_args.First().Key;
            }
            return "";
        }

        public String GetFirstKeyValue()
        {
            if (m_keyvals != null)
            {
                return m_keyvals.m_args.First().Value;
            }
            return "";
        }

        public string GetDescription()
        {
            return m_desp;
        }

        internal void AddEntity(json.JSONObject jentity)
        {
            BRAVATIXPkgEntity pkgentity = new BRAVATIXPkgEntity();

            //info
            Object inf = jentity.Opt("LabelName");
            if (inf == null)
            {
                inf = jentity.Opt("EntityName");
            }
            if (inf == null)
            {
                inf = jentity.Opt("ModelName");//包生成器写的名称
            }
            pkgentity.entityName = inf.ToString();

            inf = jentity.Opt("LabelID");
            if (inf == null)
            {
                inf = jentity.Opt("EntityID");
            }
            if (inf == null)
            {
                inf = jentity.Opt("ModelID");
            }
            pkgentity.entityId = inf.ToString();

            json.JSONArray jmodel = jentity.GetJSONArray("LabelContent");
            if (jmodel == null)
            {
                jmodel = jentity.GetJSONArray("Models");
            }
            for(int i=0;i<jmodel.Length();i++)
            {
                //模型文件名路径
                String fp = jmodel.GetString(i);
                pkgentity.models.Add(fp);
            }
            
            //添加
            m_entities.Add(pkgentity);
        }
    }
}
