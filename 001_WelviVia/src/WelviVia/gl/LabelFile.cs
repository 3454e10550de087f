/*
 * Loads, creates, saves and registers label designs. LoadFileInner chooses a reader by source and
 * extension: http URLs are streamed, .xml files are parsed whole, .png files become a label sized
 * from the bitmap, and other paths are read as .xlsd. The .xlsd readers accept two layouts: a
 * whole XML document, recognised by a '<' on the first line, or a line layout of name,
 * width|height, label XML, base64 preview and optional data XML, which is the layout
 * SaveLabelToFileAndDB writes. Failed loads return null and leave a message in the shared static
 * errstr, which the public loaders display. Saving can also record the file, with its MD5, in the
 * model database.
 */
using System;
using System.IO;
using System.Xml;
using System.ComponentModel;
using System.Windows;
using System.Net;
using PelriRio.Utils;
using PelriRio.dialog;
using PelriRio.core;
using WelviVia.dialog;
using System.Windows.Media;
using PelriRio.core.xmlfilter;
using WelviVia.db;
using WelviVia.cloud;

namespace WelviVia.gl {
    class LabelFile {
        /// <summary>
        /// Static and never cleared, so it holds the message from the most recent failure that set
        /// it, from whichever call that was.
        /// </summary>
        static string errstr = "";
        /// <summary>
        /// Returns only the label model; bSilent suppresses the message box on failure. Exceptions
        /// thrown while reading are not caught here.
        /// </summary>
        public static LabelModel LoadFromFile(string fileName,bool  bSilent=false) {
            LabelFileInfo info = LoadFileInner(fileName);
            if (info == null) {
                if (!bSilent) {
                    WpfMsgBox.Show(errstr);
                }
                return null;
            }
            return info.label;
        }
        /// <summary>
        /// Any string not starting with "http" is treated as a local path by LoadFileInner; an
        /// unreachable URL throws from WebClient instead of returning null.
        /// </summary>
        public static LabelModel LoadFromUrl(string url) {
            LabelFileInfo info = LoadFileInner(url) ;
            if (info == null) {
                WpfMsgBox.Show(errstr);
                return null;
            }
            return info.label;
        }

        /// <summary>
        /// Extension checks are case-sensitive, so ".XML" or ".XLSD" falls through to the plain
        /// bitmap branch.
        /// </summary>
        public static System.Drawing.Bitmap LoadPreviewImage(string fileName) {
            if (!File.Exists(fileName)) {
                errstr = "预览图文件不存在！";
                return null;
            }
            LabelFileInfo info;
            if (fileName.EndsWith(".xml")) {
                
                info = OpenXmlFile(fileName);
                if (info == null || info.label == null) {
                    return null;
                }
                // The XML label is fully loaded and rendered in preview mode, because an .xml file
                // stores no ready-made preview.
                info.label.Eval_preview();
                System.Drawing.Bitmap imgPreview = info.label.BuildLabelPrintBitmap(BuildMode.PREVIEW, 0f, 0f, 0f, 0f);
                return imgPreview;
            } else if (fileName.EndsWith(".xlsd")) {
                using (StreamReader sr = new StreamReader(fileName))
                try {
                 
                    // Skips the name, the width|height line and the label XML; the fourth line
                    // holds the base64 preview written by SaveLabelToFileAndDB. Any failure while
                    // reading or decoding returns null.
                    sr.ReadLine();
                    sr.ReadLine();
                    sr.ReadLine();
                    System.Drawing.Bitmap imgPreview = BRAVATIXBitmap.Base64ToBitmap(sr.ReadLine());
                    return imgPreview;
                } catch (Exception) {
              
                    return null;
                } 
            } else {
                return BRAVATIXBitmap.LoadBmpFromFile(fileName);
                
            }
        }

