using System;
using System.Data;
using System.Drawing;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace PelriRio.Utils
{
    /// <summary>
    /// Excel 读写(NPOI)：读入每个工作表为一个 DataTable，写出为 .xls
    /// </summary>
    public class BRAVATIXExcel
    {
        /// <summary>
        /// 读入Excel文件到数据集，每个工作表一个表。完成后才返回；cb: 1 开始, 2 完成, 3 失败
        /// </summary>
        /// <param name="useImage">单元格上的图片存入 tempDir，单元格值为图片路径</param>
        /// <param name="useBarcode">单元格上的图片按条码识别，单元格值为条码内容</param>
        /// <param name="firstLineAsField">首行为字段名</param>
        /// <param name="fieldPrefix">无字段名时的字段名前缀</param>
        /// <param name="headHasNullMsg">首行有空字段名时的提示</param>
        public static void DoLoadExcelData(DataSet ds, string path, string tempDir, bool useImage, bool useBarcode, bool firstLineAsField, string fieldPrefix, string headHasNullMsg, Action<int, string> cb)
        {
            cb?.Invoke(1, "");
            try
            {
                string msg = "";
                IWorkbook wb;
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    wb = WorkbookFactory.Create(fs);
                }
                for (int s = 0; s < wb.NumberOfSheets; s++)
                {
                    ISheet sheet = wb.GetSheetAt(s);
                    DataTable dt = new DataTable(sheet.SheetName);
                    int ncol = 0;
                    for (int r = sheet.FirstRowNum; r <= sheet.LastRowNum; r++)
                    {
                        IRow row = sheet.GetRow(r);
                        if (row != null) ncol = Math.Max(ncol, (int)row.LastCellNum);
                    }
                    IRow head = sheet.GetRow(sheet.FirstRowNum);
                    for (int c = 0; c < ncol; c++)
                    {
                        string name = firstLineAsField && head != null ? CellText(head.GetCell(c)).Trim() : "";
                        if (name == "" || dt.Columns.Contains(name))
                        {
                            if (firstLineAsField) msg = headHasNullMsg;
                            name = fieldPrefix + (c + 1);
                        }
                        dt.Columns.Add(name);
                    }
                    int first = firstLineAsField ? sheet.FirstRowNum + 1 : sheet.FirstRowNum;
                    for (int r = first; r <= sheet.LastRowNum; r++)
                    {
                        IRow row = sheet.GetRow(r);
                        DataRow dr = dt.NewRow();
                        for (int c = 0; c < ncol && row != null; c++)
                        {
                            dr[c] = CellText(row.GetCell(c));
                        }
                        dt.Rows.Add(dr);
                    }
                    if (useImage || useBarcode)
                    {
                        LoadPictures(sheet, dt, first, tempDir, useBarcode);
                    }
                    ds.Tables.Add(dt);
                }
                cb?.Invoke(2, msg);
            }
            catch (Exception e)
            {
                Clog.V(e.Message);
                cb?.Invoke(3, e.Message);
            }
        }

        private static string CellText(ICell cell)
        {
            if (cell == null) return "";
            CellType type = cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType;
            switch (type)
            {
                case CellType.Numeric:
                    if (DateUtil.IsCellDateFormatted(cell)) return cell.DateCellValue?.ToString("yyyy-MM-dd HH:mm:ss");
                    return cell.NumericCellValue.ToString();
                case CellType.Boolean:
                    return cell.BooleanCellValue.ToString();
                case CellType.String:
                    return cell.StringCellValue;
                default:
                    return "";
            }
        }

        private static void LoadPictures(ISheet sheet, DataTable dt, int first, string tempDir, bool useBarcode)
        {
            IDrawing drawing = sheet.DrawingPatriarch;
            System.Collections.IEnumerable shapes = drawing is XSSFDrawing xd ? (System.Collections.IEnumerable)xd.GetShapes()
                : drawing is HSSFPatriarch hp ? hp.Children : null;
            if (shapes == null) return;
            foreach (object shape in shapes)
            {
                if (!(shape is IPicture pic)) continue;
                IClientAnchor anchor = shape is XSSFPicture xp ? xp.ClientAnchor : (IClientAnchor)((HSSFPicture)shape).Anchor;
                int r = anchor.Row1 - first;
                int c = anchor.Col1;
                if (r < 0 || r >= dt.Rows.Count || c >= dt.Columns.Count) continue;
                IPictureData data = pic.PictureData;
                string value;
                if (useBarcode)
                {
                    using (Bitmap bmp = new Bitmap(new MemoryStream(data.Data)))
                    {
                        value = new ZXing.BarcodeReader().Decode(bmp)?.Text ?? "";
                    }
                }
                else
                {
                    Directory.CreateDirectory(tempDir);
                    value = Path.Combine(tempDir, Guid.NewGuid().ToString("N") + "." + data.SuggestFileExtension());
                    File.WriteAllBytes(value, data.Data);
                }
                dt.Rows[r][c] = value;
            }
        }

        /// <summary>
        /// 数据集存为 .xls，每个表一个工作表，首行为字段名
        /// </summary>
        public static void SaveExcelAsHSSF(DataSet ds, string path)
        {
            HSSFWorkbook wb = new HSSFWorkbook();
            foreach (DataTable dt in ds.Tables)
            {
                ISheet sheet = wb.CreateSheet(string.IsNullOrEmpty(dt.TableName) ? "Sheet" + (wb.NumberOfSheets + 1) : dt.TableName);
                IRow head = sheet.CreateRow(0);
                for (int c = 0; c < dt.Columns.Count; c++)
                {
                    head.CreateCell(c).SetCellValue(dt.Columns[c].ColumnName);
                }
                for (int r = 0; r < dt.Rows.Count; r++)
                {
                    IRow row = sheet.CreateRow(r + 1);
                    for (int c = 0; c < dt.Columns.Count; c++)
                    {
                        row.CreateCell(c).SetCellValue(dt.Rows[r][c]?.ToString());
                    }
                }
            }
            using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                wb.Write(fs);
            }
        }

        /// <summary>
        /// 标签附带的数据表导出为 Excel 文件
        /// </summary>
        public static void GenerateAttachment(string path, DataTable dt)
        {
            DataTable copy = dt.Copy();
            SaveExcelAsHSSF(new DataSet { Tables = { copy } }, path);
        }
    }
}
