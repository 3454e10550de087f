/*
 * Data holder for a package entity that extends BeanFile with entity id, name and spec, model id,
 * name and content, preview content, and the bind type both as a BindType value and as a string,
 * which are set independently of each other.
 */
using WelviVia.cloud;
using PelriRio.Utils;

namespace WelviVia.Page.P_PkgUse {
    public class BeanPkgEntity : BeanFile {
        public string EntityID {
            get; set;
        }
        public string EntityName {
            get; set;
        }
        public string EntitySpec {
            get; set;
        }

        public string ModelId {
            get; set;
        }
        public string ModelName {
            get; set;
        }

        public string ModelContent {
            get; set;
        }

        public string PreviewContent {
            get; set;
        }
        public BindType BindType {
            get; set;
        }

        public string BindTypeStr {
            get; set;
        }
    }
}
