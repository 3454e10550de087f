/*
 * Describes a shape element whose type, corner radius, fill, line style and optional path script
 * are handed to a DrawsShape renderer that produces the element bitmap. BuildBitmap decodes the
 * fill image again from its stored content on each call, disposing the previous image, and uses a
 * built-in path string when Script is empty. The bitmap is rendered only when UseSvg is false.
 * DrawInLabel rebuilds on demand, and NewElementShape creates a shape centred on a label at one
 * fifth of the label's size.
 */
using PelriRio.Utils;
using PelriRio.draws;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace PelriRio.core
{
    public class ElementShape : ElementBase
    {
        //-图形类型
        [BRAVATIXField(Name = "shapeType", Type = "Integer", Default = "0")]
        public int ShapeType { get; set; }

        [BRAVATIXField(Name = "Script", Type = "String")]
        public string Script { get; set;}

        //圆角半径
        [BRAVATIXField(Name = "roundRadius", Name2 = "rectRound", Type = "Float", Default = "0")]
        public float RoundRadius { get; set; }

        // 背景填充
        [BRAVATIXField(Name ="fillStyle", Type ="Integer", Default ="0")]
        public int FillStyle {  get; set; }

        [BRAVATIXField(Name = "fillImage", Type = "Image")]
        public string FillImageContent {  get; set; }
        /// <summary>
        /// Decoded from FillImageContent on every BuildBitmap call; this element disposes the old
        /// image before replacing it.
        /// </summary>
        public Bitmap FillImage;

        //图形线型
        [BRAVATIXField(Name = "lineFormat", Type = "Integer", Default = "0")]
        public int LineFormat {  get; set; }

        [BRAVATIXField(Name = "dashFormat")]
        public string DashFormat {  get; set; }

        [BRAVATIXField(Name = "linefillImage", Type = "Image")]
        public Bitmap LineFillImage {  get; set; }

        [BRAVATIXField(Name = "linefillStyle", Type = "Integer", Default = "0")]
        public int LineFillStyle {  get; set; }

        [BRAVATIXField(Name = "lineStrokeWidth", Type = "Float", Default = "0")]
        public float LineStrokeWidth { get; set; } = 1;

        /// <summary>
        /// Path data given to the renderer whenever Script is null or empty according to
        /// BRAVATIXString.IsNullOrEmpty.
        /// </summary>
        private readonly string zGraph = "M318,251C325,288,328,315,328,331C328,347,326,357,321,359C316,361,310,345,301,309C293,273,287,247,284,231C281,216,275,203,268,192C261,181,259,174,261,172C264,169,278,171,302,177C306,190,311,215,318,251zM406,325L429,325C432,280,434,230,434,175L403,175C406,217,407,267,406,325zM340,248C424,234,473,227,485,227C498,227,504,230,504,237C504,244,481,251,434,257C387,263,361,266,357,264C354,263,348,257,340,248zM526,149C530,146,534,145,539,145C544,145,557,151,579,163C601,176,612,185,612,189C612,194,608,198,599,201C590,204,575,230,553,278C531,327,518,351,515,351C511,351,507,349,504,345C501,341,502,332,507,318C513,304,521,279,531,243C541,207,544,187,539,182C534,177,523,175,504,175C485,175,409,181,277,194L277,175C309,174,338,172,362,169C386,167,419,164,459,160C500,156,522,152,526,149zM321,351C384,343,425,338,444,337C464,335,488,334,516,332L516,313C466,313,424,316,391,320C359,325,335,328,321,330zM575,436C570,440,565,455,560,480C556,505,548,534,538,567C528,599,516,620,502,630C488,639,479,644,475,644C471,644,469,638,469,627C469,617,461,605,445,592C430,580,422,572,423,569C424,566,434,567,452,572C471,578,482,580,485,579C488,579,492,574,497,565C502,557,508,534,516,496C524,459,526,438,524,433C522,428,513,425,498,424C483,422,443,428,376,440C310,453,275,459,271,459C267,459,261,456,252,449C244,443,239,439,239,436C239,434,247,433,261,432C276,431,293,429,312,427C331,425,353,422,380,418C406,414,434,410,463,406C492,402,508,398,512,393C516,388,520,387,525,387C530,388,541,394,558,404C575,414,584,421,584,425C584,429,581,433,575,436zM250,614C211,631,192,637,191,632C190,627,199,621,216,612C233,604,254,590,279,571C304,552,326,531,343,507C361,483,375,454,386,420C396,387,399,367,395,360C391,354,391,350,395,347C399,345,407,347,420,354C432,361,438,367,438,372C438,377,431,399,417,439C403,479,381,514,352,544C322,575,288,598,250,614z";

        public ElementShape(LabelModel label) : base(label, ELEMENTTYPE.SHAPE, "", 0, 0, 1, 1, false)
        {
            this.RoundRadius = 0;
        }

        public ElementShape(LabelModel lb, float x, float y, float w, float h, float strokeW, float round) : base(lb, ELEMENTTYPE.SHAPE, "", x, y, w, h, true)
        {
            this.RoundRadius = round;
            this.LineStrokeWidth = strokeW;
        }

        public override bool BuildBitmap(bool buseDisplay = false)
        {
            if (!base.BuildBitmap()) return false;

            // Each build decodes a fresh image, so the previous one is disposed here to release
            // its resources before the field is overwritten.
            if (this.FillImage != null) this.FillImage.Dispose();
            this.FillImage = BRAVATIXBitmap.GetImageFromContent(FillImageContent, 0, 0, false);

            // Without an owner label, the shape renders at 203 dpi.
            float dpi = this.m_owner == null ? 203 : this.m_owner.PageDpi;
            DrawsShape aDraw = new DrawsShape(this.BkgColor, dpi, this.ElementWidth, this.ElementHeight, ShapeType, RoundRadius, FillStyle, FillImage, this.LineStrokeWidth, LineFormat, DashFormat);
            aDraw.zGraph = BRAVATIXString.IsNullOrEmpty(Script) ? this.zGraph: Script;
            // With UseSvg set, the renderer is configured but no bitmap is built, and normalBmp
            // keeps its previous value even though true is still returned.
            if(!this.UseSvg)
            {
                aDraw.BuildBitmap();
                this.normalBmp = aDraw.originBmp;
            }
            return true;
        }

        public override void DrawInLabel(Graphics g, BuildMode mode, bool bScreen)
        {
            // Under UseSvg, normalBmp can stay null, in which case this condition triggers a new
            // build on every draw.
            if(this.isresize || this.normalBmp == null) this.BuildBitmap();
            base.DrawInLabel(g, mode, bScreen);
        }

        internal static ElementBase NewElementShape(LabelModel currentLabel)
        {
            float lw = (float)currentLabel.Width;
            float lh = (float)currentLabel.Height;

            // The default size is one fifth of the label, so a 50 by 30 label gives a 10 by 6
            // shape.
            float ew = (float)((float)currentLabel.Width / 5);
            float eh = (float)((float)currentLabel.Height / 5);

            // The offsets centre the shape: (50 - 10) / 2 = 20 and (30 - 6) / 2 = 12.
            float ex = (float)((lw - ew) / 2);
            float ey = (float)((lh - eh) / 2);

            // New shapes start with stroke width 0.3 and corner radius 2.0.
            return new ElementShape(currentLabel, ex, ey, ew, eh, 0.3f, 2.0f);
        }
    }
}
