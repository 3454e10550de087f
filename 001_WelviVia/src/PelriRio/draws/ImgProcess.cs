/*
 * Turns a color bitmap into a pure black-and-white dithered bitmap of a chosen width. ToDither
 * scales the image and converts it to gray in place through locked pixel memory. It copies the
 * gray levels into a TImage and picks a brightness and contrast curve from their histogram. It
 * then runs ImgBrightnessContrast and ErrorDiffusionByInt on that TImage and writes the result
 * back as opaque black or white pixels. The tone curves come from TOrderCSpline through
 * ImgAdjustData2. Static fields hold the gray histogram and the two latest lookup tables, so every
 * call overwrites them.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace PelriRio.draws
{
    public class ImgProcess
    {
        /// <summary>
        /// Brightness lookup table built by the most recent ImgBrightnessContrast call; each call
        /// replaces it rather than merging into it.
        /// </summary>
        internal static int[] g_vvfrm;

        /// <summary>
        /// Contrast lookup table from the most recent ImgBrightnessContrast call, applied to the
        /// output of g_vvfrm.
        /// </summary>
        internal static int[] g_vvto;

        /// <summary>
        /// Count of pixels at each gray level 0..255 from the latest ToDither call; it is zeroed at
        /// the start of every conversion and shared by all calls.
        /// </summary>
        internal static int[] g_ColorSum = new int[256];

        /// <summary>
        /// Returns a new bitmap scaled to width, at least 100 pixels, that holds only black and
        /// white pixels. Returns null for a null source, and the unscaled source itself if any step
        /// throws.
        /// </summary>
        public static Bitmap ToDither(Bitmap srcBmp, int width)
        {
            if (srcBmp == null)
            {
                return null;
            }
            if (width < 100)
            {
                width = 100;
            }
            // Height follows the aspect ratio, e.g. a 400x300 source scaled to width 200 becomes
            // 200x150.
            Bitmap src = ImgProcess.ToWidth(srcBmp, width);
            int srcWidth = src.Width;
            int height = src.Height;
            try
            {
                // Format32bppArgb lays each pixel out as four bytes B, G, R, A, which the pointer
                // arithmetic below depends on.
                BitmapData srcImg = src.LockBits(new Rectangle(0, 0, srcWidth, height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
                int i;
                for (i = 0; i < 256; i++)
                {
                    ImgProcess.g_ColorSum[i] = 0;
                }
                unsafe
                {
                    byte* scan = (byte*)(void*)srcImg.Scan0;
                    for (int j = 0; j < height; j++)
                    {
                        for (int k = 0; k < srcWidth; k++)
                        {
                            byte b = 0;
                            // The three weights add up to 1, so a mix of values in 0..255 stays in
                            // 0..255 and fits a byte; the gray value is then written to all three
                            // color bytes.
                            b = (byte)(scan[2] * 0.299f + scan[1] * 0.587f + *scan * 0.114f);
                            *scan = b;
                            scan[1] = b;
                            scan[2] = b;
                            ImgProcess.g_ColorSum[b]++;
                            scan += 4;
                        }
                        // Skips any bytes past the last pixel of a row so the pointer starts the
                        // next row correctly.
                        scan += srcImg.Stride - srcWidth * 4;
                    }
                    scan = (byte*)(void*)srcImg.Scan0;
                    // m_type 3 makes ErrorDiffusionByInt skip its gray conversion and go straight
                    // to diffusion.
                    ImgProcess.TImage tImage = new ImgProcess.TImage
                    {
                        m_pixels = new int[height * srcWidth],
                        m_width = srcWidth,
                        m_height = height,
                        m_type = 3,
                        m_0C = 1
                    };
                    // Reading by j*4 relies on each row being exactly width*4 bytes, which holds
                    // for this 32-bit format.
                    for (int j = 0; j < height * srcWidth; j++)
                    {
                        tImage.m_pixels[j] = scan[j * 4];
                    }
                    int pixelCount = tImage.m_width * tImage.m_height;
                    // Rebuilds the histogram from the TImage copy; it holds the same counts as
                    // g_ColorSum.
                    int[] histogram = new int[256];
                    for (int j = 0; j < pixelCount; j++)
                    {
                        histogram[tImage.m_pixels[j]]++;
                    }
                    // Counts the near-white (253..255), light (239..255) and midtone (64..191) pixels.
                    int nearWhite = 0;
                    int light = 0;
                    int midtones = 0;
                    for (int k = 253; k < 256; k++)
                    {
                        nearWhite += histogram[k];
                    }
                    for (int k = 239; k < 256; k++)
                    {
                        light += histogram[k];
                    }
                    for (int k = 64; k < 192; k++)
                    {
                        midtones += histogram[k];
                    }
                    // Percentages are compared in integers by multiplying by 100. With 10000
                    // pixels and 3000 midtones, 3000*100 > 10000*20, so the image gets brightness
                    // +50 and contrast -50. With 6000 light pixels and 1000 midtones, neither side
                    // holds and it gets brightness -50 with contrast unchanged.
                    if ((light * 100 < 50 * pixelCount && nearWhite * 100 < pixelCount * 40) || (midtones * 100 > pixelCount * 20))
                    {
                        ImgProcess.ImgBrightnessContrast(tImage, 50, -50);
                    }
                    else
                    {
                        ImgProcess.ImgBrightnessContrast(tImage, -50, 0);
                    }
                    ImgProcess.ErrorDiffusionByInt(tImage);
                    // After diffusion each value is -1 or 0, which the byte cast turns into 255
                    // (white) or 0 (black); alpha is set to 255 so no pixel stays transparent.
                    for (int j = 0; j < height * srcWidth; j++)
                    {
                        byte b2 = (byte)tImage.m_pixels[j];
                        scan[j * 4] = b2;
                        scan[j * 4 + 1] = b2;
                        scan[j * 4 + 2] = b2;
                        scan[j * 4 + 3] = 255;
                    }
                }
                src.UnlockBits(srcImg);
                return src;
            }
            catch (Exception)
            {
            }
            // Reached only when an exception was swallowed; callers then get the original,
            // unscaled bitmap.
            return srcBmp;
        }

        /// <summary>
        /// Dithers img in place to two levels by error diffusion over a padded integer buffer;
        /// returns false for a null image or pixel array and true otherwise.
        /// </summary>
        public static bool ErrorDiffusionByInt(ImgProcess.TImage img)
        {
            if (img == null || img.m_pixels == null)
            {
                return false;
            }
            int[] pixels = img.m_pixels;
            int type = img.m_type;
            // Types 0, 1, 5 and 6 go through _RGB2Gray first, and type 2 returns at once
            // unchanged. Any other type, such as the 3 set by ToDither, is treated as already
            // gray.
            if (type <= 6)
            {
                switch (type)
                {
                    case 0:
                    case 1:
                    case 5:
                    case 6:
                        {
                            if (ImgProcess._RGB2Gray(img) != 1)
                            {
                                return false;
                            }
                            pixels = img.m_pixels;
                            break;
                        }
                    case 2:
                        return true;
                }
            }
            int width = img.m_width;
            int height = img.m_height;
            // The buffer has two extra columns on each side and two extra rows below, all set to
            // 255, so error pushed past the image edges lands in padding instead of outside the
            // array.
            int bufferSize = (width + 4) * (height + 2);
            int[] buffer = new int[bufferSize];
            if (buffer == null)
            {
                return false;
            }
            for (int i = 0; i < bufferSize; i++)
            {
                buffer[i] = 255;
            }
            int srcPos = 0;
            int dstPos = 2;
            int bufferStride = width + 4;
            // Copies image row j into padded row j starting at column 2, keeping only the low byte
            // of each pixel.
            for (int j = 0; j != height; j++)
            {
                for (int k = 0; k < width; k++)
                {
                    buffer[dstPos + k] = (pixels[srcPos + k] & 255);
                }
                dstPos += bufferStride;
                srcPos += width;
            }
            int rowOffset = 4;
            for (int j = 0; j < height; j++)
            {
                // row0, row1 and row2 start the current row and the two rows below, offset by 4.
                // So row0 + k - 2 is pixel (k, j), and row1 + k - 4 through row1 + k cover columns
                // k-2 to k+2.
                int row0 = rowOffset + bufferStride * j;
                int row1 = rowOffset + bufferStride * (j + 1);
                int row2 = rowOffset + bufferStride * (j + 2);
                for (int k = 0; k < width; k++)
                {
                    int value = buffer[row0 + k - 2];
                    // Values above 127 become white, stored as -1 (all bits set), and the rest
                    // become black as 0; the buffer value may already lie outside 0..255 from
                    // earlier error.
                    pixels[width * j + k] = ((value > 127) ? -1 : 0);
                    // The error is the buffer value minus the level chosen: 200 becomes white with
                    // error -55, and 90 becomes black with error 90.
                    int error = (value > 127) ? (value - 255) : value;
                    // The twelve weights 8, 4 / 2, 4, 8, 4, 2 / 1, 2, 4, 2, 1 sum to 42 (the
                    // Stucki pattern), so the whole error is spread. Integer division truncates
                    // toward zero, so an error of -55 gives -10 to the right neighbour and a
                    // little is lost to rounding.
                    int weightSum = 42;
                    int error8 = error * 8 / weightSum;
                    int error4 = error * 4 / weightSum;
                    int error2 = error * 2 / weightSum;
                    int error1 = error * 1 / weightSum;
                    buffer[row0 + k - 1] += error8;
                    buffer[row0 + k] += error4;
                    buffer[row1 + k - 4] += error2;
                    buffer[row1 + k - 3] += error4;
                    buffer[row1 + k - 2] += error8;
                    buffer[row1 + k - 1] += error4;
                    buffer[row1 + k] += error2;
                    buffer[row2 + k - 4] += error1;
                    buffer[row2 + k - 3] += error2;
                    buffer[row2 + k - 2] += error4;
                    buffer[row2 + k - 1] += error2;
                    buffer[row2 + k] += error1;
                }
            }
            // Type 4 marks the pixels as holding only 0 and -1.
            img.m_type = 4;
            return true;
        }

        /// <summary>
        /// Remaps every pixel through two 256-entry tables: first the brightness table built from
        /// vfrm, then the contrast table from vto. A value of 0 gives the identity table.
        /// </summary>
        public static void ImgBrightnessContrast(ImgProcess.TImage img, int vfrm, int vto)
        {
            if (img == null || img.m_pixels == null)
            {
                return;
            }
            int[] contrastTable = new int[256];
            int[] brightnessTable = new int[256];
            int pixelCount;
            if (vfrm == 0)
            {
                for (int i = 0; i < 256; i++)
                {
                    brightnessTable[i] = i;
                }
            }
            else if (vfrm > 0)
            {
                // For positive vfrm the points at 85, 128 and 170 move up by quadratics in vfrm,
                // truncated to int. vfrm 50 gives 85→117, 128→171 and 170→212, so midtones get
                // lighter while 0 and 255 stay fixed.
                float brightness = vfrm;
                double[] x = new double[5];
                double[] y = new double[5];
                x[0] = 0.0;
                y[0] = 0.0;
                x[1] = 85.0;
                y[1] = (int)(0.0013 * brightness * brightness + 0.6019 * brightness + 83.94);
                x[2] = 128.0;
                y[2] = (int)(-0.0013 * brightness * brightness + 0.9688 * brightness + 126.49);
                x[3] = 170.0;
                y[3] = (int)(-0.0027 * brightness * brightness + 0.9322 * brightness + 172.17);
                x[4] = 255.0;
                y[4] = 255.0;
                ImgProcess.ImgAdjustData2(brightnessTable, x, y, 5);
            }
            else
            {
                // For negative vfrm, six control points move down. vfrm -50 gives 128→93, 192→147,
                // 223→183 and 247→227, which darkens everything but the two ends.
                float brightness = vfrm;
                double[] x = new double[6];
                double[] y = new double[6];
                x[5] = 255.0;
                y[5] = 255.0;
                x[4] = 247.0;
                y[4] = (int)(-0.0032 * brightness * brightness + 0.1726 * brightness + 244.47);
                x[3] = 223.0;
                y[3] = (int)(-0.0005 * brightness * brightness + 0.7207 * brightness + 220.76);
                x[2] = 192.0;
                y[2] = (int)(0.0011 * brightness * brightness + 0.9072 * brightness + 190.12);
                x[1] = 128.0;
                y[1] = (int)(0.0016 * brightness * brightness + 0.7613 * brightness + 127.5);
                x[0] = 0.0;
                y[0] = 0.0;
                ImgProcess.ImgAdjustData2(brightnessTable, x, y, 6);
            }
            if (vto == 0)
            {
                for (int i = 0; i < 256; i++)
                {
                    contrastTable[i] = i;
                }
            }
            else
            {
                // shift pushes 85 and 170 around a fixed 128. vto -50 gives shift -9.5, so 85→94.5
                // and 170→160.5, which flattens the curve and lowers contrast; a positive vto
                // spreads them and raises it.
                float shift = (vto + 2.5f) / 5f;
                double[] x = new double[5];
                double[] y = new double[5];
                x[0] = 0.0;
                y[0] = 0.0;
                x[1] = 85.0;
                y[1] = 85f - shift;
                x[2] = 128.0;
                y[2] = 128.0;
                x[3] = 170.0;
                y[3] = 170f + shift;
                x[4] = 255.0;
                y[4] = 255.0;
                ImgProcess.ImgAdjustData2(contrastTable, x, y, 5);
            }
            // Exposes both tables through the static fields; a later call replaces them.
            ImgProcess.g_vvfrm = brightnessTable;
            ImgProcess.g_vvto = contrastTable;
            pixelCount = img.m_height * img.m_width;
            for (int i = 0; i < pixelCount; i++)
            {
                // The & 255 keeps the index inside the brightness table, whose output then indexes
                // the contrast table.
                img.m_pixels[i] = contrastTable[brightnessTable[img.m_pixels[i] & 255]];
            }
        }

        /// <summary>
        /// Fills COLOR by straight-line interpolation between consecutive control points with x
        /// ascending, from x[0] up to just below x[n-1]. Each value is clamped to 0..255, and
        /// COLOR[255] is then forced to 255. Points (0,0), (128,64), (255,255) give COLOR[64] = 32.
        /// </summary>
        public static int ImgAdjustData(int[] COLOR, double[] x, double[] y, int n)
        {
            double x0 = x[0];
            double y0 = y[0];
            int i = (int)x0;
            for (int j = 1; j < n; j++)
            {
                double x1 = x[j];
                double y1 = y[j];
                double dx = x1 - x0;
                double slope = (y1 - y0) / dx;
                while (i < (int)x1)
                {
                    double value = (i - x0) * slope + y0;
                    if (value < 0.0)
                    {
                        COLOR[i] = 0;
                    }
                    else if (value > 255.0)
                    {
                        COLOR[i] = 255;
                    }
                    else
                    {
                        COLOR[i] = (int)value;
                    }
                    i++;
                }
                x0 = x1;
                y0 = y1;
            }
            COLOR[255] = 255;
            return 1;
        }

        /// <summary>
        /// Builds a natural cubic spline through the n control points, with second derivatives 0 at
        /// both ends. It samples the spline at 0..255 and truncates each value to int without
        /// clamping.
        /// </summary>
        private static int ImgAdjustData2(int[] COLOR, double[] x, double[] y, int n)
        {
            TOrderCSpline tOrderCSpline = new TOrderCSpline();
            double[] y2;
            tOrderCSpline.Spline2(x, y, n, out y2, 0.0, 0.0);
            for (int i = 0; i < 256; i++)
            {
                COLOR[i] = (int)tOrderCSpline.Splint(x, y, y2, n, i);
            }
            return 1;
        }

        /// <summary>
        /// Fits a curve through five fixed control points with CurveFitter and tabulates it at
        /// 0..255, keeping only the low byte. It then replaces each IMG entry by its table value,
        /// so entries must already lie in 0..255.
        /// </summary>
        public static int BrightContrast(int[] IMG)
        {
            double[] x = new double[]
            {
                0.0,
                63.0,
                127.0,
                191.0,
                255.0
            };
            double[] y = new double[]
            {
                0.0,
                53.0,
                127.0,
                172.0,
                255.0
            };
            CurveFitter curveFitter = new CurveFitter(x, y);
            curveFitter.doFit();
            curveFitter.print();
            double[] p = curveFitter.getParams();
            int[] table = new int[256];
            for (int i = 0; i < 256; i++)
            {
                table[i] = (int)curveFitter.f(p, i) & 255;
            }
            for (int j = 0; j < IMG.Length; j++)
            {
                IMG[j] = table[IMG[j]];
            }
            return 1;
        }

        /// <summary>
        /// Reports success without changing img, so ErrorDiffusionByInt goes on to diffuse the
        /// pixels as they are.
        /// </summary>
        private static int _RGB2Gray(ImgProcess.TImage img)
        {
            return 1;
        }

        /// <summary>
        /// Draws bmpSrc into a new bitmap of the given width, with the height scaled by the same
        /// ratio and truncated. When the widths already match, the height is kept; the caller owns
        /// the returned bitmap.
        /// </summary>
        private static Bitmap ToWidth(Bitmap bmpSrc, int width)
        {
            int srcWidth = bmpSrc.Width;
            int height = bmpSrc.Height;
            int newHeight = height;
            if (srcWidth != width)
            {
                newHeight = (int)((float)height / srcWidth * width);
            }
            Bitmap bitmap = new Bitmap(width, newHeight);
            Graphics graphics = Graphics.FromImage(bitmap);
            graphics.DrawImage(bmpSrc, new Rectangle(0, 0, width, newHeight), new Rectangle(0, 0, srcWidth, height), GraphicsUnit.Pixel);
            graphics.Dispose();
            return bitmap;
        }

        /// <summary>
        /// Row-major gray image for the tone and dither steps: m_pixels holds m_width*m_height
        /// values, one per pixel, and m_type records the stage (3 gray input, 4 dithered).
        /// </summary>
        public class TImage
        {
            public int[] m_pixels;

            public int m_width;

            public int m_height;

            public int m_0C;

            public int m_type;
        }
    }
}
