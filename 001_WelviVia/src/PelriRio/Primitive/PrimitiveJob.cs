/*
 * Keeps one print job's labels as a list of LabelModel pages and renders them to bitmaps for
 * printing. Pages are built either primitive by primitive (PageStart, the Draw methods,
 * PageFinish) or from a template plus data rows (SetData, SetModel, ChangeModel). Every Draw
 * method and PageFinish works on the page at McurPage, and only PageStart advances it, so
 * PageStart must come before the Draw calls for a page. Each Draw method adds an element and
 * paints it at once onto the page bitmap through GetGraphics. GetViewBitmap turns a page bitmap
 * into an output image, which PrintDoc sends to a USB channel or through a PrintDocument driver.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using PelriRio.Bean;
using PelriRio.core;
using PelriRio.pkg;
using PelriRio.Print.Channel;
using PelriRio.Utils;

namespace PelriRio.Primitive
{
	/// <summary>
	/// One job's state: its pages, text formatting defaults, printer and template choice, and
	/// per-page print results kept in parallel lists.
	/// </summary>
	public class PrimitiveJob
	{
		/// <summary>
		/// PrimitiveJobArr.GetJob sets this to DateTime.Now.Ticks on each lookup, and the pool
		/// reuses the job with the lowest value first.
		/// </summary>
		public long jobLastAccess;       // 最后访问时间
		public string JobID { get; set; }
		/// <summary>
		/// Only StartPrinting, StopPrinting and CanPrinting touch this flag; nothing else in this
		/// class reads it.
		/// </summary>
		private bool m_canPrinting = true;
		public PelriRio.core.BuildMode Jobmode;


		/// <summary>
		/// The new job gets a generated ID. Its lists are created here, so the JobInit calls that
		/// PrimitiveJobArr makes after construction only clear them again.
		/// </summary>
		public PrimitiveJob()
		{
			JobID = BRAVATIXString.GenUID();
			JobInit();
		}
		//***************************************************************************
		//
		//***************************************************************************
		public void JobInit()
		{
			// Existing lists are cleared rather than replaced, so any reference already held to
			// them stays valid. McurPage starts at -1 so the first PageStart selects page 0. The
			// alignment modes are not reset here.
			if (g_listPage == null) g_listPage = new List<LabelModel>();
			else g_listPage.Clear();
			if (g_listres == null) g_listres = new List<bool>();
			else g_listres.Clear();
			if (g_listreason == null) g_listreason = new List<string>();
			else g_listreason.Clear();
			JobDPI = 203;
			FontName = "Font-heiti";
			FontSize = 10;
			JobLineSpaceMode = 0;
			JobSegSpace = 0.0f;
			JobLineSpace = 0.0f;
			MnumPage = 0; MprPage = -1; McurPage = -1;
		}
		public void JobFinish()
		{
		}

		public void JobCommit()
		{

		}

		/// <summary>
		/// 开始打印
		/// </summary>
		public void StartPrinting()
		{
			m_canPrinting = true;
		}

		public bool CanPrinting() { return m_canPrinting; }
		public void StopPrinting()
		{
			m_canPrinting = false;
		}

		/// <summary>
		///  页数量
		/// </summary>
		public int PageNum { get { if (g_listPage == null) return 0; else return g_listPage.Count; } }
		/// <summary>
		///  取页bitmap
		/// </summary>
		/// <param name="pageid"></param>
		/// <returns></returns>
		public BeanPage GetPage(int pageid)
		{
			// Read-only lookup: returns the page's BeanPage, or null when pageid is out of range.
			// Unlike ChkPage it never creates pages.
			if (pageid >= 0 && pageid < g_listPage.Count)
				return g_listPage[pageid].m_page;
			return null;
		}
		/// <summary>
		/// Returns "OK;" or "FAIL;reason". SetPrinter first applies the printer and DPI to the
		/// view. The type "usb" renders the view in mode 2 and sends that bitmap straight to the
		/// channel; any other type goes through the system print driver.
		/// </summary>
		internal String PrintDoc(int viewid, string printerName, string printerType)
		{
			SetPrinter(viewid, printerName);
			Clog.V("准备使用(" + printerName + "/" + printerType + ")打印");
			if ("usb".Equals(printerType))
			{
				// Mode 2 renders at the current print DPI on a plain white background, with no
				// preview border.
				Bitmap bmp = GetViewBitmap(viewid, (int)JobDPI, 2);
				if (bmp == null) return "FAIL;PRINT FAILURE";
				PelriRio.Bean.BeanPage page = new PelriRio.Bean.BeanPage();
				page.m_bmp = bmp;
				BRAVATIXChannelUsb pusb = BRAVATIXChannelUsb.Get(printerName);
				if (pusb == null) return "FAIL;NO SUCHPRINTER";
				bool res = pusb.PrintLabel(page, bmp.Width, bmp.Height, 1, 1);
				if (!res) return "FAIL;PRINT FAILURE";
				return "OK;";
			}
			else
			{
				return PrintWithDriver(printerName, viewid);
			}

		}
		/// <summary>
		/// Reads the default page settings first; if that throws, the error text is returned
		/// instead of "OK;" or "FAIL;".
		/// </summary>
		String PrintWithDriver(string printerName, int viewid)
		{
			PrintDocument pd;
			Clog.V("这是有驱动打印机");
			int width;
			int height;
			String paperName;
			try
			{
				pd = new PrintDocument();
				pd.DocumentName = "RensaRia";
				PaperSize defaultPaperSize = pd.DefaultPageSettings.PaperSize;
				paperName = defaultPaperSize.PaperName;
				width = defaultPaperSize.Width;
				height = defaultPaperSize.Height;
			}
			catch (Exception e)
			{
				Clog.V("这是有驱动打印机" + e.Message);
				return "打印错误：" + e.Message;
			}
			Clog.V(string.Format("原打印纸尺寸={0}:{1}-{2}", paperName, width, height));
			// A printer whose name contains the marker string keeps its default paper dimensions.
			// Any other printer gets the label's own size, converted with CMToDrvUnit (PaperSize
			// takes hundredths of an inch).
			if (!printerName.Contains("Seaory"))
			{//其他打印机
				LabelModel lm = GetView(viewid, 10, 10);
				width = UnitConvert.CMToDrvUnit((decimal)lm.Width);
				height = UnitConvert.CMToDrvUnit((decimal)lm.Height);
				int rotation = UnitConvert.NormalDirection(lm.printerInfo.PrintDirect);
				// A rotated label swaps paper width and height: a 300 by 200 size at 90 degrees
				// becomes 200 wide by 300 tall.
				if (rotation == 90 || rotation == 270)
				{
					int val = width; width = height; height = val;
				}
			}
			PaperSize paperSize = new PaperSize("开玛标签", width, height);
			pd.DefaultPageSettings.PaperSize = paperSize;
			Clog.V(string.Format("######## 设置打印机尺寸-{0}:{1}-{2} ######################", printerName, width, height));
			pd.PrinterSettings.Copies = (short)1;
			pd.PrinterSettings.PrinterName = printerName;
			// The handlers are attached to a fresh PrintDocument on each call, so they don't pile
			// up across prints.
			pd.PrintPage += new PrintPageEventHandler(PrintDocument_PrintPage);
			pd.EndPrint += new PrintEventHandler(PrintDocument_EndPrint);
			Clog.V("开始打印标签1...");
			// The PrintPage event carries no view id, so it is passed through this field and must
			// be set before Print runs.
			gg_viewid = viewid;
			// Print raises the page events. "OK;" is returned no matter what the handler managed
			// to draw.
			pd.Print();

			return "OK;";
		}
		/// <summary>
		/// View id for PrintDocument_PrintPage, written just before each driver print.
		/// </summary>
		int gg_viewid;
		//***************************************************************************
		//
		//***************************************************************************
		public void PrintDocument_PrintPage(object sender, PrintPageEventArgs pe)
		{
			// Renders the view in mode 2, saves a copy to a temp file, then thresholds it to black
			// and white at 192. The bitmap's resolution is set to the device DPI so that DrawImage
			// at (0,0) maps one bitmap pixel to one device pixel instead of rescaling by
			// resolution.
			Clog.V("生成打印图...");
			int viewid = gg_viewid;
			Graphics g_gra = pe.Graphics;
			g_gra.Clear(Color.White);
			g_gra.PageUnit = GraphicsUnit.Pixel;
			Bitmap bmp = GetViewBitmap(viewid, (int)JobDPI, 2);
			if (bmp != null)
			{
				BRAVATIXFile.SaveBitmapToTempFile("ZZZ.png", bmp);
				Bitmap bmpSrc = bmp;
				bmp = BRAVATIXBitmap.ToWhiteBlackBmp(bmp, 192);
				bmp.SetResolution(g_gra.DpiX, g_gra.DpiY);
				g_gra.DrawImage(bmp, 0, 0);
				Clog.V(string.Format("生成打印图完成（{0}-{1}），DPI={2}-{3}...", bmp.Width, bmp.Height, g_gra.DpiX, g_gra.DpiY));
				bmpSrc.Dispose();
				bmp.Dispose();
			}
			// Each driver print is a single page.
			pe.HasMorePages = false;

		}
		//***************************************************************************
		//
		//***************************************************************************
		public static void PrintDocument_EndPrint(object sender, PrintEventArgs e)
		{
			Clog.V("完成打印图...");
		}

		/// <summary>
		///  绘图用图形画笔
		/// </summary>
		/// <returns></returns>
		internal Graphics GetGraphics(int viewid)
		{
			// The caller owns the returned Graphics and must dispose it, as the Draw methods do
			// with using. Returns null when the view doesn't exist.
			BeanPage page = GetPage(viewid);
			if (page == null) return null;
			return Graphics.FromImage(page.m_bmp);
		}
		/// <summary>
		/// 检查料指定序号的标签对象，如果没有就新建一个。
		/// </summary>
		/// <param name="viewid"></param>
		/// <returns></returns>
		LabelModel ChkPage(int viewid, float width, float height)
		{
			// View ids are limited to 0..999. Missing pages up to viewid are appended with the
			// given size so list indices stay contiguous; for example, on an empty list, viewid 2
			// creates three pages. An existing page is returned unchanged and the size arguments
			// are ignored.
			if (viewid < 0 || viewid >= 1000) return null;
			while (g_listPage.Count <= viewid)
			{
				LabelModel lm = new LabelModel("TEST", width, height);
				g_listPage.Add(lm);
			}
			return g_listPage[viewid];
		}
		//***************************************************************************
		//
		//***************************************************************************
		private System.String g_modelname;
		private System.String g_printername;
		private System.String g_printertype;

		//***************************************************************************
		//
		//***************************************************************************
		private float JobDPI;
		/// <summary>
		/// Alignment modes set by TextFormat and copied into each element DrawText creates.
		/// </summary>
		private int JobVertAlignMode;
		private int JobHorzAlignMode;
		private string FontName;
		private int FontSize;
		/// <summary>
		/// Line and section spacing copied into text elements. In this class only JobInit sets
		/// them.
		/// </summary>
		private int JobLineSpaceMode;
		private float JobLineSpace;
		private float JobSegSpace;
		/// <summary>
		/// JobMethod tags the method as a named job primitive.
		/// </summary>
		[JobMethod("PageStart", "页开始", "")]
		public void PageStart(float width, float height, int rotation, float xoff, float yoff, int dpi)
		{
			// Each call starts the next page index. If that page already exists, StartView clears
			// its elements and reuses it.
			McurPage++;
			StartView(McurPage, width, height, rotation, xoff, yoff, dpi);
		}
		[JobMethod("PageFinish", "页完成", "")]
		public void PageFinish()
		{
			// Rebuilds the current page with Jobmode, which is set through SetBuildMode, instead
			// of the fixed PRINT mode that the other paths use.
			LabelModel lm = ChkPage(McurPage, 10, 10);
			if (lm == null) return;
			lm.BuildPage(Jobmode);
		}
		/// <summary>
		/// 开始标签绘制
		/// </summary>
		/// <param name="width"></param>
		/// <param name="height"></param>
		/// <param name="rotation"></param>
		/// <param name="xoff"></param>
		/// <param name="yoff"></param>
		/// <param name="dpi"></param>
		/// <returns></returns>
		public LabelModel StartView(int pageid, float width, float height, int rotation, float xoff, float yoff, int dpi)
		{
			// Sizes below 10 are raised to 10. A pageid outside 0..999 yields null.
			if (width < 10) width = 10;
			if (height < 10) height = 10;
			LabelModel lm = ChkPage(pageid, width, height);
			if (lm == null) return null;
			// Clearing the elements lets a restarted page begin empty while keeping the same
			// LabelModel object.
			lm.Elements.Clear();
			lm.PageDpi = dpi;                                                   // 模板的DPI
			lm.Width = width;
			lm.Height = height;
			lm.printerInfo.PrintDirect = UnitConvert.NormalDirection(rotation);
			lm.printerInfo.LeftMargin = xoff;
			lm.printerInfo.TopMargin = yoff;
			lm.RoundRadius = 1.0f;                                              //圆角半径设为1mm
			// Scale is the page DPI relative to UnitConvert.m_dpi; a dpi twice m_dpi gives 2.0.
			lm.scale = (float)(((float)dpi) / UnitConvert.m_dpi);
			lm.BuildPage(BuildMode.PRINT);
			return lm;
		}

		public void SetAllView(int rotation, float xoff, float yoff)
		{
			// Applies the same margins and direction to every existing page without rebuilding
			// them.
			for (int r = 0; r < g_listPage.Count; r++)
			{
				LabelModel lm = ChkPage(r, 10, 10);
				if (lm == null) continue;
				lm.printerInfo.LeftMargin = xoff;
				lm.printerInfo.TopMargin = yoff;
				lm.printerInfo.PrintDirect = UnitConvert.NormalDirection(rotation);
			}
		}
		/// <summary>
		/// 获得视图一个特值：width,height和direction
		/// </summary>
		/// <param name="viewid"></param>
		/// <returns></returns>
		public String GetViewInfo(int viewid)
		{
			// The result order is width, height, direction, xoff, yoff, dpi; a 60x40 page at 90
			// degrees with zero margins at 203 DPI gives "60,40,90,0,0,203". An id outside 0..999
			// gives six zeros. A valid but missing id creates pages as a side effect.
			LabelModel lm = ChkPage(viewid, 10, 10);
			if (lm == null) return "0,0,0,0,0,0";
			float width = lm.Width;
			float height = lm.Height;
			float xoff = lm.printerInfo.LeftMargin;
			float yoff = lm.printerInfo.TopMargin;
			int direction = lm.printerInfo.PrintDirect;
			int dpi = (int)lm.PageDpi;
			return string.Format("{0},{1},{2},{3},{4},{5}", width, height, direction, xoff, yoff, dpi);
		}
		/// <summary>
		/// 取得view的模型，如果没有就创建一个，没有的大小设置未10*10
		/// </summary>
		/// <param name="viewid"></param>
		/// <param name="width"></param>
		/// <param name="height"></param>
		/// <returns></returns>
		public LabelModel GetView(int viewid, float width = 10, float height = 10)
		{
			// Creates the page, and any missing pages before it, when absent.
			LabelModel lm = ChkPage(viewid, width, height);
			return lm;
		}
		//***************************************************************************
		//
		//***************************************************************************
		public Bitmap GetViewBitmap(int viewid, int dpi, int mode = 0, int direction = -1)
		{
			// Modes 0 and 1 render at the given or page DPI over the template background and scale
			// by dpi/m_curPrintDPI. Modes 2 and 3 render at the current print DPI on white without
			// scaling. Mode 3 also converts to black and white, and mode 1 skips the margin shift
			// and rotates the result back. Returns null when the page or its bitmap is missing.
			// The caller owns the returned bitmap.
			LabelModel lm = ChkPage(viewid, 10, 10);
			if (lm == null) return null;
			if (lm.m_page == null) return null;

			Bitmap bmp_origin = lm.m_page.m_bmp;
			if (bmp_origin == null) return null;
			// Records the source size and DPI, and the label size and direction, into diagnostic
			// strings.
			specOrigin = bmp_origin.Width.ToString() + "*" + bmp_origin.Height.ToString()+":"+lm.PageDpi.ToString();
			specLabel = lm.Width.ToString() + "x" + lm.Height.ToString() + "-" + lm.printerInfo.PrintDirect.ToString();
			//传入DPI为0表示默认DPI
			float dpiratio = 1.0f;
			if (mode < 2)
			{
				// DPI falls back from the argument to the page DPI, then to 96. For example, dpi
				// 300 against an m_curPrintDPI of 200 gives a ratio of 1.5.
				if (dpi == 0) dpi = (int)lm.PageDpi;
				if (dpi == 0) dpi = 96;
				dpiratio = dpi / (float)UnitConvert.m_curPrintDPI;
			}
			else
			{
				dpi = (int)UnitConvert.m_curPrintDPI;
			}

			//根据模板的DPI和标签大小计算
			int blwidth = UnitConvert.MM2PxByDpi(lm.Width, dpi);
			int blheight = UnitConvert.MM2PxByDpi(lm.Height, dpi);

			//根据模板的DPI和标签右边半切时的大小计算
			int bortwidth = mode < 2 ? UnitConvert.MM2PxByDpi(lm.TWidth, dpi) : blwidth;
			int bortheight = blheight;

			// A direction of -1 means using the page's own print direction.
			if (direction == -1) direction = UnitConvert.NormalDirection(lm.printerInfo.PrintDirect);
			else direction = UnitConvert.NormalDirection(direction);



			int rotation = direction;
			// Margins are converted at the print DPI whatever dpi was passed.
			int xoff = UnitConvert.MM2PrintPX(lm.printerInfo.LeftMargin);//  x偏移
			int yoff = UnitConvert.MM2PrintPX(lm.printerInfo.TopMargin);// y偏移
			Clog.V(string.Format("GETVIEWBMP=({0},{1}):<-({2},{3})", viewid, dpi, bmp_origin.Width, bmp_origin.Height));
			// A 400x240 canvas becomes 240x400 when turned a quarter.
			if (rotation == 90 || rotation == 270)
			{//横向的
				int val = bortwidth;
				bortwidth = bortheight;
				bortheight = val;
				val = blwidth;
				blwidth = blheight;
				blheight = val;
			}
			Bitmap bmp = new Bitmap(bortwidth, bortheight);
			Graphics graph = Graphics.FromImage(bmp);
			if (mode < 2)
			{
				lm.DrawBkg(graph, rotation, bortwidth, bortheight);
			}
			else
			{
				graph.FillRectangle(Brushes.White, 0, 0, blwidth, blheight);
			}
			// Rotation produces a new bitmap. The later checks against lm.m_page.m_bmp dispose
			// only such intermediate copies, never the page's own bitmap.
			if (rotation > 0)
			{
				bmp_origin = BRAVATIXBitmap.BmpRotate(bmp_origin, rotation);
			}
			//标签内容的旋转
			if (mode != 1)
			{//如果是预览模式，输出的是方向是颠倒的
				// The shifted copy keeps the source size, so content pushed past the right or
				// bottom edge is cut off. Preview modes outline the shifted area in red.
				if (xoff != 0 || yoff != 0)
				{
					Clog.V(string.Format("MOVE=({0},{1})", xoff, yoff));
					Bitmap bbb = new Bitmap(bmp_origin.Width, bmp_origin.Height);
					Graphics g = Graphics.FromImage(bbb);
					g.DrawImage(bmp_origin, xoff, yoff);
					if (mode < 2)
					{
						g.DrawRectangle(Pens.Red, xoff, yoff, bmp_origin.Width - 1, bmp_origin.Height - 1);
					}
					g.Dispose();
					if (bmp_origin != lm.m_page.m_bmp) bmp_origin.Dispose();
					bmp_origin = bbb;
				}
			}
			// A ratio above 1 enlarges the drawing and a ratio below 1 shrinks it to the target
			// DPI.
			if (dpiratio != 1)
			{
				graph.ScaleTransform(dpiratio, dpiratio);
			}
			graph.DrawImage(bmp_origin, 0, 0);
			graph.Dispose();
			if (bmp_origin != lm.m_page.m_bmp) bmp_origin.Dispose();
			specResult = bmp.Width.ToString() + "*" + bmp.Height.ToString() + ":" + dpi.ToString();
			Clog.V(string.Format("RECT=({0},{1})", bortwidth, blheight));
			if (mode == 3)
			{
				bmp = BRAVATIXBitmap.ToWhiteBlackBmpCheck("b", bmp);
			}
			// Undoes the content rotation, so 90 degrees is turned back by 270.
			if (mode == 1)
			{ 
				bmp = BRAVATIXBitmap.BmpRotate(bmp, 360 - rotation);
			}
			return bmp;
		}
		private string specLabel;
		private string specOrigin;
		private string specResult;
		private List<BRAVATIXPkgEntity> g_entities;
		private List<BRAVATIXArgs> g_datalist;
		private List<LabelModel> g_listPage;
		private List<bool> g_listres;
		private List<string> g_listreason;
		private int MnumPage;
		private int McurPage;
		private int MprPage;



		/// <summary>
		/// Resets the job, then finds the package entity for the first data row and uses its first
		/// model, or a default file when none is found. One page is built per data row. The result
		/// is all model names, then ";count;", then view 0's info; with entities A and B and three
		/// rows that is "A|B|;3;" followed by GetViewInfo(0). With an empty list, null is passed to
		/// FindLabel.
		/// </summary>
		internal string SetData(List<BRAVATIXArgs> data, String printerName)
		{
			g_datalist = data;
			JobInit();
			JobDPI = PrinterInfo.GetDPI(printerName);
			BRAVATIXArgs firstdata = null;
			if (g_datalist.Count > 0) firstdata = g_datalist[0];
			g_entities = BRAVATIXPkgInstance.FindLabel(firstdata);
			String alllb = GetAllModel();
			String labelurl = "label53015.xml";
			if (g_entities != null && g_entities.Count > 0)
			{
				labelurl = g_entities[0].models[0];
				g_modelname = g_entities[0].entityName;
				g_printername = printerName;
			}
			String modeldata = BRAVATIXFile.LoadStringFromFile(labelurl);
			// The model text of a .xlsd file is its third line. The suffix check here is
			// case-sensitive, unlike in SetModel.
			if (labelurl.EndsWith(".xlsd"))
			{
				modeldata = modeldata.Split('\n')[2];         // 获取第三行
			}
			int count = 0;
			for (int r = 0; r < g_datalist.Count; r++)
			{
				// Row r goes to page r. The 203 DPI set here is replaced by the printer's DPI when
				// that DPI is known.
				LabelModel lm = StartView(r, 10, 10, 0, 0, 0, 203);
				lm.dataArgs = g_datalist[r];
				lm.LoadFromStr(modeldata);
				// An empty printer name keeps the template's printer and DPI, with 203 as the
				// fallback when the DPI is not positive.
				if (!printerName.Equals(""))
				{
					lm.ChangePrinterByName(printerName);
					if (JobDPI > 0) lm.PageDpi = JobDPI;
				}
				if (lm.PageDpi <= 0) lm.PageDpi = 203;
				Clog.V("开始绘制！");
				lm.BuildPage(BuildMode.PRINT);
				Clog.V("完成绘制！");
				count++;
			}

			return alllb + string.Format(";{0};", count) + GetViewInfo(0);
		}
		/// <summary>
		/// 重置当前服务的数据,重置当前服务的打印机
		/// 返回值为打印页数量和宽高等信息
		/// </summary>
		/// <param name="data"></param>
		/// <param name="printerName"></param>
		/// <returns></returns>
		internal string ChangePrinter(string printername, string printertype)
		{
			// Returns early only when both the name and the type match the stored ones. Otherwise
			// every page is retargeted and rebuilt. In this class g_printertype is set only here.
			if (printername.Equals(g_printername) && printertype.Equals(g_printertype))
			{
				Clog.W(string.Format("未改变打印机" + printername));
				return "OK;未改变打印机";
			}
			g_printername = printername; g_printertype = printertype;
			JobDPI = PrinterInfo.GetDPI(printername);
			for (int r = 0; r < g_listPage.Count; r++)
			{
				LabelModel lm = g_listPage[r];
				if (!printername.Equals(""))
				{
					lm.ChangePrinterByName(printername);
					if (JobDPI > 0) lm.PageDpi = JobDPI;
				}
				if (lm.PageDpi <= 0) lm.PageDpi = 203;
				lm.BuildPage(BuildMode.PRINT);
			}

			return "OK;" + GetViewInfo(0);
		}
		public void SetPrinter(int viewid, string printerName)
		{
			// Retargets a single page without rebuilding it. The DPI comes from JobDPI, falling
			// back to 203.
			LabelModel lm = ChkPage(viewid, 10, 10);
			if (lm == null) return;
			lm.ChangePrinterByName(printerName);
			if (JobDPI > 0) lm.PageDpi = JobDPI;
			if (lm.PageDpi <= 0) lm.PageDpi = 203;
		}
		/// <summary>
		/// 设置JOB的模板
		/// </summary>
		/// <param name="modelpath"></param>
		/// <param name="printername"></param>
		/// <returns></returns>
		public string SetModel(String modelpath, String printername)
		{
			// Replaces the entity list with one blank entity and the page list with a single new
			// page, so pages built earlier are dropped. The template is read from modelpath
			// directly.
			if (g_entities == null) g_entities = new List<BRAVATIXPkgEntity>();
			g_entities.Clear();
			BRAVATIXPkgEntity ie = new BRAVATIXPkgEntity();
			g_entities.Add(ie);
			g_listPage = new List<LabelModel>();
			LabelModel lm = new LabelModel("", 10, 10);
			g_listPage.Add(lm);
			JobDPI = PrinterInfo.GetDPI(printername);
			String xmldata = BRAVATIXFile.LoadStringFromFile(modelpath);
			// The .xlsd suffix is matched case-insensitively here, and the template text is again
			// the file's third line.
			if (modelpath.EndsWith(".XLSD", StringComparison.OrdinalIgnoreCase))
			{
				xmldata = xmldata.Split('\n')[2];
			}
			lm.BkgContent = "";
			lm.BkgPath = "";
			lm.LoadFromStr(xmldata);
			if (!printername.Equals(""))
			{
				lm.ChangePrinter(printername);
				if (JobDPI > 0) lm.PageDpi = JobDPI;
			}
			lm.BuildPage(BuildMode.PRINT);
			return "OK;" + GetViewInfo(0);
		}
		/// <summary>
		/// 重置当前服务的打印机.重置当前服务的模板
		/// 返回值为打印页数量和宽高等信息
		/// </summary>
		/// <param name="data"></param>
		/// <param name="printerName"></param>
		/// <returns></returns>
		internal string ChangeModel(string modelname, String printername)
		{
			// Looks for an entity whose name equals modelname and reloads its first model,
			// prefixed with "asset.", into every existing page. Returns "FAIL;" when no entity
			// matches. When the list is empty, one blank entity is added before the search.
			if (g_entities == null) g_entities = new List<BRAVATIXPkgEntity>();
			if (g_entities.Count == 0)
			{
				BRAVATIXPkgEntity ie = new BRAVATIXPkgEntity();
				g_entities.Add(ie);
			}
			JobDPI = PrinterInfo.GetDPI(printername);
			for (int al = 0; al < g_entities.Count; al++)
			{
				BRAVATIXPkgEntity tie = g_entities[al];
				if (tie.entityName.Equals(modelname))
				{
					string labelurl = "asset." + tie.models[0];
					String modeldata = BRAVATIXFile.LoadStringFromFile(labelurl);
					Clog.V("模板改为" + tie.entityName + "-" + printername + ":" + labelurl);
					g_modelname = modelname;
					g_printername = printername;
					for (int r = 0; r < g_listPage.Count; r++)
					{
						LabelModel lm = g_listPage[r];
						lm.BkgContent = "";
						lm.BkgPath = "";
						// The background fields are cleared before loading, so the new template's
						// background replaces the old one rather than mixing with it.
						lm.LoadFromStr(modeldata);

						if (!printername.Equals(""))
						{
							lm.ChangePrinter(printername);
							if (JobDPI > 0) lm.PageDpi = JobDPI;
						}
						lm.BuildPage(BuildMode.PRINT);
					}
					return "OK;" + GetViewInfo(0);
				}
			}
			return "FAIL;";
		}
		/// <summary>
		/// 输出所有模板名称
		/// </summary>
		/// <returns></returns>
		public String GetAllModel()
		{
			// Each name is followed by "|", so "A|B|" for two entities; with no entities the
			// result is an empty string.
			String result = "";
			if (g_entities != null)
				for (int al = 0; al < g_entities.Count; al++)
				{
					BRAVATIXPkgEntity ie = g_entities[al];
					result += ie.entityName + "|";
				}
			return result;
		}

		public void ClearResult()
		{
			// MprPage restarts at 0 here, whereas JobInit sets it to -1.
			g_listres.Clear(); g_listreason.Clear(); MnumPage = 0; MprPage = 0;
		}

		public void AddPageResult(bool bSuccess, string reason)
		{
			// Appends in call order, so the position in the list is the order of reporting, not a
			// page index.
			g_listres.Add(bSuccess);
			g_listreason.Add(reason);
			MnumPage++;
		}

		public void IncPageResult(int page, bool bSuccess, string reason)
		{
			// MprPage counts every report, even one whose page is out of range. For a page past
			// the end of the results, the list is padded with this same result up to that index:
			// with one entry and page 3, three entries are added so that index 3 exists. Otherwise
			// the entry at that page is overwritten.
			MprPage++; if (page < 0 || page >= g_listPage.Count) return;
			if (page >= g_listres.Count)
				while (page >= g_listres.Count)
				{
					g_listres.Add(bSuccess);
					g_listreason.Add(reason);
				}
			else
			{
				g_listres[page] = bSuccess;
				g_listreason[page] = reason;
			}
		}
		/// <summary>
		/// 每页打印结果用逗号隔开，返回给上边的服务是
		/// 则用<![CDATA[]]>隔开
		/// </summary>
		/// <returns></returns>
		public String GetResult()
		{
			return BRAVATIXString.ListBoolToStr(g_listres);
		}

		//***************************************************************************
		//
		//***************************************************************************
		/// <summary>
		/// 在指定标签上画文本
		/// </summary>
		/// <param name="data"></param>
		//  data:: Main=%P1;Vice=%P2;Rotation=%P3;
		//***************************************************************************
		//  tm, 编译输入，enc编码方式，,P1有效载荷，P2宽，P3, P4,
		//  响应：OK;@Data:SNID(Base64)@ERROR:原因
		//***************************************************************************
		[JobMethod("DrawText", "画文本", "")]
		public void DrawText(string name, string data, float x, float y, float w, float h, int rotation, int textMode, string followpos = null, string followfont = null)
		{
			// Builds a text element on the current page from the job-level font, alignment and
			// spacing. If followfont names an earlier text element, its justified font size and
			// font name are copied instead. The element is then evaluated, built and painted
			// straight onto the page bitmap.
			LabelModel lm = ChkPage(McurPage, 0, 0);
			ElementText et = new ElementText(lm, data, x, y, w, h, 0, 0, 1.0f);
			if (et == null) return;
			et.Name = name;
			et.FontSize = FontSize;
			lm.Elements.Add(et);
			et.AutoHeight = true; et.AutoWidth = false; et.FontSize = FontSize; et.FontName = FontName; et.Rotation = rotation; et.TextMode = textMode;
			et.HorzAlignMode = JobHorzAlignMode; et.VertAlignMode = JobVertAlignMode;
			et.scale = lm.scale;
			et.FollowPos = followpos;
			et.LineSpaceMode = JobLineSpaceMode; et.LineSpace = JobLineSpace; et.SectionSpace = JobSegSpace;
			// Only the first text element with that name is used; elements of other types with the
			// same name are skipped.
			if (!string.IsNullOrEmpty(followfont))
				foreach (ElementBase eb in lm.Elements)
				{
					if (!followfont.Equals(eb.Name)) continue;
					if (eb.Type != ELEMENTTYPE.TEXT) continue;
					et.FontSize = ((ElementText)eb).fontSizeJustified;
					et.FontSizeStyle = 1;
					et.FontName = ((ElementText)eb).FontName;
					break;
				}
			Clog.V("开始画文字");
			et.Eval_preview(null, 0);
			et.BuildBitmap(false);
			using (Graphics gr = GetGraphics(McurPage)) et.DrawInLabel(gr, BuildMode.PRINT, false);
		}
		/// <summary>
		/// 文本格式的设置
		/// </summary>
		/// <param name="name"></param>
		/// <param name="val"></param>
		[JobMethod("TextFormat", "文本格式", "")]
		public void TextFormat(string name, string val)
		{
			// Changes affect only later DrawText calls. Unknown names are ignored, and the numeric
			// keys go through ParseStringToInt.
			switch (name)
			{
				case "fontname": FontName = val; break;
				case "fontsize": FontSize = BRAVATIXString.ParseStringToInt(val); break;
				case "vertalignment": JobVertAlignMode = BRAVATIXString.ParseStringToInt(val); break;
				case "alignment": JobHorzAlignMode = BRAVATIXString.ParseStringToInt(val); break;
			}
		}

		//***************************************************************************
		//
		//***************************************************************************
		/// <summary>
		/// 画线
		/// </summary>
		/// <param name="data"></param>
		//***************************************************************************
		//
		//***************************************************************************
		[JobMethod("DrawLine", "画线条", "")]
		public void DrawLine(float x1, float y1, float x2, float y2, float stroke)
		{
			int visible = 0;
			LabelModel lm = ChkPage(McurPage, 0, 0);
			// The box is the endpoint difference plus 0.2, so a line from (0,5) to (30,5) gets a
			// 30.2 by 0.2 box.
			ElementLine el = new ElementLine(lm, x1, y1, x2 - x1 + 0.2f, y2 - y1 + 0.2f, visible, stroke);
			if (el == null) return;
			lm.AddElement(el);
			el.scale = lm.scale;
			el.BuildBitmap(false);
			using (Graphics gr = GetGraphics(McurPage)) el.DrawInLabel(gr, BuildMode.PRINT, false);
		}
		/// <summary>
		/// 画形状
		/// </summary>
		/// <param name="data"></param>
		//***************************************************************************
		//
		//***************************************************************************
		[JobMethod("DrawShape", "画形状", "")]
		public void DrawShape(int style, float x1, float y1, float x2, float y2, float corner)
		{
			LabelModel lm = ChkPage(McurPage, 0, 0);
			int stroke = 1;
			// The box runs from the first corner to the second, with a stroke of 1 and FillStyle
			// 1.
			ElementShape es = new ElementShape(lm, x1, y1, x2 - x1, y2 - y1, stroke, corner);
			if (es == null) return;
			es.ShapeType = style;
			es.FillStyle = 1;
			es.scale = lm.scale;
			lm.AddElement(es);
			es.BuildBitmap(false);
			using (Graphics gr = GetGraphics(McurPage)) es.DrawInLabel(gr, BuildMode.PRINT, false);
		}
		/// <summary>
		/// 画位图
		/// tm=DrawImage,enc=base64,P1=path,P2=data,P3=posx,P4=posy,P5=wid,P6=hgt,P7=rotation,
		/// </summary>
		/// <param name="data"></param>
		//***************************************************************************
		//
		//***************************************************************************
		[JobMethod("DrawImage", "画图片", "")]
		public void DrawImage(string path, string base64, float x, float y, float w, float h, int rotation)
		{
			Bitmap bitmap;
			//以Base64或路径加载图片
			if (!BRAVATIXString.IsNullOrEmpty(base64))
				bitmap = BRAVATIXBitmap.Base64ToBitmap(base64);
			else bitmap = BRAVATIXBitmap.LoadBmpFromFile(path);
			if (bitmap == null) return;
			LabelModel lm = ChkPage(McurPage, 0, 0);
			ElementImage es = new ElementImage(lm, bitmap, x, y, w, h);

			if (es == null) return;
			es.scale = lm.scale;
			es.Rotation = rotation;
			lm.AddElement(es);
			es.BuildBitmap(false);
			using (Graphics gr = GetGraphics(McurPage)) es.DrawInLabel(gr, BuildMode.PRINT, false);
		}
		/// <summary>
		/// 
		/// tm=DrawBarCode,P1=Code,P2=position,P3=mode,P4=xpos,P5=ypos,P6=width,P7=height,P8=rotation
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		[JobMethod("DrawBarcode1D", "画一维码", "")]
		public void DrawBarcode1d(string code, float x, float y, float w, float h, int rotation, int position)
		{
			// The same code string is stored as both Content and data. The position argument
			// becomes TextPlace.
			LabelModel lm = ChkPage(McurPage, 0, 0);
			ElementBarcode1d element = new ElementBarcode1d(lm);
			if (element == null) return;
			element.Content = code;
			element.data = code;
			element.ElementLeft = x;
			element.ElementTop = y;
			element.ElementWidth = w;
			element.ElementHeight = h;
			element.TextPlace = position;
			element.Rotation = rotation;
			element.scale = lm.scale;
			lm.AddElement(element);
			element.BuildBitmap(false);
			using (Graphics gr = GetGraphics(McurPage)) element.DrawInLabel(gr, BuildMode.PRINT, false);
		}
		/// <summary>
		/// 
		/// tm=DrawBarCode,P1=Code,P2=position,P3=mode,P4=xpos,P5=ypos,P6=width,P8=rotation
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		[JobMethod("DrawBarcode2D", "画二维码", "")]
		public void DrawBarcode2d(string code, float x, float y, float w, int rotation)
		{
			int scale = 1;
			// The symbol is a square whose side is w cut to an integer: w 12.7 gives 12.
			int size = (int)(scale * w);
			LabelModel lm = ChkPage(McurPage, 0, 0);
			ElementBarcode2d el = new ElementBarcode2d(lm, code, null, x, y, size, size);
			if (el == null) return;
			lm.AddElement(el);
			el.Content = code; el.data = code;
			el.scale = lm.scale;
			el.Rotation = rotation;
			el.BuildBitmap(false);
			using (Graphics gr = GetGraphics(McurPage)) el.DrawInLabel(gr, BuildMode.PRINT, false);
		}

		internal void SetBuildMode(BuildMode mode)
		{
			// Sets the build mode that PageFinish uses.
			Jobmode = mode;
		}
	}
	/// <summary>
	/// Marks a method as a job primitive, with a name, a description and an optional alias; it can
	/// be applied to methods only.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class JobMethod : System.Attribute
	{
		public JobMethod(String name, string description, string alias = "")
		{
			this.Name = name;
			this.Description = description;
			this.Alias = alias;
		}
		public String Name { get; set; }
		public string Description { get; set; }
		public string Alias { get; set; }
	}
}
