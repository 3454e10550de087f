// Cloud-server stand-in: zone look-up, users and sign-in, version check, template catalog, files and logs, fonts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace CloudServer
{
    public partial class Server
    {
        static readonly Random Rnd = new Random();

        /// <summary>The user a request names: a login token (token, userId, userid, u) or a plain user id (uuid, userId). "" when none.</summary>
        string Uid(Req r)
        {
            foreach (string k in new[] { "token", "userId", "u", "uuid" })
            {
                string v = r[k];
                var t = Db.Find("tokens", "token", v);
                if (t != null) return S(t, "uid");
                if (Db.Find("users", "uid", v) != null) return v;
            }
            return "";
        }

        static string Phone(string p) => p.Contains("|") ? p.Substring(p.IndexOf('|') + 1) : p;

        bool SmsOk(string phone, string code)
        {
            var s = Db.Find("sms", "phone", Phone(phone));
            return s != null && code.Length > 0 && code == S(s, "code");
        }

        void AddUserRoutes()
        {
            routes["/partner/getzonebycode"] = r =>
            {
                var p = SeedJson("partners.json").FirstOrDefault(o => S(o, "code") == r["code"]);
                if (p == null) return Reply.Err("no partner with this code");
                string img = S(p, "img");
                return Reply.Ok(new JObject { ["zone"] = S(p, "zone"), ["name"] = S(p, "name"), ["img"] = img.StartsWith("http") || img == "" ? img : r.Base + "/seed/" + img });
            };
            routes["/user/sms"] = r =>
            {
                string phone = Phone(r["phone"]);
                if (phone.Length == 0) return Reply.Err("no phone");
                var s = Db.Find("sms", "phone", phone);
                if (s == null) Db.All("sms").Add(s = new JObject { ["phone"] = phone });
                s["code"] = Rnd.Next(100000, 1000000).ToString();
                Db.Commit("sms");
                return Reply.Ok(null, S(s, "code")); // no text message can be sent here: the code is shown in msg
            };
            routes["/user/login"] = r =>
            {
                JObject u;
                if (r["type"] == "2")
                    u = SmsOk(r["u_phone"], r["u_code"]) ? Db.All("users").FirstOrDefault(o => S(o, "phone") == Phone(r["u_phone"])) : null;
                else
                    u = Db.All("users").FirstOrDefault(o => S(o, "account") == r["account"] && S(o, "passwd") == r["pswd"]);
                if (u == null) return Reply.Err("wrong account or password");
                string token = NewId();
                Db.All("tokens").Add(new JObject { ["token"] = token, ["uid"] = S(u, "uid"), ["dev"] = r["signinDev"] });
                Db.Commit("tokens");
                return Reply.Ok(new JObject { ["uid"] = u["uid"], ["name"] = u["name"], ["token"] = token, ["photo"] = u["photo"], ["role"] = u["role"], ["account"] = u["account"] });
            };
            routes["/user/register"] = r =>
            {
                if (r["account"].Length == 0 || r["passwd"].Length == 0) return Reply.Err("account and password are required");
                if (Db.Find("users", "account", r["account"]) != null) return Reply.Err("account exists");
                if (!SmsOk(r["u_phone"], r["u_code"])) return Reply.Err("wrong SMS code");
                Db.All("users").Add(new JObject
                {
                    ["uid"] = NewId(), ["account"] = r["account"], ["passwd"] = r["passwd"], ["name"] = r["uname"], ["address"] = r["address"],
                    ["email"] = r["email"], ["phone"] = Phone(r["u_phone"]), ["photo"] = "", ["role"] = 0, ["score"] = 0, ["signdates"] = new JArray()
                });
                Db.Commit("users");
                return Reply.Ok(null);
            };
            routes["/user/checkaccount"] = r => Db.Find("users", "account", r["account"]) != null ? Reply.Ok(null, "account exists") : Reply.Err("no such account");
            routes["/user/changeaccount"] = r => WithUser(r, u =>
            {
                if (r["account"].Length == 0 || Db.Find("users", "account", r["account"]) != null) return Reply.Err("account taken");
                u["account"] = r["account"];
                return Reply.Ok(null);
            });
            routes["/user/save"] = r => WithUser(r, u =>
            {
                if (r.P.ContainsKey("uname")) u["name"] = r["uname"];
                foreach (string k in new[] { "email", "phone", "address" })
                    if (r.P.ContainsKey(k)) u[k] = r[k];
                var top = new JObject { ["uname"] = u["name"] };
                foreach (string k in new[] { "phone", "email", "address", "photo", "score" }) top[k] = u[k];
                return Reply.Ok(null, "OK", top);
            });
            routes["/user/get"] = r => WithUser(r, u =>
            {
                var d = new JObject();
                foreach (string k in new[] { "name", "photo", "phone", "role", "email", "address", "score", "account" }) d[k] = u[k];
                return Reply.Ok(d);
            });
            routes["/user/signin"] = r => WithUser(r, u =>
            {
                string today = DateTime.Now.ToString("yyyy-MM-dd");
                var days = (JArray)u["signdates"];
                if (days.Any(d => (string)d == today)) return Reply.Err("already signed in today");
                days.Add(today);
                int.TryParse(r["score"], out int add);
                u["score"] = (int)u["score"] + add;
                return Reply.Ok(u["score"]);
            });
            routes["/user/getsigninfo"] = r => WithUser(r, u =>
            {
                var days = ((JArray)u["signdates"]).Select(d => DateTime.ParseExact((string)d, "yyyy-MM-dd", CultureInfo.InvariantCulture)).OrderBy(d => d).ToList();
                int run = 0; // days signed in a row up to the last sign-in
                while (days.Count > 0 && days.Contains(days.Last().AddDays(-run))) run++;
                var top = new JObject
                {
                    ["signtime"] = days.Count > 0 ? days.Last().ToString("yyyy-MM-dd") : "", ["totalday"] = days.Count.ToString(),
                    ["numday"] = run.ToString(), ["totalscore"] = u["score"]
                };
                return Reply.Ok(null, "signed in on " + days.Count + " days", top);
            });
            routes["/user/unregister"] = r => WithUser(r, u =>
            {
                Db.All("users").Remove(u);
                Db.All("tokens").RemoveAll(t => S(t, "uid") == S(u, "uid"));
                Db.Commit("tokens");
                return Reply.Ok(null);
            });
            routes["/user/grouplistbyuser"] = r =>
            {
                string uid = Uid(r);
                var list = SeedJson("groups.json").Where(g => uid != "" && ((JArray)g["members"] ?? new JArray()).Any(m => (string)m == uid || (string)m == S(Db.Find("users", "uid", uid), "account")));
                return Reply.Ok(new JArray(list.Select(g => new JObject { ["groupid"] = g["groupid"], ["groupname"] = g["groupname"], ["groupowner"] = g["groupowner"], ["status"] = g["status"] })));
            };
            routes["/update"] = r =>
            {
                var rel = SeedJson("releases.json").Where(o => S(o, "apkid") == r["apkid"]).OrderByDescending(o => Ver(S(o, "version"))).FirstOrDefault();
                if (rel == null) return Reply.Ok(null, "no release published", new JObject { ["isLatest"] = 1 });
                string path = Path.Combine(SeedDir, S(rel, "file"));
                byte[] file = File.ReadAllBytes(path);
                return Reply.Ok(null, S(rel, "msg"), new JObject
                {
                    ["isLatest"] = Ver(r["version"]) >= Ver(S(rel, "version")) ? 1 : 0, ["name"] = rel["version"], ["md5"] = Md5(file),
                    ["size"] = (file.Length / 1048576.0).ToString("0.00", CultureInfo.InvariantCulture), ["time"] = new DateTimeOffset(File.GetLastWriteTimeUtc(path)).ToUnixTimeMilliseconds(),
                    ["url"] = r.Base + "/seed/" + S(rel, "file")
                });
            };
        }

        static Version Ver(string v) => Version.TryParse(v.TrimStart('v', 'V'), out var x) ? x : new Version(0, 0);

        Reply WithUser(Req r, Func<JObject, Reply> f)
        {
            var u = Db.Find("users", "uid", Uid(r));
            if (u == null) return Reply.Err("not signed in");
            var reply = f(u);
            Db.Commit("users");
            return reply;
        }

        // ---- template catalog: seed/catalog/<zone>/<first>/<second>/<id>.json (+ <id>.xlsd or <id>.png) ----

        DirectoryInfo Zone(string zone)
        {
            var root = new DirectoryInfo(Path.Combine(SeedDir, "catalog"));
            return root.Exists ? root.GetDirectories().FirstOrDefault(d => d.Name.Equals(zone, StringComparison.OrdinalIgnoreCase)) : null;
        }

        static string Key(DirectoryInfo first) => first.Name.Split('#')[0];

        JArray Firsts(string zone) => new JArray((Zone(zone)?.GetDirectories() ?? new DirectoryInfo[0]).Select(d => d.Name).OrderBy(n => n));

        JObject Seconds(string zone)
        {
            var o = new JObject();
            foreach (var d in Zone(zone)?.GetDirectories() ?? new DirectoryInfo[0])
                o[Key(d)] = new JArray(d.GetDirectories().Select(s => s.Name).OrderBy(n => n));
            return o;
        }

        IEnumerable<FileInfo> Metas() =>
            Directory.Exists(Path.Combine(SeedDir, "catalog")) ? new DirectoryInfo(Path.Combine(SeedDir, "catalog")).GetFiles("*.json", SearchOption.AllDirectories) : new FileInfo[0];

        FileInfo ModelPath(string name) =>
            Directory.Exists(Path.Combine(SeedDir, "catalog")) && name.IndexOfAny(new[] { '/', '\\' }) < 0 && name.Length > 0
                ? new DirectoryInfo(Path.Combine(SeedDir, "catalog")).GetFiles(name, SearchOption.AllDirectories).FirstOrDefault() : null;

        byte[] ModelFile(string name)
        {
            var f = ModelPath(name);
            return f == null ? null : File.ReadAllBytes(f.FullName);
        }

        /// <summary>A catalog entry as the lists and the detail read it: the seed fields plus id, url, img.</summary>
        JObject Model(FileInfo meta, string baseUrl)
        {
            var o = JObject.Parse(File.ReadAllText(meta.FullName));
            string id = Path.GetFileNameWithoutExtension(meta.Name);
            var file = meta.Directory.GetFiles(id + ".*").FirstOrDefault(f => f.Extension != ".json" && f.Extension != ".png")
                       ?? meta.Directory.GetFiles(id + ".png").FirstOrDefault();
            o["id"] = id;
            o["url"] = file == null ? "" : baseUrl + "/model/file/" + file.Name + "?v=" + file.LastWriteTimeUtc.Ticks;
            o["img"] = File.Exists(Path.Combine(meta.DirectoryName, id + ".png")) ? baseUrl + "/model/file/" + id + ".png" : "";
            o["preview"] = o["img"];
            return o;
        }

        void AddCatalogRoutes()
        {
            routes["/model/listFirst"] = r => Reply.Ok(Firsts(r["zone"]));
            routes["/model/listSecond"] = r => Reply.Ok(Seconds(r["zone"]));
            routes["/templete/levelOne2"] = r => Reply.Json(Firsts(r["zone"]));
            routes["/templete/levelTwo2"] = r => Reply.Json(Seconds(r["zone"]));
            routes["/model/listModel"] = r =>
            {
                string cat = r.P.ContainsKey("tid") ? r["tid"] : r["categoryName"];
                var dir = Zone(r["zone"])?.GetDirectories().SelectMany(f => f.GetDirectories().Where(s => Key(f) + "_" + s.Name == cat)).FirstOrDefault();
                return Reply.Ok(new JArray((dir?.GetFiles("*.json") ?? new FileInfo[0]).Select(m => Model(m, r.Base))));
            };
            routes["/model/infoOnApp2"] = r =>
            {
                var meta = Metas().FirstOrDefault(m => Path.GetFileNameWithoutExtension(m.Name) == r["templetId"]);
                if (meta == null) return Reply.Err("no template " + r["templetId"]);
                var o = Model(meta, r.Base);
                o["templetName"] = o["name"];
                o["templetSize"] = o["size"];
                o["templetPreviewImg"] = o["previewurl"] = o["img"];
                return Reply.Json(o);
            };
            routes["/img"] = r =>
            {
                string url = r["url"];
                int p = url.IndexOf("/model/file/", StringComparison.Ordinal), b = url.IndexOf("/blob/", StringComparison.Ordinal);
                byte[] file = p >= 0 ? ModelFile(url.Substring(p + 12)) : b >= 0 ? BlobAt(url.Substring(b)) : null;
                return Reply.Bytes(PreviewOf(file), "image/png");
            };
            routes["/fonts/list"] = r =>
            {
                var list = new JArray(SeedJson("fonts.json").Select(f => new JObject { ["id"] = f["id"], ["name"] = f["name"], ["url"] = r.Base + "/seed/fonts/" + S(f, "file") }));
                return Reply.Ok(list, "OK", new JObject { ["status"] = "1", ["content"] = list });
            };
        }

        // ---- private labels, favourites and logs: files kept per owner ----

        void AddFileRoutes()
        {
            routes["/file/up"] = r =>
            {
                if (r.File == null) return Reply.Json(new JObject { ["code"] = "ERROR", ["status"] = "-1", ["msg"] = "no file", ["data"] = new JObject() });
                string[] seg = (r.FileName ?? "").Split('|');
                string id = new[] { r["fileId"], r["modelId"], seg.Length > 1 ? seg[1] : "" }.FirstOrDefault(s => s.Length > 0);
                if (id == null) return Reply.Json(new JObject { ["code"] = "ERROR", ["status"] = "-4", ["msg"] = "no file id", ["data"] = new JObject() });
                string name = new[] { r["fileName"], r["labelname"], seg.Length > 2 ? Uri.UnescapeDataString(seg[2].Replace('+', ' ')) : r.FileName }.First(s => s.Length > 0);
                string owner = Uid(r), md5 = Md5(r.File);
                var rec = Db.All("files").FirstOrDefault(o => S(o, "owner") == owner && S(o, "fileId") == id);
                if (rec != null && S(rec, "md5") == md5)
                    return Reply.Json(new JObject { ["code"] = "OK", ["status"] = "-2", ["msg"] = "already in the cloud", ["md5"] = md5, ["fileId"] = id, ["data"] = new JObject() });
                if (rec == null) Db.All("files").Add(rec = new JObject { ["owner"] = owner, ["fileId"] = id });
                var now = DateTime.Now;
                rec["fileName"] = name;
                rec["kind"] = r.P.ContainsKey("desp") ? "log" : "model";
                rec["desp"] = r["desp"];
                rec["userid"] = r["userid"];
                rec["spotid"] = r["spotid"];
                rec["md5"] = md5;
                rec["updTime"] = now.ToString("yyyy-MM-dd HH:mm:ss");
                rec["updateTime"] = new DateTimeOffset(now).ToUnixTimeMilliseconds();
                rec["flag"] = 1;
                Db.PutBlob("files", owner + "|" + id, r.File);
                Db.Commit("files");
                return Reply.Json(new JObject { ["code"] = "OK", ["status"] = "0", ["msg"] = "OK", ["md5"] = md5, ["fileId"] = id, ["data"] = new JObject { ["fileId"] = id, ["md5"] = md5 } });
            };
            Func<Req, Reply> list = r =>
            {
                string owner = Uid(r);
                DateTime.TryParse(r["date"], CultureInfo.InvariantCulture, DateTimeStyles.None, out var since);
                var items = new JArray(Db.All("files").Where(o => S(o, "kind") == "model" && S(o, "owner") == owner && DateTime.Parse(S(o, "updTime"), CultureInfo.InvariantCulture) >= since)
                    .Select(o => new JObject { ["fileId"] = o["fileId"], ["fileName"] = o["fileName"], ["updTime"] = o["updTime"], ["md5"] = o["md5"], ["img"] = "", ["price"] = "0", ["shared"] = 0, ["flag"] = o["flag"] }));
                return Reply.Ok(items, "OK", new JObject { ["status"] = "1", ["content"] = items });
            };
            routes["/file/listnew"] = list;
            routes["/file/list"] = list;
            routes["/file/down"] = r => Reply.Bytes(Db.GetBlob("files", Uid(r) + "|" + r["fileId"]));
            routes["/log/list"] = r =>
            {
                string owner = Uid(r);
                return Reply.Ok(new JArray(Db.All("files").Where(o => S(o, "kind") == "log" && S(o, "owner") == owner)
                    .Select(o => new JObject { ["fileid"] = o["fileId"], ["filename"] = o["fileName"], ["userid"] = o["userid"], ["desp"] = o["desp"], ["updateTime"] = S(o, "updateTime") })));
            };
            routes["/asset/checkall"] = r =>
            {
                string owner = Uid(r);
                var times = new Dictionary<string, long>
                {
                    ["图标"] = Db.All("icons").Concat(Db.All("iconcats")).Select(o => (long?)o["updateTime"] ?? 0).DefaultIfEmpty(0).Max(),
                    ["字库"] = File.Exists(Path.Combine(SeedDir, "fonts.json")) ? new DateTimeOffset(File.GetLastWriteTimeUtc(Path.Combine(SeedDir, "fonts.json"))).ToUnixTimeMilliseconds() : 0,
                    ["模板"] = Metas().Select(m => new DateTimeOffset(m.LastWriteTimeUtc).ToUnixTimeMilliseconds()).DefaultIfEmpty(0).Max(),
                    ["文件"] = Db.All("files").Where(o => S(o, "owner") == owner).Select(o => (long)o["updateTime"]).DefaultIfEmpty(0).Max(),
                };
                return Reply.Ok(new JArray(times.Where(t => t.Value > 0).Select(t => new JObject { ["assetName"] = t.Key, ["lastupdateTime"] = t.Value })));
            };
        }
    }
}