        /// <summary>
        /// The "http" prefix check also covers https. For URLs, ".xml" anywhere in the text selects
        /// the XML reader; for local paths, only the file ending does.
        /// </summary>
        private static LabelFileInfo LoadFileInner(string fileName,bool bLoadImg=false) {
            LabelFileInfo info = null;
            if (fileName.StartsWith("http")) {
                // The client and the reader are disposed after the chosen parser finishes,
                // whichever branch runs.
                using (WebClient wc = new WebClient())
                using (StreamReader sr = new StreamReader(wc.OpenRead(fileName)))
                if (fileName.Contains(".xml")) {
               
                    info = OpenXmlStream(sr);
                } else {
                    info = OpenXlsdStream( sr);
                }
            } else {
                if (!File.Exists(fileName)) {
                    // The missing-file message is a localized template with the path inserted.
                    errstr = String.Format(LangUse.Get("FileNotExist"), fileName);
                    return null;
                }
                if (fileName.EndsWith(".xml")) {
                    info = OpenXmlFile(fileName);
                } else if (fileName.EndsWith(".png")) {
                    info = new LabelFileInfo();
                    System.Drawing.Bitmap bmp = BRAVATIXBitmap.LoadBmpFromFile(fileName);
                    if (bmp == null) {
                        return null;
                    }
                    info.imgpreview = bmp;

                    // The label size is the pixel size divided by 8, about 203 dpi in millimetres:
                    // a 640×480 PNG gives an 80×60 label with the image as its background.
                    info.label = new LabelModel("", bmp.Width/8f, bmp.Height/8f) {
                        BkgContent = BRAVATIXBitmap.BitmapToBase64String(bmp)
                    };
                    info.labelName = fileName;
                    // Returns early, so the preview step below never runs for PNGs; the bitmap is
                    // already set as the preview.
                    return info;
                } else {
                    info = OpenXlsdFile(fileName);
                  
                }
            }
            // A preview is rendered only on request and only when the file did not supply one, as
            // happens for .xml and whole-XML .xlsd files.
            if (info != null && info.label != null && info.imgpreview == null && bLoadImg) {
                info.label.Eval_preview();
                info.imgpreview = info.label.BuildLabelPrintBitmap(BuildMode.PREVIEW, 0f, 0f, 0f, 0f);
            }
            return info;
        }


        private static LabelFileInfo OpenXlsdFile(string FileName) {

            using (StreamReader sr = new StreamReader(FileName)) {
                return OpenXlsdStream(sr);
            }
        }

    
     
        /// <summary>
        /// Each validation failure sets isErr and returns, and the finally block then writes errstr
        /// and the log once. A null result from LoadFromStr, or an exception, does not set isErr.
        /// </summary>
        private static LabelFileInfo OpenXlsdStream(StreamReader sr) {
            bool isErr = false;
            try {
                LabelFileInfo info = new LabelFileInfo();
                info.labelName = sr.ReadLine();
                if (string.IsNullOrEmpty(info.labelName)) {
                    isErr = true;
                    return null;
                }
                //新格式
                if (info.labelName.Contains("<")) {
                    // A '<' on the first line marks the whole-XML layout; name and id then come
                    // from the parsed label instead of the first line.
                    LabelModel lbx = LoadWholeXml(info.labelName, sr);
                    if (lbx == null) {
                        isErr = true;
                        return null;
                    }
                    info.labelName = lbx.LabelName;
                    info.labelId = lbx.ModelId;
                    info.label = lbx;
                    return info;
                }
                string aline = sr.ReadLine();
                if (string.IsNullOrEmpty(aline)) {
                    isErr = true;
                    return null;
                }
                // The second line must be exactly two parts: "80|60" gives 80 by 60, while "80x60"
                // or "80|60|5" is rejected. Parsing uses the current culture.
                string[] strs = aline.Split('|');
                if (strs.Length != 2) {
                    isErr = true;
                    return null;
                }
                if (!float.TryParse(strs[0], out info.width) || !float.TryParse(strs[1], out info.height)) {
                    // This path shows a message box in addition to setting errstr through the
                    // finally block.
                    WpfMsgBox.Show(LangUse.Get("LabelFileErr"));
                    isErr = true;
                    return null;
                }
                // Zero or negative sizes are rejected, so "0|60" fails.
                if (info.width <= 0f || info.height <= 0f) {
                    isErr = true;
                    return null;
                }
                aline = sr.ReadLine();
                if (string.IsNullOrEmpty(aline)) {
                    isErr = true;
                    return null;
                }
                LabelModel label = new LabelModel(info.labelName, info.width, info.height);
                string base64 = sr.ReadLine();
                info.imgpreview = BRAVATIXBitmap.Base64ToBitmap(base64);
                string xmlData = sr.ReadLine();
                // The reader is closed after the fifth line, so anything after it is ignored.
                sr.Close();
                // The label built above is replaced by whatever LoadFromStr returns from the third
                // line's XML.
                label = label.LoadFromStr(aline);
                if (label == null) {
                    return null;
                }
                info.labelId = label.ModelId;
                info.label = label;
                // Data XML is parsed only when it starts with '<'; a parse error is just logged,
                // and an empty table is not attached.
                if (!string.IsNullOrEmpty(xmlData) && xmlData.StartsWith("<")) {
                    try {
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(xmlData);
                        meltaToProtoType mbProto = new meltaToProtoType();
                        var dataset = mbProto.FrmXml(doc);
                        if (dataset != null && dataset.Rows.Count > 0) {
                            label.dataSet = dataset;
                        }
                    } catch (Exception) {
                        Clog.V("Err:解析 xmldata");
                    }
                }
                return info;
            } finally {
                if (isErr) {
                    errstr = LangUse.Get("LabelFileErr");
                    Clog.V("文件" + errstr);
                }
            }
        }
     
