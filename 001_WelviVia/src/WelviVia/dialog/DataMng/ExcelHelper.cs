/*
 * Lists pictures placed on a spreadsheet together with the cells they are anchored to. An .xlsx
 * file is a zip, so ExtractExcel first unpacks it into RootPath. LoadPicCellList then reads the
 * sheet's drawing XML for anchors and uses FindPicPathByID to resolve each picture's relationship
 * id to a file inside the unpacked folder. ExcelToString runs these steps in order, then prints
 * the first sheet's cell text and the picture list to the console.
 */
using System;
using System.Collections.Generic;

namespace WelviVia.dialog.DataMng
{
    class ExcelHelper
    {
        /// <summary>
        /// Folder that holds the unpacked workbook; ExtractExcel wipes it and fills it again on
        /// every call.
        /// </summary>
        private String RootPath;

        public ExcelHelper(string unzipPath)
        {
            RootPath = unzipPath;
        }

        public void ExcelToString(String xlsPath)
        {
            Console.WriteLine("开始.............");
            ExtractExcel(xlsPath);

            // The picture list is read from the unpacked folder before the workbook itself is
            // opened, so ExtractExcel must run first.
            var cells = LoadPicCellList(1);

            NPOI.SS.UserModel.IWorkbook workbook = null;

            string extension = System.IO.Path.GetExtension(xlsPath);

            using (System.IO.FileStream stream = System.IO.File.OpenRead(xlsPath))
            {
                // The extension comparison ignores case: ".xls" opens the legacy binary
                // format and ".xlsx" opens the zipped XML format.
                if (extension.Equals(".xls", StringComparison.OrdinalIgnoreCase))
                {
                    workbook = new NPOI.HSSF.UserModel.HSSFWorkbook(stream);
                }
                if (extension.Equals(".xlsx", StringComparison.OrdinalIgnoreCase))
                {
                    workbook = new NPOI.XSSF.UserModel.XSSFWorkbook(stream);
                }

                NPOI.SS.UserModel.ISheet sheet = workbook.GetSheetAt(0);

                NPOI.SS.UserModel.IRow row = sheet.GetRow(0);


                for (int i = 0; i <= sheet.LastRowNum; i++)
                {
                    row = sheet.GetRow(i);
                    if (row == null) continue;

                    // LastCellNum is one past the last cell index, so the loop stops before it;
                    // gaps come back as null and print as empty.
                    for (int j = 0; j < row.LastCellNum; j++)
                    {
                        Console.Write(row.GetCell(j) + " ");
                    }
                    Console.WriteLine();
                }


                if (cells != null)
                {
                    foreach (var picc in cells)
                    {
                        Console.WriteLine("row: " + picc.row + " column: " + picc.col + " ,path: " + picc.path);
                    }
                }
            }
            Console.WriteLine("完成！");
        }

        public void ExtractExcel(String _file)
        {
            //清空unzip文件夹
            if (System.IO.Directory.Exists(RootPath))
            {
                System.IO.DirectoryInfo directoryInfo = new System.IO.DirectoryInfo(RootPath);
                // Deleting recursively removes output left from an earlier workbook.
                directoryInfo.Delete(true);
            }
            //解压
            try
            {

                // Errors are swallowed, so a file that is not a zip leaves RootPath missing, and
                // LoadPicCellList then returns null.
                System.IO.Compression.ZipFile.ExtractToDirectory(_file, RootPath);
            }
            catch
            {
            }

        }

