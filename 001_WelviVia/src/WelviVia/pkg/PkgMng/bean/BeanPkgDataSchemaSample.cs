/*
 * Data holder pairing a schema id with one sample record. FromJson builds it from the schemaid,
 * sampleid and sampledata keys and keeps the sample data as the raw string.
 */
using PelriRio.Utils;
using System;

namespace WelviVia.pkg.PkgMng.bean
{
    public class BeanPkgDataSchemaSample
    {
        public String SchemaID { get; set; }                //    BIGINT      NOT NULL COMMENT '表单编号',
        public String SampleID { get; set; }
        public String SampleData { get; set; }

        internal  static BeanPkgDataSchemaSample FromJson(Cjson json)
        {
            BeanPkgDataSchemaSample c = new BeanPkgDataSchemaSample
            {
                SchemaID = json.GetStr("schemaid"),
                SampleID = json.GetStr("sampleid"),
                SampleData = json.GetStr("sampledata"),
            };
            return c;
        }
    }
}
