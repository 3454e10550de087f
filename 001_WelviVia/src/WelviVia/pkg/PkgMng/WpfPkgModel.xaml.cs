/*
 * Code-behind for a window showing a package model. The refresh button posts the user's token and
 * MCurModel.ModelID to the /pkgmodel/getmodel endpoint, and the response callback copies the
 * returned fields into MCurModel. ModelID must be set before a refresh, because it is the only
 * request input that identifies the model.
 */
using System;
using Newtonsoft.Json;
using System.Windows;
using System.Windows.Controls;
using PelriRio.Utils;
using WelviVia.gl;
using PelriRio.net;
using PelriRio.json;

namespace WelviVia.pkg.PkgMng
{
    public partial class WpfPkgModel : Window
    {
        public WpfPkgModel()
        {
            InitializeComponent();
        }

        public BeanPkgEntityModel MCurModel { get; set; } = new BeanPkgEntityModel();



        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            LoadCloudModelDetail();

        }

        private void btnRelyonRefresh_Click(object sender, EventArgs e)
        {
            loadCloudRelyonList();


        }

        private void loadCloudRelyonList()
        { }


        private void LoadCloudModelDetail()
        {


            BRAVATIXHttpArgs p = new BRAVATIXHttpArgs();
            p.Put("userId", BRAVATIXApplication.GetInstance().GetToken());
            p.Put("modelid", MCurModel.ModelID);

            // The request is asynchronous, and onRespondReceiveModelDetail handles the reply when
            // it arrives.
            HttpAsyncUtils.RequestByPost(BRAVATIXConfig.HttpServerUrl + "/pkgmodel/getmodel", p, onRespondReceiveModelDetail);
        }
        private void onRespondReceiveModelDetail(Cjson cjson)
        {
            try
            {
                // Fields are read from the nested data object. A JSONException stops the copy
                // midway and leaves MCurModel partly updated. The error is logged, and its message
                // box is opened through the Dispatcher so it runs on the window's thread.
                cjson = cjson.GetJsonObject("data");
                MCurModel.ModelID = cjson.GetStr("modelId");
                MCurModel.ModelName = cjson.GetStr("modelName");
                MCurModel.Updtime = cjson.GetStr("updtime");
        

                MCurModel.LabelID = cjson.GetStr("labelid");
                MCurModel.LabelPath = cjson.GetStr("path");
                MCurModel.LabelContent = cjson.GetStr("labelcontent");
                MCurModel.PrintTimes = cjson.GetInt("printTimes");
                MCurModel.RelyPrinter = cjson.GetInt("relyon");
                MCurModel.LabelImage = cjson.GetStr("img");
            }
            catch (JSONException e)
            {
                Clog.V(e.Message);
                Dispatcher.BeginInvoke(new Action(() => MessageBox.Show(e.Message)));
            }
        }

        private void showPkgModel()
        {


        }
    }
}
