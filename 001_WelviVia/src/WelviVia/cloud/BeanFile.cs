/*
 * Data holder for one file entry: display metadata, preview images, and local and cloud sync
 * fields. SyncName turns a sync code into a Chinese status label. The HasPic setter keeps HasUrl
 * as its opposite.
 */
using System.Drawing;
using System.Windows.Media.Imaging;

namespace WelviVia.cloud {
    public class BeanFile {
        public BeanFileType TypId { get; set; }
        public string FileId { get; set; }
        public string Name { get; set; }
        public string FilePath { get; set; }
        public string Zone { get; set; }
        public string Category { get; set; }
        public string Spec { get; set; }
        public string Description { get; set; }


        public string UrlPreview { get; set; }
        public string UrlBkg { get; set; }

        public Bitmap ImgBkg { get; set; }
        public BitmapImage PicImg { get; set; }

        public bool HasUrl { get; set; }
        private bool m_HasPic;
        /// <summary>
        /// Setting HasPic always sets HasUrl to the inverse value. Setting HasUrl directly leaves
        /// HasPic alone, so the two can disagree.
        /// </summary>
        public bool HasPic {
            get => m_HasPic;
            set {
                m_HasPic = value;
                HasUrl = !value;
            }
        }

        public string Path { get; set; }
        //同步状态
        public long loctime;
        public string locmd5;
        public string url;
        public string saveurl;
        public long cloudtime;
        public string cloudmd5;
        public int sync;
        public bool shown;

        /// <summary>
        /// These are status codes for the sync field. SyncName matches them only by exact value, so
        /// any other value shows as 未知.
        /// </summary>
        public const int SS_ONLYLOCAL = 0x02;
        public const int SS_ONLYCLOUD = 0x20;
        public const int SS_NEWERLOCAL = 0x13;
        public const int SS_NEWERCLOUD = 0x31;
        public const int SS_SAME = 0x11;
        public const int SS_DELETE = 0x44; //'云'的文件被删除

        /// <summary>
        /// sync starts at 0, which matches none of the SS_ codes, so SyncName reports 未知 until a
        /// status is set.
        /// </summary>
        public BeanFile() {
            shown = false;
            sync = 0;
        }

        internal static string SyncName(int sync) =>
            sync switch
            {
                SS_SAME => "已同步",
                SS_ONLYLOCAL => "只在本机",
                SS_ONLYCLOUD => "只在云端",
                SS_DELETE => "云端删除",
                SS_NEWERCLOUD => "云端更新",
                SS_NEWERLOCAL => "本机更新",
                _ => "未知",
            };
    }
}
