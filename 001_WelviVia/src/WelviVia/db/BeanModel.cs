/*
 * Holds one label template, filled from one of three sources: a ModelInfo database row
 * (FromDataRow), a template listing or detail record in JSON (FromJson, FromJsonDetail), or a
 * cloud file entry (the Cjson constructor). Values a view binds to are properties that raise
 * OnPropertyChanged on change. Most other data sits in public fields or behind get/set method
 * pairs, and these raise no notification. CheckSync compares the local MD5 and date with the cloud
 * MD5 and time and stores the outcome in flag as one of the FILE_* codes. setCloudMd5 is the only
 * writer of cloudMd5 and left-pads it to at least 32 characters.
 */
using System.ComponentModel;
using System.Data;
using System.Drawing;
using WelviVia.gl;
using PelriRio;
using PelriRio.Utils;

namespace WelviVia.db {
    public class BeanModel : BeanBase {

        #region 变量山脉

        /// <summary>
        /// The column list covers every column FromDataRow reads, plus others such as printparams,
        /// deleted and shared.
        /// </summary>
        public static string sql = "select modelid,LabelName,LabelSize,LabelRotation,printparams,LocalPath,localMD5,createdate,userid,description,deleted,shared from ModelInfo";

        #endregion

        #region 属性山脉
        public string modelid = "";

        /** 0.文件不存在 1.本地文件最新 2.文件仅在云存在 3.云文件最新 4.文件被删除 5.文件已经同步 **/
        public static int FILE_LOCAL_ONLY = 0;
        /// <summary>
        /// The cloud constructor stores FILE_CLOUD_ONLY or FILE_CLOUD_DELETED in flag. CheckSync
        /// stores FILE_CLOUD_ONLY, FILE_SYNCED, FILE_LOCAL_NEWER or FILE_CLOUD_NEWER.
        /// </summary>
        public static int FILE_LOCAL_NEWER = 1;
        public static int FILE_CLOUD_ONLY = 2;
        public static int FILE_CLOUD_NEWER = 3;
        public static int FILE_CLOUD_DELETED = 4;
        public static int FILE_SYNCED = 5;

        /// <summary>
        /// Plain public fields such as labelName raise no change notification, so a view refresh
        /// needs one of the notifying properties instead.
        /// </summary>
        public string labelName;

        public string labelSize;
        public int labelRotation;
        public int printParams;

        /** 模版描述 **/
        private string _description;
         public string Description { get => _description;
            set {
                if (string.Equals(_description, value, System.StringComparison.Ordinal)) return;
                _description = value;
                OnPropertyChanged(nameof(Description));
            }
        }
        private string _printers;
        public string Printers {
            get => _printers;
            set {
                if (string.Equals(_printers, value, System.StringComparison.Ordinal)) return;
                _printers = value;
                OnPropertyChanged(nameof(Printers));
            }
        }
        public int ipapertype;
        public int density;
        public int speed;
        public int quality;

        /** 标签数量 **/

        public string quantity;

        public string papertype;
        public string material;
        public string id;
        public string code;
        public string category;





        /** 用户区域 **/

        public string userid;


        /** 是否已被删除？1-已删除 0-未删除（不可指定为boolean类型，否者反射时将不可替换） **/
        public int deleted;



        /** 是否已被分享？1-已分享 0-未分享（不可指定为boolean类型，否者反射时将不可替换） **/
        public int shared;

        /** 模版历史记录 
         * 此列非模型对象所有，所以此列不存在数据库，也不应该在每次保存的时候更新
         */
        public bool his;

        /** 模版选择状态（批处理选择） **/
        public bool selected;

        /** 本地文件路径 **/

        public string localPath;

        /** 本地文件md5 **/

        public string localMD5;




        /** 标签日期 **/

        public string labelDate;


