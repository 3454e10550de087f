/*
 * Describes one project package for data binding, and each property setter skips unchanged values
 * and raises PropertyChanged. The same fields can be loaded from a prefixed header file
 * (ReadFromSqlFile), from a plain one-field-per-line file (ReadFromFile) or from a server JSON
 * object (FromJson). WriteToFile saves them back. The two file forms list fields in the same
 * order, except that ReadFromSqlFile expects the image before the date and strips one leading
 * character from every line. Both file forms store the description and the image as Base64 text.
 */
using WelviVia.gl;
using PelriRio.json;
using PelriRio.net;
using PelriRio.Utils;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;

namespace WelviVia.pkg.bean
{
    public class BeanPkgProjectUse : INotifyPropertyChanged
    {
        public string PkgID
        {
            get => _pkgid;
            set
            {
                // The two-argument string.Equals compares by value and accepts nulls, so assigning
                // the same text again raises no event.
                if (string.Equals(_pkgid, value)) return;
                _pkgid = value;
                OnPropertyChanged("PkgID");
            }
        }

        public string PkgName
        {
            get => _pkgname;
            set
            {
                if (string.Equals(_pkgname, value)) return;
                _pkgname = value;
                OnPropertyChanged("PkgName");
            }
        }
        public string PkgTitle
        {
            get => _pkgtitle;
            set
            {
                if (string.Equals(_pkgtitle, value)) return;
                _pkgtitle = value;
                OnPropertyChanged("PkgTitle");
            }
        }
        public string PkgVersion
        {
            get => _pkgversion;
            set
            {
                if (string.Equals(_pkgversion, value)) return;
                _pkgversion = value;
                OnPropertyChanged("PkgVersion");
            }
        }
        public string PkgPartner { get => _pkgpartner; set { if (string.Equals(_pkgpartner, value)) return; _pkgpartner = value; OnPropertyChanged("PkgPartner"); } }
        public string PkgDescription { get => _pkgdescription; set { if (string.Equals(_pkgdescription, value)) return; _pkgdescription = value; OnPropertyChanged("PkgDescription"); } }
        public string PkgPrinters { get => _pkgprinters; set { if (string.Equals(_pkgprinters, value)) return; _pkgprinters = value; OnPropertyChanged("PkgPrinters"); } }
        public string PkgAuthor { get => _pkgauthor; set { if (string.Equals(_pkgauthor, value)) return; _pkgauthor = value; OnPropertyChanged("PkgAuthor"); } }
        public string PkgDateTime { get => _pkgdatetime; set { if (string.Equals(_pkgdatetime, value)) return; _pkgdatetime = value; OnPropertyChanged("PkgDateTime"); } }
        /// <summary>
        /// Bitmap has no value equality, so this compares references. Assigning a new bitmap with
        /// identical pixels still raises PkgImage.
        /// </summary>
        public Bitmap PkgImage { get => _pkgimage; set { if (Equals(_pkgimage, value)) return; _pkgimage = value; OnPropertyChanged("PkgImage"); } }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Reads eight lines in a fixed order, using the encoding that BRAVATIXFile.GetEncodeType
        /// detects. A missing or empty line makes Substring throw. The empty catch absorbs that and
        /// any other error, and because SetAll runs only after every read, the object keeps its
        /// previous values.
        /// </summary>
        public void ReadFromSqlFile(string sqlFile)
        {
            try
            {
                Encoding encode = BRAVATIXFile.GetEncodeType(sqlFile);
                using (StreamReader sr = new StreamReader(sqlFile, encode))
                {
                    var id = sr.ReadLine().Substring(1);
                    var name = sr.ReadLine().Substring(1);
                    var version = sr.ReadLine().Substring(1);
                    var partner = sr.ReadLine().Substring(1);
                    var description = BRAVATIXString.FromBase64(sr.ReadLine().Substring(1));
                    var printers = sr.ReadLine().Substring(1);
                    // If decoding throws here, the date line is never read and nothing is
                    // assigned.
                    var image = BRAVATIXBitmap.Base64ToBitmap(sr.ReadLine().Substring(1));
                    var datetime = sr.ReadLine().Substring(1);
                    SetAll(id, name, version, partner, description, printers, datetime, image);

                    sr.Close();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Takes the values only after the whole file was read, so a failed read leaves the old ones.
        /// </summary>
        private void SetAll(string id, string name, string version, string partner, string description, string printers, string datetime, Bitmap image)
        {
            this.PkgID = id;
            this.PkgName = name;
            this.PkgVersion = version;
            this.PkgPartner = partner;
            this.PkgDescription = description;
            this.PkgPrinters = printers;
            this.PkgDateTime = datetime;
            // Each setter raises its own event, so a load sends one notification for each field
            // that actually changed.
            this.PkgImage = image;
        }

        /// <summary>
        /// Expects exactly the layout WriteToFile produces, in UTF-8 with no prefix character.
        /// Unlike ReadFromSqlFile, a short file does not fail at ReadLine. Missing lines read as
        /// null and are passed on as null to the decoders and to SetAll.
        /// </summary>
        public void ReadFromFile(string path)
        {
            try
            {
                using (StreamReader sr = new StreamReader(path, Encoding.GetEncoding("utf-8")))
                {
                    var id = sr.ReadLine();
                    var name = sr.ReadLine();
                    var version = sr.ReadLine();
                    var partner = sr.ReadLine();
                    var description = BRAVATIXString.FromBase64(sr.ReadLine());
                    var printers = sr.ReadLine();
                    var datetime = sr.ReadLine();
                    var imgdata = sr.ReadLine();
                    var image = BRAVATIXBitmap.Base64ToBitmap(imgdata);
                    SetAll(id, name, version, partner, description, printers, datetime, image);

                    sr.Close();
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Overwrites the file in UTF-8, one field per line, in the order ReadFromFile expects.
        /// PkgTitle and PkgAuthor are not written, so a save-and-load round trip loses them.
        /// Plain-text fields must not contain line breaks, or every later field shifts on reading.
        /// Any exception returns false, possibly after a partial write.
        /// </summary>
        public bool WriteToFile(string path)
        {
            try
            {
                using (StreamWriter sr = new StreamWriter(path, false, Encoding.GetEncoding("utf-8")))
                {
                    sr.WriteLine(PkgID);
                    sr.WriteLine(PkgName);
                    sr.WriteLine(PkgVersion);
                    sr.WriteLine(PkgPartner);
                    sr.WriteLine(BRAVATIXString.ToBase64(PkgDescription));
                    sr.WriteLine(PkgPrinters);
                    sr.WriteLine(PkgDateTime);
                    var imgdata = BRAVATIXBitmap.BitmapToBase64String(PkgImage);
                    sr.WriteLine(imgdata);

                    sr.Close();
                }
                return true;
            }
            catch
            {
                return false;
            }


        }

        /// <summary>
        /// Maps server field names onto the properties, and the project name fills both PkgTitle
        /// and PkgName. Here the description arrives as plain text, not Base64, and the image is
        /// fetched from imageUrl within this call.
        /// </summary>
        internal void FromJson(JSONObject jj)
        {
            PkgTitle = jj.GetString("projectName");
            PkgID = jj.GetString("pid");
            PkgName = PkgTitle;
            PkgDescription = jj.GetString("mark");
            PkgPrinters = jj.GetString("printers");
            PkgPartner = jj.GetString("partnerId");
            PkgAuthor = jj.GetString("partnerName");
            PkgDateTime = jj.GetString("updateTime");
            PkgImage = BRAVATIXBitmap.LoadBmpFromUrl(jj.GetString("imageUrl"));
            PkgVersion =  jj.GetString("lastversion");
        }
        /// <summary>
        /// Backing fields; change them only through the properties so that bindings are notified.
        /// </summary>
        private string _pkgid;
        private string _pkgname;
        private string _pkgtitle;
        private string _pkgversion;
        private string _pkgpartner;
        private string _pkgdescription;
        private string _pkgprinters;
        private string _pkgauthor;
        private string _pkgdatetime;
        private Bitmap _pkgimage;
    }
}
