using System.Data;
using WelviVia.db;
using WelviVia.dialog.PkgMng;
using WelviVia.Page.P_PkgUse;
using PelriRio.Utils;

namespace WelviVia.data
{
    /// <summary>
    /// 数据文件装入时按其登记的转换器(tblDataFile.transid)转换
    /// </summary>
    public static class DataTableTrans
    {
        public static DataTable TransData(YinIDDBPkg db, DataTable raw, string transId, string targetFlds)
        {
            if (BRAVATIXString.IsNullOrEmpty(transId))
                return raw;
            BeanPkgDataTran tran = BeanPkgDataTran.LoadDataTran(db, transId);
            if (tran == null)
                return raw;
            if (!BRAVATIXString.IsNullOrEmpty(targetFlds))
                tran.DstFields = BRAVATIXString.StrToListStr(targetFlds);
            return tran.DoTransData(new BeanPkgBindBase { DataTable = raw }).DataTable;
        }
    }
}
