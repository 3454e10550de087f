/*
 * Preview of one page of the default printer's paper: the page and its margins, with the paper
 * name and size, to check the paper set up on the printer.
 */
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace WelviVia.dialog
{
    public class FrmPreviewPrint : PrintPreviewDialog
    {
        public FrmPreviewPrint()
        {
            var doc = new PrintDocument();
            doc.PrintPage += (s, e) =>
            {
                e.Graphics.DrawRectangle(Pens.Black, e.MarginBounds);
                e.Graphics.DrawString(e.PageSettings.PaperSize.ToString(), SystemFonts.DefaultFont, Brushes.Black,
                    e.MarginBounds.Left + 4, e.MarginBounds.Top + 4);
            };
            Document = doc;
            Width = 800;
            Height = 600;
        }
    }
}
