/*
 * Saves a label by working on a clone, so the caller's label is changed only after a write
 * succeeds. If no path is known or save-as is requested, a save dialog supplies the path, gives
 * the clone a fresh id and switches the origin to a local file. The origin then chooses the
 * branch: a local file, the private store, or a local write followed by an upload. On success,
 * selected fields and the path are copied back through the ref parameters.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using WelviVia.Model.Ctrl;
using WelviVia.cwidget;
using WelviVia.db;
using WelviVia.gl;
using WelviVia.Page.P_HomeView;
using PelriRio.core;
using PelriRio.net;
using PelriRio.Utils;

namespace WelviVia.Page.P_LabelEdit
{
    class LabelSave
    {
        internal bool SaveFile(LabelModel in_label, ref string in_path, ref LABELFROM labelfrom, string saveurl, bool bSaveAs = false)
        {
            // The clone is what gets written. Its dataSet is reassigned from the original so that
            // the saved copy refers to the same data set object.
            LabelModel tLabel = in_label.Clone();
            tLabel.dataSet = in_label.dataSet;

            string tpath = in_path;
            if(String.IsNullOrEmpty(tpath) || bSaveAs)
            {
                string strRoot = IMJini.GetInstance().GetString("CFG", "LABELDIRROOT", "");
                System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog();
                sfd.SupportMultiDottedExtensions = false;
                sfd.Filter = LangUse.Get("OpenXlsdFilter");
                sfd.FileName = tLabel.LabelName + ".xlsd";
                sfd.InitialDirectory = strRoot;
                sfd.FileOk += new System.ComponentModel.CancelEventHandler(this.OnSave_FileOk);
                if(sfd.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return false;
                }
                tpath = sfd.FileName;
                // The new id is set only on the clone. The local-file and private-store branches
                // copy ModelId back to in_label.
                tLabel.ModelId = BRAVATIXString.GenUID();
                labelfrom = LABELFROM.LOCAL_FILE;
            }

            // labelfrom is passed by ref, so an origin forced to LOCAL_FILE by the dialog is also
            // reported back to the caller.
            bool bSaved = true;
            switch (labelfrom)
            {
                case LABELFROM.LOCAL_FILE:
                    bSaved = LabelFile.SaveLabelToFileAndDB(tLabel, ref tpath, false);
                    if (bSaved)
                    {
                        in_label.ModelId = tLabel.ModelId;
                        in_label.UpdatePos = tLabel.UpdatePos;
                        in_label.UpdateTime = tLabel.UpdateTime;
                        in_path = tpath;
                        BRAVATIXToast.Show(LangUse.Get("T_LabelSaveSuccess"));
                        DBHistory dbh = new DBHistory();
                        dbh.Save(tpath);
                        Home_History.GetInstance().LoadInitModels();
                    }
                    break;
                case LABELFROM.LOCAL_DB:
                    // Passing true selects the private store. This branch copies the id and name
                    // back to in_label as well as the update fields.
                    bSaved = LabelFile.SaveLabelToFileAndDB(tLabel, ref tpath, true);
                    if (bSaved)
                    {
                        in_label.ModelId = tLabel.ModelId;
                        in_label.LabelName = tLabel.LabelName;
                        in_label.UpdatePos = tLabel.UpdatePos;
                        in_label.UpdateTime = tLabel.UpdateTime;
                        in_path = tpath;
                        BRAVATIXToast.Show("私有模板保存成功！");
                    }
                    break;
                case LABELFROM.REMOTE_FILE:
                    // The file is written locally first, and that same path is then uploaded to
                    // saveurl.
                    bSaved = LabelFile.SaveLabelToFileAndDB(tLabel, ref tpath, false);
                    if(bSaved){
                        HttpSyncUtils.HttpUploadOneFile(saveurl, tpath, System.IO.Path.GetFileName(tpath), new BRAVATIXHttpArgs());
                        BRAVATIXToast.Show("云端模板保存成功！");
                    }
                    break;
                case LABELFROM.REMOTE_STRING:
                    break;
            }
            // Returns false when the dialog is cancelled or the write in the chosen branch fails.
            return bSaved;
        }

        private void OnSave_FileOk(object sender, CancelEventArgs e)
        {
          
        }
    }
}
