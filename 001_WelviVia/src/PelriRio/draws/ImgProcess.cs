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
            int width2 = src.Width;
            int height = src.Height;
            try
            {
                // Format32bppArgb lays each pixel out as four bytes B, G, R, A, which the pointer
                // arithmetic below depends on.
                BitmapData srcImg = src.LockBits(new Rectangle(0, 0, width2, height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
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
                        for (int k = 0; k < width2; k++)
                        {
                            byte b = 0;
                            // The three weights add up to 1, so a mix of values in 0..255 stays in
                            // 0..255 and fits a byte; the gray value is then written to all three
                            // color bytes.
                            b = (byte)((float)scan[2] * 0.299f + (float)scan[1] * 0.587f + (float)(*scan) * 0.114f);
                            *scan = b;
                            scan[1] = b;
                            scan[2] = b;
                            ImgProcess.g_ColorSum[(int)b]++;
                            scan += 4;
                        }
                        // Skips any bytes past the last pixel of a row so the pointer starts the
                        // next row correctly.
                        scan += srcImg.Stride - (int)width2 * 4;
                    }
                    scan = (byte*)(void*)srcImg.Scan0;
                    // m_type 3 makes ErrorDiffusionByInt skip its gray conversion and go straight
                    // to diffusion.
                    ImgProcess.TImage tImage = new ImgProcess.TImage
                    {
                        m_pixels = new int[height * width2],
                        m_width = width2,
                        m_height = height,
                        m_type = 3,
                        m_0C = 1
                    };
                    // Reading by j*4 relies on each row being exactly width*4 bytes, which holds
                    // for this 32-bit format.
                    for (int j = 0; j < height * width2; j++)
                    {
                        tImage.m_pixels[j] = (int)scan[j * 4];
                    }
                    int num = tImage.m_width * tImage.m_height;
                    // Rebuilds the histogram from the TImage copy; it holds the same counts as
                    // g_ColorSum.
                    int[] array = new int[256];
                    for (int j = 0; j < num; j++)
                    {
                        int num2 = tImage.m_pixels[j];
                        array[num2]++;
                    }
                    // num3 counts near-white pixels (253..255), num4 light pixels (239..255) and
                    // num5 midtones (64..191).
                    int num3 = 0;
                    int num4 = 0;
                    int num5 = 0;
                    for (int k = 253; k < 256; k++)
                    {
                        num3 += array[k];
                    }
                    for (int k = 239; k < 256; k++)
                    {
                        num4 += array[k];
                    }
                    for (int k = 64; k < 192; k++)
                    {
                        num5 += array[k];
                    }
                    // Percentages are compared in integers by multiplying by 100. With 10000
                    // pixels and 3000 midtones, 3000*100 > 10000*20, so the image gets brightness
                    // +50 and contrast -50. With 6000 light pixels and 1000 midtones, neither side
                    // holds and it gets brightness -50 with contrast unchanged.
                    if ((num4 * 100 < 50 * num && num3 * 100 < num * 40) || (num5 * 100 > num * 20))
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
                    for (int j = 0; j < height * width2; j++)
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
            int[] m_pixels = img.m_pixels;
            int m_type = img.m_type;
            // Types 0, 1, 5 and 6 go through _RGB2Gray first, and type 2 returns at once
            // unchanged. Any other type, such as the 3 set by ToDither, is treated as already
            // gray.
            if (m_type <= 6)
            {
                switch (m_type)
                {
                    case 0:
                    case 1:
                    case 5:
                    case 6:
                        {
                            int num = ImgProcess._RGB2Gray(img);
                            if (num != 1)
                            {
                                return false;
                            }
                            m_pixels = img.m_pixels;
                            break;
                        }
                    case 2:
                        return true;
                }
            }
            int m_width = img.m_width;
            int m_height = img.m_height;
            // The buffer has two extra columns on each side and two extra rows below, all set to
            // 255, so error pushed past the image edges lands in padding instead of outside the
            // array.
            int num2 = (m_width + 4) * (m_height + 2);
            int[] array = new int[num2];
            if (array == null)
            {
                return false;
            }
            for (int i = 0; i < num2; i++)
            {
                array[i] = 255;
            }
            int num3 = 0;
            int num4 = 2;
            int num5 = m_width + 4;
            // Copies image row j into padded row j starting at column 2, keeping only the low byte
            // of each pixel.
            for (int j = 0; j != m_height; j++)
            {
                for (int k = 0; k < m_width; k++)
                {
                    array[num4 + k] = (m_pixels[num3 + k] & 255);
                }
                num4 += num5;
                num3 += m_width;
            }
            int num6 = 4;
            for (int j = 0; j < m_height; j++)
            {
                // num7, num8 and num9 start the current row and the two rows below, offset by 4.
                // So num7 + k - 2 is pixel (k, j), and num8 + k - 4 through num8 + k cover columns
                // k-2 to k+2.
                int num7 = num6 + num5 * j;
                int num8 = num6 + num5 * (j + 1);
                int num9 = num6 + num5 * (j + 2);
                for (int k = 0; k < m_width; k++)
                {
                    int num10 = array[num7 + k - 2];
                    // Values above 127 become white, stored as -1 (all bits set), and the rest
                    // become black as 0; the buffer value may already lie outside 0..255 from
                    // earlier error.
                    m_pixels[m_width * j + k] = ((num10 > 127) ? -1 : 0);
                    // The error is the buffer value minus the level chosen: 200 becomes white with
                    // error -55, and 90 becomes black with error 90.
                    int num11 = (num10 > 127) ? (num10 - 255) : num10;
                    // The twelve weights 8, 4 / 2, 4, 8, 4, 2 / 1, 2, 4, 2, 1 sum to 42 (the
                    // Stucki pattern), so the whole error is spread. Integer division truncates
                    // toward zero, so an error of -55 gives -10 to the right neighbour and a
                    // little is lost to rounding.
                    int num12 = 42;
                    int num13 = num11 * 8 / num12;
                    int num14 = num11 * 4 / num12;
                    int num15 = num11 * 2 / num12;
                    int num16 = num11 * 1 / num12;
                    array[num7 + k - 1] += num13;
                    array[num7 + k] += num14;
                    array[num8 + k - 4] += num15;
                    array[num8 + k - 3] += num14;
                    array[num8 + k - 2] += num13;
                    array[num8 + k - 1] += num14;
                    array[num8 + k] += num15;
                    array[num9 + k - 4] += num16;
                    array[num9 + k - 3] += num15;
                    array[num9 + k - 2] += num14;
                    array[num9 + k - 1] += num15;
                    array[num9 + k] += num16;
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
            int[] array = new int[256];
            int[] array2 = new int[256];
            int num;
            if (vfrm == 0)
            {
                for (int i = 0; i < 256; i++)
                {
                    array2[i] = i;
                }
            }
            else if (vfrm > 0)
            {
                // For positive vfrm the points at 85, 128 and 170 move up by quadratics in vfrm,
                // truncated to int. vfrm 50 gives 85→117, 128→171 and 170→212, so midtones get
                // lighter while 0 and 255 stay fixed.
                float num2 = (float)vfrm;
                double[] array3 = new double[5];
                double[] array4 = new double[5];
                array3[0] = 0.0;
                array4[0] = 0.0;
                array3[1] = 85.0;
                array4[1] = (double)((int)(0.0013 * (double)num2 * (double)num2 + 0.6019 * (double)num2 + 83.94));
                array3[2] = 128.0;
                array4[2] = (double)((int)(-0.0013 * (double)num2 * (double)num2 + 0.9688 * (double)num2 + 126.49));
                array3[3] = 170.0;
                array4[3] = (double)((int)(-0.0027 * (double)num2 * (double)num2 + 0.9322 * (double)num2 + 172.17));
                array3[4] = 255.0;
                array4[4] = 255.0;
                ImgProcess.ImgAdjustData2(array2, array3, array4, 5);
            }
            else
            {
                // For negative vfrm, six control points move down. vfrm -50 gives 128→93, 192→147,
                // 223→183 and 247→227, which darkens everything but the two ends.
                float num3 = (float)vfrm;
                double[] array5 = new double[6];
                double[] array6 = new double[6];
                array5[5] = 255.0;
                array6[5] = 255.0;
                array5[4] = 247.0;
                array6[4] = (double)((int)(-0.0032 * (double)num3 * (double)num3 + 0.1726 * (double)num3 + 244.47));
                array5[3] = 223.0;
                array6[3] = (double)((int)(-0.0005 * (double)num3 * (double)num3 + 0.7207 * (double)num3 + 220.76));
                array5[2] = 192.0;
                array6[2] = (double)((int)(0.0011 * (double)num3 * (double)num3 + 0.9072 * (double)num3 + 190.12));
                array5[1] = 128.0;
                array6[1] = (double)((int)(0.0016 * (double)num3 * (double)num3 + 0.7613 * (double)num3 + 127.5));
                array5[0] = 0.0;
                array6[0] = 0.0;
                ImgProcess.ImgAdjustData2(array2, array5, array6, 6);
            }
            if (vto == 0)
            {
                for (int i = 0; i < 256; i++)
                {
                    array[i] = i;
                }
            }
            else
            {
                // num4 pushes 85 and 170 around a fixed 128. vto -50 gives num4 -9.5, so 85→94.5
                // and 170→160.5, which flattens the curve and lowers contrast; a positive vto
                // spreads them and raises it.
                float num4 = ((float)vto + 2.5f) / 5f;
                double[] array7 = new double[5];
                double[] array8 = new double[5];
                array7[0] = 0.0;
                array8[0] = 0.0;
                array7[1] = 85.0;
                array8[1] = (double)(85f - num4);
                array7[2] = 128.0;
                array8[2] = 128.0;
                array7[3] = 170.0;
                array8[3] = (double)(170f + num4);
                array7[4] = 255.0;
                array8[4] = 255.0;
                ImgProcess.ImgAdjustData2(array, array7, array8, 5);
            }
            // Exposes both tables through the static fields; a later call replaces them.
            ImgProcess.g_vvfrm = array2;
            ImgProcess.g_vvto = array;
            num = img.m_height * img.m_width;
            for (int i = 0; i < num; i++)
            {
                // The & 255 keeps the index inside the brightness table, whose output then indexes
                // the contrast table.
                img.m_pixels[i] = array[array2[img.m_pixels[i] & 255]];
            }
        }

        /// <summary>
        /// Fills COLOR by straight-line interpolation between consecutive control points with x
        /// ascending, from x[0] up to just below x[n-1]. Each value is clamped to 0..255, and
        /// COLOR[255] is then forced to 255. Points (0,0), (128,64), (255,255) give COLOR[64] = 32.
        /// </summary>
        public static int ImgAdjustData(int[] COLOR, double[] x, double[] y, int n)
        {
            double num = x[0];
            double num2 = y[0];
            int i = (int)num;
            for (int j = 1; j < n; j++)
            {
                double num3 = x[j];
                double num4 = y[j];
                double num5 = num3 - num;
                double num6 = (num4 - num2) / num5;
                while (i < (int)num3)
                {
                    double num7 = ((double)i - num) * num6 + num2;
                    if (num7 < 0.0)
                    {
                        COLOR[i] = 0;
                    }
                    else if (num7 > 255.0)
                    {
                        COLOR[i] = 255;
                    }
                    else
                    {
                        COLOR[i] = (int)num7;
                    }
                    i++;
                }
                num = num3;
                num2 = num4;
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
            double[] array;
            tOrderCSpline.Spline2(x, y, n, out array, 0.0, 0.0);
            for (int i = 0; i < 256; i++)
            {
                double num = (double)i;
                double num2 = tOrderCSpline.Splint(x, y, array, n, num);
                COLOR[i] = (int)num2;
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
            int[] array = new int[256];
            for (int i = 0; i < 256; i++)
            {
                array[i] = (int)curveFitter.f(p, (double)i) & 255;
            }
            for (int j = 0; j < IMG.Length; j++)
            {
                IMG[j] = array[IMG[j]];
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
            int num = bmpSrc.Width;
            int height = bmpSrc.Height;
            int num3 = height;
            if (num != width)
            {
                num3 = (int)(((float)height / (float)num) * width);
            }
            Bitmap bitmap = new Bitmap(width, num3);
            Graphics graphics = Graphics.FromImage(bitmap);
            graphics.DrawImage(bmpSrc, new Rectangle(0, 0, width, num3), new Rectangle(0, 0, num, height), GraphicsUnit.Pixel);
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
