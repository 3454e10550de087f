using System.Collections.Generic;

namespace PelriRio.pkg
{
    //实体相关模型3d打印输出、打包、加载3d场景

    public class BRAVATIXPkgEntity
    {
        public string entityName;
        public string entityId;
        public List<string> models;

        public BRAVATIXPkgEntity()
        {
            models = new List<string>();
        }
    }
}