        /// <summary>
        /// The backing field _imgbkg is declared near the end of the class. FromJsonDetail may
        /// overwrite this value with LabelPreview when it is empty or starts with the text "null".
        /// </summary>
        public string LabelBkg {
            get {
                return _imgbkg;
            }

            set {
                if (string.Equals(_imgbkg, value, System.StringComparison.Ordinal))
                    return;
                _imgbkg = value;
                OnPropertyChanged(nameof(LabelBkg));
            }
        }



        public string LabelUrl {
            get {
                return _url;
            }

            set {
                if (string.Equals(_url, value, System.StringComparison.Ordinal))
                    return;
                _url = value;
                OnPropertyChanged(nameof(LabelUrl));
            }
        }

        public string LabelPreview {
            get {
                return _preview;
            }

            set {
                if (string.Equals(_preview, value, System.StringComparison.Ordinal))
                    return;
                _preview = value;
                OnPropertyChanged(nameof(LabelPreview));
            }
        }

        #endregion

        public BeanModel() {

        }

        /// <summary>
        /// 云端模版对象用到的地方
        /// </summary>
        /// <param name="json">json数据对象</param>
        public BeanModel(Cjson json)
        {
            modelid = json.GetStr("fileId");
            labelName = json.GetStr("fileName");
            cloudTime = json.GetStr("updTime");
            // This goes through setCloudMd5 so the stored hash is padded to 32 characters before
            // CheckSync compares it.
            setCloudMd5(json.GetStr("md5"));
            LabelBkg = json.GetStr("img");
            price = json.GetStr("price");
            shared = json.GetInt("shared");
            // A JSON flag of 1 gives FILE_CLOUD_ONLY (2), and any other value gives
            // FILE_CLOUD_DELETED (4).
            flag = json.GetInt("flag") == 1 ? FILE_CLOUD_ONLY : FILE_CLOUD_DELETED;

        }
        /// <summary>
        /// 更新描述
        /// </summary>
        /// <param name="description">描述</param>
        public void updateDescription(string description) {
            Description = description;
        }



        /// <summary>
        /// 判断是否满足
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        public bool satisfy(string conditions) {

            return true;
        }





        public void setType(string type) {
            this.type = type;
        }

        public string getType() {
            return type;
        }

        public string GetModelId() {
            return modelid;
        }
        public void SetmodelId(string fileId) {
            this.modelid = fileId;
        }

        public string GetLabelName() {
            return labelName;
        }
        public void setLabelName(string fileId) {
            this.labelName = fileId; ;
        }

        public string getCloudTime() {
            return cloudTime;
        }

        public void setCloudTime(string cloudTime) {
            this.cloudTime = cloudTime;
        }



        public string getCloudMd5() {
            return cloudMd5;
        }



        /// <summary>
        /// 保证md5为32长度
        /// </summary>
        /// <param name="cloudMd5"></param>
        public void setCloudMd5(string cloudMd5) {
            // A null hash becomes "0" and is then padded to 32 zeros. "abc" becomes 29 zeros
            // followed by "abc", and a value already 32 characters or longer is kept unchanged.
            if (cloudMd5 == null) cloudMd5 = "0";
            while (cloudMd5.Length < 32) cloudMd5 = "0" + cloudMd5;
            this.cloudMd5 = cloudMd5;
        }

        public string getFileName() {
            return fileName;
        }
        public void setFileName(string s) {
            fileName = s;
        }

        public string getFilePath() {
            return localPath;
        }
        public void setFilePath(string s) {
            this.localPath = s;

        }

        public string getLocalMd5() {
            return localMD5;
        }
        public void setLocalMd5(string s) {
            this.localMD5 = s;

        }

        public int getFlag() {
            return flag;
        }
        public void setFlag(int flag) {
            this.flag = flag;
        }

        public string getFileSize() {
            return fileSize;
        }
        public void setFileSize(string fileSize) {
            this.fileSize = fileSize;
        }

        public string getFileTime() {
            return labelDate;
        }

        public void setFileTime(string fileTime) {
            this.labelDate = fileTime;
        }

        public string getLabelsize() {
            // An unset size comes back as an empty string instead of null.
            return labelSize == null ? "" : labelSize;
        }

