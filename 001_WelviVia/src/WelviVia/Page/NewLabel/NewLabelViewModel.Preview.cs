using PelriRio.core;
using PelriRio.Utils;

namespace WelviVia.Page.NewLabel
{
    public partial class NewLabelViewModel
    {
        /// <summary>
        /// Draws the label the current settings make (size, style, tail, ring, round corner) into
        /// the preview image.
        /// </summary>
        private void RedrawPaperPreviewImage()
        {
            if (SView == null || bOnLoad || SView.LabelWidth.Value <= 0 || SView.LabelHeight.Value <= 0)
            {
                return;
            }
            LabelModel lb = new LabelModel("", (float)SView.LabelWidth.Value, (float)SView.LabelHeight.Value)
            {
                Style = SView.LabelStyle.SelectedIndex,
                TailPos = SView.LabelTailPos.SelectedIndex,
                TailLength = (float)SView.LabelTailLen.Value,
                RingDepth = (float)SView.LabelRingDepth.Value,
                RoundRadius = (float)SView.LabelRoundCorner.Value,
            };
            System.Drawing.Bitmap bmp = lb.BuildLabelPrintBitmap(BuildMode.PREVIEW, 0f, 0f, 0f, 0f);
            if (bmp != null)
            {
                SView.PreviewImage.Source = BRAVATIXBitmapImage.BitmapToBitmapImage(bmp);
            }
        }
    }
}
