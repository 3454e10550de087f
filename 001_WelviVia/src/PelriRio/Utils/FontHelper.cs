/*
 * Finds font files and font families by name, and renders text into bitmaps from dot-matrix font
 * data. LoadFontPrivateFont fills a shared private font collection from packaged assets and a
 * local Asset\Font folder, then reads the system font registry. FindFontFilePath,
 * FindPrivateFontFamily and LoadFontNameList consult the static maps built there, so it must run
 * first. DrawStringWithDotFont reads fixed-size glyph records from asset binaries, GB18030 for
 * characters from 128 up and an ASCII table below, and paints them black on white.
 * CalcRealWidthHeight crops an image to its non-blank pixels.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace PelriRio.Utils
{
    public class FontHelper
    {
        //通过文件名找字名
        private static Dictionary<string, FontFamily> mapFontFilename2Font =
            new Dictionary<string, FontFamily>();

        ///存储系统字库名和文件名的对应关系
        private static Dictionary<string, string> mapFontname2FontFilename = new Dictionary<string, string>();

        /// <summary>
        /// Null until LoadAssetFont creates it, and FindPrivateFontFamily returns null while it is
        /// null. Each LoadAssetFont call replaces it with a new, empty collection.
        /// </summary>
        private static PrivateFontCollection privateFonts;

        /// <summary>
        /// Family names CheckNewAddFont has already registered. Because the collection's Families
        /// list holds every family, this list is how it picks out the one a new add brought in.
        /// </summary>
        private static List<string> fontHasProcessed = new List<string>();

        /// 根据字库名查找字库文件
        public static string FindFontFilePath(string fontname)
        {
            // Looks in the cache first, which registry, asset and earlier scan results fill. It
            // falls back to the slow scan of the Windows fonts folder only on a miss.
            string fname;
            if (mapFontname2FontFilename.ContainsKey(fontname))
                fname = mapFontname2FontFilename[fontname];
            else
                fname = GetFontFileName(fontname);
            // A value without a backslash is taken as a bare file name and joined to the
            // windir\fonts folder, so x.ttf becomes windir\fonts\x.ttf. Full paths and a null from
            // a failed scan pass through unchanged.
            if (fname != null && !fname.Contains("\\"))
            {
                fname = Environment.GetEnvironmentVariable("windir") + "\\fonts\\" + fname;
            }

            return fname;
        }

        //通过字库名找字库文件名，注意 字库名是 宋体 而不是 SimSun
        public static string GetFontFileName(string fontname)
        {
            var directory = new DirectoryInfo(Environment.GetEnvironmentVariable("windir") + @"\fonts");
            // Opens every file in the fonts folder through GetFontName until one's family name
            // matches exactly. A miss costs a full scan and returns null. A hit is cached, so the
            // next lookup for that name skips the scan.
            foreach (var file in directory.GetFiles())
            {
                if (file.Exists)
                {
                    var thisFontName = GetFontName(file.FullName.ToLower());
                    if (fontname == thisFontName)
                    {
                        mapFontname2FontFilename[fontname] = file.FullName;
                        return file.FullName;
                    }
                }
            }
            return null;
        }


        //通过文件路径获取该文件的字体名，这里需要用到PrivateFontCollection类。

        //注意pfc每次使用都要新建。不管你添加多少字体文件pfc里只有一个fontname。

        private static string GetFontName(string fontfilename)
        {
            // A new collection for each file keeps Families[0] the family of this file alone. Only
            // .ttf and .ttc paths are loaded, and the caller lowercases the path first. Other
            // files, or a file yielding no family, give an empty string, which matches no real
            // name.
            using (var pfc = new PrivateFontCollection())
            {
                //传一个字体路径
                if (fontfilename.EndsWith(".ttf") || fontfilename.EndsWith(".ttc")) pfc.AddFontFile(fontfilename);

                if (pfc.Families.Length > 0)
                {
                    return pfc.Families[0].Name;
                }
            }
            return "";
        }

        public static FontFamily FindPrivateFontFamily(string fname)
        {
            if (privateFonts == null) return null;
            // Names starting with font are first looked up as asset base names in the map
            // CheckNewAddFont fills for font_heiti files. Anything else, or a miss, falls through
            // to a linear scan comparing family names exactly, with null if none match.
            if (fname.StartsWith("font"))
            {
                FontFamily font;
                if (mapFontFilename2Font.TryGetValue(fname, out font) && font != null)
                {
                    return font;
                }
            }
            foreach (var font in privateFonts.Families)
                if (font.Name.Equals(fname))
                {
                    return font;
                }
            return null;
        }


        //搜索assert下的ttf
        private static void LoadAssetFont()
        {
            privateFonts = new PrivateFontCollection();
            // Only assets whose name ends in TTF, in any case, are installed.
            var list = BRAVATIXFile.GetAssets();

            foreach (var s in list)
                if (s.EndsWith("TTF", StringComparison.OrdinalIgnoreCase))
                {
                    var ss = s.Split('.');
                    // The segment before the extension is used as the font name, so an asset named
                    // a.b.ttf registers under b. Names with fewer than three dot-separated parts
                    // are skipped.
                    if (ss.Length > 2)
                    {
                        var fontname = ss[ss.Length - 2];
                        InstallAssetFont(s, fontname);
                    }
                }
        }


        //注册字库，将字库文件
        private static bool InstallAssetFont(string sFontFileName, string sFontName)
        {
            // Any exception while reading or adding the font gives false instead of propagating.
            try
            {
                var aa = BRAVATIXFile.GetAssetFontStream(sFontFileName);
                if (aa != null)
                {
                    // Reads the whole stream in one Read call into a buffer of its full length,
                    // then closes it.
                    var fontData = new byte[aa.Length];
                    aa.Read(fontData, 0, (int)aa.Length);
                    aa.Close();
                    // AddMemoryFont keeps using the given memory. The pinned handle, which is not
                    // released here, holds the array in place after the fixed block ends.
                    GCHandle.Alloc(fontData, GCHandleType.Pinned);
                    unsafe
                    {
                        fixed (byte* pFontData = fontData)
                        {
                            privateFonts.AddMemoryFont((IntPtr)pFontData, fontData.Length);
                            CheckNewAddFont(sFontName);
                        }
                    }
                }
            }
            catch
            {
                return false;
            }
            return true;
        }


        //fontname fontfilename
        private static void CheckNewAddFont(string filename)
        {
            // Registers only the first family whose name has not been seen, then stops, so each
            // call assumes the latest add brought in one new family. The argument becomes that
            // family's value in the name-to-file map, unless the name already has an entry.
            foreach (var font in privateFonts.Families)
            {
                if (!fontHasProcessed.Contains(font.Name))
                {
                    fontHasProcessed.Add(font.Name);
                    if (!mapFontname2FontFilename.ContainsKey(font.Name))
                        mapFontname2FontFilename.Add(font.Name, filename);
                    // Only arguments containing font_heiti are also mapped, by base name without
                    // extension, to the family. This is the key FindPrivateFontFamily tries for
                    // names starting with font.
                    if (filename.Contains("font_heiti"))
                    {
                        var name = BRAVATIXFile.GetBaseNameWithoutExt(filename);
                        if (!mapFontFilename2Font.ContainsKey(name))
                            mapFontFilename2Font.Add(name, font);
                    }
                    return;
                }
            }
        }


        //查找gb18030 32 字
        private static byte[] GetPrintGB18030(char HZ, int fsize)
        {
            byte[] dotBuf;
            // The branches below turn the first byte (section) and second byte (pos) of the
            // character's Encoding.Default bytes into a glyph number in the dot file.
            var gbChinese = Encoding.Default.GetBytes(HZ.ToString());
            int section = gbChinese[0] & 0xFF;
            int pos = gbChinese[1] & 0xFF;
            long dotPos;
            //一、二字节
            if (gbChinese.Length <= 2)
            {
                // Sections 0xA1–0xA9 with pos from 0xA1 hold 94 glyphs each, so 0xA1A1 is glyph 0
                // and the block ends at 9 × 94 = 846.
                if (section >= 0xA1 && section <= 0xA9 && pos >= 0xA1)
                    dotPos = (section - 0xA1) * 94 + (pos - 0xA1);
                else if (section >= 0xA8 && section <= 0xA9 && pos < 0xA1)
                {
                    // Second bytes skip 0x7F, so a pos above it is shifted down one to make the
                    // 0x40–0xFE range continuous. The same step repeats in the later branches.
                    if (pos > 0x7F)
                        pos -= 1;
                    // Sections 0xA8–0xA9 with low second bytes follow at 846, with 96 glyphs each.
                    // The 0xB0–0xF7 block then starts at 1038 = 846 + 2 × 96, so 0xB0A1 is glyph
                    // 1038.
                    dotPos = (section - 0xA8) * 96 + (pos - 0x40) + 846;
                }
                else if (section >= 0xB0 && section <= 0xF7 && pos >= 0xA1)
                    dotPos = (section - 0xB0) * 94 + (pos - 0xA1) + 1038;
                else if (section < 0xA1 && section >= 0x81)
                {
                    if (pos > 0x7F)
                        pos -= 1;
                    // Sections 0x81–0xA0 hold 190 glyphs each and start at 1038 + 6768. Here 6768
                    // = 72 sections × 94 for the 0xB0–0xF7 block.
                    dotPos = (section - 0x81) * 190 + (pos - 0x40) + 1038 + 6768;
                }
                else if (section >= 0xAA && pos < 0xA1)
                {
                    if (pos > 0x7F)
                        pos -= 1;
                    // Sections from 0xAA with second bytes below 0xA1 hold 96 each and start at
                    // 1038 + 12848, where 12848 = 6768 + 32 × 190. A two-byte code matching no
                    // branch falls back to glyph 0.
                    dotPos = (section - 0xAA) * 96 + (pos - 0x40) + 1038 + 12848;
                }
                else
                    dotPos = 0;
            }
            else
            {
                // Four-byte codes are numbered with 10 values for the last byte and 126 for the
                // third. That gives 1260 per second-byte step and 12600 per first-byte step,
                // counted from 22046 = 1038 + 12848 + 85 × 96.
                var thirdByte = gbChinese[2] & 0xFF;
                var fourthByte = gbChinese[3] & 0xFF;
                dotPos = (section - 0x81) * 12600 + (pos - 0x39) * 1260 + (thirdByte - 0xEE) * 10 +
                         (fourthByte - 0x39) + 22046;
            }
            dotBuf = null;
            try
            {
                // A 16×16 glyph takes 32 bytes and a 24×24 glyph 72. Any size other than 16 reads
                // the 24 file. Glyph 1038 at size 16 is read from offset 1038 × 32 = 33216.
                string f = fsize == 16 ? "GB1803016x16.bin" : "GB1803024x24.bin";
                int size = fsize == 16 ? 32 : 72;
                var aa = BRAVATIXFile.GetAssetFontStream(f);
                try
                {
                    aa.Seek(dotPos * size, SeekOrigin.Begin);
                    dotBuf = new byte[size];
                    aa.Read(dotBuf, 0, size);
                }
                finally
                {
                    aa.Close();
                }
            }
            catch (Exception e)
            {
                // A failure is logged and gives null, which DrawStringWithDotFont turns into a
                // null bitmap.
                Clog.W("GetPrintGB18030: " + e.Message);
            }
            return dotBuf;
        }


        public static unsafe Bitmap DrawStringWithDotFont(string str, int fsize = 16)
        {
            byte[] buf = null;
            // Bytes per glyph column in the GB18030 data: 2 at size 16, 3 at size 24.
            var bbyte = fsize / 8;
            //the text of word
            var width = 0;
            var text = str.ToCharArray();
            int i;
            // Characters below 128 take half the size in width, others the full size. For example,
            // "A中" at 16 gives 8 + 16 = 24 pixels wide by 16 high.
            for (i = 0; i < text.Length; i++)
            {
                if (text[i] < 128)
                    width += fsize / 2;
                else
                    width += fsize;
            }

            var textBitMap = new Bitmap(width, fsize);

            var imageLockMode = ImageLockMode.ReadWrite;
            PixelFormat pixelFormat = PixelFormat.Format24bppRgb;
            // Locked as 24-bit RGB, so pixel index me is written at bytes 3 × me through 3 × me +
            // 2. Here me counts pixels row by row, with width as the row length, offset by
            // transLen for the glyph's position.
            var bitMapData = textBitMap.LockBits(new Rectangle(0, 0, width, fsize), imageLockMode, pixelFormat);

            var ptr = (byte*)bitMapData.Scan0.ToPointer();


            int transLen = 0;
            for (var index = 0; index < text.Length; index++)
            {
                char c = text[index];
                if (c < 128)
                {
                    buf = Read_a(c, fsize);
                    if (buf == null)
                    {
                        // Any glyph that cannot be read aborts the whole string: the bits are
                        // unlocked, the bitmap is disposed and null is returned.
                        textBitMap.UnlockBits(bitMapData);
                        textBitMap.Dispose();
                        return null;
                    }
                    var ii = 0;
                    // actHigh is the ASCII glyph width: 8 at size 16, 12 otherwise.
                    var actHigh = fsize == 16 ? 16 / 2 : 24 / 2;

                    // The 8×16 ASCII data runs row by row, one byte of 8 bits per row. A set bit
                    // paints black and a clear bit white.
                    if (fsize == 16)
                        for (var h = 0; h < fsize; h++)
                            for (var w = 0; w < actHigh; w++)
                            {
                                var me = h * width + w + transLen;
                                var off = ii % 8;
                                if ((buf[ii / 8] >> 7 - off & 1) == 1)
                                {
                                    ptr[3 * me] = 0;
                                    ptr[3 * me + 1] = 0;
                                    ptr[3 * me + 2] = 0;
                                }
                                else
                                {
                                    ptr[3 * me] = 255;
                                    ptr[3 * me + 1] = 255;
                                    ptr[3 * me + 2] = 255;
                                }
                                ii++;
                            }
                    else
                        for (var w = 0; w < actHigh; w++)
                            for (var h = 0; h < fsize; h++)
                            {
                                // At size 24 the ASCII data runs column by column, 24 bits per
                                // column over 12 columns, matching the 36 bytes Read_a reads.
                                var me = h * width + w + transLen;
                                var off = ii % 8;
                                if ((buf[ii / 8] >> 7 - off & 1)==1)
                                {
                                    ptr[3 * me] = 0;
                                    ptr[3 * me + 1] = 0;
                                    ptr[3 * me + 2] = 0;
                                }
                                else
                                {
                                    ptr[3 * me] = 255;
                                    ptr[3 * me + 1] = 255;
                                    ptr[3 * me + 2] = 255;
                                }
                                ii++;
                            }
                }
                else
                {
                    buf = GetPrintGB18030(text[index], fsize);
                    if (buf == null)
                    {
                        textBitMap.UnlockBits(bitMapData);
                        textBitMap.Dispose();
                        return null;
                    }
                    var l = 0;
                    // GB18030 glyphs also run column by column. For each column sj, bbyte bytes
                    // give its pixels top to bottom, 8 per byte, with x counting the row. At size
                    // 16 that is 16 columns × 2 bytes = 32.
                    for (var sj = 0; sj < fsize; sj++)
                    {
                        var x = 0;
                        for (var fsizecount = 0; fsizecount < bbyte; fsizecount++)
                        {
                            //每行中每一字节读八位(列)
                            for (var j = 0; j < 8; j++)
                            {
                                int me = x * width + sj + transLen;
                                if ((buf[l] >> 7 - j & 1) == 1)
                                {
                                    ptr[3 * me] = 0;
                                    ptr[3 * me + 1] = 0;
                                    ptr[3 * me + 2] = 0;
                                }
                                else
                                {
                                    ptr[3 * me] = 255;
                                    ptr[3 * me + 1] = 255;
                                    ptr[3 * me + 2] = 255;
                                }
                                x++;
                            }
                            l++;
                        }
                    }
                }
                //一行一行读时指针定位的行中偏移量。
                transLen += c < 128 ? fsize / 2 : fsize;
            }

            // The caller owns the returned bitmap and must dispose it.
            textBitMap.UnlockBits(bitMapData);
            return textBitMap;
        }

        private static byte[] Read_a(char char_num, int fsize = 16)
        {
            byte[] buf = null;
            var assc = (int)char_num;
            try
            {
                // 16 bytes for an 8×16 glyph, 36 for a 12×24 one.
                buf = new byte[fsize == 16 ? 16 : 3 * 12];
                string f = fsize == 16 ? "ASCII8x16.bin" : "ASCII12x24.bin";
                int size = fsize == 16 ? 16 : 3 * 12;
                // The 16 table starts at code 0 and the 24 table at the space, code 32. 'A' (65)
                // is read from 65 × 16 = 1040 or from (65 − 32) × 36 = 1188.
                int num = fsize == 16 ? assc : assc - 32;
                var aa = BRAVATIXFile.GetAssetFontStream(f);

                // When no stream is found, or an IOException occurs, the zero-filled buffer is
                // still returned, so that character draws blank instead of aborting the string.
                if (aa != null)
                {
                    var readpos = num * size;
                    try
                    {
                        aa.Seek(readpos, SeekOrigin.Begin);
                        aa.Read(buf, 0, size);
                    }
                    finally
                    {
                        aa.Close();
                    }
                    return buf;
                }
            }
            catch (IOException)
            {
                return buf;
            }
            return buf;
        }

        private static void TransTo(string text)
        {
            var list = Encoding.Default.GetBytes(text);
            for (var i = 0; i < list.Length; i += 2)
            {
                var jn = Convert.ToString(list[i], 16) + Convert.ToString(list[i + 1], 16);
                var gbm = Convert.ToInt32(jn, 16) - Convert.ToInt32("8080", 16); //根据这个bug [不在区内位数错误]修改而来，
                var gb = Convert.ToString(gbm, 16);
                var qw = Convert.ToString(gbm - Convert.ToInt32("2020", 16), 16);

                Clog.W(text + "的机内码是：" + jn + ",国标码是：" + gb + ",区位码是：" + qw);
            }
        }

        /// <summary>
        /// Returns the size of the bounding box of non-blank pixels and may replace srcBmp with a
        /// cropped copy.
        /// </summary>
        public static unsafe Point CalcRealWidthHeight(ref Bitmap srcBmp)
        {
            //扫描获得最小的矩阵
            var widthOrig = srcBmp.Width;
            var heightOrig = srcBmp.Height;
            var rect = new Rectangle(0, 0, widthOrig, heightOrig);
            var bmpDataSrc = srcBmp.LockBits(rect, ImageLockMode.ReadWrite, srcBmp.PixelFormat);
            var leftRed = widthOrig;
            var rightRed = 0;
            var topRed = heightOrig;
            var bottomRed = 0;
            // The scan steps 4 bytes per pixel and reads byte 3 as alpha, so a 32-bit pixel format
            // is expected.
            var ptr = (byte*)bmpDataSrc.Scan0.ToPointer();
            int j;
            int i;
            for (j = 0; j < heightOrig; ++j)
            {
                var theRow = ptr;
                for (i = 0; i < widthOrig; ++i)
                {
                    var color = ptr;
                    var index = (color[2] + color[1] + color[0]) / 3;
                    // A pixel counts as content when the integer average of its first three bytes
                    // is not 0 or its alpha is not 0. Only near-black pixels with zero alpha count
                    // as blank.
                    if (index != 0 || color[3] != 0) // RGBA 仅矫正A
                    {
                        if (i < leftRed)
                            leftRed = i;
                        if (j < topRed)
                            topRed = j;
                        if (i > rightRed)
                            rightRed = i;
                        if (j > bottomRed)
                            bottomRed = j;
                    }
                    ptr += 4;
                }
                // Each row restarts from the previous row's start plus Stride, which skips any row
                // padding.
                ptr = theRow + bmpDataSrc.Stride;
            }
            srcBmp.UnlockBits(bmpDataSrc);

            // The bounds are inclusive, hence the +1. If no content is found, left stays at the
            // width and right at 0, giving a negative size, and the image is left as it was.
            var point = new Point(rightRed - leftRed + 1, bottomRed - topRed + 1);
            // Crops only when the box is wider or taller than 10 pixels. The source is then
            // disposed and the ref argument replaced by the cropped copy, so callers must not keep
            // the old reference.
            if (point.X > 10 || point.Y > 10)
            {
                //end if 矩阵为0 矩阵太小
                //截取矩阵
                Bitmap dstBmp = new Bitmap(point.X, point.Y);
                Graphics dstGraph = Graphics.FromImage(dstBmp);
                Rectangle imgRect = new Rectangle(leftRed, topRed, point.X, point.Y);
                Rectangle dstRect = new Rectangle(0, 0, point.X, point.Y);
                dstGraph.DrawImage(srcBmp, dstRect, imgRect, GraphicsUnit.Pixel);
                dstGraph.Dispose();
                //绘制完毕
                srcBmp.Dispose();
                srcBmp = dstBmp;
            }
            return point;
        }

        //默认安装的字体也要渲染。

        public static List<string> LoadFontNameList()
        {
            // Lists installed families, then private families, then the font_heiti base-name keys,
            // keeping any duplicates. It needs LoadFontPrivateFont to have run first.
            var nameList = new List<string>();
            var fontCol = new InstalledFontCollection();
            //系统已安装字库
            foreach (var ff in fontCol.Families)
            {
                nameList.Add(ff.Name);
            }
            //程序自己加的
            foreach (var ff in privateFonts.Families)
            {
                nameList.Add(ff.Name);
            }

            //从资源文件中猎取到的字体名称
            foreach (var key in mapFontFilename2Font.Keys)
            {
                nameList.Add(key);
            }
            return nameList;
        }

        public static void LoadFontPrivateFont()
        {
            // Order matters. LoadAssetFont creates the collection that LoadLocalFont then adds to.
            // Registry entries come last and overwrite any name-to-file entry with the same font
            // name.
            LoadAssetFont();
            LoadLocalFont();
            LoadFontFileInfoInReg();
        }

        private static void LoadLocalFont()
        {
            // Fonts come from Asset\Font under the application base directory, and a missing
            // folder is skipped. Each TTF file found there is added and then registered by its
            // full path.
            var fontPath = $"{BRAVATIXApplication.GetInstance().GetHome()}\\Asset\\Font";
            var dir = new DirectoryInfo(fontPath);
            if (!dir.Exists)
                return;
            var directory = new DirectoryInfo(fontPath);
            foreach (var file in directory.GetFiles())
            {
                var f = file.FullName;
                if (f.EndsWith("TTF", StringComparison.OrdinalIgnoreCase))
                {
                    privateFonts.AddFontFile(f);
                    CheckNewAddFont(f);
                }
            }
        }

        private static void LoadFontFileInfoInReg()
        {
            var localMachine = Registry.LocalMachine;
            var registryKey = localMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts");

            // Walks the value names under the system Fonts key. Only names containing (TrueType)
            // whose values end in .TTF are kept.
            foreach (var item in registryKey.GetValueNames())
            {
                var itemValue = registryKey.GetValue(item).ToString();
                if (itemValue.Substring(itemValue.Length - 4).ToUpper() == ".TTF" &&
                    itemValue.Substring(1, 2).ToUpper() != ":" && item.Contains("(TrueType)"))
                {
                    // Drops the last 11 characters, the " (TrueType)" suffix, so "X (TrueType)" is
                    // stored under "X".
                    var itemName = item.Substring(0, item.Length - 11);
                    mapFontname2FontFilename[itemName] = itemValue;
                }
            }
            registryKey.Close();
        }
    }
}