        private static LabelFileInfo OpenXmlFile(string FileName) {
            using (StreamReader sr = new StreamReader(FileName)) {
                return OpenXmlStream(sr);
            }
        }

        /// <summary>
        /// Reads the whole stream as one XML label. An empty file shows a message and returns null
        /// without setting errstr.
        /// </summary>
        private static LabelFileInfo OpenXmlStream(StreamReader sr) {
            LabelFileInfo info = new LabelFileInfo();
            string xml = sr.ReadToEnd();
           
            if (string.IsNullOrEmpty(xml)) {
                WpfMsgBox.Show(LangUse.Get("LabelFileErr"));

                return null;
            }
            LabelModel label = new LabelModel("",100f,100f);
            label = label.LoadFromStr(xml);               
            // labelName and labelId are left unset here, so CheckFile reports them as null for
            // .xml files.
            info.label = label;
            return info;
        }

        

        /// <summary>
        /// Gives one of three results: a filled item; a placeholder item with an empty id and a
        /// fixed error name when loading returns null; or null when loading throws. The path is set
        /// only on success.
        /// </summary>
        public static LabelItem CheckFile(string FileName,bool bLoadImg=false) {
            try {
                LabelItem item = new LabelItem();
                LabelFileInfo info = LoadFileInner(FileName,bLoadImg);
                if (info != null) {
                    item.labelId = info.labelId;
                    item.labelName = info.labelName;
                    item.imgpreview = info.imgpreview;
                    item.path = FileName;
                } else {
                    item.labelId = "";
                    item.labelName = "错误的标签文件";
                }
                return item;
            } catch(Exception e) {
                Clog.V(e.Message);
                return null;
            }
        }

       

        

