/*
 * Creates or updates a named custom paper size on a Windows printer through the spooler and GDI
 * functions. SetPrintForm opens the printer and looks the name up with GetPrintForm. If the form
 * exists, SetForm overwrites it; otherwise SetPrintForm hands over to AddCustomPaperSize, which
 * deletes any form of that name and adds it anew. On non-NT platforms AddCustomPaperSize instead
 * writes a user-defined paper size into a printer device context. The private structs mirror the
 * native layouts the imported functions take by reference; errors the code checks are logged
 * through Clog, and exceptions in the form calls are caught and logged.
 */
using System;
using System.Drawing.Printing;
using System.Runtime.InteropServices;
using System.Security;
using PelriRio.Utils;

namespace PelriRio.Print
{
    /// <summary>
    /// 打印机纸张操作帮助类
    /// </summary>
    public class PrinterPaperHelper
    {
        #region 调用系统API

        /// <summary>
        /// 打开打印机
        /// </summary>
        /// <param name="printerName">打印机名称</param>
        /// <param name="phPrinter">打印机句柄</param>
        /// <param name="pd"></param>
        /// <returns></returns>
        [DllImport("winspool.Drv", EntryPoint = "OpenPrinter", SetLastError = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
        private static extern bool OpenPrinter([MarshalAs(UnmanagedType.LPTStr)] string printerName, out IntPtr phPrinter, ref StructPrinterDefaults pd);

        /// <summary>
        /// 关闭打印机
        /// </summary>
        /// <param name="phPrinter">打印机句柄</param>
        /// <returns></returns>
        [DllImport("winspool.Drv", EntryPoint = "ClosePrinter", SetLastError = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
        private static extern bool ClosePrinter(IntPtr phPrinter);

        /// <summary>
        /// 添加自定义纸张
        /// </summary>
        /// <param name="phPrinter">打印机句柄</param>
        /// <param name="level">值固定为1</param>
        /// <param name="form">自定义纸张参数</param>
        /// <returns></returns>
        [DllImport("winspool.Drv", EntryPoint = "AddForm", SetLastError = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
        private static extern bool AddForm(IntPtr phPrinter,
            [MarshalAs(UnmanagedType.I4)] int level, ref StructFormInfo form);

        /// <summary>
        /// 删除自定义纸张
        /// </summary>
        /// <param name="phPrinter">打印机句柄</param>
        /// <param name="pName">纸张名称</param>
        /// <returns></returns>
        [DllImport("winspool.Drv", EntryPoint = "DeleteForm", SetLastError = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
        private static extern bool DeleteForm(IntPtr phPrinter, [MarshalAs(UnmanagedType.LPTStr)] string pName);

        /// <summary>
        /// 设置纸张
        /// </summary>
        /// <param name="phPrinter">打印机句柄</param>
        /// <param name="pName">纸张名</param>
        /// <param name="level">固定值为1</param>
        /// <param name="form">自定义纸张参数</param>
        /// <returns></returns>
        [DllImport("winspool.Drv", EntryPoint = "SetForm", SetLastError = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
        private static extern bool SetForm(IntPtr phPrinter, [MarshalAs(UnmanagedType.LPTStr)] string pName,
            [MarshalAs(UnmanagedType.I4)] int level, ref StructFormInfo form);

        /// <summary>
        /// 错误代码
        /// </summary>
        /// <returns></returns>
        [DllImport("kernel32.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
        private static extern int GetLastError();

        #endregion

        #region 定义结构体
        /// <summary>
        /// Matches the native PRINTER_DEFAULTS layout of data type, device mode pointer and
        /// requested access; OpenPrinter reads it by reference.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct StructPrinterDefaults
        {
            [MarshalAs(UnmanagedType.LPTStr)]
            public string pDatatype;
            /// <summary>
            /// Left as a null pointer by both callers, so the printer's own device mode applies.
            /// </summary>
            public IntPtr pDevMode;
            [MarshalAs(UnmanagedType.I4)]
            public int DesiredAccess;
        }

        /// <summary>
        /// Matches FORM_INFO_1: flags, form name, paper size and printable rectangle, with sizes in
        /// thousandths of a millimetre as the spooler defines them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct StructFormInfo
        {
            [MarshalAs(UnmanagedType.I4)]
            public int Flags;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string pName;
            public StructSize Size;
            public StructRect ImageableArea;
        }

        /// <summary>
        /// Width and height of the form, in the same units as the rectangle.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct StructSize
        {
            public int width;
            public int height;
        }

        /// <summary>
        /// Printable area; both methods set it to the full sheet, so the form has no margin.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct StructRect
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }
        #endregion

        #region 自定义打印纸300406 GDI 版
        /// <summary>
        /// Used only on non-NT platforms, to open a device context for the printer with a device
        /// mode.
        /// </summary>
        [DllImport("GDI32.dll", EntryPoint = "CreateDC", SetLastError = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
        private static extern IntPtr CreateDC(//创建设备上下文环境
            [MarshalAs(UnmanagedType.LPTStr)] string pDrive,
            [MarshalAs(UnmanagedType.LPTStr)] string pName,
            [MarshalAs(UnmanagedType.LPTStr)] string pOutput,
            ref StructDevMode pDevMode);

        /// <summary>
        /// Applies the edited device mode to the context created by CreateDC.
        /// </summary>
        [DllImport("GDI32.dll", EntryPoint = "ResetDC", SetLastError = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
        private static extern IntPtr ResetDC(
            IntPtr hDC,     //设备上下文环境句柄
            ref StructDevMode pDevMode); //次结构包含有关面向设备模式的信息

        /// <summary>
        /// Releases the context; called right after ResetDC.
        /// </summary>
        [DllImport("GDI32.dll", EntryPoint = "DeleteDC", SetLastError = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
        private static extern bool DeleteDC(IntPtr hDC);

        /// <summary>
        /// Field order and the fixed 32-character strings must match the native device mode
        /// exactly, because the struct is marshalled by reference and the native side reads its
        /// fields by offset.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct StructDevMode//详情参考：https://msdn.microsoft.com/en-us/library/windows/desktop/dd183565(v=vs.85).aspx
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmDeviceName;//设备名最多32个有效字符
            [MarshalAs(UnmanagedType.U2)]
            public short dmSpecVersion;//结构版本号
            [MarshalAs(UnmanagedType.U2)]
            public short dmDriverVersion;//驱动版本号
            [MarshalAs(UnmanagedType.U2)]
            public short dmSize;//此结构长度,单位字节
            [MarshalAs(UnmanagedType.U2)]
            public short dmDriverExtra;//驱动程序私有的驱动程序数据的字节数
            [MarshalAs(UnmanagedType.U4)]
            public int dmFields;//指示这些其他成员中哪些用的标志。
            ///打印或绘制哪一面页？1为默认值，2为横版，3为反横版，4为反竖版
            ///DMORIENT_LANDSCAPE(2)：横向打印。值为横向。
            ///DMORIENT_PORTRAIT(1)：纵向打印。值为纵向。
            ///DMORIENT_REVERSE_LANDSCAPE(4):反向横向打印。值为反向横向。
            ///DMORIENT_REVERSE_PORTRAIT(3)：反向纵向打印。值为反向纵向。
            [MarshalAs(UnmanagedType.I2)]
            public short dmOrientation;
            [MarshalAs(UnmanagedType.I2)]//纸张尺寸，预定义的或者为自定义值，类型为short，值可以为：DMPAPER_<Standard_Paper_Size>，预定义纸张大小。DMPAPER_USER(256)：自定义纸张大小。
            public short dmPaperSize;
            [MarshalAs(UnmanagedType.I2)]//纸张长度，以0.1毫米为单位，要求必须设置dmFields标记：DM_PAPERLENGTH。
            public short dmPaperLength;
            [MarshalAs(UnmanagedType.I2)]//纸张宽度，以0.1毫米为单位，要求必须设置dmFields标记：DM_PAPERWIDTH。
            public short dmPaperWidth;
            [MarshalAs(UnmanagedType.I2)]//目标打印比例，100%为默认。在缩放范围支持50%至200%，支持放大。
            public short dmScale;
            [MarshalAs(UnmanagedType.I2)]//设置打印的份数，默认为1
            public short dmCopies;
            [MarshalAs(UnmanagedType.I2)]//打印纸来源（纸盒位置）
            public short dmDefaultSource;
            [MarshalAs(UnmanagedType.I2)]//默认打印质量
            public short dmPrintQuality;
            [MarshalAs(UnmanagedType.I2)]
            //指定打印色彩设置为单色或彩色，默认为彩色。
            ///DMCOLOR_COLOR：彩色
            /// DMCOLOR_MONOCHROME：单色
            public short dmColor;
            /// <summary>
            /// 打印双工状态 0=无双工，1=No bind, 2=长边双工, 3=短边双工)
            ///DMDUP_HORIZONTAL(3)：水平预定栏订机适用。垂直面被打印以右形成图像的左边。判断纸张是否为可以右边是复制页面。
            ///DMDUP_SIMPLEX(1)：非双工打印。
            ///DMDUP_VERTICAL(2)：垂直预定栏订机适用。垂直面上打印图像的底部。判断的页面为复制页底部边缘。
            /// </summary>
            [MarshalAs(UnmanagedType.I2)]
            public short dmDuplex;
            [MarshalAs(UnmanagedType.I2)]//指定打印机分辨率（y轴垂直方向）
            public short dmYResolution;

            ///指定TrueType字体选项，支持如下选项值：
            ///DMTT_BITMAP(1): 通过打印TrueType字体的位图
            ///DMTT_DOWNLOAD(2) : 通过下载TrueType字体为设备内置字体
            /// DMTT_DOWNLOAD_OUTLINE(4):将TrueType字体下载为设备内置字体（不能识别字符，作为图形处理）
            ///DMTT_SUBDEV(3) : 将TrueType字体打印替换为指定的设备内置字体
            [MarshalAs(UnmanagedType.I2)]
            public short dmTTOption;
            /// <summary>
            /// Whether several copies are collated when printed.
            /// </summary>
            [MarshalAs(UnmanagedType.I2)]
            public short dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmFormName;// 表单名长度限制在32个。注意：每种表单名字在获取打印机的输出表单信息时必须能够查询到
            [MarshalAs(UnmanagedType.U2)]
            public short dmLogPixels;
            [MarshalAs(UnmanagedType.U4)]
            public int dmBitsPerPel;
            [MarshalAs(UnmanagedType.U4)]
            public int dmPelsWidth;
            [MarshalAs(UnmanagedType.U4)]
            public int dmPelsHeight;
            [MarshalAs(UnmanagedType.U4)]
            public int dmNup;
            [MarshalAs(UnmanagedType.U4)]
            public int dmDisplayFrequency;
            [MarshalAs(UnmanagedType.U4)]
            public int dmICMMethod;
            [MarshalAs(UnmanagedType.U4)]
            public int dmICMIntent;
            [MarshalAs(UnmanagedType.U4)]
            public int dmMediaType;
            [MarshalAs(UnmanagedType.U4)]
            public int dmDitherType;
            [MarshalAs(UnmanagedType.U4)]
            public int dmReserved1;
            [MarshalAs(UnmanagedType.U4)]
            public int dmReserved2;
        }

        /// <summary>
        /// 自定义纸张纸张
        /// </summary>
        /// <param name="printerName">打印机名称</param>
        /// <param name="paperName">纸张名</param>
        /// <param name="width">纸张宽度</param>
        /// <param name="height">纸张高度</param>
        public static void SetPrintForm(string printerName, string paperName, float width, float height)
        {
            //检查运行平台是否是Windows NT
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // Requests the access the form calls need; AddCustomPaperSize uses the same mask.
                StructPrinterDefaults defaults = new StructPrinterDefaults()
                {
                    pDatatype = null,
                    pDevMode = IntPtr.Zero,
                    DesiredAccess = 0x0004 | 0x0008
                };
                // If the printer cannot be opened, this method returns without logging anything.
                bool b1 = OpenPrinter(printerName, out IntPtr pHPrinter, ref defaults);
                if (b1)
                {
                    try
                    {
                        // Holds SetForm's result, or is forced true after AddCustomPaperSize;
                        // false leads to a log entry and a return.
                        bool isSetForm = false;
                        StructFormInfo form = new StructFormInfo()
                        {
                            Flags = 0,//制式纸张
                            pName = paperName,//自定义纸张名称
                        };

                        // Scales the given size by 100 into form units, so a width of 50 becomes
                        // 5000. The same numbers passed to AddCustomPaperSize are scaled by 254
                        // instead.
                        form.Size.width = (int)(width * 100d);//自定义纸张大小
                        form.Size.height = (int)(height * 100d);
                        // The printable area covers the whole sheet.
                        form.ImageableArea.left = 0;//纸张边距
                        form.ImageableArea.right = form.Size.width;
                        form.ImageableArea.top = 0;
                        form.ImageableArea.bottom = form.Size.height;


                        // Overwritten by GetPrintForm through the out parameter.
                        short id = -1;
                        
                        // Looks the name up case-insensitively among the printer's paper sizes.
                        PaperSize ps = PrinterPaperHelper.GetPrintForm(printerName, paperName, out id);//检查是否存在只获取已经存在的纸张
                        //检查当前纸张是否在已添加的纸张名称中
                        if (ps != null)
                        {
                            // An existing form keeps its name and gets the new size.
                            isSetForm = SetForm(pHPrinter, paperName, 1, ref form);
                        }
                            
                        else//添加纸张
                        {
                            // AddCustomPaperSize opens its own printer handle while this one is
                            // still open and logs its own failures, so success is taken as given
                            // here.
                            AddCustomPaperSize(printerName, paperName, width, height);//添加纸张
                            isSetForm = true;
                        }
                        if (!isSetForm)
                        {
                            // GetLastWin32Error returns the code from the failed call, because the
                            // imports are declared with SetLastError.
                            Clog.V($"添加纸张“{paperName}”时发生错误，系统错误信息：{Marshal.GetLastWin32Error()}");
                            return;
                        }



                    }
                    catch (Exception ex)
                    {
                        Clog.V($"添加纸张“{paperName}”时发生错误", ex);
                        return;
                    }
                    finally
                    {
                        // Once OpenPrinter has succeeded, the handle is closed on every path,
                        // including early returns and exceptions.
                        ClosePrinter(pHPrinter);
                    }
                }




            }


        }

        /// <summary>
        /// Scans the printer's paper sizes through PrinterSettings and returns the first whose name
        /// matches, ignoring case, with id set to its 1-based position. When none matches, it
        /// returns null and id stays -1. Example: a match at the third entry gives id 3.
        /// </summary>
        public static PaperSize GetPrintForm(string printerName, string paperName, out short id)
        {
            PaperSize ret = null;
            /*
             *    判断当前自定义用纸是否已经被安装 
             */
            Int16 i = 0;
            id = -1;
            PrinterSettings ps = new PrinterSettings();
            ps.PrinterName = printerName;
            foreach (PaperSize psize in ps.PaperSizes)
            {
                i++;
                if (psize.PaperName.ToLower() == paperName.ToLower())
                {
                    id = i;
                    return psize;
                }
            }
            return ret;
        }

        /// <summary>
        /// 添加自定义纸张纸张
        /// </summary>
        /// <param name="printerName">打印机名称</param>
        /// <param name="paperName">纸张名</param>
        /// <param name="width">纸张宽度(百分之一英寸)</param>
        /// <param name="height">纸张高度(百分之一英寸)</param>
        public static void AddCustomPaperSize(string printerName, string paperName, float width, float height)
        {
            //检查运行平台是否是Windows NT
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                StructPrinterDefaults defaults = new StructPrinterDefaults()
                {
                    pDatatype = null,
                    pDevMode = IntPtr.Zero,
                    DesiredAccess = 0x0004 | 0x0008
                };
                bool b1 = OpenPrinter(printerName, out IntPtr pHPrinter, ref defaults);
                if (b1)
                {
                    try
                    {
                        // Removes any form of the same name first, so the add starts from a clean
                        // name; the result is not checked, so a missing form does not stop the
                        // add.
                        DeleteForm(pHPrinter, paperName);//删除纸张
                        StructFormInfo form = new StructFormInfo()
                        {
                            Flags = 0,//制式纸张
                            pName = paperName,//自定义纸张名称
                        };
                        // Example: 400 hundredths of an inch (4 in) times 254 gives 101600
                        // thousandths of a millimetre, which is 101.6 mm; the int cast drops any
                        // fraction.
                        form.Size.width = (int)(width * 254d);//自定义纸张大小: 百分之一英寸转为千分之一毫米
                        form.Size.height = (int)(height * 254d);
                        form.ImageableArea.left = 0;//纸张边距
                        form.ImageableArea.right = form.Size.width;
                        form.ImageableArea.top = 0;
                        form.ImageableArea.bottom = form.Size.height;
                        // Level 1 tells the spooler the form struct has the FORM_INFO_1 layout
                        // above.
                        bool isAddForm = AddForm(pHPrinter, 1, ref form);
                        if (!isAddForm)
                        {
                            Clog.V($"添加纸张“{paperName}”时发生错误，系统错误信息：{Marshal.GetLastWin32Error()}");
                            return;
                        }

                    }
                    catch (Exception ex)
                    {
                        Clog.V($"添加纸张“{paperName}”时发生错误", ex);
                        return;
                    }
                    finally
                    {
                        ClosePrinter(pHPrinter);
                    }
                }
                else
                {
                    // An open failure is logged with the system error code, and no form is
                    // changed.
                    Clog.V($"打开打印机“{printerName}”时发生错误，系统错误信息：{Marshal.GetLastWin32Error()}");
                    return;
                }

            }
            else
            {
                // Non-NT path: a zeroed device mode goes to CreateDC, then the paper fields are
                // filled in and applied with ResetDC.
                StructDevMode devMode = new StructDevMode();
                IntPtr hdcPrinter = CreateDC(null, printerName, null, ref devMode);
                if (hdcPrinter != IntPtr.Zero)
                {
                    // Example: 400 hundredths of an inch times 2.54 is 1016 tenths of a
                    // millimetre; the short casts below truncate, and sizes above 32767 tenths do
                    // not fit.
                    double dWidth = width * 2.54;//百分之一英寸转换成十分之一毫米
                    double dHeight = height * 2.54;//百分之一英寸转换成十分之一毫米
                    devMode.dmFields = 14;//要设置的参数：14表示DM_PAPERSIZE | DM_PAPERLENGTH | DM_PAPERWIDTH 
                    devMode.dmPaperSize = 256;//DMPAPER_USER 自定义尺寸
                    devMode.dmPaperWidth = (short)dWidth;
                    devMode.dmPaperLength = (short)dHeight;
                    // ResetDC's return value is not checked; DeleteDC then frees the context
                    // either way.
                    ResetDC(hdcPrinter, ref devMode);
                    DeleteDC(hdcPrinter);
                }
            }


        }
        #endregion

    }
}
