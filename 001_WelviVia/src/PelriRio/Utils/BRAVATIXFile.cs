/*
 * Resolves and loads application files from three places: disk paths, a package folder chosen by
 * g_pkgmode and g_pkgpath, and resources embedded in the executing assembly under the assetroot
 * prefix. It also offers helpers for paths, hashes, encodings and folder removal.
 * GetStreamFromFile is the shared lookup, and LoadStringFromFile and the Base64 decoders read
 * through it. SrcFileToEBase64 and its two readers form one pipeline: gzip, then optional AES
 * keyed from a password, then Base64 text, undone in reverse order. The static package fields are
 * read on each lookup, so they must be set before listing or opening package files.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace PelriRio.Utils
{
    public class BRAVATIXFile
    {
        /// <summary>
        /// Prefix put in front of every manifest resource name this class opens; a bare relative
        /// name becomes assetroot + "asset." + name.
        /// </summary>
        public static string assetroot = "BRAVATIXEditor.";

        /// <summary>
        /// With g_pkgmode 1, GetStreamFromFile also searches g_pkgpath; any value other than 0
        /// makes ListModels list files in g_pkgpath instead of embedded resources.
        /// </summary>
        public static string g_pkgpath = null;
        public static int g_pkgmode = 0;
        /// <summary>
        /// A path without ':' is treated as relative and placed under the application home, e.g.
        /// "tmpimg" becomes home + "\tmpimg"; the folder is created when missing and the full path
        /// is returned.
        /// </summary>
        public static string CheckDirectory(string subpath)
        {
            if (subpath.Contains(":") == false)
            {
                subpath = BRAVATIXApplication.GetInstance().GetHome() + "\\" + subpath;
            }
            if (Directory.Exists(subpath))
                return subpath;
            else
            {
                DirectoryInfo d = Directory.CreateDirectory(subpath);
                if (d == null)
                    return null;
                return subpath;
            }
        }
        /// <summary>
        /// Save a bitmap in the tmpimg folder
        /// </summary>
        /// <param name="fname"></param>
        /// <param name="m_bmp"></param>
        /// <returns></returns>
        public static string SaveBitmapToTempFile(string fname, Bitmap m_bmp)
        {
            string path;
            string tmpimg = "tmpimg";
            path = CheckDirectory(tmpimg);
            if (path != null)
            {
                if (m_bmp != null)
                {
                    path = path + "\\" + fname;
                    // Any save error is swallowed and falls through to the null return, so callers
                    // get null rather than an exception, as they also do when the folder or bitmap
                    // is missing.
                    try
                    {
                        m_bmp.Save(path);
                        return path;
                    }
                    catch
                    {
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 从文件或包加载文本
        /// </summary>
        /// <param name="fName"></param>
        /// <returns></returns>
        public static string LoadStringFromFile(string fName)
        {
            Clog.W("读取文件" + fName);
            using (Stream stream = GetStreamFromFile(fName))
            {
                // Stays empty when no disk file or resource matches, so a missing file reads as ""
                // rather than null.
                string w = "";
                if (stream != null)
                {
                    byte[] m = new byte[stream.Length];
                    stream.Read(m, 0, (int)stream.Length);
                    stream.Close();
                    // GetString keeps a leading UTF-8 byte-order mark as the character U+FEFF,
                    // which is why the Base64 readers below strip it.
                    w = Encoding.UTF8.GetString(m);
                }
                return w;
            }
        }

        public static List<string> ListPkg()
        {
            return null;
        }

        public static List<string> ListModels()
        {
            List<string> l = new List<string>();
            // Mode 0 yields short names of embedded resources, while other modes yield full disk
            // paths, so the shape of the strings depends on g_pkgmode.
            if (g_pkgmode == 0)
            {
                Assembly assembly = Assembly.GetExecutingAssembly();

                string[] names = assembly.GetManifestResourceNames();
                foreach (string n in names)
                {
                    string n1 = n;
                    if (n1.EndsWith("XML") || n1.EndsWith("xml"))
                    {
                        // The name is cut to its second-to-last dot segment plus ".xml", e.g.
                        // "BRAVATIXEditor.asset.door.xml" gives "door.xml"; names with fewer than
                        // three segments are skipped.
                        string[] names2 = n1.Split(new char[] { '.' });
                        if (names2.Length > 2)
                        {
                            n1 = names2[names2.Length - 2] + ".xml";
                            l.Add(n1);
                        }
                    }
                }
            }
            else
            {
                DirectoryInfo d = new DirectoryInfo(g_pkgpath);
                FileInfo[] fs = d.GetFiles();
                foreach (FileInfo fi in fs)
                {
                    string fname = fi.FullName;
                    // Only endings in all-lowercase or all-uppercase match, so a file ending in
                    // "Xml" is left out.
                    if (fname.EndsWith("XML") || fname.EndsWith("xml"))
                    {
                        l.Add(fname);
                    }
                }
            }

            return l;
        }
        //获取流
        public static Stream GetStreamFromFile(string fName)
        {
            // The caller owns and must dispose the returned stream. Names starting with "asset."
            // go straight to embedded resources, and the result is null when no resource has that
            // name.
            if (fName.StartsWith("asset."))
            {
                Assembly assembly = Assembly.GetExecutingAssembly();

                Stream stream;
                stream = assembly.GetManifestResourceStream(BRAVATIXFile.assetroot + fName);

                return stream;
            }
            else
            {
                // A name with a drive colon or directory separator is taken as a path and checked
                // only on disk; it returns null if absent.
                if (fName.Contains(":") || fName.Contains(Path.DirectorySeparatorChar.ToString()))
                {
                    if (File.Exists(fName))
                    {
                        Stream stream = new FileStream(fName, FileMode.Open);
                        return stream;
                    }
                    return null;
                }
                else
                {
                    // A bare name is tried in the working directory, then in the package folder
                    // (mode 1 only), then as an embedded "asset." resource, so a disk file shadows
                    // a package file, which shadows the embedded copy.
                    if (File.Exists(fName))
                    {
                        Stream stream = new FileStream(fName, FileMode.Open);
                        return stream;
                    }
                    if (g_pkgmode == 1)
                    {
                        string rfname = g_pkgpath + "\\" + fName;
                        if (File.Exists(rfname))
                        {
                            Stream stream = new FileStream(rfname, FileMode.Open);
                            return stream;
                        }
                    }
                    Assembly assembly = Assembly.GetExecutingAssembly();

                    Stream stream2;
                    stream2 = assembly.GetManifestResourceStream(BRAVATIXFile.assetroot + "asset." + fName);

                    return stream2;
                }
            }
        }

        /// <summary>
        /// 将字符串存进文件
        /// </summary>
        /// <param name="fname"></param>
        /// <param name="str"></param>
        public static void SaveStringToFile(string fname, string str)
        {
            // Overwrites any existing file, and Encoding.UTF8 makes StreamWriter write a
            // byte-order mark ahead of the text.
            using (StreamWriter outfile = new StreamWriter(fname, false, Encoding.UTF8))
            {
                outfile.Write(str);
                outfile.Close();
            }
        }

        public static Stream GetAssetFontStream(string zkname)
        {
            // A font name maps to resource assetroot + "asset.font." + name; the result is null if
            // no such resource is embedded.
            zkname = "asset.font." + zkname;
            Assembly assembly = Assembly.GetExecutingAssembly();
            string uri = assetroot + zkname;
            return assembly.GetManifestResourceStream(uri);
        }

        public static string[] GetAssets()
        {
            // Returns the full manifest names, unlike the shortened names from ListModels.
            Assembly assembly = Assembly.GetExecutingAssembly();
            return assembly.GetManifestResourceNames();
        }


        /// <summary>
        /// Hashes the file's bytes with MD5 and writes each of the 16 bytes as two lowercase hex
        /// digits, giving 32 characters; any failure to open or read returns "".
        /// </summary>
        public static string GetMD5HashFromFile(string fileName)
        {
            FileStream file = null;
            try
            {
                file = new FileStream(fileName, FileMode.Open);
                System.Security.Cryptography.MD5 md5 = new MD5CryptoServiceProvider();
                byte[] retVal = md5.ComputeHash(file);
                file.Close();
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < retVal.Length; i++)
                {
                    sb.Append(retVal[i].ToString("x2"));
                }
                return sb.ToString();
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Returns the last write time in local time, formatted with the current culture, or ""
        /// when no such file exists.
        /// </summary>
        public static string GetFileWriteTime(string fname)
        {
            FileInfo fi = new FileInfo(fname);
            if (fi.Exists)
            {
                return fi.LastWriteTime.ToString();
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Thin wrappers over System.IO.Path; e.g. "C:\a\b.xml" gives "b", "b.xml" and ".xml" from
        /// the three methods.
        /// </summary>
        public static string GetBaseNameWithoutExt(string fname)
        {
            string res = Path.GetFileNameWithoutExtension(fname);
            return res;
        }
        public static string GetBaseName(string fname)
        {
            string res = Path.GetFileName(fname);
            return res;
        }

        public static string GetExtension(string fname)
        {
            string res = Path.GetExtension(fname);
            return res;
        }

        /// <summary>
        /// A null or empty url yields "" with no request; otherwise the text comes from
        /// HttpSyncUtils.RequestByGetWithToken, called with null as its second argument.
        /// </summary>
        public static string LoadStringFromUrl(string url)
        {
            if (BRAVATIXString.IsNullOrEmpty(url)) return "";
            return PelriRio.net.HttpSyncUtils.RequestByGetWithToken(url, null);
        }




        /// <summary>
        /// Returns true whether or not the folder existed; errors from the deletes surface as
        /// exceptions, not false.
        /// </summary>
        public static bool DeleteFilePath(string Path)
        {
            DirectoryInfo TheFolder = new DirectoryInfo(Path);
            if (TheFolder.Exists)
            {
                // Attributes are reset on the folder itself before its files are deleted and its
                // subfolders are removed by recursion.
                TheFolder.Attributes = 0;
                File.SetAttributes(Path, FileAttributes.Normal);
                //删除当前目录下文件
                foreach (FileInfo NextFile in TheFolder.GetFiles())
                {
                    NextFile.Delete();
                }
                //递归删除子文件夹
                foreach (DirectoryInfo NextFolder in TheFolder.GetDirectories())
                {
                    DeleteFilePath(NextFolder.FullName);
                }
                Directory.Delete(Path, true);
            }
            return true;
        }

        /// <summary>
        /// Only the first two bytes are read. Fewer than two bytes, or a first byte below 0xEF,
        /// gives Encoding.Default. EF BB gives UTF-8, FE FF big-endian UTF-16 and FF FE
        /// little-endian UTF-16, e.g. a file starting FF FE 41 00 gives Encoding.Unicode. A file
        /// without a byte-order mark always gets Default.
        /// </summary>
        public static Encoding GetEncodeType(string filename)
        {
            FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
            Encoding fe;
            BinaryReader r = new BinaryReader(fs);
            byte[] ss = r.ReadBytes(2);
            if (ss.Length < 2 || ss[0] < 0xEF)
            {
                fe = Encoding.Default;
            }
            else if (ss[0] == 0xEF && ss[1] == 0xBB)
            {
                fe = Encoding.UTF8;
            }
            else if (ss[0] == 0xFE && ss[1] == 0xFF)
            {
                fe = Encoding.BigEndianUnicode;
            }
            else if (ss[0] == 0xFF && ss[1] == 0xFE)
            {
                fe = Encoding.Unicode;
            }
            else
            {
                fe = Encoding.Default;
            }

            fs.Close();

            return fe;
        }



        /// <summary>
        /// 含加密、压缩的基础保存
        /// </summary>
        /// <param name="srcPath"></param>
        /// <param name="dstPath"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static bool SrcFileToEBase64(string srcPath, string dstPath, string password)
        {
            byte[] bytes = null;
            using (FileStream stream = new FileStream(srcPath, FileMode.Open, FileAccess.Read))
            {
                //文件长度
                bytes = new byte[stream.Length];
                Clog.D("源长：" + stream.Length.ToString());
                //将源文件读入字符流
                stream.Read(bytes, 0, bytes.Length);
            }

            // Compress the raw file data
            MemoryStream data = new MemoryStream();
            // leaveOpen true keeps data usable after the GZipStream is disposed; disposing it
            // writes the last compressed block, so ToArray must come after the using block.
            using (GZipStream gzip = new GZipStream(data, CompressionMode.Compress, true))
            {
                gzip.Write(bytes, 0, bytes.Length);
            }
            data.Position = 0;
            bytes = data.ToArray();
            Clog.D("压缩后：" + bytes.Length.ToString());
            if(password != null)
            {
                //Encrypt the raw file data
                using (Aes aes = Aes.Create())
                {
                    // The key is the UTF-8 bytes of the password, and AES accepts only 16, 24 or
                    // 32 bytes, e.g. a 16-character ASCII password gives AES-128, while other
                    // lengths throw here.
                    aes.Key = Encoding.UTF8.GetBytes(password);
                    // The IV is a zero-filled array of block length that the decoders rebuild the
                    // same way. With the default CBC mode and PKCS7 padding, the same password and
                    // input always give the same output, and the length rounds up to a multiple of
                    // 16, e.g. 100 compressed bytes become 112.
                    aes.IV = new byte[aes.IV.Length];

                    ICryptoTransform  cTransform = aes.CreateEncryptor(aes.Key, aes.IV);

                    // Transform the plain file content to encrypted content
                    bytes = cTransform.TransformFinalBlock(bytes, 0, bytes.Length);
                }
                Clog.D("加密后：" + bytes.Length.ToString());
            }

            // Base64 uses 4 characters per 3 bytes, rounded up, e.g. 112 bytes become 152
            // characters.
            string base64_string = Convert.ToBase64String(bytes);

            Clog.D("Base64：" + base64_string.Length.ToString());

            //保存
            SaveStringToFile(dstPath, base64_string);
            // Success is reported only by returning; any failure along the way throws.
            return true;
        }


        /// <summary>
        /// Reverses SrcFileToEBase64 step by step. The text is loaded through GetStreamFromFile, so
        /// package and embedded names work. The password must match the one used to encode, and
        /// null only works for files encoded without one.
        /// </summary>
        public static bool EBase64ToSrcFile(string srcPath, string dstPath, string password)
        {
            byte[] bytes = null;

            string base64_string = LoadStringFromFile(srcPath);
            // The byte-order mark written by SaveStringToFile would make FromBase64String reject
            // the text; an empty file makes this index throw.
            if (base64_string[0] == '\uFEFF') base64_string = base64_string.Substring(1);
            Clog.D("Base64：" + base64_string.Length.ToString());

            // Convert base Base64 string into byte[]
            bytes = Convert.FromBase64String(base64_string);
            if (password != null)
            {
                //Decrypt the file data to compressed data
                using (Aes aes = Aes.Create())
                {
                    aes.Key = Encoding.UTF8.GetBytes(password);
                    aes.IV = new byte[aes.IV.Length];

                    ICryptoTransform cTransform = aes.CreateDecryptor(aes.Key, aes.IV);

                    // Transform the encrypted content to compressed content
                    bytes = cTransform.TransformFinalBlock(bytes, 0, bytes.Length);
                }
            }
            //Decompress the compressed data into raw data
            MemoryStream input = new MemoryStream(bytes);
            using (MemoryStream output = new MemoryStream())
            {
                using (GZipStream gzip = new GZipStream(input, CompressionMode.Decompress))
                {
                    gzip.CopyTo(output);
                    bytes = output.ToArray();
                }
            }

            //write the file data back to the file
            File.WriteAllBytes(dstPath, bytes);

            return true;
        }


        /// <summary>
        /// Runs the same decode as EBase64ToSrcFile, but returns the content instead of writing it.
        /// If the first decoded byte is '&lt;', the bytes are treated as markup and decoded with
        /// Encoding.Default; otherwise they are re-encoded as plain Base64, now decrypted and
        /// decompressed.
        /// </summary>
        internal static string EBas64ToContent(string srcPath, string password)
        {
            byte[] bytes = null;

            string base64_string = LoadStringFromFile(srcPath);
            if (base64_string[0] == '\uFEFF') base64_string = base64_string.Substring(1);
            Clog.D("Base64：" + base64_string.Length.ToString());

            // Convert base Base64 string into byte[]
            bytes = Convert.FromBase64String(base64_string);
            if (password != null)
            {
                //Decrypt the file data to compressed data
                using (Aes aes = Aes.Create())
                {
                    aes.Key = Encoding.UTF8.GetBytes(password);
                    aes.IV = new byte[aes.IV.Length];

                    ICryptoTransform cTransform = aes.CreateDecryptor(aes.Key, aes.IV);

                    // Transform the encrypted content to compressed content
                    bytes = cTransform.TransformFinalBlock(bytes, 0, bytes.Length);
                }
            }
            //Decompress the compressed data into raw data
            MemoryStream input = new MemoryStream(bytes);
            using (MemoryStream output = new MemoryStream())
            {
                using (GZipStream gzip = new GZipStream(input, CompressionMode.Decompress))
                {
                    gzip.CopyTo(output);
                    bytes = output.ToArray();
                }
            }
            // E.g. a decoded XML document starting "<?xml" is returned as text, while a PNG image
            // comes back as Base64; empty decoded output makes this index throw.
            if (bytes[0] == '<')
                return Encoding.Default.GetString(bytes);
            return Convert.ToBase64String(bytes);
        }
    }
}
