/*
 * Image element that keeps its picture as encoded content (ImageContent), a decoded RawImage and
 * the WorkImg that is actually rendered. BuildBitmap chooses the source (stored content, or a file
 * path or base64 text from the bound data), applies the listed filters in order to a copy, and
 * fits the result to the element size in print pixels, producing normalBmp. DrawInLabel rotates
 * that bitmap and can dither it at draw time, while DrawPdf embeds it as a PNG. UseImageProp,
 * UseImageSize and UseResultImage resize the element to match the image, or scale the image to
 * match the element.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Xml;
using PelriRio.draws;
using PelriRio.Utils;


namespace PelriRio.core
{
    public class ElementImage : ElementBase
    {
        [BRAVATIXField(Name = "imageType", Type = "Integer")]
        public int ImageType { get; set; }

        [BRAVATIXField(Name = "imageUrl")]
        public string ImageUrl { get; set; }

        /// <summary>
        /// Serialized as "image"; FromXml also moves a "_content" node into this field.
        /// </summary>
        [BRAVATIXField(Name = "image", Type = "Image")]
        public string ImageContent { get; set; }
        //灰色，黑白，霓虹，反转

        [BRAVATIXField(Name = "imageFilter")]
        public string ImageFilter { get; set; }

        /// <summary>
        /// Threshold passed to the black-and-white filter.
        /// </summary>
        [BRAVATIXField(Name = "threshHold", Type = "Integer", Default = "192")]
        public int ThreshHold { get; set; } = 192;

        [BRAVATIXField(Name = "useDither", Type = "Boolean")]
        public bool UseDither { get; set; }

        /// <summary>
        /// Upper limit on the width passed to ToDither; the two content constructors lower it to
        /// the image width when that is under 576.
        /// </summary>
        [BRAVATIXField(Name = "ditherWidth", Type = "Integer", Default ="576")]
        public int DitherWidth { get; set; } = 576;

        /// <summary>
        /// When set, the image is drawn at its pixel size, anchored top-left, instead of being
        /// scaled to the element.
        /// </summary>
        [BRAVATIXField(Name = "keepsize", Type = "Boolean")]
        public bool KeepSize { get; set; } = false;

        /// <summary>
        /// When set and KeepSize is off, BuildBitmap derives ElementHeight from the image's aspect
        /// ratio.
        /// </summary>
        [BRAVATIXField(Name = "keepproporation", Type = "Boolean", Default = "true")]
        public bool KeepProporation { get; set; }

        /// <summary>
        /// Decoded from ImageContent, or loaded from ImageUrl in FromXml; the filters are never
        /// applied to it.
        /// </summary>
        private Bitmap RawImage;

        /// <summary>
        /// The image BuildBitmap filters and fits: RawImage itself, or an image loaded from the
        /// bound data.
        /// </summary>
        private Bitmap WorkImg;

        /// <summary>
        /// RawImage and WorkImg both refer to the bmp passed in.
        /// </summary>
        public ElementImage(LabelModel lb, Bitmap bmp, float x, float y, float w, float h)
            : base(lb, ELEMENTTYPE.IMAGE, "", x, y, w, h, true)
        {
            this.DataType = DATATYPE.DATASOURCE;
            this.ImageContent = BRAVATIXBitmap.BitmapToBase64String(bmp);
            this.RawImage = bmp;
            this.WorkImg = bmp;
            if (bmp != null && bmp.Width < 576)
            {
                this.DitherWidth = bmp.Width;
            }
            else
            {
                this.DitherWidth = 576;
            }
        }

        /// <summary>
        /// Decodes the content with no size target and no print scaling; a null result leaves
        /// DitherWidth at 576.
        /// </summary>
        public ElementImage(LabelModel lb, string bmpContent, float x, float y, float w, float h)
            : base(lb, ELEMENTTYPE.IMAGE, "", x, y, w, h, true)
        {
            this.DataType = DATATYPE.DATASOURCE;
            this.ImageContent = bmpContent;
            this.RawImage = BRAVATIXBitmap.GetImageFromContent(bmpContent, 0, 0, false);
            this.WorkImg = this.RawImage;
            if (RawImage != null && WorkImg.Width < 576)
            {
                this.DitherWidth = WorkImg.Width;
            }
            else
            {
                this.DitherWidth = 576;
            }
        }

        /// <summary>
        /// Placeholder element with content "{{photo}}", 2×2 at the origin, whose picture comes
        /// from the data source.
        /// </summary>
        public ElementImage(LabelModel label)
            : base(label, ELEMENTTYPE.IMAGE, "{{photo}}", 0, 0, 2f, 2f, false)
        {
            this.DataType = DATATYPE.DATASOURCE;
        }

        /// <summary>
        /// A NaN size becomes 10, a width under 3 becomes 3 and a height under 1 becomes 1, before
        /// any pixel sizes are worked out.
        /// </summary>
        public override bool BuildBitmap(bool buseDisplay = false)
        {
            if (float.IsNaN(this.ElementWidth))
            {
                this.ElementWidth = 10;
            }
            else if (this.ElementWidth < 3f)
            {
                this.ElementWidth = 3f;
            }
            if (float.IsNaN(this.ElementHeight))
            {
                this.ElementHeight = 10;
            }
            else if (this.ElementHeight < 1f)
            {
                this.ElementHeight = 1f;
            }
            // When dirty, the content is decoded again at the current RWidth × RHeight; the last
            // argument asks for scaling only when printing and KeepSize is off.
            if (this.BmpIsDirty)
            {
                this.RawImage = BRAVATIXBitmap.GetImageFromContent(this.ImageContent, (int)this.RWidth, (int)this.RHeight, 
                    DrawsBase.ForPrint && !this.KeepSize);
                this.WorkImg = RawImage;
            }
            if (!base.BuildBitmap())
            {
                return false;
            }
            // Chosen only when the base build left normalBmp null. Empty data keeps RawImage; data
            // containing "{{" is an unresolved placeholder and also uses RawImage; data containing
            // a backslash is loaded as a file path; anything else is decoded as base64.
            if (this.normalBmp == null)
            {
                if (this.data == null || this.data == "")
                {
                    if (this.RawImage != null)
                    {
                        this.WorkImg = this.RawImage;
                    }
                }
                else if (this.data.Contains("{{"))
                {
                    this.WorkImg = this.RawImage;
                }
                else if (this.data.Contains("\\"))
                {
                    this.WorkImg = BRAVATIXBitmap.LoadBmpFromFile(this.data);
                }
                else
                {
                    this.WorkImg = BRAVATIXBitmap.Base64ToBitmap(this.data);
                }
            }
            if(this.ElementHeight <= 1f)
            {
                this.ElementHeight = 1f;
            }
            if(this.ElementWidth <= 1f)
            {
                this.ElementWidth = 1f;
            }
            // The target size is rounded up to whole print pixels (80.2 becomes 81); h is the
            // horizontal size and v the vertical one.
            double dh = UnitConvert.MM2PrintPX(this.ElementWidth);
            double dv = UnitConvert.MM2PrintPX(this.ElementHeight);
            int h = (int)Math.Ceiling(dh);
            int v = (int)Math.Ceiling(dv);
            if (this.WorkImg != null)
            {
                // The filters work on a copy, so WorkImg is left unfiltered. Each filter replaces
                // dst in list order, and an unrecognised name (index 0) only redraws it onto a new
                // bitmap of the same size.
                Bitmap dst = BRAVATIXBitmap.ToCopy(this.WorkImg);
                List<string> Filters = BRAVATIXString.StrToListStr(this.ImageFilter);
                for (int i = 0; i < Filters.Count; i++)
                {
                    switch (ImageFilter2Idx(Filters[i]))
                    {
                        case 2:
                            {
                                //黑白
                                dst = BRAVATIXBitmap.ToWhiteBlackBmp(dst, ThreshHold);
                                break;
                            }
                        case 1:
                            {
                                //灰色
                                dst = BRAVATIXBitmap.ToGray(dst);
                                break;
                            }
                        case 3:
                            {
                                //霓虹
                                dst = BRAVATIXBitmap.ToNeonBmp(dst);
                                break;
                            }
                        case 4:
                            {
                                //"反转"
                                dst = BRAVATIXBitmap.ToReverse(dst);
                                break;
                            }
                        default:
                            {
                                Bitmap copy = new Bitmap(dst.Width, dst.Height, dst.PixelFormat);
                                using (Graphics g0 = Graphics.FromImage(copy))
                                {
                                    g0.PixelOffsetMode = PixelOffsetMode.HighQuality;
                                    g0.SmoothingMode = SmoothingMode.None;
                                    g0.DrawImage(dst, 0, 0);
                                }
                                dst = copy;
                                break;
                            }
                    }

                }
                // The canvas is exactly h × v and the image is drawn at its own pixel size, so a
                // larger image is cut off at the right and bottom, and a smaller one leaves empty
                // space there.
                if (KeepSize)
                {
                    //保持大小，略小的图按该大小挤边
                    this.normalBmp = new Bitmap(h, v);
                    using (Graphics g1 = Graphics.FromImage(normalBmp))
                    {
                        g1.PixelOffsetMode = PixelOffsetMode.HighQuality;
                        g1.SmoothingMode = SmoothingMode.None;
                        //图片是左上角对齐，最不容易出现未打印的情况
                        g1.DrawImage(dst, 0, 0);
                    }
                }
                else
                {
                    if (KeepProporation)
                    {
                        //是否保持原始比例
                        int w1 = WorkImg.Width;
                        // Example: WorkImg 200×100 and ElementWidth 40 give a ratio of 0.5, so
                        // ElementHeight becomes 20, and v is recomputed from it.
                        float v1 = (float)WorkImg.Height / w1;
                        ElementHeight = v1 * ElementWidth;
                        v = (int)Math.Ceiling((double)UnitConvert.MM2PrintPX(ElementHeight));
                    }
                    // Scaled to h × v without smoothing, keeping pixel edges sharp.
                    this.normalBmp = BRAVATIXBitmap.ToScaleNoAntialias(dst, h, v);
                }
            }
            // Returns true even when WorkImg is null, in which case normalBmp is left as the base
            // build set it.
            return true;
        }

        public override void DrawInLabel(Graphics g, BuildMode mode, bool bScreen)
        {
            if (this.normalBmp == null || this.isresize)
            {
                this.BuildBitmap();
            }
            // Rotation is applied here at draw time, so normalBmp itself stays unrotated.
            Bitmap outBmp = GetRotatedBmp();
            if (outBmp != null)
            {
                int x = (int)this.DispLeft;
                int y = (int)this.DispTop;
                // On screen the bitmap is fitted to RWidth × RHeight; for dithering it is scaled
                // to that size first, then dithered at a width no larger than DitherWidth. The
                // temporary bitmaps are disposed, and outBmp is not.
                if (bScreen)
                {
                    RectangleF rectf = new RectangleF(x, y, this.RWidth, this.RHeight);
                    if (this.UseDither)
                    {
                        Bitmap sacleBmp = BRAVATIXBitmap.ToScale(outBmp, (int)this.RWidth, (int)this.RHeight); 
                        int width = Math.Min(outBmp.Width, this.DitherWidth);
                        Bitmap ditherBmp = ImgProcess.ToDither(sacleBmp, width);
                        g.DrawImage(ditherBmp, rectf);
                        sacleBmp.Dispose();
                        ditherBmp.Dispose();
                    }
                    else
                    {
                        g.DrawImage(outBmp, rectf);
                    }
                }
                else
                {
                    // For printing, dithering uses the unscaled bitmap. With KeepSize the result
                    // is drawn at its pixel size; otherwise it is stretched to the rounded-up R
                    // size. Only a bitmap created by dithering is disposed.
                    Bitmap ditherBmp;
                    if (this.UseDither)
                    {
                        int width = Math.Min(outBmp.Width, this.DitherWidth);
                        ditherBmp = ImgProcess.ToDither(outBmp, width);
                    }
                    else
                    {
                        ditherBmp = outBmp;
                    }
                    int w = (int)System.Math.Ceiling(this.RWidth);
                    int v = (int)System.Math.Ceiling(this.RHeight);
                    if (this.KeepSize)
                    {
                        g.DrawImage(ditherBmp, x, y);
                    }
                    else
                    {
                        Rectangle srcRect = new Rectangle(0, 0, ditherBmp.Width, ditherBmp.Height);
                        Rectangle dstRect = new Rectangle(x, y, w, v);
                        g.DrawImage(ditherBmp, dstRect, srcRect, GraphicsUnit.Pixel);
                    }
                    if (this.UseDither) ditherBmp.Dispose();
                }
            }
            if (bScreen)
            {
                // Draw2 runs only for screen output.
                Draw2(g, mode);
            }
        }

        public override void FromXml(XmlNode node)
        {
            // A "_content" child with no "image" sibling is moved into a new "image" element
            // before the base parse, so it is read into ImageContent.
            XmlNode n0 = node.SelectSingleNode("_content");
            XmlNode n1 = node.SelectSingleNode("image");
            if(n0 != null && n1 == null)
            {
                n1 = node.OwnerDocument.CreateElement("image");
                node.RemoveChild(n0);
                n1.InnerXml = n0.InnerXml;
                node.AppendChild(n1);
            }
            base.FromXml(node);
            // Loads ImageUrl from disk only when no image was decoded and the file exists.
            if (this.RawImage == null && this.ImageUrl != null && ImageUrl.Length > 0 && File.Exists(ImageUrl))
            {
                this.RawImage = new Bitmap(ImageUrl);
            }
        }

        /// <summary>
        /// Sets height to width × aspect. If that is under 1, height is pinned to 1 and width
        /// recomputed: a 1000×50 image at width 10 gives 0.5, so height becomes 1 and width 20.
        /// </summary>
        public void UseImageProp(Bitmap bmp = null)
        {
            if(bmp == null)
            {
                bmp = this.WorkImg;
            }
            if(bmp == null)
            {
                return;
            }
            float aspect = (float)bmp.Height / bmp.Width;
            float newHeight = this.ElementWidth * aspect;
            if (newHeight < 1)
            {
                this.ElementHeight = 1;
                float newW = this.ElementHeight / aspect;
                this.ElementWidth = newW;
            }
            else
            {
                this.ElementHeight = newHeight;
            }
        }

        /// <summary>
        /// Makes the element the image's pixel size, converted to millimetres at print resolution.
        /// </summary>
        public void UseImageSize(Bitmap bmp = null)
        {
            if (bmp == null)
            {
                bmp = this.WorkImg;
            }
            if (bmp == null)
            {
                return;
            }
            this.ElementWidth = (float)UnitConvert.PrintPX2mm(bmp.Width);
            this.ElementHeight = (float)UnitConvert.PrintPX2mm(bmp.Height);
        }

        /// <summary>
        /// Bakes the current element size into the image: RawImage and WorkImg are both replaced by
        /// WorkImg scaled to the element's truncated print-pixel size.
        /// </summary>
        public void UseResultImage()
        {
            this.RawImage = this.WorkImg = BRAVATIXBitmap.ToScale(WorkImg,
                 (int)UnitConvert.MM2PrintPX(this.ElementWidth), 
                 (int)UnitConvert.MM2PrintPX(this.ElementHeight));
        }

        /// <summary>
        /// Formats "(image w,h)-&gt;(print px w,h)", or "(0,0)" when there is no WorkImg.
        /// </summary>
        public string UseResultInfo()
        {
            if(this.WorkImg == null)
            {
                return "(0,0)";
            }
            string rs = "(" + this.WorkImg.Width.ToString() + "," + this.WorkImg.Height.ToString() + ")";
            return rs + "->(" 
                + UnitConvert.MM2PrintPX(ElementWidth).ToString() + "," 
                + UnitConvert.MM2PrintPX(ElementHeight).ToString() + ")";
        }

        /// <summary>
        /// Accepts the Chinese or the English name of each filter; any other name maps to 0, which
        /// BuildBitmap handles as a plain copy.
        /// </summary>
        public static int ImageFilter2Idx(string filter)
        {
            switch(filter)
            {
                case "灰色":
                case "Gray": return 1;
                case "BW":
                case "黑白":
                    return 2;
                case "霓虹":
                case "Neon":
                    return 3;
                case "反转":
                case "Reverse":
                    return 4;
                default: return 0;
            }
        }

        /// <summary>
        /// Millimetres are converted to PDF units, and y is flipped because PDF measures from the
        /// bottom, so cy is the image's bottom edge. The matrix (cw,0,0,ch) stretches the image to
        /// the element size. normalBmp must already be built.
        /// </summary>
        public override void DrawPdf(iTextSharp.text.pdf.PdfContentByte cb, 
            float pdfPageWidth, float pdfPageHeight, float XOff, float YOff)
        {
            float x = UnitConvert.MM2Pdf(this.ElementLeft) + XOff;
            float y = UnitConvert.MM2Pdf(this.ElementTop) + YOff;
            float cw = UnitConvert.MM2Pdf(this.ElementWidth);
            float ch = UnitConvert.MM2Pdf(this.ElementHeight);
            float cy = pdfPageHeight - y - ch;
            var png = new System.IO.MemoryStream();
            normalBmp.Save(png, System.Drawing.Imaging.ImageFormat.Png);
            iTextSharp.text.Image bmp_image = iTextSharp.text.Image.GetInstance(png.ToArray());
            cb.AddImage(bmp_image, cw, 0, 0, ch, x, cy);
        }

        /// <summary>
        /// Returns the decoded image without filters or fitting.
        /// </summary>
        internal Bitmap GetImage()
        {
            return RawImage;
        }

        /// <summary>
        /// Decodes the content at the current R size without print scaling; WorkImg is not changed
        /// here.
        /// </summary>
        public void SetImageContent(string bmpContent)
        {
            this.ImageContent = bmpContent;
            this.RawImage = BRAVATIXBitmap.GetImageFromContent(bmpContent, (int)this.RWidth, (int)this.RHeight, false);
        }

    }
}
