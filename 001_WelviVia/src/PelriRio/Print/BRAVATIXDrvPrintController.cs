/*
 * A StandardPrintController that stores the progress window it is given. Both page overrides only
 * call the base, so page handling stays standard and the window is not used here.
 */
using System.Drawing.Printing;

namespace PelriRio.Print
{
    /// <summary>
    /// 自定义打印进度条显示
    /// </summary>
    public class BRAVATIXDrvPrintController : StandardPrintController
    {
        public BRAVATIXDrvPrintController(BRAVATIXPrintWindow frmProgress)
        {
            FrmProgress = frmProgress;
        }

        private BRAVATIXPrintWindow FrmProgress { get; set; }

        public override System.Drawing.Graphics OnStartPage(PrintDocument document, PrintPageEventArgs e)
        {
            return base.OnStartPage(document, e);
        }

        public override void OnEndPage(PrintDocument document, PrintPageEventArgs e)
        {
            base.OnEndPage(document, e);
        }
    }
}
