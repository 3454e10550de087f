/*
 * Turns a label template and its rows of data into a PDF, one page per row, and shows a preview of
 * the current label. On first view load it reads the PDFGEN ini section, loads the template and
 * binds its data to the grid and the record navigator. The user can then swap the template, import
 * or generate code rows, and pick margin colours. ShowPreview writes one page to a temporary PDF
 * and rasterizes it into m_bmpLabel and the preview image. OnGenPdfFile uses that bitmap when
 * there are no rows or the page size cannot be read, and writes on a worker thread that reaches
 * the UI through the view's Dispatcher.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using Stylet;
using System;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using WelviVia.cwidget;
using WelviVia.dialog.MngData;
using WelviVia.gl;
using WelviVia.Model;
using WelviVia.pdf;
using PelriRio.core;
using PelriRio.Utils;

namespace WelviVia.Page.P_PdfGenerate {
	/// <summary>
	/// A Stylet Screen whose view is taken in OnViewLoaded, so every member that touches SView
	/// needs the view to be loaded first.
	/// </summary>
	public class PdfGenerateViewModel : Screen {
		/// <summary>
		/// Must run before the screen is activated, because OnActivate and OnDeactivate dereference
		/// TabItemModel, which is only created here.
		/// </summary>
		public void Init() {

			TabItemModel = new TabItemModel { Text = LangUse.Get("Act_PdfGenerate") };

			LangUse.SetList(MCodeTypeList, "EB_SerialTypeList");

		}

		protected override void OnViewLoaded()
		{
			// The Loaded guard reads the settings only once, even if the view is loaded again.
			// Loaded is set only after the controls are filled, so OnChangeDataMode ignores events
			// raised during population.
			if (!Loaded) {
				SView = base.View as PdfGenerateView;

				//---------------------------------------------------
				const string secName = "PDFGEN";

				//---------------------------------------------------
				IMJini ini = IMJini.GetInstance();
				// An empty LABELFILE means a blank label is built below. The PDF path defaults to
				// a bare file name, which resolves against the working directory.
				MLabelPath = ini.GetString(secName, "LABELFILE", "");
				MPdfPath = ini.GetString(secName, "PDFPATH", "COMPOSITE.PDF");
				MBkgPath = ini.GetString(secName, "BKGPATH", "");
				SView.VCheckBkg.IsChecked = ini.GetBoolean(secName, "USEBKG", false);

				//---------------------------------------------------
				MDataUseMode = ini.GetInt(secName, "USEDATAMODE", 0);

				MDataPath = ini.GetString(secName, "DATAFILE", "");


				MCodeFrom = ini.GetString(secName, "CODESTART", "");
				MCodeNum = ini.GetString(secName, "CODENUM", "100");

				//---------------------------------------------------
				MMarginLeft = ini.GetFloat(secName, "MarginLeft", 0f);
				MMarginTop = ini.GetFloat(secName, "MarginTop", 0f);
				MMarginRight = ini.GetFloat(secName, "MarginRight", 0f);
				MMarginBottom = ini.GetFloat(secName, "MarginBottom", 0f);

				// The colour is stored as the signed int from Color.ToArgb in OnSaveConfig. The
				// default 0 gives A=0, R=0, G=0, B=0, which is fully transparent black.
				int Argb = ini.GetInt(secName, "MarginCOLOR", 0);
				MMarginColor = System.Drawing.Color.FromArgb(Argb);
				// WPF brushes need System.Windows.Media.Color, so the four channels are copied
				// across from the System.Drawing colour.
				SView.VMarginBorder.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(MMarginColor.A, MMarginColor.R, MMarginColor.G, MMarginColor.B));

				Argb = ini.GetInt(secName, "BKGCOLOR", 0);
				MBackgroundColor = System.Drawing.Color.FromArgb(Argb);
				SView.VBkgBorder.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(MBackgroundColor.A, MBackgroundColor.R, MBackgroundColor.G, MBackgroundColor.B));

				//---------------------------------------------------
				if (string.IsNullOrEmpty(MLabelPath)) {
					// With no saved path, a new LabelModel is created instead of loading one. A
					// load from file can still leave MCurLabel null, which the check below covers.
					MCurLabel = new LabelModel("", 10, 10);
				}
				else MCurLabel = LabelFile.LoadFromFile(MLabelPath, false);

				//---------------------------------------------------

				MDataSetCur = new DataSet();

				if (MCurLabel != null) {
					// Only mode 0 binds the label's own data to the grid; any other mode leaves
					// the grid unbound at load.
					if (MDataUseMode == 0) { // 使用标签数据
						SView.VGridData.ItemsSource = MCurLabel.dataSet.DefaultView;
						SView.VtextNumRecord.Text = SView.VGridData.Items.Count.ToString();
					}

					// The navigator is refreshed for every mode, as long as a label exists.
					ShowLabelDataNavigate();
				}

				Loaded = true;

				ShowStatus();
			}
		}

		/// <summary>
		/// Collects one note for a label path that does not exist on disk and one for an empty
		/// output path. When both are fine, the empty string clears the status label.
		/// </summary>
		void ShowStatus() {
			StringBuilder sb = new StringBuilder();

			if (!File.Exists(MLabelPath)) {
				sb.Append("未设置源标签 ");
			}
			if (string.IsNullOrEmpty(MPdfPath)) {
				sb.Append("未设置输出文件名");
			}

			ShowMsg(sb.ToString());
		}

		void ShowMsg(String msg) {
				// Invoke runs on the UI thread and blocks the caller until it finishes, so GenData
				// and OnGenPdfFile can call ShowMsg from their worker threads.
				SView.Dispatcher.Invoke(() => {
					SView.LabelMsg.Text = msg;
				});
			}

		public void Close(object sender, MouseButtonEventArgs e) {
			this.RequestClose();
		}

		private TabItemModel _TabItemModel;
		public TabItemModel TabItemModel {
			get { return _TabItemModel; }
			set { SetAndNotify(ref _TabItemModel, value); }
		}

		protected override void OnActivate() 	{
			TabItemModel.IsSelect = true;
		}

		protected override void OnDeactivate() {
			TabItemModel.IsSelect = false;
		}

		//###########################################################
		// 选择标签模板
		//###########################################################
		public void OnSelectLabel(object sender, RoutedEventArgs e) {
			DoSelectLabel();
		}

		/// <summary>
		/// MLabelPath is assigned before loading, so it keeps the chosen path even when the load
		/// yields null and the method returns early. In that case the grid keeps showing the
		/// previous data. The path is persisted only by OnSaveConfig.
		/// </summary>
		void DoSelectLabel() {
			System.Windows.Forms.OpenFileDialog openTemplateFile = new System.Windows.Forms.OpenFileDialog();
			openTemplateFile.DefaultExt = ".xlsd";
			openTemplateFile.Filter = LangUse.Get("OpenXlsdFilter");

			if (openTemplateFile.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
				string s = openTemplateFile.FileName;
				MLabelPath = s;
				MCurLabel = LabelFile.LoadFromFile(MLabelPath, false);
				if (MCurLabel == null)
					return;

				SView.VGridData.ItemsSource = MCurLabel.dataSet.DefaultView;
				SView.VtextNumRecord.Text = SView.VGridData.Items.Count.ToString();
				ShowLabelDataNavigate();
				ShowPreview();
			}
		}

		//###########################################################
		// 选择输出文件
		//###########################################################
		public void OnSelectPdf(object sender, RoutedEventArgs e) {
			System.Windows.Forms.SaveFileDialog saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
			saveFileDialog1.DefaultExt = ".pdf";
			saveFileDialog1.Filter = "PDF文件 (.pdf)|*.pdf";

			if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
				string s = saveFileDialog1.FileName;
				MPdfPath = s;
				// The output path is committed to the ini at once, unlike the label path, which
				// waits for OnSaveConfig.
				IMJini.GetInstance().PutString("PDFGEN", "PDFPATH", MPdfPath).Commit();
			}
		}

		//###########################################################
		// 是否使用标签中数据
		//###########################################################
		public void OnChangeDataMode(Object sender, RoutedEventArgs e) {
			if (!Loaded) return;
			// Only logs the switch; nothing is rebound here.
			Clog.I("切换数据页=" + MDataUseMode.ToString());
		}

		//--------------------------------------
		private void ShowLabelDataNavigate() {
			// A negative Dataidx is clamped to 0 for the navigator position; for example, -1 shows
			// as 0. When there are no rows, the range is zeroed but ValuePos is left unchanged.
			int nums = MCurLabel.GetDataNum();
			if (nums > 0) {
				SView.V_DataNavigate.ValueMin = 0;
				SView.V_DataNavigate.ValueNum = nums;
				SView.V_DataNavigate.ValuePos = Math.Max(MCurLabel.Dataidx, 0);
				SView.V_DataNavigate.Title = MCurLabel.HasDataSet() ? String.Format(LangUse.Get("T_RECORDNUM"), nums) : LangUse.Get("T_NODATA");
			}
			else {
				SView.V_DataNavigate.ValueMin = 0;
				SView.V_DataNavigate.ValueNum = 0;
				SView.V_DataNavigate.Title = LangUse.Get("T_NODATA");
			}
		}
		//###########################################################
		// 选择数据源
		//###########################################################
		public void OnSelectData(object sender, RoutedEventArgs e) {
			System.Windows.Forms.OpenFileDialog openDataFile = new System.Windows.Forms.OpenFileDialog();
			openDataFile.DefaultExt = ".xlsx";
			openDataFile.Filter = "Excel 文件 (.xlsx)|*.xlsx;*.xls";
			if (openDataFile.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
				if (openDataFile != null && !string.IsNullOrEmpty(openDataFile.FileName)) {
					// Only records and persists the path; the file itself is not read here.
					MDataPath = openDataFile.FileName;

					IMJini.GetInstance().PutString("PDFGEN", "DATAFILE", MDataPath).Commit();
				}
			}
		}

		//###########################################################
		// 导入数据
		//###########################################################
		public void OnImportData(object sender, System.Windows.RoutedEventArgs e) {

			WpfDataImport composite = new WpfDataImport();
			if (composite.ShowDialog() == true) {
				// Replaces the label's data with the dialog's table and resets Dataidx to 0, so
				// the preview and navigator start at the first imported row.
				MCurLabel.dataSet = composite.MResultDataTable;
				MCurLabel.Dataidx = 0;
				SView.VGridData.ItemsSource = MCurLabel.dataSet.DefaultView;
				SView.VtextNumRecord.Text = SView.VGridData.Items.Count.ToString();
				ShowLabelDataNavigate();
				ShowPreview();
			}
		}

		//###########################################################
		// 生成数据
		//###########################################################
		private void GenData() {
			// The old rows are cleared on the UI thread before the worker starts. A new table is
			// then built and swapped in at the end, so the grid briefly shows an empty table.
			MCurLabel.dataSet.Rows.Clear();

			ShowMsg("请稍候，正在生成编码内容...");

			new Thread(delegate () {
				// With no format set, a default made of '#' characters is stored into MCodeFormat
				// itself, so later runs reuse it.
				if (string.IsNullOrEmpty(MCodeFormat)) MCodeFormat = "############";
				string cur_code = MCodeFrom;
				if (string.IsNullOrEmpty(cur_code)) cur_code = "9000000000001";
				// A count of 0 or less skips the loop and yields an empty CODE table.
				int nums = BRAVATIXString.Str2Int(MCodeNum, 0);

				// The length is computed once from the format and passed to each NextID call, so
				// every following code is stepped at that same length.
				int cur_len = BRAVATIXSerial.CodeLen(MCodeFormat);

				DataTable m_dtable = new DataTable();

				DataColumn colName = new DataColumn("CODE");
				m_dtable.Columns.Add(colName);       //在m_dtable表中加入此列

				for (int j = 0; j < nums; j++) {
					// Each code is formatted for display, but the next code is derived from the
					// unformatted cur_code. For MCodeNum "3", three rows are added: FormatID of
					// the start code and of the next two NextID steps.
					string rcode = BRAVATIXSerial.FormatID(MCodeFormat, cur_code);

					// Every row is added through a blocking Invoke, so each iteration waits for
					// the UI thread.
					SView.Dispatcher.Invoke(() => {
						DataRow newRow = m_dtable.NewRow();
						newRow[0] = rcode;
						m_dtable.Rows.Add(newRow);
					});

					cur_code = BRAVATIXSerial.NextID(cur_code, cur_len, MCodeType, 1);
				}

				// The swap, grid rebind, record count and preview all run together on the UI
				// thread once every row exists.
				SView.Dispatcher.Invoke(() => {
					MCurLabel.dataSet = m_dtable;
					SView.VGridData.ItemsSource = m_dtable.DefaultView;
					ShowMsg("编码生成完成！");
					SView.VtextNumRecord.Text = SView.VGridData.Items.Count.ToString();
					ShowPreview();
				});
			}).Start();
		}

		/// <summary>
		/// Writes back every loaded key except PDFPATH and DATAFILE, which their pickers commit
		/// immediately. MCodeFormat is not saved.
		/// </summary>
		public void OnSaveConfig(object sender, RoutedEventArgs e) {
			const string secName = "PDFGEN";

			IMJini ini = IMJini.GetInstance();
			ini.PutString(secName, "LABELFILE", MLabelPath);
			ini.PutInt(secName, "USEDATAMODE", MDataUseMode);

			ini.PutString(secName, "CODESTART", MCodeFrom);
			ini.PutString(secName, "CODENUM", MCodeNum);

			ini.PutString(secName, "BKGPATH", MBkgPath);
			// IsChecked is a bool?, and the cast needs it to hold a value.
			ini.PutBoolean(secName, "USEBKG", (bool)SView.VCheckBkg.IsChecked);

			ini.PutFloat(secName, "MarginLeft", MMarginLeft);
			ini.PutFloat(secName, "MarginTop", MMarginTop);
			ini.PutFloat(secName, "MarginRight", MMarginRight);
			ini.PutFloat(secName, "MarginBottom", MMarginBottom);

			// ToArgb keeps alpha, so FromArgb in OnViewLoaded restores the exact colour.
			ini.PutInt(secName, "MarginCOLOR", MMarginColor.ToArgb());
			ini.PutInt(secName, "BKGCOLOR", MBackgroundColor.ToArgb());

			ini.Commit();
		}

		public void OnDataTransform(object sender, RoutedEventArgs e) {

			// Opens the transform dialog modally; its result is not used here.
			WpfDataTransform composite = new WpfDataTransform();
			composite.ShowDialog();
		}


		//######################################

		public void OnSelectMarginColor(object sender, RoutedEventArgs e) {
			System.Windows.Forms.ColorDialog colorDialog1;

			colorDialog1 = new System.Windows.Forms.ColorDialog();
			// The dialog opens on the current colour. Only OK updates the field and the swatch,
			// and the colour is persisted only by OnSaveConfig.
			colorDialog1.Color = MMarginColor;

			if (colorDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
				MMarginColor = colorDialog1.Color;

				SView.VMarginBorder.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(MMarginColor.A, MMarginColor.R, MMarginColor.G, MMarginColor.B));
			}
		}

		public void OnSelectBkgColor(object sender, RoutedEventArgs e) {
			System.Windows.Forms.ColorDialog colorDialog1;

			colorDialog1 = new System.Windows.Forms.ColorDialog();
			colorDialog1.Color = MBackgroundColor;

			if (colorDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
				MBackgroundColor = colorDialog1.Color;

				SView.VBkgBorder.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(MBackgroundColor.A, MBackgroundColor.R, MBackgroundColor.G, MBackgroundColor.B));
			}
		}

		//--------------------------
		public void OnRefreshPreview(object sender, RoutedEventArgs e) {
			if (!File.Exists(MLabelPath)) {
				BRAVATIXToast.Show("未选择标签模板", 2);
			}
			// Reloads the template from disk, replacing MCurLabel. This drops any rows imported or
			// generated in memory, along with the current Dataidx.
			MCurLabel = LabelFile.LoadFromFile(MLabelPath, false);
			ShowPreview();
		}

		/// <summary>
		/// The label shared by every action. It is null until a template loads, or after a load
		/// yields null. Both generation paths read its dataSet.
		/// </summary>
		public LabelModel MCurLabel;

		/// <summary>
		/// The last preview raster, set only by ShowPreview. OnGenPdfFile reads it for the no-data
		/// page and for the size fallback, so a preview must have run first.
		/// </summary>
		private Bitmap m_bmpLabel;

		/// <summary>
		/// A relative path in the working directory, overwritten by each preview.
		/// </summary>
		readonly String TmpPreviewFile = "TTTTmp.PDF";

		/// <summary>
		/// The page size comes from page 1 of the background PDF when that checkbox is on and the
		/// file is readable. Otherwise it comes from the label size plus margins. One page is
		/// written to the temporary file, the file is closed, and that page is rasterized into the
		/// preview image.
		/// </summary>
		private void ShowPreview() {
			if (MCurLabel == null) return;

			//---------------------------------
			//生成预览小图
			//---------------------------------
			string pdfFileName = TmpPreviewFile;
			// An empty name makes File.Exists false, which selects the margin path.
			string bkgFileName = SView.VCheckBkg.IsChecked.Value ? MBkgPath : "";

			PdfReader bkgreader = null;

			iTextSharp.text.Rectangle psize = null;
			float doc_width = 0;
			float doc_height = 0;
			float margin_left = 0;
			float margin_top = 0;
			float margin_right = 0;
			float margin_bottom = 0;

			Console.WriteLine("读取模板");
			// Any error while reading the background is swallowed; psize then stays null and the
			// label-based size is used.
			try { //读取是否可以模板
				if (File.Exists(bkgFileName)) {
					bkgreader = new PdfReader(bkgFileName);
					// A background with no pages discards the reader, so margins are drawn instead
					// of a template.
					if (bkgreader.NumberOfPages > 0) {
						//读张纸
						psize = bkgreader.GetPageSize(1);
						doc_width = psize.Width;
						doc_height = psize.Height;
						Console.WriteLine("底板=" + doc_width + "," + doc_height);
					}
					else bkgreader = null;
				}
			}
			catch {
			}

			// 读取模板失败，或色设置为空。
			if (psize == null) {
				// The page is the label plus both margins on each axis; for example, width 50 with
				// margins 5 and 5 passes 60 to MM2Pdf. Margins get real values only in this
				// branch. With a background they stay 0, and the label is drawn from the page
				// origin.
				doc_width = UnitConvert.MM2Pdf(MCurLabel.Width + MMarginLeft + MMarginRight);
				doc_height = UnitConvert.MM2Pdf(MCurLabel.Height + MMarginTop + MMarginBottom);
				psize = new iTextSharp.text.Rectangle(0, 0, doc_width, doc_height);

				margin_left = (float)UnitConvert.CM2PDF(MMarginLeft);
				margin_top = (float)UnitConvert.CM2PDF(MMarginTop);
				margin_right = (float)UnitConvert.CM2PDF(MMarginRight);
				margin_bottom = (float)UnitConvert.CM2PDF(MMarginBottom);
			}

			iTextSharp.text.Document doc = null;
			FileStream output = null;
			try {
				// The Document margins are zero because margins are painted by hand through
				// DirectContent, which uses absolute coordinates.
				doc = new iTextSharp.text.Document(psize, 0, 0, 0, 0);
				PdfWriter writer = PdfWriter.GetInstance(doc, output = new FileStream(TmpPreviewFile, FileMode.Create));
				doc.Open();

				PdfContentByte cb = writer.DirectContent;


				DataTable dtable = MCurLabel.dataSet;
				DataRow pdr = dtable != null && dtable.Rows.Count>0? dtable.Rows[0] : null;
				if (pdr == null) {
					DataTable m_dtable = new DataTable();

					DataColumn colName = new DataColumn("CODE");
					m_dtable.Columns.Add(colName);       //在m_dtable表中加入此列

					DataRow newRow = m_dtable.NewRow();
					newRow[0] = "0323708005019";
				}

				SerialSet m_Ser = new SerialSet();

				// The preview evaluates the label in edit mode once, whereas the output path calls
				// Eval_print for each row.
				MCurLabel.Eval_edit(true);

				doc.NewPage();

				if (bkgreader != null) {
					PdfImportedPage bkgpage = writer.GetImportedPage(bkgreader, 1);
					cb.AddTemplate(bkgpage, 0, 0);
				}
				else { // 加边距
					// PDF coordinates start bottom-left, so the strips are: left, right, bottom at
					// y=0, and top at doc_height-margin_top. For example, with doc_width 200 and
					// margin_right 10, the right strip spans x 190 to 200. A single Fill paints
					// all four.
					cb.SetRgbColorFill(MMarginColor.R, MMarginColor.G, MMarginColor.B);
					cb.Rectangle(0, 0, margin_left, doc_height);
					cb.Rectangle(doc_width - margin_right, 0, margin_right, doc_height);
					cb.Rectangle(0, 0, doc_width, margin_bottom);
					cb.Rectangle(0, doc_height - margin_top, doc_width, margin_top);
					cb.Fill();

					// The fill is reset to black so that label content drawn afterwards does not
					// inherit the margin colour.
					cb.SetColorFill(iTextSharp.text.BaseColor.Black);
				}

				MCurLabel.BuildPdfPage(cb, doc_width, doc_height, margin_left, margin_top, true);
			}
			catch (Exception ex) {
				Console.Error.WriteLine(ex.Message);
				Console.Error.WriteLine(ex.StackTrace);
			}
			//------------
			try {
				// The closing steps have their own try so that a failed render still closes the
				// file and reaches the rasterizer. The document is closed first because closing it
				// completes the PDF in the stream.
				if (doc != null) {
					doc.Close();
				}
				output?.Close(); // iTextSharp.LGPLv2.Core 关闭文档时不关闭输出流, 这里自己关闭
			}
			catch {
			}

			// Rasterizes page 1 of the temporary file. The bitmap is kept in m_bmpLabel for
			// OnGenPdfFile, not just shown.
			m_bmpLabel = PDF2Image.ConvertPDF2Image(pdfFileName, 1, ImageFormat.Png, PDF2Image.Definition.Five);
			SView.VPreviewImg.Source = BRAVATIXBitmapImage.BitmapToBitmapImage(m_bmpLabel);

		}

		//######################################
		public void OnGenPdfFile(object sender, RoutedEventArgs e) {
			// Validation and page sizing run on the UI thread. Writing runs on a worker thread, so
			// the method returns before the file is finished.
			string bkgFileName = SView.VCheckBkg.IsChecked.Value ? MBkgPath : "";

			if (string.IsNullOrEmpty(MPdfPath)) {
				MessageBox.Show("输出PDF文件未设置");
				return;
			}
			if (MCurLabel == null) {
				BRAVATIXToast.Show("未选择标签模板", 2);
				return;
			}

			string pdfDirpath = Path.GetDirectoryName(MPdfPath);
			// GetDirectoryName is empty for a bare file name such as the default, so nothing is
			// created in that case.
			if (!string.IsNullOrEmpty(pdfDirpath) && !Directory.Exists(pdfDirpath)) {
				Directory.CreateDirectory(pdfDirpath);
			}

			Console.WriteLine("读取模板");
			iTextSharp.text.Document doc = null;
			PdfReader bkgreader = null;

			iTextSharp.text.Rectangle psize;
			float doc_width;
			float doc_height;

			float margin_left = 0;
			float margin_top = 0;
			float margin_right = 0;
			float margin_bottom = 0;
			try {
				if (File.Exists(bkgFileName)) {
					bkgreader = new PdfReader(bkgFileName);
					int n = bkgreader.NumberOfPages;
					psize = bkgreader.GetPageSize(1);
					doc_width = psize.Width;
					doc_height = psize.Height;
					Console.WriteLine("底板=" + doc_width + "," + doc_height);
				}
				else {
					// Here every dimension goes through CM2PDF; for example, a label width of 5
					// with margins 1 and 1 passes 7.
					doc_width = (float)UnitConvert.CM2PDF(MCurLabel.Width + MMarginLeft + MMarginRight);
					doc_height = (float)UnitConvert.CM2PDF(MCurLabel.Height + MMarginTop + MMarginBottom);
					psize = new iTextSharp.text.Rectangle(0, 0, doc_width, doc_height);

					margin_left = (float)UnitConvert.CM2PDF(MMarginLeft);
					margin_top = (float)UnitConvert.CM2PDF(MMarginTop);
					margin_right = (float)UnitConvert.CM2PDF(MMarginRight);
					margin_bottom = (float)UnitConvert.CM2PDF(MMarginBottom);
				}
			}
			catch (Exception ex) {
				// The fallback uses the preview bitmap's pixel size as the page size, so
				// m_bmpLabel must already hold a preview.
				doc_width = m_bmpLabel.Width;
				doc_height = m_bmpLabel.Height;
				psize = new iTextSharp.text.Rectangle(0, 0, doc_width, doc_height);

				Console.Error.WriteLine(ex.Message);
				Console.Error.WriteLine(ex.StackTrace);
			}

			// Both stopwatches restart at the top of every page, so the times logged after the
			// loop cover only the last page.
			Stopwatch slbl = new Stopwatch();
			Stopwatch spdf = new Stopwatch();

			ShowMsg("开始生成PDF文件");
			new Thread(delegate () {
				FileStream output = null;
				string msg = "已经生成PDF文件";
				try {
					// Unlike the preview, the Document gets the margins, but all drawing goes
					// through DirectContent at absolute positions.
					doc = new iTextSharp.text.Document(psize, margin_left, margin_top, margin_right, margin_bottom);
					PdfWriter writer = PdfWriter.GetInstance(doc, output = new FileStream(MPdfPath, FileMode.Create));

					doc.Open();

					PdfContentByte cb = writer.DirectContent;

					// Each row becomes one page; zero rows falls through to the single fallback
					// page below.
					int ENum = MCurLabel.dataSet.Rows.Count;
					Clog.V("一共写 " + ENum + " 页.");

					SerialSet m_Ser = new SerialSet();

					for (int i = 0; i < ENum; i++) {
						// Because Invoke is synchronous, the captured loop variable i is read
						// before it advances, so the counter shows the page being written.
						SView.Dispatcher.Invoke(() => {
							SView.VtextNumLabel.Text = (i + 1).ToString();
						});

						slbl.Restart();
						spdf.Restart();

						doc.NewPage();

						if (bkgreader != null) {
							PdfImportedPage bkgpage = writer.GetImportedPage(bkgreader, 1);
							cb.AddTemplate(bkgpage, 0, 0);
						}
						else { // 加边距
							cb.SetRgbColorFill(MMarginColor.R, MMarginColor.G, MMarginColor.B);
							cb.Rectangle(0, 0, margin_left, doc_height);
							cb.Rectangle(doc_width - margin_right, 0, margin_right, doc_height);
							cb.Rectangle(0, 0, doc_width, margin_bottom);
							cb.Rectangle(0, doc_height - margin_top, doc_width, margin_top);
							cb.Fill();

							cb.SetColorFill(iTextSharp.text.BaseColor.Black);
						}
						//---------------
						DataRow pdr = MCurLabel.dataSet.Rows[i];
						// The row's values are bound into the label before it is drawn onto the
						// page sized by psize.
						MCurLabel.Eval_print(pdr, 0);

						MCurLabel.BuildPdfPage(cb, psize.Width, psize.Height, margin_left, margin_top, false);


						slbl.Stop();

					}

					// 如果数据不存在，则采用底板生成。
					if (ENum == 0) {
						doc.NewPage();
						if (bkgreader != null) {
							PdfImportedPage bkgpage = writer.GetImportedPage(bkgreader, 1);
							cb.AddTemplate(bkgpage, 0, 0);
						}

						// 加标签页
						// 透明处以白色铺底, 再以PNG数据生成PDF图片
						iTextSharp.text.Image bkgimg2;
						// Drawing the PNG over a white canvas flattens transparent pixels to
						// white. The bytes are copied out with ToArray before the using blocks
						// dispose the bitmap, graphics and stream.
						using (Bitmap flat = new Bitmap(m_bmpLabel.Width, m_bmpLabel.Height))
						using (Graphics g = Graphics.FromImage(flat))
						using (MemoryStream ms = new MemoryStream()) {
							g.Clear(System.Drawing.Color.White);
							g.DrawImage(m_bmpLabel, 0, 0, m_bmpLabel.Width, m_bmpLabel.Height);
							flat.Save(ms, ImageFormat.Png);
							bkgimg2 = iTextSharp.text.Image.GetInstance(ms.ToArray());
						}
						bkgimg2.SetAbsolutePosition(0, 0);
						cb.AddImage(bkgimg2);
					}
				}
				catch (Exception ex) {
					// Any failure replaces the success text with the failure text and the
					// exception message, which ShowMsg shows at the end.
					msg = "生成PDF文件失败" + ex.Message;
					Clog.V(ex.Message);
					Clog.V(ex.StackTrace);
				}

				TimeSpan lbl_span = slbl.Elapsed;
				Clog.V("制作标签总共花费{0}ms.", lbl_span.TotalMilliseconds);

				TimeSpan pdf_span = spdf.Elapsed;
				Clog.V("生成PDF总共花费{0}ms.", pdf_span.TotalMilliseconds);

				// This cleanup runs after both success and failure, because the catch above takes
				// every exception. The document is closed before its output stream, and the
				// background reader is released last.
				if (doc != null) {
					doc.Close();
				}
				output?.Close(); // iTextSharp.LGPLv2.Core 关闭文档时不关闭输出流, 这里自己关闭
				if (bkgreader != null) {
					bkgreader.Close();
				}

				ShowMsg(msg);
			}).Start();

		}

		public void OnBrowserPdfFile(object sender, RoutedEventArgs e)
		{
			if (File.Exists(MPdfPath))
			{
				try
				{
					// Passing the file to explorer opens it with the associated program. A failure
					// to start is ignored.
					System.Diagnostics.Process.Start("explorer", MPdfPath);
				}
				catch
				{
				}
			}
			else
			{
				BRAVATIXToast.Show("无PDF文件", 2);
			}
		}

		public void OnGenData(object sender, RoutedEventArgs e) {
			GenData();
		}

		private void button3_Click(object sender, EventArgs e) {
			ShowPreview();
		}

		//---------------
		// 切换标签序号
		//---------------
		public void MnuData_Navigate(Object sender, RoutedEventArgs e) {
			// Other senders are ignored. The navigator position becomes the label's Dataidx before
			// the preview is redrawn.
			if (sender is BRAVATIXNavigator nav) {
				int v = nav.ValuePos;

				MCurLabel.Dataidx = v;

				ShowPreview();
			}
		}

		#region 属性
		///
		// path of new label file
		//
		public string MLabelPath {
			get {
				return _labelPath;
			}
			set {
				if (String.Equals(_labelPath, value)) return;
				_labelPath = value;
				OnPropertyChanged("MLabelPath");
			}
		}

		///
		// pdf file path
		//
		public string MPdfPath {
			get {
				return _pdfPath;
			}
			set {
				if (String.Equals(_pdfPath, value)) return;
				_pdfPath = value;
				OnPropertyChanged("MPdfPath");
			}
		}

		///
		// background pdf file path
		//
		public string MBkgPath {
			get {
				return _bkgPath;
			}
			set {
				if (String.Equals(_bkgPath, value)) return;
				_bkgPath = value;
				OnPropertyChanged("MBkgPath");
			}
		}

		/// <summary>
		/// Only the value 0 has an effect in the shown code, where OnViewLoaded binds the label's
		/// own data.
		/// </summary>
		public int MDataUseMode {
			get {
				return _dataUseMode;
			}
			set {
				if (_dataUseMode == value) return;
				_dataUseMode = value;
				OnPropertyChanged("MDataUseMode");
			}
		}

		//-----------------
		public string MCodeFormat {
			get {
				return _codeFormat;
			}
			set {
				if (String.Equals(_codeFormat, value)) return;
				_codeFormat = value;
				OnPropertyChanged("MCodeFormat");
			}
		}

		/// <summary>
		/// Passed to NextID to pick how each following code is derived.
		/// </summary>
		public SerialType MCodeType {
			get {
				return _codeType;
			}
			set {
				if (_codeType == value) return;
				_codeType = value;
				OnPropertyChanged("MCodeType");
			}
		}

		public string MCodeFrom {
			get {
				return _codeFrom;
			}
			set {
				if (String.Equals(_codeFrom, value)) return;
				_codeFrom = value;
				OnPropertyChanged("MCodeFrom");
			}
		}

		/// <summary>
		/// Kept as text from the ini and the view; GenData parses it into the row count.
		/// </summary>
		public string MCodeNum {
			get {
				return _codeNum;
			}
			set {
				if (String.Equals(_codeNum, value)) return;
				_codeNum = value;
				OnPropertyChanged("MCodeNum");
			}
		}

		private BindableCollection<string> _codeTypeList = new BindableCollection<string>();
		/// <summary>
		/// Filled by Init from the language list for the serial-type choices.
		/// </summary>
		public BindableCollection<string> MCodeTypeList {
			get {
				return _codeTypeList;
			}
			set {
				if (Object.Equals(_codeTypeList, value)) return;
				_codeTypeList = value;
				OnPropertyChanged("MCodeTypeList");
			}
		}

		//--------------------------------------------------------------
		public string MDataPath {
			get {
				return _dataPath;
			}
			set {
				if (String.Equals(_dataPath, value)) return;
				_dataPath = value;
				OnPropertyChanged("MDataPath");
			}
		}

		//--------- 编码数据集合 --------
		public DataSet MDataSetCur {
			// OnViewLoaded assigns a fresh empty DataSet; the grid binds to the label's dataSet
			// instead.
			get {
				return _dataSetCur;
			}
			set {
				if (Object.Equals(_dataSetCur, value)) return;
				_dataSetCur = value;
				OnPropertyChanged("MDataSetCur");
			}
		}

		public DataSet MDataSetOrigin {
			get {
				return _dataSetOrigin;
			}
			set {
				if (Object.Equals(_dataSetOrigin, value)) return;
				_dataSetOrigin = value;
				OnPropertyChanged("MDataSetOrigin");
			}
		}

		public DataSet MDataSetGen {
			get {
				return _dataSetGen;
			}
			set {
				if (Object.Equals(_dataSetGen, value)) return;
				_dataSetGen = value;
				OnPropertyChanged("MDataSetGen");
			}
		}

		public DataSet MDataSetImport {
			get {
				return _dataSetImport;
			}
			set {
				if (Object.Equals(_dataSetImport, value)) return;
				_dataSetImport = value;
				OnPropertyChanged("MDataSetImport");
			}
		}

		//-------------
		// 四周边距
		//-------------

		public float MMarginLeft {
			get {
				return _marginLeft;
			}
			set {
				if (_marginLeft == value) return;

				_marginLeft = value;
				OnPropertyChanged("MMarginLeft");
			}
		}

		public float MMarginTop {
			get {
				return _marginTop;
			}
			set {
				if (_marginTop == value) return;

				_marginTop = value;
				OnPropertyChanged("MMarginTop");
			}
		}

		public float MMarginRight {
			get {
				return _marginRight;
			}
			set {
				if (_marginRight == value) return;

				_marginRight = value;
				OnPropertyChanged("MMarginRight");
			}
		}

		public float MMarginBottom {
			get {
				return _marginBottom;
			}
			set {
				if (_marginBottom == value) return;

				_marginBottom = value;
				OnPropertyChanged("MMarginBottom");
			}
		}

		public System.Drawing.Color MMarginColor {
			get {
				return _marginColor;
			}
			set {
				if (_marginColor == value) return;

				_marginColor = value;
				OnPropertyChanged("MMarginColor");
			}
		}

		public System.Drawing.Color MBackgroundColor {
			get {
				return _backgroundColor;
			}
			set {
				if (_backgroundColor == value) return;

				_backgroundColor = value;
				OnPropertyChanged("MBackgroundColor");
			}
		}

		#endregion

		#region define
		private string _labelPath;
		private string _pdfPath;
		private string _bkgPath;
		private int _dataUseMode;
		private string _codeFormat;
		private SerialType _codeType;
		private string _codeFrom;
		private string _codeNum;
		private string _dataPath;
		/// <summary>
		/// Set once at the end of the first OnViewLoaded and never reset.
		/// </summary>
		private bool Loaded;
		private DataSet _dataSetCur;
		private DataSet _dataSetOrigin;
		private DataSet _dataSetGen;
		private DataSet _dataSetImport;
		private float _marginLeft;
		private float _marginTop;
		private float _marginRight;
		private float _marginBottom;
		private System.Drawing.Color _marginColor;
		private System.Drawing.Color _backgroundColor;
		#endregion

		/// <summary>
		/// Null until OnViewLoaded casts the Stylet view to it.
		/// </summary>
		private PdfGenerateView SView;
	}
}