        public void setLabelsize(string labelsize) {
            this.labelSize = labelsize;
        }


        /// <summary>
        /// 同步
        /// <para>由云端的列表添加，需要遍历查询本地文件同步标志</para>
        /// 同步原则
        ///  本地md5空表示文件不存在
        ///  本地与云端相同，表示已经同步?
        ///  本地与云端md5不相同
        ///    1 比较时间(时间控制误差300秒?) 本地新，以本地为主?
        ///    2 否则以云端为主
        /// </summary>
        /// <returns></returns>
        public bool CheckSync() {
            // A missing local hash or local date means there is no usable local copy. The template
            // is then marked as existing only in the cloud, and true is returned.
            if (BRAVATIXString.IsNullOrEmpty(localMD5) || BRAVATIXString.IsNullOrEmpty(labelDate)) {
                setFlag(FILE_CLOUD_ONLY);
                return true;
            }

            // Identical hashes need no action: flag becomes FILE_SYNCED, and this is the only path
            // that returns false.
            if (localMD5.Equals(cloudMd5)) {
                setFlag(FILE_SYNCED);
                return false;
            }
            Clog.V("检查：" + modelid + "-->" + localMD5 + "(" + labelDate + ")," + cloudMd5 + "(" + cloudTime + ")");
            // The times are compared as text with the culture-sensitive String.CompareTo. The
            // order is chronological only when labelDate and cloudTime share one fixed-width
            // format. Equal strings count as local newer.
            if (labelDate.CompareTo(cloudTime) >= 0) {
                setFlag(FILE_LOCAL_NEWER);
            } else {
                setFlag(FILE_CLOUD_NEWER);
            }
            return true;
        }

        /// <summary>
        /// The zone is stored in userid, the same field FromDataRow fills from the userid column.
        /// </summary>
        public void setZone(string s) {
            userid = s;
        }

        public string getZone() {
            return userid;
        }

        public void setTailDirection(string tailDirection) {
            this.tailDirection = tailDirection;
        }
        private string tailDirection;
        public string getTailDirection() {
            return tailDirection;
        }
        public void setPaperdirection(string paperDirection) {
            this.paperDirection = paperDirection;
        }
        private string paperDirection;
        public string getPaperDirection() {
            return paperDirection;
        }

        public string Mark {
            get => _mark;
            set {
                if (string.Equals(_mark, value, System.StringComparison.Ordinal)) return;
                _mark = value;
                OnPropertyChanged(nameof(Mark));
            }
        }

        public int Purchased {
            get => _purchased;
            set {
                if (_purchased == value) return;
                _purchased = value;
                OnPropertyChanged(nameof(Purchased));
            }
        }

        public Bitmap BmpBkg {
            get {
                return _bmpBkg;
            }

            set {
                if (Equals(_bmpBkg, value)) return;
                _bmpBkg = value;
                OnPropertyChanged(nameof(BmpBkg));
            }
        }

        public Bitmap BmpLabel {
            get {
                return _bmpLabel;
            }

            set {
                if (Equals(_bmpLabel, value)) return;
                _bmpLabel = value;
                OnPropertyChanged(nameof(BmpLabel));
            }
        }

        public  string wholeSize;
        public void setWholesize(string size) {
            wholeSize = size;
        }
        public  string getWholeSize() {
            return wholeSize;
        }


        #region  传统方式

        /// <summary>
        /// These are the fields behind the get/set methods and the notifying properties above, and
        /// flag holds one of the FILE_* codes.
        /// </summary>
        private string fileSize, fileName, price, type;

        private string cloudTime, cloudMd5;

        private string _imgbkg, _url, _preview, _mark;

        private int _purchased, flag;

        private Bitmap _bmpBkg, _bmpLabel;

        
        #endregion

        #region 对象转换方法

