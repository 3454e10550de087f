/*
 * Represents one row of the tblConfig table as a tree node that a view can bind to. The six string
 * properties carry IMJDBField column names and are the persisted data. IsLoaded, IsSelected,
 * IsExpand, Children and ParentNode hold only in-memory tree and view state. Every setter returns
 * early when the new value equals the old one, so OnPropertyChanged fires only on a real change.
 * SaveNew and SaveUpdate write the row through the shared YinIDDBMain instance, and updates use
 * the UUID inherited from BeanBase as the row key.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using PelriRio.core;

namespace WelviVia.db {
    [IMJDBTable(TableName = "tblConfig")]
    public class BeanConfigItem : BeanBase {

        private string _configId;
        private string _parent;
        private string _name;
        private string _title;
        private string _value;
        private string _description;
        private bool _isLoaded;
        private bool _isSelected;
        private bool _isExpand;
        private List<BeanConfigItem> _children;
        private BeanConfigItem _parentNode;

        [IMJDBField(Name = "configid")]
        public string ConfigID {
            get => _configId;
            set {
                // The ordinal comparison counts a change of letter case alone as a change and
                // raises the notification, while assigning null over null raises nothing.
                if (string.Equals(_configId, value, System.StringComparison.Ordinal)) return;
                _configId = value;
                OnPropertyChanged(nameof(ConfigID));
            }
        }

        [IMJDBField(Name = "parent")]
        public string Parent {
            get => _parent;
            set {
                if (string.Equals(_parent, value, System.StringComparison.Ordinal)) return;
                _parent = value;
                OnPropertyChanged(nameof(Parent));
            }
        }

        [IMJDBField(Name = "name")]
        public string Name {
            get => _name;
            set {
                if (string.Equals(_name, value, System.StringComparison.Ordinal)) return;
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        [IMJDBField(Name = "title")]
        public string Title {
            get => _title;
            set {
                if (string.Equals(_title, value, System.StringComparison.Ordinal)) return;
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        [IMJDBField(Name = "value")]
        public string Value {
            get => _value;
            set {
                if (string.Equals(_value, value, System.StringComparison.Ordinal)) return;
                _value = value;
                OnPropertyChanged(nameof(Value));
            }
        }

        [IMJDBField(Name = "description")]
        public string Description {
            get => _description;
            set {
                if (string.Equals(_description, value, System.StringComparison.Ordinal)) return;
                _description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        /// <summary>
        /// IsLoaded, IsSelected and IsExpand are not mapped to any column and track tree state
        /// only, so SaveNew and SaveUpdate never write them.
        /// </summary>
        public bool IsLoaded {
            get => _isLoaded;
            set {
                if (_isLoaded == value) return;
                _isLoaded = value;
                OnPropertyChanged(nameof(IsLoaded));
            }
        }

        public bool IsSelected {
            get => _isSelected;
            set {
                if (_isSelected == value) return;
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        public bool IsExpand {
            get => _isExpand;
            set {
                if (_isExpand == value) return;
                _isExpand = value;
                OnPropertyChanged(nameof(IsExpand));
            }
        }

        public List<BeanConfigItem> Children {
            get => _children;
            set {
                // List does not override Equals, so this is a reference check. Assigning a
                // different list instance notifies even if it has the same items, while adding to
                // or removing from the current list in place raises nothing.
                if (Equals(_children, value)) return;
                _children = value;
                OnPropertyChanged(nameof(Children));
            }
        }

        public BeanConfigItem ParentNode {
            get => _parentNode;
            set {
                if (Equals(_parentNode, value)) return;
                _parentNode = value;
                OnPropertyChanged(nameof(ParentNode));
            }
        }

        internal void Remove() {
        }

        internal void SaveNew() {
            // The insert names no columns, so tblConfig must have exactly these seven columns in
            // this order. Adding or reordering columns breaks this statement.
            string sql = "insert into tblConfig values(@configid,@uuid,@parent,@name,@title,@value,@description)";
            SQLiteParameter[] ps = new SQLiteParameter[] {
                new SQLiteParameter("@configid", DbType.String),
                new SQLiteParameter("@uuid", DbType.String),
                new SQLiteParameter("@parent", DbType.String),
                new SQLiteParameter("@name", DbType.String),
                new SQLiteParameter("@title", DbType.String),
                new SQLiteParameter("@value", DbType.String),
                new SQLiteParameter("@description", DbType.String)
            };
            // Each index must match the position of its parameter in the array above, and ps[1]
            // takes the UUID inherited from BeanBase.
            ps[0].Value = ConfigID;
            ps[1].Value = UUID;
            ps[2].Value = Parent;
            ps[3].Value = Name;
            ps[4].Value = Title;
            ps[5].Value = Value;
            ps[6].Value = Description;

            YinIDDBMain.GetInstance().ExecSQL(sql, ps);
        }

        internal void SaveUpdate() {
            // Rows are found by uuid, and configid and parent are not in the set list. Moving a
            // node under another parent is therefore not persisted here.
            string sql = "update tblConfig set name=@name,title=@title,value=@value,description=@description where uuid=@uuid";
            SQLiteParameter[] ps = new SQLiteParameter[] {
                new SQLiteParameter("@uuid", DbType.String),
                new SQLiteParameter("@name", DbType.String),
                new SQLiteParameter("@title", DbType.String),
                new SQLiteParameter("@value", DbType.String),
                new SQLiteParameter("@description", DbType.String)
            };
            ps[0].Value = UUID;
            ps[1].Value = Name;
            ps[2].Value = Title;
            ps[3].Value = Value;
            ps[4].Value = Description;

            YinIDDBMain.GetInstance().ExecSQL(sql, ps);
        }
    }
}
