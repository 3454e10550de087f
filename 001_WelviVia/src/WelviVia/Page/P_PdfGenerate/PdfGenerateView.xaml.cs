using System.Windows.Controls;

namespace WelviVia.Page.P_PdfGenerate
{
    /// <summary>
    /// PdfGenerateView.xaml 的交互逻辑
    /// </summary>
    public partial class PdfGenerateView : UserControl
    {
        public PdfGenerateView()
        {
            InitializeComponent();

            // 导航控件的DataContext是它自己, 记录切换交给视图模型
            V_DataNavigate.ValuePosChanged += (s, e) => (DataContext as PdfGenerateViewModel)?.MnuData_Navigate(s, e);
        }
    }
}
