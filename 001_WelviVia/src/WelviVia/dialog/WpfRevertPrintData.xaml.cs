/*
 * Rebuilds a preview image from saved printer data and shows it in VImage2. The source file path,
 * image path and source type persist in the ini section DATAREVERT. RevertData splits the source
 * text into lines and routes by MSrcType: 0 T20 hex lines, 1 T10 send logs, 2 a KP100 hex stream,
 * 3 DPrinter hex lines. The T10 and KP100 decoders share one byte cursor (gdata, gidx, glen),
 * which T10InitAnalysis resets before each buffer. T20 and DPrinter decoding go to BRAVATIXBitmap,
 * and their format notes fill MFormatText. Two test routines probe the largest Bitmap size that
 * can be created and round-trip an image through the file encoding.
 */
using Stylet;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using PelriRio.Utils;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using System.Collections.Generic;
using Microsoft.Win32;
using PelriRio.net;
using PelriRio.json;
using PelriRio.dto;
using PelriRio;

namespace WelviVia.dialog
{
    /// <summary>
    /// WpfRevertPrintData.xaml 的交互逻辑
    /// </summary>
    public partial class WpfRevertPrintData : Window,INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string MPicPath { get; set; }
        public string MSrcPath { get; set; }
        public int MSrcType { get; set; }
        /// <summary>
        /// Number of payload bytes in a KP100 0x21 frame that come before the pixel bytes; 4 covers
        /// the two skipped bytes plus a one-byte spacing value and a one-byte x value.
        /// </summary>
        public int MOffset { get; set; } = 4;
        public string MMsg { get; set; }
        public string MSrcText { get; set; }
        public string MFormatText { get; set; }
        const string section = "DATAREVERT";
        public WpfRevertPrintData()
        {
            this.InitializeComponent();
            IMJini ini = IMJini.GetInstance();
            MSrcPath = ini.GetString(section, "SRCPATH", "");
            MPicPath = ini.GetString(section, "PICPATH", "");
            MSrcType = ini.GetInt(section,"SRCTYPE",0);
            DataContext = this;
            // The saved source file is read at startup only if it still exists, so a moved or
            // deleted file leaves MSrcText unset.
            if (System.IO.File.Exists(MSrcPath))
            {
                MSrcText = BRAVATIXFile.LoadStringFromFile(MSrcPath);
            }
        }

        private void OnBtnSelectSrc(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "源数据（*.txt)|*.txt";
            // ShowDialog returns a nullable bool; the cast turns a closed or cancelled dialog into
            // false.
            if ((bool)dialog.ShowDialog())
            {
                MSrcPath = dialog.FileName;
                // Commit is called at once so the choice survives even if the window is closed
                // without reverting.
                IMJini.GetInstance().PutString(section, "SRCPATH", MSrcPath).Commit();
                MSrcText = BRAVATIXFile.LoadStringFromFile(MSrcPath);
            }

        }

        private void OnBtnSelectPic(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "图像（*.png)|*.png";
            if ((bool)dialog.ShowDialog())
            {
                MPicPath = dialog.FileName;
                IMJini.GetInstance().PutString(section, "PICPATH", MPicPath).Commit();
            }
        }

        private void OnChangeTypeSelect(object sender, SelectionChangedEventArgs e)
        {
            // Stores the current MSrcType so the same decoder is preselected next time the window
            // opens.
            IMJini.GetInstance().PutInt(section, "SRCTYPE", MSrcType).Commit();
        }

        private void OnBtnRevert(object sender, RoutedEventArgs e)
        {
            RevertData();
        }

        private async void DoTestCreateBitmap()
        {
            await System.Threading.Tasks.Task.Run(() => {
                // Tries square bitmaps from 10000 pixels per side, growing by 5 each time, until
                // the constructor throws; the last size shown in Msg is the first size that
                // failed.
                for (int i = 10000; i < 35000; i+=5)
                {
                    try {
                        Dispatcher.Invoke(() => 
                        {
                            Msg.Text = i.ToString();
                        });
                        new Bitmap(i, i);
                    }
                    catch
                    {
                        break;
                    }
                    finally 
                    {
                        // The probe bitmaps are never kept, so a forced collection frees each one
                        // before the next, larger attempt.
                        GC.Collect();
                    }
                }
                Dispatcher.Invoke(() =>
                {
                    Msg.Text = Msg.Text + "已结束";
                });
            });
        }

