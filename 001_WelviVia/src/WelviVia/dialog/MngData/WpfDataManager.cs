/*
 * Manages the data bound to a label. It shows the label's table in DBVGrid and its field names in
 * ListBoxField. It imports a table through WpfDataImport, exports to Excel and edits the data as
 * XML in FrmEditXml. Field edits stay in MListField until OnCloseClick copies them into the label
 * and notifies the view. The host hears about data changes through m_onShowStatus and
 * M_onSetTotal.
 */
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using WelviVia.form;
using WelviVia.gl;
using WelviVia.Page.P_LabelEdit;
using PelriRio.core;
using PelriRio.core.xmlfilter;
using PelriRio.Utils;
using Clipboard = System.Windows.Clipboard;
using MessageBox = System.Windows.MessageBox;

namespace WelviVia.dialog.MngData
{
	public partial class WpfDataManager : Window
	{
		public delegate void OnShowStatus(string _Type, string _Text, string _TipText);
		public event OnShowStatus m_onShowStatus;
		protected virtual void ShowStatus(string _Type, string _Text, string _TipText)
		{
			m_onShowStatus?.Invoke(_Type, _Text, _TipText);
		}

		public delegate void OnSetTotal(string _Text);
		public event OnSetTotal M_onSetTotal;
		protected virtual void SetTotal(string _Text)
		{
			M_onSetTotal?.Invoke(_Text);
		}
		internal bool Updated = false;

		private readonly LabelModel m_curLabel;
		private readonly LabelEditViewModel m_curView;

		public DataTable MDataSet { get; set; }
		public string MDataName { get; set; }

		public ObservableCollection<string> MListField { get; set; }

		public WpfDataManager(LabelEditViewModel view, LabelModel label)
		{
			InitializeComponent();
			m_curLabel = label;
			m_curView = view;
		}

		/// <summary>
		/// Without a view it stops before MListField is created or the grid is bound. Otherwise
		/// CheckDataFields runs before DatafieldName is copied into MListField.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			if (m_curView == null)
			{
				MDataName = "无当前视图";
				return;
			}
			if (m_curLabel.HasDataSet())
			{
				MDataSet = m_curLabel.dataSet;
				MDataName = "绑定数据";
			}
			else
			{
				MDataSet = null;
				MDataName = "未设置数据";
			}

			m_curLabel.CheckDataFields();
            if (MListField == null)
			{
				MListField = new ObservableCollection<string>();
			}
			foreach ( string field in m_curLabel.DatafieldName)
            {
				MListField.Add(field);
			}
			if (MDataSet != null)
			{
				DBVGrid.ItemsSource = MDataSet.DefaultView;
			}
			ListBoxField.ItemsSource = MListField;
		}

		/// <summary>
		/// ShowDialog returns true only when BtnConfirm_Click accepted a sheet. The chosen table
		/// then replaces the label's data, and the record index goes back to 0.
		/// </summary>
		private void OnImportClick(object sender, RoutedEventArgs e)
		{
			WpfDataImport dlg = new WpfDataImport();
			bool bOk = dlg.ShowDialog().Value;
			if (bOk)
			{
				m_curLabel.dataSet = dlg.MResultDataTable;
				m_curLabel.Dataidx = 0;
				this.DoImportData();
			}
		}
		
		/// <summary>
		/// Reports the record count to the host (25 records give the total "1/25") and rebinds the
		/// grid. It then offers to replace the field list with the table's columns.
		/// </summary>
		private void DoImportData()
		{
			if (m_onShowStatus != null)
			{
				if (m_curLabel.HasDataSet() == true)
				{
					string txt = string.Format(LangUse.Get("T_RECNUMT"), m_curLabel.GetDataNum(), Global.ImportExcel_FileName);

					ShowStatus("0", txt, Global.ImportExcel_FullPath);
				}
				else
				{
					ShowStatus("0", Global.ImportExcel_FileName, Global.ImportExcel_FullPath);
				}
			}
			if (null != M_onSetTotal)
			{
				if (m_curLabel.HasDataSet() == true)
				{
					SetTotal("1/" + m_curLabel.GetDataNum().ToString());
				}
			}
			if (m_curLabel.HasDataSet())
			{
				MDataSet = m_curLabel.dataSet;
				MDataName = LangUse.Get("T_BindingData");
				DBVGrid.ItemsSource = MDataSet.DefaultView;
			}
			else
			{
				MDataSet = null;
				MDataName = "未设置数据";
				DBVGrid.ItemsSource = null;
			}
			Updated = true;
			this.UseDataFields();
		}