        /// <summary>
        /// Builds a blank label from a model's size text and print settings. Without a model, or
        /// when the size cannot be split, the size stays at the 80×60 default and no tail is set.
        /// </summary>
        public static LabelModel CreateLabelByTemplate(BeanModel model) {
            float page_width =80f;
            float page_height=60f;
            float tail_len = 0;
            int style = 0;
            int tailpos = 0;
            int paperdir = 0;
            string label_name;
            if (model != null) {

                // The size text is "WxH" with an optional "+tail": "80x60mm+5mm" gives a tail of 5
                // and then a width of 80 and a height of 60, each with its "mm" suffix cut off.
                string[] bkginfo = model.getLabelsize().Split('+');
                if (bkginfo.Length > 1) {
                    if (bkginfo[1].Contains("mm")) {
                        bkginfo[1] = bkginfo[1].Substring(0, bkginfo[1].IndexOf("mm"));
                    }
                    tail_len = BRAVATIXString.Str2Float(bkginfo[1]);
                }
                // Width and height may be separated by 'x' or '*'.
                string[] whinfo = bkginfo[0].Split('x', '*');
                if (whinfo.Length > 1) {
                    string whStr = whinfo[0], hhStr = whinfo[1];
                    if (whStr.Contains("mm")) {
                        whStr = whStr.Substring(0, whStr.IndexOf("mm"));
                    }
                    if (hhStr.Contains("mm")) {
                        hhStr = hhStr.Substring(0, hhStr.IndexOf("mm"));
                    }

                    page_width = BRAVATIXString.Str2Float(whStr);
                    page_height = BRAVATIXString.Str2Float(hhStr);
                    
                }
                // A non-zero tail selects style 1; the tail position is 1 only when the model's
                // tail direction equals the fixed text, otherwise 0.
                if (tail_len != 0) {
                    style = 1;
                    tailpos= "右下".Equals(model.getTailDirection()) ? 1 : 0;
                }
                paperdir = BRAVATIXString.Str2Int(model.getPaperDirection(), 0);
                label_name = model.GetLabelName();

            } else {
                label_name = LangUse.Get("UNNAMED_LABEL");
            }
            LabelModel ret = new LabelModel(label_name, page_width, page_height) {
              
                Style=style,TailLength=tail_len,TailPos=tailpos
            };
            string printerinfo = "";
            string printertype = "";
            // Only the first of the comma-separated printers is used, and its type is derived from
            // it; without printers, empty strings are passed to AddPrinter.
            if (model != null && !BRAVATIXString.IsNullOrEmpty(model.Printers)) {
                printerinfo = model.Printers.Split(',')[0];
                printertype = PrinterInfo.ToPrinterType(printerinfo);
            }
            ret.AddPrinter(printertype,printerinfo,paperdir,0f,0f,0);     
            if (model != null) {
                ret.PaperType = model.ipapertype;
                ret.PrintDensity = model.density;
                ret.PrintSpeed = model.speed;
                ret.PrintQuality = model.quality;
              
            }               
           
            ret.RfidUse = false;
            // Fixed defaults for a new label: 203 dpi, no RFID, CPCL mode 0 and no mirroring.
            ret.PageDpi = 203f;
            ret.CpclMode = 0;
            ret.MirrorMode = 0;
            //paper
            ret.paperInfo.PaperName = "自定义";
            ret.paperInfo.Cols=1;
            ret.paperInfo.Rows=1;
            ret.paperInfo.MarginLeft=0f;
            ret.paperInfo.MarginTop=0f;
            ret.paperInfo.MarginRight=0f;
            ret.paperInfo.MarginBottom=0f;
            ret.paperInfo.PaperHeight= page_height;
            ret.paperInfo.PaperWidth=page_width;
            ret.paperInfo.ColSpace=0f;
            ret.paperInfo.ColSpace=0f;
            ret.paperInfo.RowSpace=0f;
            ret.paperInfo.LabelDirection=0;
            // A model background bitmap is stored as base64 and flagged as an original bitmap.
            if (model!=null && model.BmpBkg != null) {
                ret.BkgContent = BRAVATIXBitmap.BitmapToBase64String(model.BmpBkg);
                ret.IsOriginBMP = true;
            }
            return ret;
        }
        /// <summary>
        /// Fills in a missing id, and a missing name from the file name, then stamps the update
        /// time and position before writing. A generated path is passed back through labelPath.
        /// </summary>
        public static bool SaveLabelToFileAndDB(LabelModel lb,ref string labelPath,bool inDB) {
            if (BRAVATIXString.IsNullOrEmpty(lb.ModelId)) {
                lb.ModelId = BRAVATIXString.GenUID();
            }
            if (BRAVATIXString.IsNullOrEmpty(lb.LabelName)&&!BRAVATIXString.IsNullOrEmpty(labelPath)) {
                lb.LabelName = BRAVATIXFile.GetBaseNameWithoutExt(labelPath);
            }
            lb.UpdateTime = BRAVATIXTime.GetLongTimeStr();
            lb.UpdatePos = BRAVATIXLocation.GetPosition();
            
            try {
                if (BRAVATIXString.IsNullOrEmpty(labelPath)) {
                    string userlabelpath = BRAVATIXConfig.GetUserLabelPath();
                    if (!Directory.Exists(userlabelpath)) {
                        Directory.CreateDirectory(userlabelpath);
                    }
                    // The directory text is joined directly to the id, so it must end with a path
                    // separator.
                    labelPath = userlabelpath + lb.ModelId + ".xlsd";
                }

                string label1Xml = lb.ToXml();
               
                // Overwrites any existing file, using UTF-8 encoding.
                using (StreamWriter sw = new StreamWriter(labelPath, false, System.Text.Encoding.UTF8)) {
                    // .xlsd files get the line layout that OpenXlsdStream reads back; any other
                    // extension gets only the XML line, which OpenXmlStream reads whole.
                    if (labelPath.EndsWith(".xlsd")) {
                        sw.WriteLine(lb.LabelName);
                        sw.WriteLine(lb.Width.ToString() + "|" + lb.Height.ToString());
                    }

                    lb.Eval_preview();
                    sw.WriteLine(label1Xml);
                    if (labelPath.EndsWith(".xlsd")) {
                        lb.UnSelectAll();
                        using (System.Drawing.Bitmap bmpPreview = lb.BuildLabelPrintBitmap(BuildMode.PREVIEW)) {
                            string preoviewBase64 = BRAVATIXBitmap.BitmapToBase64String(bmpPreview);
                            sw.WriteLine(preoviewBase64);
                        }
                        meltaToProtoType mbProto = new meltaToProtoType();
                        // The data line is written only when the table gives non-empty XML;
                        // readers treat a missing fifth line as no data.
                        string xmlDataBase64 = mbProto.ToXml(lb.dataSet);
                        if (!string.IsNullOrEmpty(xmlDataBase64)) {
                            sw.WriteLine(xmlDataBase64);
                        }
                    }
                }
            
                if (inDB) {
                    // The stored size keeps whole units only, joined by "×": 80.5 by 60.9 gives
                    // "80×60". The MD5 is computed from the file just written.
                    string label_size = ((int)lb.Width).ToString() + "×" + ((int)lb.Height).ToString();
                    string md5 = BRAVATIXFile.GetMD5HashFromFile(labelPath);
                    KMDBMain_Model.DBSaveModelInfo(BRAVATIXApplication.GetInstance().GetUserID(), lb.ModelId, lb.Category, lb.LabelName, label_size, lb.printerInfo.PrintDirect, lb.BuildPrintParams(), labelPath, md5, lb.Description);
                }

                return true;
            } catch (Exception e) {
                System.Windows.MessageBox.Show(e.Message);
                return false;
            }
        }
        /// <summary>
        /// Loads the file first, showing a message if it cannot be read; the record's id comes from
        /// the label and its display name is the given name without extension.
        /// </summary>
        public static BeanFile AddFileToDB(string userid, string category, string path, string name) {
            var labf = LabelFile.LoadFromFile(path);
            if (labf == null) {
                return null;
            }
            BeanFile bean = new BeanFile() {
                Category = BRAVATIXString.IsNullOrEmpty(category) ? "" : category,
                FileId = labf.ModelId,
                FilePath = BRAVATIXFile.GetBaseNameWithoutExt(name),
                Path = path
            };
            bean.locmd5 = BRAVATIXFile.GetMD5HashFromFile(bean.Path);
            // The local time is recorded in Unix milliseconds, next to the MD5 of the file on
            // disk.
            bean.loctime = BRAVATIXTime.ToUnixTimeMilliseconds(DateTime.Now);
            KMDBMain_Model.DBSaveModelInfo(userid, bean.FileId, bean.Category, labf.LabelName, labf.GetLabelSpec(), labf.printerInfo.PrintDirect, labf.BuildPrintParams(), bean.Path, bean.locmd5);
            return bean;
        }

