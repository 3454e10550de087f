/*
 * Data holders for tables bound to a package. BeanPkgBindBase carries the table name, title,
 * record count and position, description, creation time, the loaded DataTable and a BindType;
 * BeanPkgBindFile adds a source path, converter id and target fields, and BeanPkgBindTable adds a
 * loaded flag. KMVarBindTable1 repeats only the name, title and record fields and is not part of
 * this hierarchy.
 */
using System.Data;
using PelriRio.Utils;

namespace WelviVia.Page.P_PkgUse {
    public class KMVarBindTable1 {
        public string TableName {
            get; set;
        }
        public string TableTitle {
            get; set;
        }
        public int RecordNum {
            get; set;
        }
        public int RecordPos {
            get; set;
        }
    }

    public class BeanPkgBindBase {
        public string UUID {
            get; set;
        }
        public string TableName {
            get; set;
        }
        public string TableTitle {
            get; set;
        }
        public int RecordNum {
            get; set;
        }
        public int RecordPos {
            get; set;
        }

        public string Description {
            get; set;
        }
        public string CreateTime {
            get; set;
        }

        public DataTable DataTable {
            get; set;
        }

        public BindType BindType {
            get; set;
        }

        public bool IsSelected { get; set; }
    }
    public class BeanPkgBindFile : BeanPkgBindBase {
        public string SrcPath {
            get; set;
        }
        public string TransId {
            get; set;
        }
        public string TargetFlds {
            get; set;
        }
    }
    public class BeanPkgBindTable : BeanPkgBindBase {
        public bool IsLoaded {
            get; set;
        }
    }
}
