/*
 * Converts lengths between millimetres, screen pixels, printer-head dots, WPF device-independent
 * units, PDF points and printer-driver hundredths of an inch, and measures the monitor to get a
 * real screen DPI. All state is static and shared. Init fills the screen fields (pixels per DIP,
 * physical size in mm, m_dpi and pixel counts) and must run before the screen conversions.
 * SetCurPrintDPI sets the printer DPI that the print conversions use. The monitor size comes from
 * the first WMI desktop monitor's EDID in the registry, with GDI device caps as the fallback.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Management;
using System.Windows;
using System.Windows.Media;
using Graphics = System.Drawing.Graphics;
using Point = System.Drawing.Point;
using SystemParameters = System.Windows.SystemParameters;

namespace PelriRio.Utils
{
    public class UnitConvert
    {
        /// <summary>
        /// PixelsPerDip of the window passed to Init; it stays 0 until Init runs, and PxToWpfDpi
        /// divides by it.
        /// </summary>
        public static double wpfPixelsPerDip;
        /// <summary>
        /// Printer head resolution in dots per inch, used by every print conversion; it is 203
        /// until SetCurPrintDPI changes it.
        /// </summary>
        public static double m_curPrintDPI = 203;
        /// <summary>
        /// Screen dots per inch, which Init derives from the logical screen width and the monitor's
        /// physical width; it is 96 until then.
        /// </summary>
        public static double m_dpi = 96;
        /// <summary>
        /// Device pixels per millimetre, computed in Init.
        /// </summary>
        private static double m_dpm = 5;
        /// <summary>
        /// Physical screen width and height in millimetres, set by Init.
        /// </summary>
        public static int ScreenWidth;
        public static int ScreenHeight;
        public static int ScreenWorkingHeight;
        public static int m_horzPixels;
        public static int m_vertPixels;
        /// <summary>
        /// Millimetres per inch, used by the PDF and inch conversions.
        /// </summary>
        public const float m_Inch = 25.4f;

        [System.Runtime.InteropServices.DllImport("gdi32.dll", EntryPoint = "GetDeviceCaps")]
        private static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

		public static void Init(Window win)
		{
            // Reads the DPI of the given window so that WPF units can later be turned into device
            // pixels.
            DpiScale dpi = VisualTreeHelper.GetDpi(win);
            wpfPixelsPerDip = dpi.PixelsPerDip;

            // A new Forms panel supplies a window handle, so GDI can hand out a device context for
            // GetDeviceCaps.
            System.Windows.Forms.Panel panel = new System.Windows.Forms.Panel();
			Graphics m_graphics = null;
			IntPtr m_imgHdc = IntPtr.Zero;
			try
			{
			m_graphics = Graphics.FromHwnd(panel.Handle);
			m_imgHdc = m_graphics.GetHdc();
            // EDID gives centimetres, so multiplying by 10 yields millimetres to match the GDI
            // fallback; an empty size (no monitor, or a short or absent EDID) switches to
            // GetDeviceCaps.
            SizeF sz = GetMonitorC1();
            if (!sz.IsEmpty)
            {
                ScreenWidth = (int)(sz.Width * 10);
                ScreenHeight = (int)(sz.Height * 10);
            }else
            {
                //横向物理尺寸mm
                ScreenWidth = GetDeviceCaps(m_imgHdc, 4);//HORZSIZE

                //竖向物理尺寸mm
                ScreenHeight = GetDeviceCaps(m_imgHdc, 6);//VERTSIZE
            }
            // Logical screen width divided by physical width in mm, times 25.4, gives the real
            // DPI; for example 1920 / 530 mm × 25.4 = 92.0, stored as 92. This relies on
            // ScreenWidth being set just above.
            m_dpi = (int)Math.Round(SystemParameters.PrimaryScreenWidth / ScreenWidth * 25.4f);

			//横向像素
			m_horzPixels = GetDeviceCaps(m_imgHdc, 8);
			//竖向像素
			m_vertPixels = GetDeviceCaps(m_imgHdc, 10);

			// Pixels per millimetre from the device pixel width, for example 1920 / 530 = 3.62.
			m_dpm = ((double)m_horzPixels) / ((double)ScreenWidth);
			ScreenWorkingHeight = System.Windows.Forms.SystemInformation.WorkingArea.Height;
			}
			finally
			{
			// The HDC is released only after all GetDeviceCaps calls, which need it to be live.
			if (m_imgHdc != IntPtr.Zero)
				m_graphics.ReleaseHdc(m_imgHdc);
			if (m_graphics != null)
				m_graphics.Dispose();
			panel.Dispose();
			}
		}

		/// <summary>
		/// 获取dpi进行对齐 去掉dpi,缩小x,y,w,h值
		/// </summary>
		public static double DpiScale()
		{
			// Scale relative to the 96 DPI baseline, for example an m_dpi of 120 gives 1.25.
			return m_dpi / 96;
		}

		public static void SetCurPrintDPI(double dpi)
		{
			m_curPrintDPI = dpi;
			// Any value below 50 is replaced by 203, so a zero or absent setting still yields a
			// usable resolution.
			if (dpi < 50) /* 兼容老版本打印设置无dpi */
			{
				m_curPrintDPI = 203;
			}
		}

		/// <summary>
		/// 打印像素转化为实际物理尺寸mm
		/// </summary>
		/// <param name="px"></param>
		/// <returns></returns>
		public static double PrintPX2mm(double px)
		{
			return px * 25.4 / m_curPrintDPI;
		}
		/// <summary>
		/// 实际物理尺寸转打印像素
		/// </summary>
		/// <param name="mm"></param>
		/// <returns></returns>
		public static int MM2PrintPX(double mm)
		{
			// Adding 0.5 before the int cast rounds half up for non-negative input; for example 10
			// mm at 203 DPI is 79.92 + 0.5 = 80.42, giving 80 dots.
			return (int)(mm * m_curPrintDPI / 25.4 + 0.5);
		}

		public static float MM2PrintPXFloat(double mm)
		{
			return (float)(mm * m_curPrintDPI / 25.4 + 0.5);
		}
		/// <summary>
		/// 打印时头部寸转换到设备显示dpi进行绘制
		/// </summary>
		/// <param name="px"></param>
		/// <param name="scale">截取部分打印头是需要插值</param>
		/// <returns></returns>
		public static double PrPX2PX(double px, double scale = 1)
		{
			// Converts dots to inches, then to screen pixels, then applies the scale; for example
			// 203 dots at 203 DPI with m_dpi 96 and scale 1 gives 96.5, since the 0.5 is added but
			// not truncated here.
			return px / m_curPrintDPI * m_dpi * scale + 0.5;
		}

		/// <summary>
		/// 显示dpi横转换到打印头像素
		/// </summary>
		/// <param name="px"></param>
		/// <param name="scale"></param>
		/// <returns></returns>
		public static double PX2PrPx(double px, double scale)
		{
			// Inverse of PrPX2PX: it undoes the scale, then goes from screen pixels to inches to
			// dots, again adding 0.5.
			return px / scale / m_dpi * m_curPrintDPI + 0.5;
		}

		public static double Px2MM(double px)
		{
			// Uses the measured m_dpi, so the results change once Init has run.
			return px / m_dpi * 25.4;
		}

		public static double MM2Px(double mm)
		{
			return mm / 25.4 * m_dpi;
		}

		public static double Px2MMByDpi(double px, double dpi)
		{
			return px / dpi * 25.4;
		}
		public static int MM2PxByDpi(double mm, double dpi)
		{
			// Rounds half up to whole pixels for the given DPI; for example 10 mm at 300 DPI is
			// 118.11 + 0.5, giving 118.
			return (int)(mm / 25.4 * dpi + 0.5);
		}

		/// <summary>
		/// 控件Angle转换为打印方向
		/// </summary>
		/// <returns></returns>
		public static int Angle2Rotation(int r)
		{
			// A single +360 turns -90 into 270; angles below -360 stay negative after the modulo
			// and fall through to 0.
			if (r < 0)
			{
				r = 360 + r;
			}
			r = r % 360;
			if (r == 0)
			{
				return 0;
			}
			else if (r == 1 || r == 90)
			{
				//1是旋转90度后兼容
				return 1;
			}
			else if (r == 2 || r == 180)
			{
				//2是旋转180度后兼容
				return 2;
			}
			else if (r == 3 || r == 270)
			{
				//3是旋转270度后兼容
				return 3;
			}
			else
			{
				// Angles that are not right angles, such as 45, map to rotation 0.
				return 0;
			}
		}

		/// <summary>
		/// 修正打印方向
		/// </summary>
		/// <param name="direction"></param>
		/// <returns></returns>
		public static int NormalDirection(int direction)
		{
			// Codes 0 to 3 pass through unchanged; anything else is read as degrees, so 450
			// becomes 90 and then 1, while negative values keep their sign under % and end up as
			// 0.
			if (direction < 0 || direction >= 4)
			{
				switch (direction % 360)
				{
					case 0:
						return 0;
					case 90:
						return 1;
					case 180:
						return 2;
					case 270:
						return 3;
					default:
						return 0;
				}
			}
			return direction;
		}

        public static List<string> GetMonitorPnpDeviceId()
        { 
            List<string> devidLst = new List<string>();
            // Queries WMI for every desktop monitor and keeps only the instances that report a
            // PNPDeviceID.
            using (var searcher = new ManagementClass("Win32_DesktopMonitor"))
            using (var collection = searcher.GetInstances())
            {
                foreach (var manage_object in collection)
                {
                    if(manage_object.Properties["PNPDeviceID"].Value != null)
                        devidLst.Add(manage_object.Properties["PNPDeviceID"].Value.ToString());
                }
            }
            return devidLst;
        }

        public static byte[] GetMonitorEdid(string monitorPnpDevId)
        {
            // Reads the EDID blob under the monitor's device-parameter key; the empty-array
            // default comes back when the value is absent.
            byte[] edid = (byte[])Microsoft.Win32.Registry.GetValue
                    (@"HKEY_LOCAL_MACHINE\SYSTEM\ControlSet001\Enum\"+monitorPnpDevId+@"\Device Parameters", "EDID",new byte[0]);
            return edid;
        }

        public static SizeF GetMonitorPhysicalSize(string monitorPnpDevId)
        {
            byte[] edid = GetMonitorEdid(monitorPnpDevId);
            // Bytes 21 and 22 hold width and height in centimetres, so a null array or one shorter
            // than 23 bytes yields SizeF.Empty.
            if (edid == null || edid.Length < 23)
                return SizeF.Empty;

            return new SizeF(edid[21], edid[22]);
        }

        public static double MonitorScaler(SizeF moniPhySize)
        {
            // Diagonal in inches, rounded to one decimal; for example 53 × 30 cm gives √3709 =
            // 60.90 cm, and / 2.54 = 24.0.
            return Math.Round(Math.Sqrt(Math.Pow(moniPhySize.Width, 2) + Math.Pow(moniPhySize.Height, 2))
                / 2.54,1);
        }

        public static SizeF GetMonitorC1()
        {
            var devIdlist = GetMonitorPnpDeviceId();
            // Only the first monitor that WMI lists is measured.
            if(devIdlist.Count> 0)
                return GetMonitorPhysicalSize(devIdlist[0]);
            return SizeF.Empty;
        }


        /// <summary>
        /// 毫米转pdf长度
        /// (mm/25.4)*72
        /// </summary>
        /// <param name="mm"></param>
        /// <returns></returns>
        public static float MM2Pdf(float mm)
		{
			// There are 72 PDF points per inch, so 25.4 mm gives 72.
			return (mm / m_Inch) * 72;
		}

		public static int FromDpiToIdx(string v)
		{
			// Maps printer DPI text to a list index; any string other than "203" or "300" gives 2,
			// which FromIdxToDpi turns into 600.
			switch (v)
			{
                case "203":
                    return 0;
                case "300":
                    return 1;
                default:
                    return 2;
            }
		}
		public static int FromIdxToDpi(int mPrinterDpi)
		{
			switch (mPrinterDpi)
			{
                case 0:
                    return 203;
                case 1:
                    return 300;
                default:
                    return 600;
            }
		}
		/// <summary>
		/// 返回1 wpf dpi
		/// </summary>
		/// <param name="px"></param>
		/// <returns></returns>
		public static double PxToWpfDpi(double px)
		{
            // Divides by the PixelsPerDip captured in Init; for example 150 device pixels at 1.5
            // give 100 WPF units.
            return px / wpfPixelsPerDip;
        }

		public static double WpfDpiToPx(double x)
		{
            return x * wpfPixelsPerDip;
		}

		public static double WpfPxToMM(double px)
		{
			return 0;
		}
		public static double MMToWpfPx(double mm)
		{
			return 0;
		}

		public static float CM2PDF(float vcm)
		{
			// The input is divided by 25.4 per inch, so it is taken in millimetres; the result is
			// rounded to a whole point, for example 10 → 28.35 → 28.
			return (float)Math.Round(vcm / m_Inch * 72);
		}

		public static float PDF2CM(float vpdf)
		{
			// Reverse of CM2PDF, kept to two decimals; for example 28 points gives 9.88.
			return (float)Math.Round((float)(vpdf / 72 * m_Inch), 2);
		}

		/// <summary>
		/// Divides by 25.4 and rounds to two decimals, for example 50 → 1.9685 → 1.97.
		/// </summary>
		public static decimal CMToInch(decimal mm)
		{
			//1 inch = 254/10 mm
			return Math.Round(Convert.ToDecimal(mm) / Convert.ToDecimal(25.4), 2);
		}

		public static decimal InchToCM(decimal inch)
		{
			// Multiplies by 25.4 and truncates toward zero to a whole number, for example 1.97 →
			// 50.038 → 50.
			return ((int)(inch * 254 / 10));
		}

		/// <summary>
		/// 转驱动打印单位(英寸的0.01)
		/// </summary>
		/// <param name="mm"></param>
		/// <returns></returns>
		public static int CMToDrvUnit(decimal mm)
		{
			// Goes to hundredths of an inch through the two-decimal inch value, for example 50 →
			// 1.97 → 197; DrvUnit2CM turns 197 back into 50.
			return ((int)(CMToInch(mm) * 100));
		}

		public static decimal DrvUnit2CM(int unit)
		{
			return (InchToCM(unit / (decimal)100));
		}


		/// <summary>
		/// 针对屏幕显示的组件坐标进行矩阵旋转
		/// 以center为中心旋转
		/// </summary>
		/// <param name="center"></param>
		/// <param name="p1"></param>
		/// <param name="angle"></param>
		/// <returns></returns>
		public static Point PointRotate(Point center, Point p1, double angle)
		{
			Point d;
			d = new Point();
			double a = angle * Math.PI / 180;//角度转弧度
			// Rotates p1 about center by angle degrees; for example center (0,0), p1 (10,0) and
			// 90° give (0,-10), which is straight up on a Y-down screen.
			double x = (p1.X - center.X) * Math.Cos(a) + (p1.Y - center.Y) * Math.Sin(a) + center.X;
			double y = -(p1.X - center.X) * Math.Sin(a) + (p1.Y - center.Y) * Math.Cos(a) + center.Y;
			// The int casts truncate toward zero, so the result can sit up to one pixel from the
			// exact position.
			d.X = (int)(x); d.Y = (int)(y);
			return d;
		}
	}
}