        /// <summary>
        /// The downloaded text is re-encoded as UTF-8 into a memory stream so that the same .xlsd
        /// line reader used for files can parse it.
        /// </summary>
        public static LabelModel CreateLabelByModel(BeanModel model) {
            string content = BRAVATIXFile.LoadStringFromUrl(model.LabelUrl);

            byte[] byteArray = System.Text.Encoding.UTF8.GetBytes(content);
            MemoryStream ms = new MemoryStream();
            ms.Write(byteArray, 0, byteArray.Length);
            ms.Seek(0, SeekOrigin.Begin);
            var labelF = LoadXlsdFromStream(new StreamReader(ms));
            if (labelF != null) {
                return labelF.label;
            }
            return null;
        }

        /// <summary>
        /// A label file in the new format is one XML text from its first line on; tabs and line
        /// breaks are dropped before it is loaded.
        /// </summary>
        private static LabelModel LoadWholeXml(string firstLine, StreamReader sr) {
            string txtRead = firstLine + sr.ReadToEnd();
            txtRead = txtRead.Replace("\t", "");
            txtRead = txtRead.Replace("\r\n", "");
            LabelModel lbx = new LabelModel("",100,100);
            return lbx.LoadFromStr(txtRead);
        }

        /// <summary>
        /// Reads the same two layouts as OpenXlsdStream, but sets errstr at each failure, accepts
        /// data XML without a leading '&lt;', and ignores data parse errors without logging them.
        /// </summary>
        private static LabelFileInfo LoadXlsdFromStream(StreamReader streamReader) {
            LabelFileInfo info = new LabelFileInfo();
            info.labelName = streamReader.ReadLine();
            if (string.IsNullOrEmpty(info.labelName)) {
                errstr = LangUse.Get("LabelFileErr");
                return null;
            }
            //新格式
            if (info.labelName.Contains("<")) {
                LabelModel lbx = LoadWholeXml(info.labelName, streamReader);
                info.labelName = lbx.LabelName;
                info.labelId = lbx.ModelId;
                info.label = lbx;
               
                return info;
            }
            string aline = streamReader.ReadLine();
            if (string.IsNullOrEmpty(aline)) {
                errstr = LangUse.Get("LabelFileErr");
                return null;
            }
            string[] strs = aline.Split('|');
            if (strs.Length != 2) {
                errstr = LangUse.Get("LabelFileErr");
                return null;
            }
            if (!float.TryParse(strs[0], out info.width) || !float.TryParse(strs[1], out info.height)) {
                WpfMsgBox.Show(LangUse.Get("LabelFileErr"));
               
                return null;
            }
            if(info.width <= 0 || info.height <= 0) {
                errstr = LangUse.Get("LabelFileErr");
                return null; ;
            }

            aline = streamReader.ReadLine();
            if(string.IsNullOrEmpty(aline)) {
                errstr = LangUse.Get("LabelFileErr");
                return null;
            }
            LabelModel label = new LabelModel(info.labelName, info.width, info.height);
            string base64 = streamReader.ReadLine();
            info.imgpreview = BRAVATIXBitmap.Base64ToBitmap(base64);
            string xmlData = streamReader.ReadLine();
            // Closing here also closes the memory stream passed in by CreateLabelByModel.
            streamReader.Close();
            label = label.LoadFromStr(aline);
            if (label == null) {
                return null;
            }
            info.labelId = label.ModelId;
            info.label = label;
            if (!string.IsNullOrEmpty(xmlData)) {
                try {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(xmlData);
                    meltaToProtoType mbProto = new meltaToProtoType();
                    var dataset = mbProto.FrmXml(doc);
                    if (dataset != null && dataset.Rows.Count > 0) {
                        label.dataSet = dataset;
                    }
                } catch (Exception) {  

                }
            }
            return info;
        }

