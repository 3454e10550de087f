/*
 * Builds JSON text by hand from rows returned by the package bean classes, and writes label
 * package files to disk. getProjectVersionList summarizes pending project versions. generatePKG
 * creates the target folder, writes the condition tree from genEntityConditions to
 * kmlabeltype.json, then calls genPkgEntities, which writes one XML file per label model into the
 * same folder. Values go between quotes as they are. The two generator methods then double every
 * backslash in their finished text, so that Windows paths survive as JSON string content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WelviVia.gl;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Newtonsoft.Json;
using System.IO;
using PelriRio.Utils;


namespace WelviVia.pkg
{
    class PkgGenerator
    {
        /// <summary>
        /// Returns a JSON array with one object per row from GetNeed2Done. Each object holds PID
        /// and Version, webQTY (the entity count for platform 0), androidQTY (the count for
        /// platform 1) and printers from the project's first row. All values are written as
        /// strings, and the result is "[]" when there are no rows.
        /// </summary>
        public static string getProjectVersionList()
        {
            StringBuilder sb = new StringBuilder();
            BeanPkgProject project = new BeanPkgProject();
            BeanPkgVersion version = new BeanPkgVersion();
            DataRowCollection drc=version.GetNeed2Done();
            if(drc != null && drc.Count > 0)
            {
                BeanPkgEntity entity = new BeanPkgEntity();
                DataRowCollection entities=null;
                DataRowCollection Projects=null;
                sb.Append("[");
                for (int i=0;i< drc.Count;i++)
                {
                    int verv = 0;
                    int wq = 0;
                    int jq = 0;
                    string prs = string.Empty;

                    // If Version does not parse, verv stays 0 and both entity lookups query
                    // version 0, while the JSON still shows the raw Version text.
                    int.TryParse(drc[i]["Version"].ToString(),out verv);

                    // The same entities variable serves both lookups. Each count stays 0 when its
                    // lookup returns null or an empty collection.
                    entities=entity.GetList(drc[i]["PID"].ToString(), verv, 0);

                    if (entities != null && entities.Count>0)
                        wq = entities.Count;

                    entities = entity.GetList(drc[i]["PID"].ToString(), verv, 1);

                    if (entities != null && entities.Count > 0)
                        jq = entities.Count;

                    Projects = project.GetProject(drc[i]["PID"].ToString());
                    // Only the first project row is read. A DBNull printers value passes the null
                    // check and becomes an empty string through ToString.
                    if(Projects!=null && Projects.Count>0 && Projects[0]["printers"]!=null)
                        prs = Projects[0]["printers"].ToString();



                    sb.Append("{");

                    
                    sb.Append("\"PID\":");
                    sb.Append("\"" + drc[i]["PID"]?.ToString() + "\"");

                    sb.Append(",");

                    sb.Append("\"Version\":");
                    sb.Append("\"" + drc[i]["Version"]?.ToString() + "\"");

                    sb.Append(",");

                    sb.Append("\"webQTY\":");
                    sb.Append("\"" + wq.ToString() + "\"");

                    sb.Append(",");

                    sb.Append("\"androidQTY\":");
                    sb.Append("\"" + jq.ToString() + "\"");

                    sb.Append(",");

                    sb.Append("\"printers\":");
                    sb.Append("\""+prs+"\"");

                    sb.Append("}");
                    // The comma goes only between objects, so three rows get separators after the
                    // first and second only.
                    if (i != drc.Count - 1)
                    {
                        sb.Append(",");
                    }
                }
                sb.Append("]");
            }else
            {
                sb.Append("[]");

            }

            drc = null;
            

            return sb.ToString();

        }

        /// <summary>
        /// Writes each model's label as &lt;LabelID&gt;.xml into pkgpath. Returns a JSON array of
        /// entities, each listing those full file paths under Models plus the first non-empty
        /// LabelTestData among its models. Platform 0 or 1 filters the entities; any other value
        /// uses the unfiltered overload.
        /// </summary>
        public static string genPkgEntities(string PID, int Versions, int Platform,string pkgpath)
        {
            StringBuilder sb = new StringBuilder();

            BeanPkgEntity entity = new BeanPkgEntity();

            DataRowCollection drc = null;
            if (Platform.Equals(0) || Platform.Equals(1))
                drc = entity.GetList(PID, Versions, Platform);
            else
                drc = entity.GetList(PID, Versions);

            if (drc != null && drc.Count > 0) 
            {
                sb.Append("[");
                for (int i = 0; i < drc.Count; i++)
                {
                    sb.Append("{");

                    
                    sb.Append("\"PID\":");
                    sb.Append("\"" + drc[i]["PID"]?.ToString() + "\"");

                    sb.Append(",");

                    sb.Append("\"Version\":");
                    sb.Append("\"" + drc[i]["Version"]?.ToString() + "\"");

                    sb.Append(",");


                    sb.Append("\"EntityID\":");
                    sb.Append("\"" + drc[i]["EntityID"]?.ToString() + "\"");

                    sb.Append(",");

                    sb.Append("\"EntityName\":");
                    sb.Append("\"" + drc[i]["EntityName"]?.ToString() + "\"");

               
                    sb.Append(",");

                    sb.Append("\"Models\":");

                    sb.Append("[");

                    string labletestdata = string.Empty;

                    BeanPkgEntityModel model = new BeanPkgEntityModel();
                    // LocalGetList must return a non-null collection here, because Count is read
                    // directly.
                    DataRowCollection models=model.LocalGetList(drc[i]["EntityID"].ToString(),"");

                    for(int j=0;j< models.Count; j++)
                    {
                        var content = models[j]["LabelContent"].ToString();
                        var path = models[j]["Path"].ToString();
                        // UTF8Encoding(false) makes the StreamWriter write the XML without a
                        // byte-order mark.
                        UTF8Encoding utf8 = new UTF8Encoding(false); 


                        // The check runs once per model, but the folder is created only the first
                        // time it is missing.
                        if (!Directory.Exists(pkgpath))
                        {
                            Directory.CreateDirectory(pkgpath);
                        }

                        // Stored LabelContent takes priority. The label file is loaded and
                        // serialized to XML only when that content is empty and a Path is set. If
                        // loading throws, the exception is discarded and an empty file is written.
                        if (string.IsNullOrEmpty(content) && !string.IsNullOrEmpty(path))
                        {
                            try
                            {
                                content = LabelFile.LoadFromFile(path, false).ToXml();
                            }catch(Exception e)
                            {
                            }
                        }

                        // With append set to false, an existing file of the same LabelID is
                        // overwritten. Two models sharing a LabelID leave only the last content on
                        // disk, yet both paths are listed.
                        using(StreamWriter sw = new StreamWriter(pkgpath + "\\" + models[j]["LabelID"]?.ToString() + ".xml", false, utf8))
                        {
                            sw.Write(content);
                        }

                        // The path is appended raw; the Replace at the end doubles its
                        // backslashes. For example, C:\pkg\L1.xml appears as C:\\pkg\\L1.xml in
                        // the returned text.
                        sb.Append("\"" + pkgpath + "\\" + models[j]["LabelID"]?.ToString() + ".xml\"");
                        if (j < models.Count - 1)
                        {
                            sb.Append(",");
                        }

                        // Keeps the first non-empty test data; later models never override it.
                        if (string.IsNullOrEmpty(labletestdata))
                        {
                            labletestdata = models[j]["LabelTestData"].ToString();
                        }
                    }

                    sb.Append("]");

                    sb.Append(",");

                    sb.Append("\"LabelTestData\":");
                    sb.Append("\"" + labletestdata + "\"");

                    sb.Append("}");
                    if(i!= drc.Count - 1)
                    {
                        sb.Append(",");
                    }
                }
                sb.Append("]");
            }else
            {
                sb.Append("[]");

            }

            
            // The replacement covers the whole buffer, so backslashes inside names or test data
            // are doubled as well.
            return sb.Replace("\\", "\\\\").ToString();

        }

        /// <summary>
        /// Each row becomes one instance holding two key/value conditions and one
        /// EntityID-to-EntityName label. BeanPkgEntityCondition.deal then reworks the list. Each
        /// resulting instance becomes an object whose non-empty condition keys are properties, plus
        /// a fixed key that holds its models and their label file names.
        /// </summary>
        public static string genEntityConditions(string PID, int Versions, int Platform)
        {

            StringBuilder sb = new StringBuilder();

            BeanPkgEntityCondition condition = new BeanPkgEntityCondition();

            DataRowCollection drc=null;
            if (Platform.Equals(0) || Platform.Equals(1))
                drc = condition.GetAllConditions(PID, Versions,Platform);
            else
                drc = condition.GetAllConditions(PID, Versions);

            // The early return skips deal entirely when there are no rows.
            if(drc==null || drc.Count <= 0)
            {
                sb.Append("[]");

                return sb.ToString();
            }

            List<BeanPkgEntityCondition> li = new List<BeanPkgEntityCondition>();

            for (int i=0;i< drc.Count;i++)
            {
                BeanPkgEntityCondition instance = new BeanPkgEntityCondition();
                Conditions condition1 = new Conditions();
                condition1.key = drc[i]["Key1"].ToString();
                condition1.value = drc[i]["Value1"].ToString();
                instance.conditions.Add(condition1);
                Conditions condition2 = new Conditions();
                condition2.key = drc[i]["Key2"].ToString();
                condition2.value = drc[i]["Value2"].ToString();
                instance.conditions.Add(condition2);
                instance.labels.Add(drc[i]["EntityID"].ToString(), drc[i]["EntityName"].ToString());
                li.Add(instance);

            }

            // The list is passed by reference, so deal may replace it. The output loop below reads
            // li only after this call.
            BeanPkgEntityCondition.deal(ref li);

            sb.Append("[");
            for (int i = 0; i < li.Count; i++)
            {

                sb.Append("{");

                foreach(Conditions cons in li[i].conditions)
                {
                    // Empty keys are skipped; a row with only Key1 set yields one property. Every
                    // property is followed by a comma, because the fixed key always comes after
                    // it.
                    if (!string.IsNullOrEmpty(cons.key))
                    {
                        sb.Append("\"" + cons.key + "\":");
                        sb.Append("\"" + cons.value + "\"");
                        sb.Append(",");
                    }
                }

                sb.Append("\"fa2105bc-073b-4545-b436-d3d578a2e73f\":");
                sb.Append("[");

                BeanPkgEntityModel model = new BeanPkgEntityModel();
                // flag counts down the labels still to be written, because the foreach has no
                // index. With two labels, flag is 1 after the first, so a comma is written, and 0
                // after the second, so none is written.
                int flag = li[i].labels.Count;
                foreach (KeyValuePair<string,string> dic in li[i].labels)
                {
                    flag--;
                    DataRowCollection models = model.LocalGetList(dic.Key, "");

                    sb.Append("{");

                    sb.Append("\"ModelName\":");
                    sb.Append("\""+ dic.Value + "\",");

                    sb.Append("\"ModelID\":");
                    sb.Append("\"" + dic.Key + "\",");

                    sb.Append("\"LabelContent\":");
                    sb.Append("[");

                    for (int j = 0; j < models.Count; j++)
                    {

                        // Only bare file names are listed here. When called through generatePKG,
                        // they match the files that genPkgEntities writes into the same folder.
                        sb.Append("\"" + models[j]["LabelID"]?.ToString() + ".xml\"");

                        if (j < models.Count - 1)
                        {
                            sb.Append(",");
                        }
                    }
                    sb.Append("]");

                    sb.Append("}");

                    if(flag> 0)
                    {
                        sb.Append(",");
                    }

                }
                sb.Append("]");


                sb.Append("}");
                if (i != li.Count - 1)
                {
                    sb.Append(",");
                }
            }
            sb.Append("]");

            return sb.Replace("\\", "\\\\").ToString();

        }



        /// <summary>
        /// Reports false; every other member of the class is static.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Conditions and entities are both generated for platform 0. A failure to write the JSON
        /// file is shown as a toast and does not stop the XML generation that follows.
        /// </summary>
        public static void generatePKG(string PID, int version, string pkgpath)
        {
            if (!Directory.Exists(pkgpath))
            {
                Directory.CreateDirectory(pkgpath);
            }



            // The comparison is case-sensitive, so a path starting with "c:" skips AddSecurity.
            if (pkgpath.StartsWith("C:"))
            {
                AddSecurity(pkgpath);
            }
            string strCons = genEntityConditions(PID, version, 0);
            string strConsFilePath = pkgpath + "\\kmlabeltype.json";


            try
            {
                // 不带BOM，BRAVATIXPkgInstance 按UTF8读入后直接解析JSON
                File.WriteAllText(strConsFilePath, strCons);

            }
            catch (Exception e)
            {
                BRAVATIXToast.Show(e.Message, 2);

            }


            
            // The returned JSON is discarded; only the XML files this call writes matter here.
            genPkgEntities(PID, version, 0, pkgpath);
        }

        
        /// <summary>
        /// Reads the folder's access control list and adds two allow rules granting FullControl to
        /// Everyone and Users. The rules are inherited by subfolders and files. Any exception is
        /// shown as a toast with code 2 and then swallowed.
        /// </summary>
        private static void AddSecurity(string path)
        {
            try
            {
                DirectoryInfo dInfo = new DirectoryInfo(path);
                System.Security.AccessControl.DirectorySecurity dSecurity = dInfo.GetAccessControl(System.Security.AccessControl.AccessControlSections.All);
                System.Security.AccessControl.InheritanceFlags iFlags = System.Security.AccessControl.InheritanceFlags.ContainerInherit;
                iFlags |= System.Security.AccessControl.InheritanceFlags.ObjectInherit;
                System.Security.AccessControl.FileSystemAccessRule accessRule = new System.Security.AccessControl.FileSystemAccessRule("Everyone", System.Security.AccessControl.FileSystemRights.FullControl, iFlags, System.Security.AccessControl.PropagationFlags.None, System.Security.AccessControl.AccessControlType.Allow);
                System.Security.AccessControl.FileSystemAccessRule accessRule2 = new System.Security.AccessControl.FileSystemAccessRule("Users", System.Security.AccessControl.FileSystemRights.FullControl, iFlags, System.Security.AccessControl.PropagationFlags.None, System.Security.AccessControl.AccessControlType.Allow);
                //添加可以存取的用户及权限  


                bool isModified = false;
                // The second call overwrites isModified, and its value is never checked.
                dSecurity.ModifyAccessRule(System.Security.AccessControl.AccessControlModification.Add, accessRule, out isModified);
                dSecurity.ModifyAccessRule(System.Security.AccessControl.AccessControlModification.Add, accessRule2, out isModified);


                // The added rules take effect on disk only when the modified security object is
                // written back here.
                dInfo.SetAccessControl(dSecurity);

                return;

            }
            catch (Exception exception)
            {
                BRAVATIXToast.Show(exception.Message, 2);
                return;

            }
        }
    }
}