        private void OnTestEncrypt(object sender, RoutedEventArgs e)
        {
            string imagePath = BRAVATIXBitmap.SelectBitmapFile();
            if (imagePath ==null)
            {
                return;
            }
            string tempFile = Path.GetTempFileName();
            string tempRevertFile = Path.GetTempFileName();
            // Encodes the chosen image to a temp file and decodes it back into a second temp file,
            // so the original and the round-tripped file can be compared side by side.
            BRAVATIXFile.SrcFileToEBase64(imagePath, tempFile, "KEY_PLACEHOLDER_");
            BRAVATIXFile.EBase64ToSrcFile(tempFile, tempRevertFile, "KEY_PLACEHOLDER_");
            // 还原后的文件内容即解密内容
            string content = File.ReadAllText(tempRevertFile);
            string extension = Path.GetExtension(imagePath);
            try
            {
                if (extension.Contains(".svg") || BRAVATIXBitmap.IsSvgStr(content))
                {
                    Bitmap bitmap = BRAVATIXBitmap.LoadSvgFile(imagePath, 0, 0, false);
                    VImage1.Source = BRAVATIXBitmapImage.BitmapToBitmapImage(bitmap);
                    Bitmap bitmap2 = BRAVATIXBitmap.LoadSvgFile(tempRevertFile, 0, 0, false);
                    VImage2.Source = BRAVATIXBitmapImage.BitmapToBitmapImage(bitmap2);
                }
                else
                {
                    VImage1.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(imagePath, UriKind.Absolute));
                    System.Windows.Media.Imaging.BitmapImage revertImage = new System.Windows.Media.Imaging.BitmapImage();
                    revertImage.BeginInit();
                    // OnLoad reads the whole image during EndInit, which lets the finally block
                    // delete the temp file while the image stays on screen.
                    revertImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                    revertImage.UriSource = new Uri(tempRevertFile, UriKind.Absolute);
                    revertImage.EndInit();
                    VImage2.Source = revertImage;
                }
                // The decoded text is also drawn as SVG markup into VImage3; for a non-SVG image
                // this throws and the error message is shown.
                Bitmap bitmap3 = BRAVATIXBitmap.Svg2Bitmap(content, 0, 0, 96);
                VImage3.Source = BRAVATIXBitmapImage.BitmapToBitmapImage(bitmap3);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Both temp files are removed even when loading or drawing fails.
                File.Delete(tempFile);
                File.Delete(tempRevertFile);
            }
        }

        private void RevertData()
        {
            string textContent = BRAVATIXFile.LoadStringFromFile(MSrcPath);
            // Lines are split on '\n' only, so Windows line endings leave a trailing '\r' that
            // each decoder must tolerate.
            string[] lines = textContent.Split('\n');
            switch (MSrcType)
            {
                case 0:
                    DoDecodeT20(lines);
                    break;
                case 1:
                    // T10 decoding runs only when the first line is a send-log line; otherwise
                    // nothing is drawn and the old image stays.
                    if (lines[0].StartsWith("发送指令: aa"))
                    {
                        DoDecoderT10(lines);
                    }
                    break;
                case 2:
                    RevertKP100(MSrcPath);
                    break;
                case 3:
                    RevertDPrinter(lines);
                    break;
                default:
                    break;
            }
        }

        private void DoDecoderT10(string[] lines)
        {
            // Default height used if no 0x26 command comes before the 0x27 command that creates
            // the bitmap.
            int height = 100;
            Bitmap bitmap = null;
            int row_offset = 0;
            foreach (string str in lines)
            {
                if (str.StartsWith("发送指令: aa"))
                {
                    // Substring(8) drops the 8 characters of the "发送指令: aa" prefix, leaving the
                    // hex after the 0xaa marker; Trim removes the trailing '\r' before hex
                    // parsing.
                    byte[] bytes = BRAVATIXString.HexStringToBytes(str.Substring(8).Trim());
                    T10InitAnalysis(bytes);
                    // The first byte after the marker is the command; the second byte is read only
                    // to advance the cursor.
                    byte b = T10GetByte();
                    T10GetByte();
                    switch (b)
                    {
                        case 0x26:
                            height = T10GetInt();
                            break;
                        case 0x27:
                            int i1 = T10GetInt()*8;
                            // Width is given in bytes of 8 dots, e.g. a value of 48 gives a
                            // 384-pixel-wide bitmap; 0x21 rows need this bitmap to exist.
                            bitmap = new Bitmap(i1, height, PixelFormat.Format32bppArgb);
                            break;
                        case 0x21:
                            {
                                //单行行距 single line spacing
                                int i3 = T10GetInt();
                                int i4 = T10GetInt()*8;
                                // Each remaining byte covers 8 dots, most significant bit first,
                                // each set dot drawn i3+1 pixels tall; e.g. 0xA0 with i4 = 16 and
                                // i3 = 2 blackens x = 16 and x = 18 over three rows.
                                while (T10HasByte())
                                {
                                    byte bit = T10GetByte();
                                    for (int j = 0; j < 8; j++)
                                    {
                                        if ((bit & (0x80>>j)) !=0)
                                        {
                                            for (int p = 0; p < i3+1; p++)
                                            {
                                                bitmap.SetPixel(i4 + j, row_offset + p, Color.Black);
                                            }
                                        }
                                    }
                                    i4 += 8;
                                }
                                // Rows stack downward by the height just drawn, while 0x22 adds
                                // blank rows without drawing.
                                row_offset += (i3 + 1);
                            }
                            break;
                        case 0x22:
                            int l = T10GetInt();
                            row_offset += l;
                            break;
                        default:
                            break;
                    }
                }
            }
            System.Windows.Media.Imaging.BitmapImage bitmapImage = BRAVATIXBitmapImage.BitmapToBitmapImage(bitmap);
            VImage2.Source = bitmapImage;
        }

        /// <summary>
        /// Shared read cursor for the T10 and KP100 decoders: gdata is the buffer, gidx the next
        /// index, glen the read limit; gerr is reset but not read here.
        /// </summary>
        int gidx = 0;
        int glen = 0;
        int gerr = 0;
        byte[] gdata;
        private void T10InitAnalysis(byte[] data)
        {
            gdata = data;
            gidx = 0;
            gerr = 0;
            // The limit is Length - 1, so the last byte of a buffer is never returned by
            // T10GetByte or counted by T10HasByte.
            glen = gdata.Length-1;
        }
        private int T10GetInt()
        {
            byte b1 = T10GetByte();
            // Variable-length number: if the top two bits are both set, the low 6 bits and the
            // next byte form a 14-bit value, e.g. 0xC1 0x20 gives 0x120 = 288; otherwise the byte
            // itself, e.g. 0x45 gives 69 and 0x80 gives 128.
            if ((b1 & 0xc0) != 0xc0)
            {
                return b1;
            }
            byte b2 = T10GetByte();
            int i = (((b1 & (0x3f)) << 8) + (b2 & 0xff));
            return i;
        }

        private byte T10GetByte()
        {
            // Past the limit, 0 is returned instead of throwing, so a truncated frame decodes as
            // zeros.
            if (gidx >= glen)
            {
                return 0x00;
            }
            return gdata[gidx++];
        }

        private bool T10HasByte()
        {
            return gidx < glen;
        }

        private string T10GetStr(int size)
        {
            // Each byte becomes one char with that code, and the string ends early if the buffer
            // runs out.
            string rest = "";
            for (; size > 0; size--)
            {
                if (!T10HasByte())
                {
                    break;
                }
                rest += (char)T10GetByte();
            }
            return rest;
        }

        private static Bitmap GrowBitmap(Bitmap bitmap, int width, int height)
        {
            // Returns the same bitmap when it already fits; otherwise copies it into a larger one
            // and disposes the old one, so callers must keep the returned object.
            if (width <= bitmap.Width && height <= bitmap.Height)
            {
                return bitmap;
            }
            // A dimension that must grow at least doubles, e.g. a 2000x1000 bitmap that needs
            // height 1003 becomes 2000x2000, so repeated rows do not force a copy on every line.
            int newWidth = width > bitmap.Width ? Math.Max(width, bitmap.Width * 2) : bitmap.Width;
            int newHeight = height > bitmap.Height ? Math.Max(height, bitmap.Height * 2) : bitmap.Height;
            Bitmap grown = new Bitmap(newWidth, newHeight, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(grown))
            {
                g.DrawImageUnscaled(bitmap, 0, 0);
            }
            bitmap.Dispose();
            return grown;
        }

        private void RevertKP100(string srcFile)
        {
            int height = 100;
            int worktype = 1;
            int times = 1;
            string name = "";
            // Starting canvas that GrowBitmap enlarges as rows arrive; the crop at the end trims
            // it to the used area.
            Bitmap bitmap = new Bitmap(2000, 1000, PixelFormat.Format32bppArgb);
            int row_offset = 0;

            // The whole KP100 file is read as one hex string and decoded into a single buffer,
            // unlike the line-based formats.
            byte[] data = BRAVATIXString.HexStringToBytes(BRAVATIXFile.LoadStringFromFile(srcFile));
            T10InitAnalysis(data);

            while (T10HasByte())
            {
                // Bytes are skipped until a 0xaa frame start; each frame is 0xaa, command, length,
                // payload, and ends at 0xbb.
                if (T10GetByte() == 0xaa)
                {
                    byte cmd = T10GetByte();
                    // len is the payload byte count, used as the string length for 0x11 and as the
                    // pixel-data bound for 0x21.
                    int len = T10GetInt();
                    int single_line_spacing;
                    switch (cmd)
                    {
                        case 0x10:
                            worktype = T10GetInt();
                            break;
                        case 0x11:
                            name = T10GetStr(len);
                            break;
                        case 0x17:
                            // Print width in dots (value times 8), passed to the crop as the first
                            // size with the used row count as the second.
                            height = T10GetInt()*8;
                            break;
                        case 0x20:
                            times = T10GetInt();
                            break;
                        case 0x21:
                            T10GetByte();
                            T10GetByte();
                            // Stored value plus one is the number of pixel rows each dot covers,
                            // e.g. 0 gives single-pixel rows.
                            single_line_spacing = T10GetInt() + 1;
                            int bitwidth_8 = T10GetInt()*8;
                            // Makes room before drawing: e.g. len 20, MOffset 4 and x 0 need width
                            // 0 + 16*8 = 128 and height row_offset + spacing.
                            bitmap = GrowBitmap(bitmap, bitwidth_8 + Math.Max(len - MOffset, 0) * 8, row_offset + single_line_spacing);
                            // Reads len - MOffset pixel bytes, so MOffset must equal the number of
                            // payload bytes already read in this frame or the row shifts and the
                            // next frame is misread.
                            for (int i = MOffset; i < len; i++)
                            {
                                byte bit = T10GetByte();
                                byte div = 0x80;
                                for (int j = 0; j < 8; j++)
                                {
                                    if ((bit & div) !=0)
                                    {
                                        for (int k = 0; k < single_line_spacing; k++)
                                        {
                                            bitmap.SetPixel(bitwidth_8 + j, row_offset + k, Color.Black);
                                        }
                                    }
                                    div >>= 1;
                                }
                                bitwidth_8 += 8;
                            }
                            row_offset += single_line_spacing;
                            break;
                        case 0x22:
                            row_offset += T10GetInt();
                            break;
                        case 0x27:
                            break;
                        default:
                            break;
                    }
                    // Any bytes left in the frame are discarded up to and including the 0xbb end
                    // marker, or until the buffer runs out.
                    while (T10GetByte() != 0xbb)
                    {
                        if (!T10HasByte())
                        {
                            break;
                        }
                    }
                }
            }
            if (bitmap != null)
            {
                // Cuts the enlarged canvas down to the print width and the rows actually drawn.
                bitmap = BRAVATIXBitmap.CropAsSize(bitmap, height, row_offset);
                System.Windows.Media.Imaging.BitmapImage bitmapImage = BRAVATIXBitmapImage.BitmapToBitmapImage(bitmap);
                VImage2.Source = bitmapImage;
            }
            // MMsg summarises the job name from 0x11 and the counts from the 0x10 and 0x20
            // commands.
            MMsg = "作业：" + name + ",作业份数:" + worktype + ",页份数:" + times;
        }

        /// <summary>
        /// 解析T20打印数据
        /// </summary>
        /// <param name="lines"></param>
        private void DoDecodeT20(string[] lines)
        {
            List<byte> listBytes = new List<byte>();
            foreach (string line in lines)
            {
                // Lines that do not parse as hex give null and are skipped, so headers and blank
                // lines in the dump do no harm.
                byte[] bytes = BRAVATIXString.HexStringToBytes(line);
                if (bytes == null)
                {
                    continue;
                }
                listBytes.AddRange(bytes);
            }
            List<string> listFormat;
            // All bytes go to the T20 renderer as one stream, and the format notes it returns are
            // joined one per line into MFormatText.
            Bitmap bitmap = BRAVATIXBitmap.T20DataToBmp(listBytes,0, 0,out listFormat);
            MFormatText = "";
            for (int i = 0; i < listFormat.Count; i++)
            {
                MFormatText = MFormatText + listFormat[i] + "\r\n";
            }
            VImage2.Source = BRAVATIXBitmapImage.BitmapToBitmapImage(bitmap);
        }

        /// <summary>
        /// 解码 DPrinter 的打印数据
        /// </summary>
        /// <param name="lines"></param>
        private void RevertDPrinter(string[] lines)
        {
            List<byte> listBytes = new List<byte>();
            foreach (string line in lines)
            {
                // Same line filtering as the T20 path; only lines that parse as hex add bytes to
                // the stream.
                byte[] bytes = BRAVATIXString.HexStringToBytes(line);
                if (bytes == null)
                {
                    continue;
                }
                listBytes.AddRange(bytes);
            }
            List<string> listFormat;
            // The DPrinter renderer draws the bitmap and returns the format notes that fill
            // MFormatText.
            Bitmap bitmap = BRAVATIXBitmap.DPrinterDataToBmp(listBytes, out listFormat);
            MFormatText = "";
            for (int i = 0; i < listFormat.Count; i++)
            {
                MFormatText = MFormatText + listFormat[i] + "\r\n";
            }
            VImage2.Source = BRAVATIXBitmapImage.BitmapToBitmapImage(bitmap);
        }

    }
}
