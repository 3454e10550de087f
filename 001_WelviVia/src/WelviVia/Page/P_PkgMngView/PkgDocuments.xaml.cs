/*
 * A WPF user control that lists the documents of one package version from the server and lets the
 * user create, save, delete, reload and upload a file for each. SetPkg must run first, because it
 * sets the package id and version that the list, save and delete requests send. Async callbacks
 * fill or patch MListDoc, which backs VListBoxDoc. Selecting an item sets MCurDoc and rebinds
 * VDocInfo, and the save, delete, refresh and upload handlers act on MCurDoc. Only the upload runs
 * synchronously, and it then triggers a reload of the single document.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.ComponentModel;
using PelriRio.Utils;
using PelriRio.net;
using PelriRio.json;
using WelviVia.gl;
using WelviVia.pkg;
using Microsoft.Win32;
using System.IO;
using System.Runtime.CompilerServices;
using Stylet;

namespace WelviVia.Page.P_PkgMngView
{
    /// <summary>
    /// Interaction logic for PkgDocuments.xaml
    /// </summary>
    public partial class PkgDocuments : UserControl, INotifyPropertyChanged
    {
        #region Props
        // package id, version and project props
        public BeanPkgProject CurPkgProject { get; set; }
        public string CurPkgID { get; set; }
        public int CurVersion { get; set; }

        /// <summary>
        /// Backs VListBoxDoc once OnRespondPkgDocList sets it as ItemsSource, so list box indexes
        /// map one to one onto this collection, which OnChangedDocSelection relies on.
        /// </summary>
        public BindableCollection<BeanPkgDocument> MListDoc { get; set; } = new BindableCollection<BeanPkgDocument>();
        
        public int MNumDoc { get; set; }

        public BeanPkgDocument MCurDoc {get;set;}

        /// <summary>
        /// Starts null, and a non-null DocID never equals null, so the first selection always
        /// passes the change check in OnChangedDocSelection.
        /// </summary>
        public string LastDocId { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Constructors

        public PkgDocuments()
        {
            InitializeComponent();
            // Lets the XAML bindings resolve against this control's own properties.
            this.DataContext = this;
        }

        #endregion

        #region UI Events

        private void OnChangeListDocSelection(object sender, RoutedEventArgs e)
        {

        }
        #endregion

        #region App Functions
        internal void SetPkg(BeanPkgProject pp, bool bNew = false)
        {
            CurPkgProject = pp;
            CurPkgID = pp.PkgID;
            CurVersion = pp.CurVersion;

            // A new package has nothing on the server yet, so the list is only emptied instead of
            // queried.
            if ( bNew ) {
                MListDoc.Clear();
            } else {
                LoadListFromCloud();
            }
        }

        public void LoadListFromCloud()
        {
            // Clearing first means the response appends into an empty list rather than adding to
            // the old entries.
            MListDoc.Clear();
            BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
            args.Put( "pkgId", CurPkgID );
            args.Put("version", CurVersion);

            string xurl = BRAVATIXConfig.HttpServerUrl + "/pkgdoc/list";
            HttpAsyncUtils.RequestByPostWithToken(xurl, args, OnRespondPkgDocList);
        }

        void OnRespondPkgDocList(Cjson cjson)
        {
            try
            {
                JSONArray jsarr = cjson.GetArray("data");
                // Each element of the data array becomes one document, appended in server order.
                for (int i = 0; i < jsarr.Length(); i++)
                {
                    Cjson cj_doc = new Cjson(jsarr.GetJSONObject(i));
                    BeanPkgDocument doc = BeanPkgDocument.FromJson(cj_doc);
                    MListDoc.Add(doc);
                }
                VListBoxDoc.ItemsSource = MListDoc;
                if ( MListDoc.Count > 0 )
                {
                    // Setting the index fires OnChangedDocSelection, which makes the first
                    // document current and fills the detail panel.
                    VListBoxDoc.SelectedIndex = 0;
                }
            }catch(JSONException jsex ){ Clog.V(jsex.Message); }
        }


        /// <summary>
        /// Called by selection in list
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnChangedDocSelection(object sender, SelectionChangedEventArgs e)
        {
            int idx = VListBoxDoc.SelectedIndex;
            // The index is -1 when nothing is selected, for example after the list is cleared or
            // the selected item is removed; MCurDoc then keeps its previous value.
            if ( idx < 0 )
            {
                return;
            }
            MCurDoc = MListDoc[idx];
            // show info
            VDocInfo.DataContext = MCurDoc;


            // Only a move to a different document id updates LastDocId; reselecting the same id,
            // as after OnRespondLoadDoc swaps in a fresh object, skips this block.
            if ( !MCurDoc.DocID.Equals( LastDocId ))
            {
                LastDocId = MCurDoc.DocID;
                string purl = BRAVATIXConfig.HttpServerUrl + "/pkgdoc/down?docId="+LastDocId +"&token="+ BRAVATIXApplication.GetInstance().GetToken();
            }
        }
        private void OnSaveDoc(object sender, RoutedEventArgs e)
        {
            if ( MCurDoc == null )
            {
                return;
            }
            BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
            // Shares the save endpoint with OnNewDoc, which sends op 0; this call sends op 1 with
            // the current name and path.
            args.Put("op", 1);
            args.Put("pkgId", CurPkgID);
            args.Put("version", CurVersion);
            args.Put("docId", MCurDoc.DocID);
            args.Put("docName", MCurDoc.DocName);
            args.Put("docPath", MCurDoc.DocPath);

            string xurl = BRAVATIXConfig.HttpServerUrl + "/pkgdoc/save";
            // The response is ignored, because OnRespondCommon does nothing.
            HttpAsyncUtils.RequestByPost(xurl, args, OnRespondCommon);
        }

        void OnRespondCommon(Cjson json) {  }

        private void OnNewDoc(object sender, RoutedEventArgs e)
        {
            var doc = new BeanPkgDocument();
            // The id is generated on the client, but this local object is never added to the list;
            // the entry that appears comes from the server's reply in OnRespondNewDoc.
            doc.DocID = BRAVATIXString.GenUID();
            doc.PkgID = this.CurPkgID;
            doc.Version = CurVersion;
            BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
            args.Put("op", 0);
            args.Put("pkgId", CurPkgID);
            args.Put("version", CurVersion);
            args.Put("docId", doc.DocID );
            args.Put("docName", "新建文档");

            string xurl = BRAVATIXConfig.HttpServerUrl + "/pkgdoc/save";
            HttpAsyncUtils.RequestByPost(xurl, args, OnRespondNewDoc);
        }

        void OnRespondNewDoc(Cjson json)
        {
            try
            {
                json = json.GetJsonObject("data");
                BeanPkgDocument doc = BeanPkgDocument.FromJson(json);
                MListDoc.Add(doc);
                // The appended document is the last item, so selecting Count - 1 makes it current
                // through OnChangedDocSelection.
                VListBoxDoc.SelectedIndex = VListBoxDoc.Items.Count - 1;
            }catch(Exception ex)
            {
                Clog.V(ex.Message);
                BRAVATIXToast.Show(ex.Message, 2);
            }
        }

        private void OnDeleteDoc(object sender, RoutedEventArgs e)
        {
            if ( MCurDoc != null )
            {
                BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
                args.Put("op", 1);
                args.Put("pkgId", CurPkgID);
                args.Put("version", CurVersion);
                args.Put("docId", MCurDoc.DocID);
                args.Put("docName", MCurDoc.DocName);
                args.Put("docPath", MCurDoc.DocPath);

                string xurl = BRAVATIXConfig.HttpServerUrl + "/pkgdoc/delete";
                // Captures the document now, because MCurDoc may change before the reply arrives.
                // The callback removes this exact object, and clears the detail panel only if it
                // is still the selected one.
                var delDoc = MCurDoc;
                HttpAsyncUtils.RequestByPost(xurl, args, (Cjson json) => {
                    MListDoc.Remove(delDoc);
                    if ( MCurDoc == delDoc ) {
                        MCurDoc = null;
                        VDocInfo.DataContext = null;
                    }
                });
            }
        }

        private void OnRefreshDoc(object sender, RoutedEventArgs e)
        {
            if ( MCurDoc != null )
            {
                DoLoadDocFromCloud(MCurDoc.DocID);
            }
        }
        void DoLoadDocFromCloud(string docId)
        {
            BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
            // Only the id is sent, unlike the list and save calls, which also send package and
            // version.
            args.Put("docId", docId);

            string xurl = BRAVATIXConfig.HttpServerUrl + "/pkgdoc/get";
            HttpAsyncUtils.RequestByPost(xurl, args, OnRespondLoadDoc);
        }

        void OnRespondLoadDoc(Cjson json)
        {
            try
            {
                json = json.GetJsonObject("data");
                // A null data object leaves the list untouched.
                if ( json!=null ) {
                    BeanPkgDocument doc = BeanPkgDocument.FromJson(json);
                    for (int i = 0; i < MListDoc.Count; i++)
                    {
                        if ( MListDoc[i].DocID == doc.DocID )
                        {
                            // The selection test must happen before the replacement, since
                            // afterwards the old reference is gone. Replacing the selected item
                            // can drop the list box selection, so index i is reselected and
                            // MCurDoc and the panel switch to the new object.
                            bool bSel = MListDoc[i] == MCurDoc;
                            MListDoc[i] = doc;
                            if ( bSel ) {
                                MCurDoc = doc;
                                VDocInfo.DataContext = doc;
                                VListBoxDoc.SelectedIndex = i;
                            }
                        }
                    }
                }
            }
            catch (JSONException jsex)
            {
                Clog.V(jsex.Message);
            }
        }

        private void OnRefreshList(object sender, RoutedEventArgs e)
        {
            LoadListFromCloud();
        }


        private void OnUploadDocFile(object sender, RoutedEventArgs e)
        {
            if ( MCurDoc == null )
            {
                return;
            }
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "文档文件|*.doc;*.docx;*.wps";

            // ShowDialog returns a nullable bool; Value is false when the user cancels.
            if ( ofd.ShowDialog().Value) {
                string docFile = ofd.FileName;
                string docName = System.IO.Path.GetFileName(docFile);
                // post saving
                BRAVATIXHttpArgs args = new BRAVATIXHttpArgs();
                args.Put("pkgId", MCurDoc.PkgID);
                args.Put("version", MCurDoc.Version);
                args.Put("docId", MCurDoc.DocID);
                // The token travels as a form field in the upload request.
                args.Put("token", BRAVATIXApplication.GetInstance().GetToken());
                
                string  nurl = BRAVATIXConfig.HttpServerUrl + "/pkgdoc/up";
                // The upload is synchronous, so the UI thread waits until it finishes.
                var re = HttpSyncUtils.HttpUploadOneFile(nurl, docFile, docName, args);
                // A non-null result is treated as success.
                var jsrp = Cjson.ChkNetRespond(re, true);
                if ( jsrp != null ) {
                    BRAVATIXToast.Show("文档上传成功", 2);
                    // Reloads this one document so its entry shows the server's state after the
                    // upload.
                    if ( MCurDoc != null ) {
                        // reload doc info
                        DoLoadDocFromCloud(MCurDoc.DocID);
                    }
                }
            }
        }
        #endregion

    }
}