        /// <summary>
        /// Returns null when the sheet has no drawing part, otherwise one PictureCell per two-cell
        /// anchor that holds a picture. Drawing parts are numbered apart from sheets, so the
        /// sheet's own relationships name its drawing.
        /// </summary>
        public List<PictureCell> LoadPicCellList(int sheet)
        {
            String sheetRels = System.IO.Path.Combine(RootPath, "xl/worksheets/_rels/sheet" + sheet + ".xml.rels");
            if (!System.IO.File.Exists(sheetRels))
            {
                return null;
            }
            var drawingRel = System.Linq.Enumerable.FirstOrDefault(System.Xml.Linq.XDocument.Load(sheetRels).Root.Elements(),
                r => ((String)r.Attribute("Type") ?? "").EndsWith("/drawing"));
            if (drawingRel == null)
            {
                return null;
            }
            String drawingName = System.IO.Path.GetFileName((String)drawingRel.Attribute("Target"));
            String filePath = System.IO.Path.Combine(RootPath, "xl/drawings/" + drawingName);

            if (!System.IO.File.Exists(filePath))
            {
                return null;
            }

            List<PictureCell> PictureList = new List<PictureCell>();

            List<Tuple<String, String>> PictureTargetList = new List<Tuple<String, String>>();
            FindPicPathByID(ref PictureTargetList, drawingName);

            System.Xml.Linq.XNamespace xdrNS = "http://schemas.openxmlformats.org/drawingml/2006/spreadsheetDrawing";


            var doc = System.Xml.Linq.XDocument.Load(filePath);

            foreach (var attribute in doc.Root.Attributes())
            {
                // Uses the namespace the document itself declares for the xdr prefix, falling back
                // to the standard spreadsheetDrawing namespace.
                if (attribute.Name.LocalName == "xdr") { xdrNS = attribute.Value; }
            }

            var twoCellAnchorList = doc.Descendants(xdrNS + "twoCellAnchor");//twoCellAnchor//from:row+col xdr:pic:xdr:blipFill:blip.
            foreach (var twoCellAnchor in twoCellAnchorList)
            {
                var _from = (System.Xml.Linq.XElement)twoCellAnchor.FirstNode;
                // Finds the blip element inside the anchor; anchors without one, such as charts
                // or drawn shapes, are skipped.
                var blip = System.Linq.Enumerable.FirstOrDefault(twoCellAnchor.Descendants(), e => e.Name.LocalName == "blip");
                if (blip == null) continue;

                // Inside from the children are col, colOff, row, rowOff, so the third child is the
                // row and the first is the column; both are zero-based indexes.
                String strRow = ((System.Xml.Linq.XElement)_from.FirstNode.NextNode.NextNode).Value;
                String strColumn = ((System.Xml.Linq.XElement)_from.FirstNode).Value;

                System.Xml.Linq.XNamespace relNS = blip.FirstAttribute.IsNamespaceDeclaration ? blip.FirstAttribute.Value : ("http://schemas.openxmlformats.org/officeDocument/2006/relationships");

                // The picture id comes from the embed attribute, or from link when the image is
                // external.
                string id = (blip.Attribute(relNS + "embed") != null ? blip.Attribute(relNS + "embed") : blip.Attribute(relNS + "link")).Value.ToString();

                String picPath = "";

                foreach (var tuple in PictureTargetList)
                {
                    if (tuple.Item1 == id)
                    {
                        picPath = tuple.Item2;
                        if (picPath.StartsWith(".."))
                        {
                            // Targets are relative to the drawings folder; for example,
                            // "../media/image1.png" becomes RootPath\xl/media/image1.png.
                            picPath = picPath.Replace("..", System.IO.Path.Combine(RootPath, "xl"));
                        }
                    }
                }

                PictureList.Add(new PictureCell(sheet, int.Parse(strRow), int.Parse(strColumn), picPath));
            }


            return PictureList;
        }
        //从图片to表格映射，获取图片的真实保存路径;
        private void FindPicPathByID(ref List<Tuple<String, String>> PictureTargetList, String _drawingName)
        {
            string file = System.IO.Path.Combine(RootPath, String.Format("xl/drawings/_rels/{0}.rels", _drawingName));

            if (!System.IO.File.Exists(file))
            {
                return;
            }

            var doc = System.Xml.Linq.XDocument.Load(file);

            foreach (var node in doc.Root.Nodes())
            {

                var attributesList = ((System.Xml.Linq.XElement)node).Attributes();
                String rId = "";
                string target = "";
                foreach (var attriute in attributesList)
                {

                    if (attriute.Name == "Id")
                    {
                        rId = attriute.Value.ToString();
                    }
                    else if (attriute.Name == "Target")
                    {
                        target = attriute.Value.ToString();
                    }
                }
                PictureTargetList.Add(new Tuple<String, String>(rId, target));

            }

        }

        /// <summary>
        /// Public fields hold the picture's cell position, using the zero-based indexes taken from
        /// the drawing XML, and the resolved image path.
        /// </summary>
        public class PictureCell
        {
            public int sheet;
            public int row;
            public int col;
            public string path;
            public PictureCell(int sheet, int row, int col, string picPath)
            {
                this.sheet = sheet;
                this.row = row;
                this.col = col;
                this.path = picPath;
            }
        }
    }
}
