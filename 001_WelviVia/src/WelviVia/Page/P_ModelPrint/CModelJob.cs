/*
 * Represents a job record stored in the tbljobs table, with each string property mapped to a
 * column by its IMJDBField attribute. Each setter raises OnPropertyChanged only when the value
 * really changes, so bound views refresh only on real edits.
 */
using System;
using WelviVia.db;
using PelriRio.core;

namespace WelviVia.Page.P_ModelPrint
{
    [IMJDBTable(TableName = "tbljobs")]
    class CModelJob : BeanBase
    {
        [IMJDBField(Name = "name")]
        public string JobName
        {
            get => _jobName;
            set
            {
                // string.Equals compares text by value and treats two nulls as equal, so assigning
                // the same text again raises no notification.
                if (string.Equals(_jobName, value)) return;
                _jobName = value;
                OnPropertyChanged();
            }
        }

        [IMJDBField(Name = "description")]
        public string Description
        {
            get => _description;
            set
            {
                if (string.Equals(_description, value)) return;
                _description = value;
                OnPropertyChanged();
            }
        }

        [IMJDBField(Name = "path")]
        public string Path
        {
            get => _path;
            set
            {
                if (string.Equals(_path, value)) return;
                _path = value;
                OnPropertyChanged();
            }
        }

        [IMJDBField(Name = "user")]
        public string User
        {
            get => _user;
            set
            {
                if (string.Equals(_user, value)) return;
                _user = value;
                OnPropertyChanged();
            }
        }

        private string _jobName;
        private string _description;
        private string _path;
        private string _user;
    }
}