        /// <summary>
        /// The database record is deleted whether or not the file existed.
        /// </summary>
        internal static void RemoveLabel(string fileId, string path) {
            if (File.Exists(path)) {
                File.Delete(path);
            }
            KMDBMain_Model.DeleteLabel(fileId);
        }
        /// <summary>
        /// The counter lives under CONFIG/LABELIDX and starts at 1; the next value is committed
        /// before returning, so the first call uses 1 and stores 2, and each later call gets a new
        /// number.
        /// </summary>
        internal static string GenUnamedLabelName() {
            IMJini ini = IMJini.GetInstance();
            int idx = ini.GetInt("CONFIG", "LABELIDX", 1);
            ini.PutInt("CONFIG", "LABELIDX", idx + 1).Commit();
            return LangUse.Get("UNNAMED_LABEL") + BRAVATIXString.FormatID("###", idx);
        }
    }
  
    /// <summary>
    /// Label显示项
    /// </summary>
    class LabelItem {
        public string labelName;
        public string labelId;
        public float width;
        public float height;
        public System.Drawing.Bitmap imgpreview;
        public string path;
        internal string CategoryName="";
    }
    /// <summary>
    /// Carries one load's result between the readers; width and height are filled only by the
    /// line-layout .xlsd readers.
    /// </summary>
    class LabelFileInfo {
        public string labelName;
        public string labelId;
        public float width;
        public float height;
        public System.Drawing.Bitmap imgpreview;
        public LabelModel label;
    }
}
