/*
 * Declares PRINTER_INFO_1 and a second PRINTER_INFO_2 in PelriRio.Print for marshaling printer
 * data. This PRINTER_INFO_2 shares its name with the struct in PelriRio.Print.Drv, so code that
 * imports both namespaces must qualify which one it means.
 */
using System;
using System.Runtime.InteropServices;
using PelriRio.core;
using PelriRio.Primitive;
using PelriRio.Utils;

namespace PelriRio.Print
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct PRINTER_INFO_1
    {
        /// <summary>
        /// Though private, flags is still marshaled and fills the first native slot, which keeps
        /// the three strings at the right offsets.
        /// </summary>
        private int flags;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pDescription;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pName;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pComment;
    }

    /// <summary>
    /// This struct has no StructLayout attribute, but C# structs default to sequential layout, so
    /// the field order still fixes the marshaled order.
    /// </summary>
    public struct PRINTER_INFO_2
    {
        [MarshalAs(UnmanagedType.LPTStr)]
        public String pServerName;
        [MarshalAs(UnmanagedType.LPTStr)]
        public String pPrinterName;
        [MarshalAs(UnmanagedType.LPTStr)]
        public String pShareName;
        [MarshalAs(UnmanagedType.LPTStr)]
        public String pPortName;
        [MarshalAs(UnmanagedType.LPTStr)]
        public String pDriverName;
        [MarshalAs(UnmanagedType.LPTStr)]
        public String pComment;
        [MarshalAs(UnmanagedType.LPTStr)]
        public String pLocation;
        public IntPtr pDevMode;
        [MarshalAs(UnmanagedType.LPTStr)]
        public String pSepFile;
        [MarshalAs(UnmanagedType.LPTStr)]
        public String pPrintProcessor;
        [MarshalAs(UnmanagedType.LPTStr)]
        public String pDatatype;
        [MarshalAs(UnmanagedType.LPTStr)]
        public String pParameters;
        public IntPtr pSecurityDescriptor;
        public UInt32 Attributes;
        public UInt32 Priority;
        public UInt32 DefaultPriority;
        public UInt32 StartTime;
        public UInt32 UntilTime;
        public UInt32 Status;
        public UInt32 cJobs;
        public UInt32 AveragePPM;
    } // struct PRINTER_INFO_2
}
