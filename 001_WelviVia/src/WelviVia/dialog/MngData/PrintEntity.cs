/*
 * Holds one label model together with the mappings (BeanPkgDataTran) that pair data-source fields
 * with that label's data fields, and stores the whole object as JSON. Clear and LookUpTrans(build:
 * true) both read LabelModel.DatafieldName, so LabelModel must be set before either is called.
 * LoadFromFile, SaveToFile and Clone all go through Newtonsoft JSON, so only what that serializer
 * writes survives a save, load or copy.
 */
using System;
using System.Collections.Generic;
using System.Data;
using WelviVia.db;
using WelviVia.dialog.PkgMng;
using PelriRio.core;
using PelriRio.Utils;

namespace WelviVia.dialog.MngData
{
    /***
     * 打印实体类型
     */
    public class PrintEntity : ICloneable
    {
        public string EntityID { get; set; } //打印实体的ID
        public LabelModel LabelModel { get; set; }
        /// <summary>
        /// Starts as an empty list so LookUpTrans can loop before anything is loaded; LoadFromFile
        /// replaces it with the deserialized list.
        /// </summary>
        public List<BeanPkgDataTran> ListDataTrans { get; set; } = new List<BeanPkgDataTran>();

        public void Clear()
        {
            this.ListDataTrans.Clear();
            BeanPkgDataTran tran = new BeanPkgDataTran()
            {
                DstFields = new List<string>(),
                SrcFields = new List<string>(),
            };
            // Source and destination lists are filled from the same field names in the same order,
            // e.g. fields [A, B] give SrcFields [A, B] and DstFields [A, B].
            foreach (var item in LabelModel.DatafieldName)
            {
                tran.DstFields.Add(item);
            }
            foreach (var item in LabelModel.DatafieldName)
            {
                tran.SrcFields.Add(item);
            }
            tran.BuildDefaultTrans();
            this.ListDataTrans.Add(tran);
        }

        //查找指定的数据源的数据变换，一定是完全一致才行
        public BeanPkgDataTran LookUpTrans(DataTable srcDt, bool build = false)
        {
            // Returns the first mapping in list order whose source fields match the table.
            foreach (var item in ListDataTrans)
            {
                if(item.MatchSrcFields(srcDt))
                { 
                    return item;
                }
            }

            // The built mapping uses the table's column names as sources, but it is only returned
            // and not added to ListDataTrans, so the caller must add it to keep it.
            if(build)
            {
                BeanPkgDataTran tran = new BeanPkgDataTran
                {
                    DstFields = new List<string>()
                };
                foreach (var item in LabelModel.DatafieldName)
                {
                    tran.DstFields.Add(item);
                }
                tran.SrcFields = new List<string>();
                foreach (DataColumn item in srcDt.Columns)
                {
                    tran.SrcFields.Add(item.ColumnName);
                }
                tran.BuildDefaultTrans();
                return tran;

            }
            return null;    //没有完全一致的数据变换，返回空
        }

        public void LoadFromFile(string filename)
        {
            // Deserializes into a temporary object and copies its three properties across, so
            // existing references to this instance stay valid.
            PrintEntity pt = Newtonsoft.Json.JsonConvert.DeserializeObject<PrintEntity>(BRAVATIXFile.LoadStringFromFile(filename));
            this.EntityID = pt.EntityID;
            this.LabelModel = pt.LabelModel;
            this.ListDataTrans = pt.ListDataTrans;
        }
        public void SaveToFile(string filename)
        {
            String sjson = Newtonsoft.Json.JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.Indented);
            BRAVATIXFile.SaveStringToFile(filename, sjson);
        }

        /// <summary>
        /// Explicit interface member, reachable only through an ICloneable reference; the JSON
        /// round trip gives a copy that shares no lists with the source.
        /// </summary>
        object ICloneable.Clone()
        {
            String sjson = Newtonsoft.Json.JsonConvert.SerializeObject(this);
            return Newtonsoft.Json.JsonConvert.DeserializeObject<PrintEntity>(sjson);
        }
    }
}
