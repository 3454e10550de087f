/*
 * Holds static, process-wide drawing settings: an anti-aliasing flag, an opaque white label
 * background and the text rendering hint.
 */
namespace PelriRio.draws
{
    public class DrawsConfig
    {
        public static bool G_KeepAntiAlias = false;
        public DrawsConfig()
        {            
        }
        public static System.Drawing.Color kmcolorLabelBkg = System.Drawing.Color.FromArgb(255, 255, 255, 255);
        public static System.Drawing.Text.TextRenderingHint g_textDrawMode = System.Drawing.Text.TextRenderingHint.SystemDefault;
    }
}