        internal void FromDataRow( DataRow dr ) {
            // Each column is cast directly. A DBNull in any of these columns makes its cast throw
            // InvalidCastException, leaving the earlier fields already assigned.
            this.modelid = (string)dr[ "modelID" ];
            this.labelName = (string)dr[ "LabelName" ];
            this.labelSize = (string)dr[ "LabelSize" ];
            this.localPath = (string)dr[ "localPath" ];
            this.localMD5 = (string)dr[ "localMD5" ];
            this.Description = (string)dr[ "description" ];
            // createdate is read as a 64-bit integer timestamp and converted to the string that
            // CheckSync later compares with cloudTime.
            long tm = (long)dr[ "createdate" ];
            this.labelDate= BRAVATIXTime.Timestamp2timestr( tm);
            this.userid = (string)dr[ "userid" ];


        }

        internal void FromJson( Cjson json ) {
            // A null JSON object leaves every field unchanged.
            if ( json == null ) {
                return;
            }

            // Unlike FromJsonDetail, this keeps papertype as the raw JSON text and does not set
            // LabelUrl or LabelPreview.
            setType( json.GetStr( "type" ) );

            setLabelName( json.GetStr( "templetName" ) );
            setLabelsize( json.GetStr( "templetSize" ) );
            this.LabelBkg = json.GetStr( "templetPreviewImg" );
            setWholesize( json.GetStr( "size" ) );
            this.Printers= json.GetStr( "printers" );
            setTailDirection( json.GetStr( "tailDirection" ) );
            setPaperdirection( json.GetStr( "paperDirection" ) );
            category = json.GetStr( "category" );
            material = json.GetStr( "material" );
            papertype = json.GetStr( "papertype" );
            quantity = json.GetStr( "quantity" );
            code = json.GetStr( "code" );
            id = json.GetStr( "id" );
            this.Description = json.GetStr( "description" );
        }

        public void FromJsonDetail(Cjson json) {

            setLabelName(json.GetStr("templetName"));
            setLabelsize(json.GetStr("templetSize"));
            setWholesize(json.GetStr("size"));
            this.LabelUrl = json.GetStr("url");
            this.LabelBkg = json.GetStr("templetPreviewImg");
            this.LabelPreview =  json.GetStr( "previewurl" ) ;
            // With no preview URL, one is derived. A LabelUrl that contains "?" becomes the
            // server's /img endpoint with the part before "?" as its url argument, so
            // "files/a.lbl?v=2" gives HttpServerUrl + "/img?url=files/a.lbl". Without "?", the
            // background image is used, and with neither the preview is empty.
            if ( BRAVATIXString.IsNullOrEmpty(this.LabelPreview)) {
                int p = this.LabelUrl.IndexOf( "?" );
                string s = "";
                if ( p >= 0 ) {
                    s = BRAVATIXConfig.HttpServerUrl + "/img?url=" + this.LabelUrl.Substring( 0 , p );
                } else if ( !BRAVATIXString.IsNullOrEmpty( LabelBkg ) ) {
                    s = LabelBkg ;
                }
                this.LabelPreview = s;
            } else if ( BRAVATIXString.IsNullOrEmpty(LabelBkg) || LabelBkg.StartsWith( "null")) {
                this.LabelBkg = LabelPreview;
            }
            this.Printers =json.GetStr( "printers" );
            setPaperdirection(json.GetStr("paperDirection"));
            this.category = json.GetStr( "category" );
            this.quantity = json.GetStr( "quantity" );
            this.material = json.GetStr("material");
            setPaperdirection(json.GetStr( "paperDirection" ));
            papertype = json.GetStr( "papertype" );
            setTailDirection(json.GetStr( "tailDirection" ));
            // The two known Chinese paper names map to localized text. Any other value, including
            // an empty one, becomes the T_BlackHolePaper text.
            if ("间隙纸".Equals(papertype)) {
                papertype = LangUse.Get( "T_SpacerPaper" );
            } else if ("连续纸".Equals(papertype)) {
                papertype = LangUse.Get("T_ContinuePaper");
            } else {
                papertype = LangUse.Get("T_BlackHolePaper");
            }

            this.Description = json.GetStr("description") ;
            this.code = json.GetStr("code");
            this.id = json.GetStr("id");
        }
        #endregion
    }
}
