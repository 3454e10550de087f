/*
 * Lets the user pick an XML, '|'-separated text, JSON or Excel file and load it into DataTables
 * inside MDataSet. It previews the chosen table in DBVGrid and, on confirm, returns that table
 * through MResultDataTable. LoadCurrentData picks the loader from MFileMode. The XML, text and
 * JSON loaders clear MDataSet themselves and fill MListSheet. Excel results arrive through
 * MLoadExcelCallback, which rebuilds the sheet list. Changing the header, image or barcode option
 * reloads the current file, but only after Window_Loaded has set bLoaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WelviVia.gl;
using PelriRio.Utils;

namespace WelviVia.dialog.MngData
{
    public partial class WpfDataImport : Window, System.ComponentModel.INotifyPropertyChanged
    {

		/// <summary>
		/// Table handed back to the caller. BtnConfirm_Click sets it to the selected sheet, and
		/// LoadFromFile sets it to the first table, or null when no table was loaded.
		/// </summary>
		public DataTable MResultDataTable;

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
		}

		private string _srcPath = "";
		public string SrcPath
		{
			get { return _srcPath; }
			set
			{
				if (string.Equals(_srcPath, value, StringComparison.Ordinal)) return;
				_srcPath = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Source format: 1 XML, 2 text, 3 JSON. Both 0 (the initial value) and 4 fall through to
		/// Excel in BtnOpen_Click and LoadCurrentData.
		/// </summary>
		private int _MFileMode;
		public int MFileMode
		{
			get => _MFileMode;
			set
			{
				if (_MFileMode == value)
					return;
				_MFileMode = value;
				OnPropertyChanged();
			}
		}
		private ObservableCollection<string> _MListSheet;
		public ObservableCollection<string> MListSheet
		{
			get => _MListSheet;
			set
			{
				if (object.Equals(_MListSheet, value))
					return;
				_MListSheet = value;
				OnPropertyChanged();
			}
		}
		/// <summary>
		/// Passed to the Excel loader; the text loader reads the CheckFirstLine box instead of this
		/// property.
		/// </summary>
		private bool _MFirstLineAsField;
		public bool MFirstLineAsField
		{
			get => _MFirstLineAsField;
			set
			{
				if (_MFirstLineAsField == value)
					return;
				_MFirstLineAsField = value;
				OnPropertyChanged();
			}
		}

		private bool _MUseImage;
		public bool MUseImage
		{
			get => _MUseImage;
			set
			{
				if (_MUseImage == value)
					return;
				_MUseImage = value;
				this.OnMUseImageChanged();
				OnPropertyChanged();
			}
		}
		/// <summary>
		/// Reloads so the Excel loader, which receives MUseImage, applies the new setting. It is
		/// skipped until Window_Loaded, so assignments made during construction or binding never
		/// start a load without a chosen file.
		/// </summary>
		public void OnMUseImageChanged()
		{
			if (bLoaded)
			{
				LoadCurrentData();
			}
		}

		private bool _MUseBarcode;
		public bool MUseBarcode
		{
			get => _MUseBarcode;
			set
			{
				if (_MUseBarcode == value)
					return;
				_MUseBarcode = value;
				this.OnMUseBarcodeChanged();
				OnPropertyChanged();
			}
		}
		public void OnMUseBarcodeChanged()
		{
			if (bLoaded)
			{
				LoadCurrentData();
			}
		}

		private DataSet _MDataSet;
		public DataSet MDataSet
		{
			get => _MDataSet;
			set
			{
				if (object.Equals(_MDataSet, value))
					return;
				_MDataSet = value;
				OnPropertyChanged();
			}
		}

		public WpfDataImport()
		{
			InitializeComponent();
			this.DataContext = this;

			// With the main window as Owner, the dialog stays in front of it.
			this.Owner = Application.Current.MainWindow;
			MDataSet = new DataSet();
			MListSheet = new ObservableCollection<string>
			{LangUse.Get("T_NOIMPORT")};
			MFirstLineAsField = true;
			MUseImage = false;
			MUseBarcode = false;
		}


		private bool bLoaded = false;
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			bLoaded = true;
        }

		private void BtnOpen_Click(object sender, RoutedEventArgs e)
		{
			// The Excel callback turns this background YellowGreen while reading.
			StatusMsg.Background = Brushes.LightCoral;
			StatusMsg.Text = "";
            string sFilter;
			switch (MFileMode)
			{
				case 1:             // xml
					sFilter = LangUse.Get("T_XmlFilter");
					break;
				case 2:             // txt
					sFilter = LangUse.Get("T_TxtFilter");
					break;
				case 3:             // json
					sFilter = LangUse.Get("T_JsonFilter");
					break;
				default:
					sFilter = LangUse.Get("T_ExcelFilter");
					break;
			}
            System.Windows.Forms.OpenFileDialog opend = new System.Windows.Forms.OpenFileDialog()
            {
                Multiselect = false,
                //根据不同的文件类型设置过滤器
                Filter = sFilter
            };

            // Only a confirmed pick stores the path and loads it; cancelling keeps the previous
            // data.
            if (opend.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                SrcPath = opend.FileName;
				LoadCurrentData();
			}
		}

		/// <summary>
		/// Loads a file without the dialog, using the lowercase extension to pick the mode. For
		/// example, "Data.XML" gives ".xml" and mode 1, while ".csv" or ".xlsx" give mode 4
		/// (Excel). MResultDataTable is the first table present when LoadCurrentData returns.
		/// </summary>
		public void LoadFromFile(string srcPath, bool hasHeader)	// allow out of this class to set attribute
		{
			SrcPath = srcPath;
			MFirstLineAsField = hasHeader;
			string sExt = BRAVATIXFile.GetExtension(srcPath).ToLower();

            switch (sExt)
			{
				case ".xml":
					MFileMode = 1;
					break;
				case ".txt":
					MFileMode = 2;
					break;
				case ".json":
					MFileMode = 3;
					break;
				default:
					MFileMode = 4;
					break;
			}

			LoadCurrentData();
			MResultDataTable = MDataSet.Tables.Count > 0 ? MDataSet.Tables[0] : null;
		}

		private void OnChangeChkFirstLine_Checked(object sender, EventArgs e)
		{
			if (bLoaded)
			{
				LoadCurrentData();
			}
		}

		/// <summary>
		/// Only the JSON branch is wrapped here because LoadJsonData has no catch of its own. This
		/// way its parse errors end up in StatusMsg.
		/// </summary>
		private void LoadCurrentData()
		{
			switch (MFileMode)
			{
				case 1:             // xml
					LoadXmlData();
					break;
				case 2:             // txt
					LoadTxtData();
					break;
				case 3:             // json
					try
					{
						LoadJsonData();
					}
					catch (Exception ex)
					{
						StatusMsg.Text = ex.Message;
					}
					break;
				default:            // excel
					LoadExcelData();
					break;
			}
		}

		private void CheckFirstLine_Unchecked(object sender, RoutedEventArgs e)
		{
			if (bLoaded)
			{
				LoadCurrentData();
			}
		}

		private void CheckFirstLine_Checked(object sender, RoutedEventArgs e)
		{
			if (bLoaded)
			{
				LoadCurrentData();
			}
		}

		private void OnChangeFile_Selection(object sender, SelectionChangedEventArgs e)
        {
        }

		private void LoadXmlData()
		{
			string sAll = BRAVATIXFile.LoadStringFromFile(SrcPath);
			LoadXml("", sAll);
		}
		/// <summary>
		/// Tables are cleared before parsing, so any failure leaves the set empty. A null result
		/// from the converter returns false with no status text. A thrown exception puts its
		/// message in StatusMsg.
		/// </summary>
		public bool LoadXml(string dataname, string content)     // allow out of this class
		{
			MDataSet.DataSetName = dataname;
			MDataSet.Tables.Clear();

			try
			{
                string contentxml = WpfDataTransform.WrapInData(content);
				System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
				xmlDocument.LoadXml(contentxml);

				System.Data.DataTable dt = new PelriRio.core.xmlfilter.meltaToProtoType().FrmXml(xmlDocument);
				if( null == dt)
				{
					return false;
				}
				MDataSet.Tables.Add(dt);
				StatusMsg.Text = LangUse.Get("T_DataLoadSuccess");
				MListSheet.Clear();
				MListSheet.Add(dt.TableName);
				SheetComboBox.IsEnabled = true;
				SheetComboBox.SelectedIndex = 0;
				return true;
			}
			catch (Exception ex)
			{
				StatusMsg.Text = ex.Message;
			}
			return false;
		}

        /// <summary>
        /// Cases 2 and 3 are queued through the window's Dispatcher, so DrawSheet and the status
        /// updates run on the window's thread. Case 1 writes StatusMsg directly.
        /// </summary>
        private void MLoadExcelCallback(int backid, string msg)
        {
			switch (backid)
			{
				case 1:             // loading
					StatusMsg.Background = Brushes.YellowGreen;
					StatusMsg.Text = LangUse.Get("T_WaitToRead");
					break;
				case 2:             // read ok
					this.Dispatcher.BeginInvoke(new Action(() =>
					{
						StatusMsg.Text = msg;
						DrawSheet();
					}));
					break;
				case 3:             // read fail
					this.Dispatcher.BeginInvoke(new Action(() =>
					{
						StatusMsg.Text = LangUse.Get("T_DataLoadFail") + msg;
					}));
					break;
				default:
					break;
			}
		}

        /// <summary>
        /// The selector stays disabled until DrawSheet re-enables it after a successful read. The
        /// file name stored in Global is later shown by WpfDataManager after an import.
        /// </summary>
        private void LoadExcelData()
		{
			if (MListSheet == null)
			{
				MListSheet = new ObservableCollection<string>();
			}
			MListSheet.Clear();
			SheetComboBox.IsEnabled = false;
            string fileName = Path.GetFileName(SrcPath);
            Global.ImportExcel_FileName = fileName;

            BRAVATIXExcel.DoLoadExcelData(MDataSet, SrcPath, BRAVATIXConfig.GetTempPath(), MUseImage, MUseBarcode, MFirstLineAsField, LangUse.Get("T_Field"), LangUse.Get("T_HEADHASNULL"), MLoadExcelCallback);
		}

        /// <summary>
        /// With no tables it returns early, leaving the sheet list empty and the selector disabled.
        /// </summary>
        private void DrawSheet()
		{
			if (MDataSet.Tables.Count <= 0)
				return;

			MListSheet.Clear();
			foreach(DataTable dt in MDataSet.Tables)
            {
				MListSheet.Add(dt.TableName);
			}
			SheetComboBox.IsEnabled = true;
			SheetComboBox.SelectedIndex = 0;
			DBVGrid.ItemsSource = MDataSet.Tables[0].DefaultView;
		}

		private void LoadTxtData()
		{
			if (string.IsNullOrEmpty(SrcPath))
				return;
            StreamReader streamReader = new StreamReader(SrcPath);
			LoadTxt("", streamReader);
			streamReader.Close();
        }
		/// <summary>
		/// Columns grow to fit the widest line. With the header box checked, the lines "Name|Qty"
		/// and "pen|3|red" give the columns Name, Qty and FIELD3. With the box unchecked, "a|b"
		/// gives FIELD1 and FIELD2. Cells past a shorter line's end stay DBNull.
		/// </summary>
		private bool LoadTxt(string dataname, StreamReader streamReader)		// allow out of this class
		{
			MDataSet.DataSetName = dataname;
			MDataSet.Tables.Clear();

			try
			{
				System.Data.DataTable dt = new System.Data.DataTable();

				List<string> columnNames = new List<string>();

				if (CheckFirstLine.IsChecked == true)
				{
					// On an empty file ReadLine returns null, and the resulting exception reaches
					// StatusMsg through the catch below.
					string[] firstLine = streamReader.ReadLine().Split('|');
					foreach (string columnName in firstLine)
					{
						columnNames.Add(columnName);
						dt.Columns.Add(columnName);
					}
				}

				while (!streamReader.EndOfStream)
                {
					string[] lineData = streamReader.ReadLine().Split('|');
					while( lineData.Length > columnNames.Count)
                    {
						string fieldName = "FIELD" + (columnNames.Count + 1);
						columnNames.Add(fieldName);
						dt.Columns.Add(fieldName);
					}
					System.Data.DataRow newRow = dt.NewRow();
					for (int i = 0; i < lineData.Length; i++)
					{
						newRow[i] = lineData[i];
					}
					dt.Rows.Add(newRow);
				}
				MDataSet.Tables.Add(dt);
				MListSheet.Clear();
				MListSheet.Add(dt.TableName);
				SheetComboBox.IsEnabled = true;
				SheetComboBox.SelectedIndex = 0;

				StatusMsg.Text = LangUse.Get("T_DataLoadSuccess");
				return true;
			}
			catch (Exception ex)
			{
				StatusMsg.Text = ex.Message;
			}
			return false;
		}

        /// <summary>
        /// Columns come only from the first object's keys, and each row takes those keys' values as
        /// strings. An empty array returns before MDataSet is cleared, so earlier data stays.
        /// </summary>
        private void LoadJsonData()
        {
			if (string.IsNullOrEmpty(SrcPath))
				return;
			System.IO.StreamReader streamReader = new StreamReader(SrcPath);
			string sAllText = streamReader.ReadToEnd();
			streamReader.Close();

            PelriRio.json.JSONArray ja = new PelriRio.json.JSONArray(sAllText);
			if (ja.Length() == 0)
				return;

			MDataSet.DataSetName = "";
			MDataSet.Tables.Clear();

			//create datatable
			System.Data.DataTable dt = new System.Data.DataTable();

			//create columns first
			PelriRio.json.JSONObject firstobj = ja.GetJSONObject(0);
			List<string> keys = new List<string>();

			foreach (string key in firstobj.GetKeys())
			{
				dt.Columns.Add(key);
				keys.Add(key);
			}

			for (int i = 0; i < ja.Length(); i++)
			{
				//create a new row
				PelriRio.json.JSONObject obj = ja.GetJSONObject(i);
				DataRow newRow = dt.NewRow();
				//fill the cells with value
				foreach (string key in keys)
				{
					string value = obj.GetString(key);
					newRow[key] = value;
				}
				dt.Rows.Add(newRow);
			}
			MDataSet.Tables.Add(dt);
			MListSheet.Clear();
			MListSheet.Add(dt.TableName);
			SheetComboBox.IsEnabled = true;
			SheetComboBox.SelectedIndex = 0;

			StatusMsg.Text = LangUse.Get("T_DataLoadSuccess");
			return;
        }

		/// <summary>
		/// Setting DialogResult to true closes the dialog and makes ShowDialog return true.
		/// </summary>
		private void BtnConfirm_Click(object sender, RoutedEventArgs e)
		{
			//return index
			int selectedindex = SheetComboBox.SelectedIndex;
			if (selectedindex < 0 || MDataSet.Tables.Count <= 0 || selectedindex >= MDataSet.Tables.Count)
				return;
            BtnConfirm.IsEnabled = false;
            MResultDataTable = MDataSet.Tables[selectedindex];
			this.DialogResult = true;
		}

		/// <summary>
		/// SelectedIndex is -1 while MListSheet is being cleared during a reload, so the grid is
		/// rebound only for a real table.
		/// </summary>
		private void SheetComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			int curindex = SheetComboBox.SelectedIndex;
			if( curindex != -1 && curindex < MDataSet.Tables.Count )
			DBVGrid.ItemsSource = MDataSet.Tables[curindex].DefaultView;
		}
	}
}