		private void OnExportClick(object sender, RoutedEventArgs e)
		{
			System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog()
			{
				Filter = LangUse.Get("T_ExcelFilter"),
				RestoreDirectory = true
			};
			if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				BRAVATIXExcel.GenerateAttachment(dlg.FileName, m_curLabel.dataSet);
			}
		}

		/// <summary>
		/// The edited field list reaches the label only here.
		/// </summary>
		private void OnCloseClick(object sender, RoutedEventArgs e)
		{
            System.Collections.Generic.List<string> new_fields = MListField.ToList<string>();

            if (m_curLabel != null)
			{
				m_curLabel.DatafieldName = new_fields;
				m_curView.SetUpdate("数据导入");
			}
			this.Close();
		}

		/// <summary>
		/// Status type "1" marks a clear, where import uses "0". The total resets to "1/1" only if
		/// the label still reports data after ClearDataSet.
		/// </summary>
		private void OnClearData(object sender, RoutedEventArgs e)
		{
			m_curLabel.ClearDataSet();
			MDataSet?.Rows.Clear();
			StatusMsg.Content = LangUse.Get("T_ClearDataSuccess");
			StatusMsg.Background = Brushes.Green;
			if (m_onShowStatus != null)
			{
				if (m_curLabel.HasDataSet() == true)
				{
					ShowStatus("1", LangUse.Get("T_DataLine") + m_curLabel.GetDataNum().ToString() + ")", Global.ImportExcel_FullPath);
				}
				else
				{
					ShowStatus("1", Global.ImportExcel_FileName, Global.ImportExcel_FullPath);
				}
			}
			if (null != M_onSetTotal)
			{
				if (m_curLabel.HasDataSet() == true)
				{
					SetTotal("1/1");
				}
			}
			Updated = true;
		}

		private void OnAddField(object sender, RoutedEventArgs e)
		{
			WpfDialogInputStr dlg = new WpfDialogInputStr(LangUse.Get("T_AskInputFieldName"), "", "");
			bool bOk = dlg.ShowDialog().Value;
			if (bOk)
			{
				string fieldname = dlg.MValue;
				MListField.Add(fieldname);
				Updated = true;
			}
		}

		private void OnRemoveField(object sender, RoutedEventArgs e)
		{
			int selectindex = ListBoxField.SelectedIndex;
			if (selectindex < 0)
			{
				return;
			}
			string seltext = MListField[selectindex];
			bool isRemove = DialogAsk.Yes(string.Format(LangUse.Get("T_AskDeleteField"), seltext));
			if (isRemove)
			{
				MListField.RemoveAt(selectindex);
			}

			Updated = true;
		}

		private void OnUseDefaultFields(object sender, RoutedEventArgs e)
		{
			if( m_curLabel.IsDefaultFields() )
			{
				return;
			}
			if (MListField.Count > 0)
			{
				if (!DialogAsk.Yes(this, LangUse.Get("T_AskUseDefaultFields")))
				{
					return;
				}
				MListField.Clear();
			}

			foreach (string name in m_curLabel.CreateDefaultFields())
			{
				MListField.Add(name);
			}
			Updated = true;
		}

		private void OnUseDataFields(object sender, RoutedEventArgs e)
		{
			this.UseDataFields();
		}

		/// <summary>
		/// Nothing happens without data. Confirmation is asked only when the label's fields are not
		/// the defaults.
		/// </summary>
		private void UseDataFields()
		{
			if (!m_curLabel.HasDataSet())
			{
				return;
			}
			if (!m_curLabel.IsDefaultFields())
			{
				bool ok = DialogAsk.Yes(this, LangUse.Get("T_AskReplaceFlds"));
				if (!ok)
				{
					return;
				}
			}
			MListField.Clear();
			foreach (DataColumn col in m_curLabel.dataSet.Columns)
			{
				MListField.Add(col.ColumnName);
			}
			Updated = true;
		}

		private FrmEditXml frmXml;
		/// <summary>
		/// xml_FormClosing checks the edited text while the editor is still open.
		/// </summary>
		private void OnEditData(object sender, RoutedEventArgs e)
		{
			frmXml = new FrmEditXml();
			frmXml.FormClosing += xml_FormClosing;
			string sXml = new meltaToProtoType().ToXml(m_curLabel.dataSet);
			frmXml.xmlData = sXml;
			frmXml.ShowDialog();
			frmXml.Dispose();
			Updated = true;
		}

		/// <summary>
		/// Cancelling the close keeps the editor open when an OK result is empty or does not load,
		/// so the user can correct it.
		/// </summary>
		private void xml_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			if (frmXml.DialogResult == System.Windows.Forms.DialogResult.OK)
			{
				string content = frmXml.xmlData;
				if (content.Length == 0)
				{
					e.Cancel = true;
					return;
				}
				bool ok = LoadXml(frmXml.xmlName + ".xml", content);
				if (!ok)
				{
					e.Cancel = true;
					return;
				}
			}
		}

		/// <summary>
		/// The text is parsed as given, without wrapping. A malformed document or a null converter
		/// result returns false and leaves the label unchanged.
		/// </summary>
		public bool LoadXml(string xmlname, string xmldata)     // allow out of this class
		{
			System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
			try
			{
				xmlDocument.LoadXml(xmldata);
			}
			catch (System.Xml.XmlException)
			{
				return false;
			}
			System.Data.DataTable dt = new meltaToProtoType().FrmXml(xmlDocument);	// content must be a whole table
			if (dt == null)
			{
				return false;
			}
			m_curLabel.dataSet = dt;
			MDataSet = dt;
			DBVGrid.ItemsSource = dt.DefaultView;

			return true;
		}
	}
}
