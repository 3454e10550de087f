/*
 * Holds application-wide state in static fields: assembly metadata, update and run-mode flags,
 * view-model references and the expand state of attribute panels. The static constructor fills the
 * metadata once, and other classes write flags directly; for example, BRAVATIXConfig.LoadConfig
 * sets gl_runHighVersion. The panel expand flags read false until LoadAttrExpandStatus loads them.
 */
using PelriRio.Utils;
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using WelviVia.dialog;
using WelviVia.Page.P_HomeView;
using WelviVia.Page.Main;
using System.Windows.Controls;
using System.Printing;

namespace WelviVia.gl
{
    public class Global
    {
        /// <summary>
        /// Filled from the executing assembly, so they describe whichever assembly contains this
        /// class.
        /// </summary>
        public static string gl_appVersion, gl_appCompany, gl_appCopyright, gl_appDescription, gl_appDatetime, gl_appFileVersion;
        public static string gl_localMsiPath, gl_localMD5;
        public static string gl_cloudVersion, gl_cloudDatetime, gl_cloudMD5, gl_cloudSize, gl_cloudUrl, gl_cloudMsg;
        public static bool gl_needUpgrade;
        public static bool gl_newversionDnld;
        public static bool gl_runAsDebug;
        public static bool gl_runHighVersion;
        public static string g_initOpenFileName;
        public static bool gl_runAsConfig;
        public static string ImportExcel_FileName = "";
        public static string ImportExcel_FullPath = "";
        public static MainViewModel G_mainView { get; set; }
         internal static readonly int DEFAULT_GAPTYPE = 2;     // default "间隙"

        public static bool g_AttrIdentify_Expand;
        public static bool g_AttrLocation_Expand;
        public static bool g_AttrContent_Expand;
        public static bool g_AttrFont_Expand;
        public static bool g_AttrFormat_Expand;



        public static HomeViewModel g_HomeView;
        public static bool gl_useSPP;
        static Global()
        {
            Assembly nowassembly = System.Reflection.Assembly.GetExecutingAssembly();

            gl_appVersion = nowassembly.GetName().Version.ToString();
            // The file's last write time stands in for the build time and is formatted with the
            // current culture.
            gl_appDatetime = File.GetLastWriteTime(nowassembly.Location).ToString();
            gl_appFileVersion = FileVersionInfo.GetVersionInfo(nowassembly.Location).FileVersion;
            AssemblyCompanyAttribute ainfo1 = (AssemblyCompanyAttribute)Attribute.GetCustomAttribute(nowassembly, typeof(AssemblyCompanyAttribute));
            AssemblyCopyrightAttribute ainfo2 = (AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(nowassembly, typeof(AssemblyCopyrightAttribute));
            AssemblyDescriptionAttribute ainfo3 = (AssemblyDescriptionAttribute)Attribute.GetCustomAttribute(nowassembly, typeof(AssemblyDescriptionAttribute));

            gl_appCopyright = ainfo2.Copyright;
            gl_appCompany = ainfo1.Company;
            gl_appDescription = ainfo3.Description;

            gl_needUpgrade = false;
        }


        /// <summary>
        /// Creates the per-user labels folder. Directory.CreateDirectory also creates any missing
        /// parents, so the labels root needs no separate step.
        /// </summary>
        public static void CheckDirectories()
        {
            var home = BRAVATIXConfig.GetUserLabelPath();
            if (!Directory.Exists(home))
            {
                Directory.CreateDirectory(home);
            }

        }



        /// <summary>
        /// With no saved setting, every panel starts expanded except the font panel.
        /// </summary>
        public static void LoadAttrExpandStatus()
        {

            var ini = IMJini.GetInstance();
            g_AttrIdentify_Expand = ini.GetBoolean("ATTREXPAND", "IDENTIFY", true);
            g_AttrLocation_Expand = ini.GetBoolean("ATTREXPAND", "LOCATION", true);
            g_AttrContent_Expand = ini.GetBoolean("ATTREXPAND", "CONTENT", true);
            g_AttrFont_Expand = ini.GetBoolean("ATTREXPAND", "FONT", false);
            g_AttrFormat_Expand = ini.GetBoolean("ATTREXPAND", "FORMAT", true);

        }

        private static readonly object lockFree = new object();
        /// <summary>
        /// Forces a full collection and then blocks until pending finalizers finish. The lock stops
        /// concurrent callers from running this sequence at the same time.
        /// </summary>
        internal static void GFreeMemory()
        {
            lock (lockFree)
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

    }
}
