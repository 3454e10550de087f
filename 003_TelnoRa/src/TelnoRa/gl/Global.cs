/*
 * Holds process-wide static upgrade state: download flag, MSI path, checksums and upgrade flag,
 * read by UpgradeSys.
 */
namespace TelnoRa.gl
{
    class Global
    {
        internal static object gl_localMD5;
        internal static object gl_cloudMD5;
        internal static bool gl_needUpgrade;
        internal static bool gl_runAsRegister;
        public static bool gl_newversionDnld { get; internal set; }
        public static string gl_localMsiPath { get; internal set; }
    }
}
