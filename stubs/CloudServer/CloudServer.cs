// Stand-in for the maker's cloud server, which can't be had here. It answers the endpoints that
// WelviVia and BriviRix call (zone look-up, users, version check, template catalog, files, logs,
// fonts, icons, print packages) on 127.0.0.1, in the reply shapes the clients read.
// It keeps real state: records as JSON files under <data>/db/, uploaded bytes under <data>/blobs/.
// Data no client screen uploads (partners, user groups, catalog tree, fonts, installer releases)
// is read from the seed folder. Sign-in is a plain stand-in: stored account and password, a token.
// Start: CloudServer.exe [port=8080] [dataDir=./data next to the exe] [seedDir=./seed next to the exe]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CloudServer
{
    /// <summary>One request: its path and its parameters from the query, the form body or the multipart parts.</summary>
    public class Req
    {
        public string Path;
        public string Base;
        public readonly List<KeyValuePair<string, string>> Pairs = new List<KeyValuePair<string, string>>();
        public readonly Dictionary<string, string> P = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public string FileName;
        public byte[] File;

        public string this[string key] => P.TryGetValue(key, out var v) ? v : "";

        public void Add(string key, string value)
        {
            if (key.Length == 0) return;
            Pairs.Add(new KeyValuePair<string, string>(key, value));
            P[key] = value;
        }
    }

    /// <summary>A reply: a JSON text or the bytes of a file.</summary>
    public class Reply
    {
        public int Status = 200;
        public string Type = "application/json; charset=utf-8";
        public byte[] Body;

        public static Reply Json(JToken t) => new Reply { Body = Encoding.UTF8.GetBytes(t.ToString(Formatting.None)) };

        /// <summary>The common envelope: code OK, msg, data.</summary>
        public static Reply Ok(JToken data, string msg = "OK", JObject top = null)
        {
            var o = top ?? new JObject();
            o["code"] = "OK";
            o["msg"] = msg;
            o["data"] = data ?? new JObject();
            return Json(o);
        }

        public static Reply Err(string msg) => Json(new JObject { ["code"] = "ERROR", ["msg"] = msg, ["data"] = new JObject() });

        public static Reply Bytes(byte[] b, string type = "application/octet-stream") =>
            b == null ? new Reply { Status = 404, Type = "text/plain", Body = Encoding.UTF8.GetBytes("not found") } : new Reply { Body = b, Type = type };
    }

    public partial class Server
    {
        HttpListener listener;
        Thread loop;
        readonly Dictionary<string, Func<Req, Reply>> routes = new Dictionary<string, Func<Req, Reply>>(StringComparer.OrdinalIgnoreCase);
        public Store Db;
        public string SeedDir;

        public static void Main(string[] args)
        {
            string home = AppDomain.CurrentDomain.BaseDirectory;
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            string data = args.Length > 1 ? args[1] : Path.Combine(home, "data");
            string seed = args.Length > 2 ? args[2] : Path.Combine(home, "seed");
            var server = new Server();
            server.Start(port, data, seed);
            Console.WriteLine("CloudServer on http://127.0.0.1:" + port + "/  data=" + data + "  seed=" + seed);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Listens on 127.0.0.1:port; the seed folder defaults to ./seed next to this assembly.</summary>
        public void Start(int port, string dataDir, string seedDir = null)
        {
            SeedDir = seedDir ?? Path.Combine(Path.GetDirectoryName(typeof(Server).Assembly.Location), "seed");
            Db = new Store(dataDir);
            routes.Clear();
            AddUserRoutes();
            AddCatalogRoutes();
            AddFileRoutes();
            AddIconRoutes();
            AddPkgRoutes();
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            loop = new Thread(Serve) { IsBackground = true };
            loop.Start();
        }

        public void Stop()
        {
            listener?.Close();
            listener = null;
        }

        void Serve()
        {
            var l = listener;
            while (l != null && l.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = l.GetContext(); } catch { return; }
                Reply reply;
                try
                {
                    Req r = Read(ctx.Request);
                    lock (Db) { reply = Dispatch(r); }
                }
                catch (Exception ex)
                {
                    reply = Reply.Err(ex.Message);
                }
                try
                {
                    ctx.Response.StatusCode = reply.Status;
                    ctx.Response.ContentType = reply.Type;
                    ctx.Response.ContentLength64 = reply.Body.Length;
                    ctx.Response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
                    ctx.Response.Close();
                }
                catch { }
            }
        }

        Reply Dispatch(Req r)
        {
            if (routes.TryGetValue(r.Path, out var handler)) return handler(r);
            if (r.Path.StartsWith("/seed/", StringComparison.OrdinalIgnoreCase)) return Reply.Bytes(SeedFile(r.Path.Substring(6)));
            if (r.Path.StartsWith("/blob/", StringComparison.OrdinalIgnoreCase)) return Reply.Bytes(BlobAt(r.Path));
            if (r.Path.StartsWith("/model/file/", StringComparison.OrdinalIgnoreCase)) return Reply.Bytes(ModelFile(r.Path.Substring(12)));
            return Reply.Err("unknown path " + r.Path);
        }

        /// <summary>Parameters from the query (percent-decoded, '+' kept), a form body (percent-decoded, '+' a space, as that format has it) or multipart parts.</summary>
        static Req Read(HttpListenerRequest hr)
        {
            var r = new Req { Base = "http://" + hr.Url.Authority };
            string raw = hr.RawUrl;
            int q = raw.IndexOf('?');
            r.Path = Uri.UnescapeDataString(q < 0 ? raw : raw.Substring(0, q)).TrimEnd('/');
            if (q >= 0) AddPairs(r, raw.Substring(q + 1), false);
            if (!hr.HasEntityBody) return r;
            byte[] body;
            using (var ms = new MemoryStream()) { hr.InputStream.CopyTo(ms); body = ms.ToArray(); }
            string type = hr.ContentType ?? "";
            int b = type.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            if (b >= 0) ReadMultipart(r, body, type.Substring(b + 9).Trim('"'));
            else AddPairs(r, Encoding.UTF8.GetString(body), true);
            return r;
        }

        static void AddPairs(Req r, string text, bool form)
        {
            foreach (string piece in text.Split('&'))
            {
                if (piece.Length == 0) continue;
                int e = piece.IndexOf('=');
                string k = e < 0 ? piece : piece.Substring(0, e), v = e < 0 ? "" : piece.Substring(e + 1);
                r.Add(Uri.UnescapeDataString(form ? k.Replace('+', ' ') : k), Uri.UnescapeDataString(form ? v.Replace('+', ' ') : v));
            }
        }

        static void ReadMultipart(Req r, byte[] body, string boundary)
        {
            byte[] mark = Encoding.ASCII.GetBytes("--" + boundary);
            int pos = IndexOf(body, mark, 0);
            while (pos >= 0)
            {
                int start = pos + mark.Length;
                if (start + 2 > body.Length || (body[start] == '-' && body[start + 1] == '-')) break;
                int next = IndexOf(body, mark, start);
                if (next < 0) break;
                int headEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
                if (headEnd < 0 || headEnd > next) break;
                string head = Encoding.UTF8.GetString(body, start, headEnd - start);
                int dataStart = headEnd + 4, dataEnd = next - 2; // the part ends with CRLF before the boundary
                byte[] data = new byte[Math.Max(0, dataEnd - dataStart)];
                Array.Copy(body, dataStart, data, 0, data.Length);
                string name = HeadValue(head, "name"), file = HeadValue(head, "filename");
                if (file != null) { r.FileName = file; r.File = data; }
                else if (name != null) r.Add(name, Encoding.UTF8.GetString(data));
                pos = next;
            }
        }

        static string HeadValue(string head, string key)
        {
            int i = head.IndexOf("; " + key + "=\"", StringComparison.OrdinalIgnoreCase);
            if (i < 0) return null;
            i += key.Length + 4;
            int e = head.IndexOf('"', i);
            return e < 0 ? null : head.Substring(i, e - i);
        }

        static int IndexOf(byte[] hay, byte[] needle, int from)
        {
            for (int i = from; i <= hay.Length - needle.Length; i++)
            {
                int j = 0;
                while (j < needle.Length && hay[i + j] == needle[j]) j++;
                if (j == needle.Length) return i;
            }
            return -1;
        }

        // ---- helpers shared by the handlers ----

        byte[] SeedFile(string rel)
        {
            string path = Path.GetFullPath(Path.Combine(SeedDir, rel));
            return path.StartsWith(Path.GetFullPath(SeedDir)) && System.IO.File.Exists(path) ? System.IO.File.ReadAllBytes(path) : null;
        }

        /// <summary>The bytes under a /blob/kind/id path, or null.</summary>
        byte[] BlobAt(string path)
        {
            string[] s = path.Split('/');
            return s.Length == 4 ? Db.GetBlob(s[2], Uri.UnescapeDataString(s[3])) : null;
        }

        JArray SeedJson(string name)
        {
            string path = Path.Combine(SeedDir, name);
            return System.IO.File.Exists(path) ? JArray.Parse(System.IO.File.ReadAllText(path)) : new JArray();
        }

        static string S(JToken o, string key) => (string)o?[key] ?? "";

        static long Now() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        static string NewId() => Guid.NewGuid().ToString("N");

        static string Md5(byte[] b)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
                return string.Concat(md5.ComputeHash(b).Select(x => x.ToString("x2")));
        }

        /// <summary>Copies the request parameters into a record, each under the name sent and in lower case.</summary>
        static void Fill(JObject rec, Req r)
        {
            foreach (var kv in r.Pairs)
            {
                if (new[] { "token", "sys_version", "userId", "op" }.Any(k => k.Equals(kv.Key, StringComparison.OrdinalIgnoreCase))) continue;
                rec[kv.Key] = kv.Value;
                rec[kv.Key.ToLowerInvariant()] = kv.Value;
            }
        }

        /// <summary>The preview image a stored file carries: the file itself when it is an image, else line 4 of a label file (base64).</summary>
        static byte[] PreviewOf(byte[] file)
        {
            if (file == null) return null;
            if (file.Length > 4 && file[0] == 0x89 && file[1] == 'P') return file;
            string[] lines = Encoding.UTF8.GetString(file).Split('\n');
            try { return lines.Length > 3 ? Convert.FromBase64String(lines[3].Trim()) : null; } catch (FormatException) { return null; }
        }
    }

    /// <summary>Collections of JSON records, one file each under db/, and blobs under blobs/kind/.</summary>
    public class Store
    {
        readonly string dir;
        readonly Dictionary<string, List<JObject>> cache = new Dictionary<string, List<JObject>>();

        public Store(string dataDir)
        {
            dir = dataDir;
            Directory.CreateDirectory(Path.Combine(dir, "db"));
            Directory.CreateDirectory(Path.Combine(dir, "blobs"));
        }

        public List<JObject> All(string coll)
        {
            if (!cache.TryGetValue(coll, out var list))
            {
                string path = Path.Combine(dir, "db", coll + ".json");
                list = File.Exists(path) ? JArray.Parse(File.ReadAllText(path)).Cast<JObject>().ToList() : new List<JObject>();
                cache[coll] = list;
            }
            return list;
        }

        public JObject Find(string coll, string field, string value) =>
            string.IsNullOrEmpty(value) ? null : All(coll).FirstOrDefault(o => value.Equals((string)o[field]));

        public void Commit(string coll) => File.WriteAllText(Path.Combine(dir, "db", coll + ".json"), new JArray(All(coll)).ToString());

        static string BlobName(string id) => string.Concat(Encoding.UTF8.GetBytes(id).Select(b => char.IsLetterOrDigit((char)b) || b == '_' || b == '-' ? ((char)b).ToString() : "%" + b.ToString("X2")));

        public void PutBlob(string kind, string id, byte[] data)
        {
            Directory.CreateDirectory(Path.Combine(dir, "blobs", kind));
            File.WriteAllBytes(Path.Combine(dir, "blobs", kind, BlobName(id)), data);
        }

        public byte[] GetBlob(string kind, string id)
        {
            string path = Path.Combine(dir, "blobs", BlobName(kind), BlobName(id));
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }
    }
}
