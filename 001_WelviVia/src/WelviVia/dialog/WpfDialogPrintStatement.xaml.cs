/*
 * Lets the user build a list of print statements from a fixed set of operation names and preview
 * them. A name chosen in VListSel becomes MCurOpName, and OnAddStatement appends a
 * PrimitiveStatement for it. OnRefreshView then renders the whole list through a PrimitiveJob onto
 * VCanvas.
 */
using PropertyChanged;
using Stylet;
using System.Windows;
using System.Windows.Controls;
using PelriRio.Bean;
using PelriRio.Primitive;
using PelriRio.Utils;

namespace WelviVia.dialog
{
    /// <summary>
    /// WpfDialogPrintStatement.xaml 的交互逻辑
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public partial class WpfDialogPrintStatement : Window
    {
        public BindableCollection<string> MListOpName { get; set; }

        public string MCurOpName { get; set; }

        public BindableCollection<PrimitiveStatement> MJobStatement { get; set; } = new BindableCollection<PrimitiveStatement>();

        public PrimitiveStatement MCurStatement { get; set; }

        public WpfDialogPrintStatement()
        {
            InitializeComponent();

            // These names are the only operations offered, and VListSel indexes into this list.
            MListOpName = new BindableCollection<string> { "DRAWBARCODE", "DRAWQRCODE", "DRAWTEXT", "DRAWLINE", "DRAWSHAPE" };

            DataContext = this;
        }

        private void VListSel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int ptr = VListSel.SelectedIndex;
            if (ptr == -1)
            {
                return;
            }
            MCurOpName = MListOpName[ptr];
        }

        private void OnAddStatement(object sender, RoutedEventArgs e)
        {
            var pstm = new PrimitiveStatement(MCurOpName);
            MJobStatement.Add(pstm);
        }

        private void VJob_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int ptr = VJob.SelectedIndex;
            if (ptr == -1)
            {
                return;
            }
            // Keeps the selected statement in MCurStatement; with no selection the previous one
            // stays.
            MCurStatement = MJobStatement[ptr];
        }

        private void OnRefreshView(object sender, System.EventArgs e)
        {
            var pjob = new PrimitiveJob();
            pjob.StartView(0, 100, 60, 0, 0, 0f, 203);
            // Only DrawBarcode1D and DrawText statements are drawn; other types fall through the
            // switch and do not appear. The barcode always uses fixed sample digits, not the
            // statement's arguments.
            foreach (var stm in MJobStatement)
            {
                switch (stm.OpType)
                {
                    case JobStatementType.DrawBarcode1D:
                        pjob.DrawBarcode1d("1234567890", 0f, 0, 40f, 20f, 0, 0);
                        break;

                    case JobStatementType.DrawText:
                        // Args is cast to string, so a DrawText statement whose Args is not a
                        // string fails here; empty text is replaced by a sample so something is
                        // visible.
                        string text = (string)stm.Args;
                        if (text.IsNullOrEmpty())
                        {
                            text = "测试";
                        }

                        pjob.DrawText("aaa", text, 0, 0, 40, 20, 0, 0, null, null);
                        break;
                }
            }

            // Only page 0 is shown, and the canvas is cleared first so each refresh replaces the
            // previous preview.
            BeanPage pg = pjob.GetPage(0);
            var img = new System.Windows.Controls.Image()
            {
                Source = BRAVATIXBitmapImage.BitmapToBitmapImage(pg.m_bmp),
            };
            Canvas.SetTop(img, 0);
            VCanvas.Children.Clear();
            VCanvas.Children.Add(img);
        }
    }
}
