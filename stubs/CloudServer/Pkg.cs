// Cloud-server stand-in: icon categories and icons, and the print-package records (projects, versions, documents,
// schemas and fields, transforms and methods, entities and conditions, entity models), kept as records; a package
// is handed out as its install script (/pkguse/pkgconfigsql) or as label-type file and model files (/pkg/*).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace CloudServer
{
    public partial class Server
    {
        // ---- icons ----

        JObject Cat(JObject c) => new JObject(c) { ["parentId"] = c["parentid"], ["name"] = c["categoryName"] };

        JObject Icon(JObject i, string baseUrl)
        {
            var o = new JObject(i);
            o["ossurl"] = o["url"] = Db.GetBlob("icon", S(i, "id")) == null ? "" : baseUrl + "/blob/icon/" + S(i, "id");
            return o;
        }

        Reply WithIcon(Req r, Action<JObject> f)
        {
            var icon = Db.Find("icons", "id", r["id"]);
            if (icon == null) return Reply.Err("no icon " + r["id"]);
            f(icon);
            icon["updateTime"] = Now();
            Db.Commit("icons");
            return Reply.Ok(Icon(icon, r.Base));
        }

        void AddIconRoutes()
        {
            // a store without icon categories starts with the seed's: WpfMngIcons shows its tree only when the first top
            // category has children, and no client button makes a top category
            if (Db.All("iconcats").Count == 0) Db.All("iconcats").AddRange(SeedJson("iconcats.json").Cast<JObject>());
            routes["/icon/getCategoryTreeTop"] = r => Reply.Ok(new JArray(Db.All("iconcats")
                .Where(c => (S(c, "parentid") == "" || S(c, "parentid") == "0") && (S(c, "zone") == "" || S(c, "zone").Equals(r["zone"], StringComparison.OrdinalIgnoreCase))).Select(Cat))); // the client sends no zone when it makes a category
            routes["/icon/getSonCategory"] = r => Reply.Ok(new JArray(Db.All("iconcats").Where(c => S(c, "parentid") == r["category"]).Select(Cat)));
            routes["/iconmng/getCategory"] = r =>
            {
                var c = Db.Find("iconcats", "id", r["category"]);
                return c == null ? Reply.Err("no category " + r["category"]) : Reply.Ok(Cat(c));
            };
            routes["/iconmng/saveCategory"] = r =>
            {
                var c = Db.Find("iconcats", "id", r["Id"]);
                if (r["op"] == "1")
                {
                    if (c != null) return Reply.Err("category exists");
                    var parent = Db.Find("iconcats", "id", r["parentId"]);
                    Db.All("iconcats").Add(c = new JObject
                    {
                        ["id"] = r["Id"].Length > 0 ? r["Id"] : NewId(), ["zone"] = parent != null ? S(parent, "zone") : r["zone"], ["mark"] = "",
                        ["prefixType"] = "", ["suffixType"] = "", ["owner"] = Uid(r), ["flag"] = 1, ["createTime"] = Now()
                    });
                }
                else if (c == null) return Reply.Err("no category " + r["Id"]);
                c["parentid"] = r["parentId"];
                c["categoryName"] = r["name"];
                c["updateTime"] = Now();
                Db.Commit("iconcats");
                return Reply.Ok(Cat(c), "saved");
            };
            routes["/iconmng/categoryRemove"] = r =>
            {
                string id = r.P.ContainsKey("id") ? r["id"] : r["category"];
                if (Db.All("iconcats").RemoveAll(c => S(c, "id") == id) == 0) return Reply.Err("no category id given or found");
                Db.Commit("iconcats");
                return Reply.Ok(null, "removed");
            };
            routes["/icon/listIcon"] = r => Reply.Ok(new JArray(Db.All("icons").Where(i => S(i, "categoryId") == r["category"] && S(i, "flag") != "0")
                .Select(i => Icon(i, r.Base)).Select(i => new JObject { ["id"] = i["id"], ["name"] = i["name"], ["url"] = i["url"] })));
            routes["/iconmng/listIcon"] = r => Reply.Ok(new JArray(Db.All("icons").Where(i => S(i, "categoryId") == r["category"]).Select(i => Icon(i, r.Base))));
            routes["/iconmng/refresh"] = r => Reply.Ok(null, Db.All("icons").Count + " icons", new JObject { ["status"] = "1" });
            routes["/iconmng/iconAdd"] = r =>
            {
                string id = NewId(), uid = Uid(r);
                var icon = new JObject
                {
                    ["id"] = id, ["uuid"] = id, ["categoryId"] = r["category"], ["name"] = r["name"], ["mark"] = "", ["srcpath"] = "", ["score"] = 0,
                    ["visitaccount"] = 0, ["flag"] = 1, ["owner"] = uid, ["manager"] = uid, ["createTime"] = Now(), ["updateTime"] = Now()
                };
                Db.All("icons").Add(icon);
                Db.Commit("icons");
                return Reply.Ok(Icon(icon, r.Base));
            };
            routes["/iconmng/iconUpld"] = r => r.File == null ? Reply.Err("no file") : WithIcon(r, i =>
            {
                Db.PutBlob("icon", S(i, "id"), r.File);
                i["srcpath"] = r["srcpath"];
            });
            routes["/iconmng/iconUpdateInfo"] = r => WithIcon(r, i => { i["name"] = r["name"]; i["mark"] = r["mark"]; i["srcpath"] = r["srcpath"]; });
            routes["/iconmng/iconSetFlag"] = r => WithIcon(r, i => i["flag"] = r["flag"] == "0" ? 0 : 1);
            routes["/iconmng/iconToCateory"] = r => WithIcon(r, i => i["categoryId"] = r["category"]);
            routes["/iconmng/iconLoad"] = r => WithIcon(r, i => { });
            routes["/iconmng/iconClearScore"] = r => WithIcon(r, i => i["score"] = 0);
            routes["/iconmng/iconAddScore"] = r => WithIcon(r, i => i["score"] = (int)i["score"] + (int.TryParse(r["score"], out int s) ? s : 0));
            routes["/iconmng/iconDelete"] = r =>
            {
                if (Db.All("icons").RemoveAll(i => S(i, "id") == r["id"]) == 0) return Reply.Err("no icon id given or found");
                Db.Commit("icons");
                return Reply.Ok(null, "deleted");
            };
        }

        // ---- print packages: one table of generic record operations ----
        // path, collection, operation, key field[=request parameter], filters (field[=parameter], ...)
        static readonly string[][] PkgTable =
        {
            new[] { "/pkgproject/list", "projects", "list", "pid", "partnerid=partner" },
            new[] { "/pkgproject/save", "projects", "save", "pid", "" },
            new[] { "/pkgproject/delete", "projects", "delete", "pid", "" },
            new[] { "/pkgversion/list", "versions", "list", "version", "pkgid" },
            new[] { "/pkgversion/get", "versions", "get", "version", "pkgid" },
            new[] { "/pkgversion/save", "versions", "save", "version", "pkgid" },
            new[] { "/pkgversion/delete", "versions", "delete", "version", "pkgid" },
            new[] { "/pkguse/pkglist", "projects", "list", "pid", "" },
            new[] { "/pkguse/pkginfo", "projects", "get", "pid=pkgId", "" },
            new[] { "/pkgdoc/list", "docs", "list", "docid", "pkgid,version" },
            new[] { "/pkgdoc/save", "docs", "save", "docid", "" },
            new[] { "/pkgdoc/delete", "docs", "delete", "docid", "" },
            new[] { "/pkgdoc/get", "docs", "get", "docid", "" },
            new[] { "/pkgschema/list", "schemas", "list", "schemaid", "pkgid,version" },
            new[] { "/pkgschema/save", "schemas", "save", "schemaid", "" },
            new[] { "/pkgschema/delete", "schemas", "delete", "schemaid", "" },
            new[] { "/pkgschema/get", "schemas", "get", "schemaid", "" },
            new[] { "/pkgschema/fieldlist", "fields", "list", "fieldid", "schemaid" },
            new[] { "/pkgschema/fieldsave", "fields", "save", "fieldid", "" },
            new[] { "/pkgschema/fielddelete", "fields", "delete", "fieldid", "" },
            new[] { "/pkgschema/schemaclear", "fields", "clear", "fieldid", "schemaid" },
            new[] { "/pkgschema/listsample", "samples", "list", "sampleid", "schemaid" },
            new[] { "/pkgtrans/list", "trans", "list", "transid", "pkgid,version" },
            new[] { "/pkgtrans/get", "trans", "get", "transid", "" },
            new[] { "/pkgtrans/save", "trans", "save", "transid", "" },
            new[] { "/pkgtrans/methodlist", "methods", "list", "methodid", "transid" },
            new[] { "/pkgtrans/methodsave", "methods", "save", "methodid", "" },
            new[] { "/pkgentity/list", "entities", "list", "entityid", "pkgid,version" },
            new[] { "/pkguse/entitylist", "entities", "list", "entityid", "pkgid" },
            new[] { "/pkgentity/get", "entities", "get", "entityid", "" },
            new[] { "/pkgentity/conditions", "conditions", "list", "id", "entityid" },
            new[] { "/pkgentity/deleteCondition", "conditions", "delete", "id", "" },
            new[] { "/pkgmodel/list", "pkgmodels", "list", "modelid", "entityid" },
        };

        /// <summary>Names the client reads for fields it sends under another name.</summary>
        static void Alias(string coll, JObject o)
        {
            void Copy(string from, string to) { if (o[from] != null) o[to] = o[from]; }
            if (coll == "projects") { Copy("pid", "pkgid"); Copy("projectname", "pkgname"); Copy("partnerid", "partner"); Copy("partnerid", "partnerId"); }
            if (coll == "entities") Copy("pid", "pkgid");
            if (coll == "fields")
            {
                foreach (var p in o.Properties().Where(p => p.Name.StartsWith("fld") && p.Name != "fldseq").ToList()) o["field" + p.Name.Substring(3)] = p.Value;
                Copy("fldseq", "seq");
            }
        }

        Reply Generic(Req r, string coll, string op, string keySpec, string filters)
        {
            string[] k = keySpec.Split('=');
            string key = k[0], keyValue = r[k.Length > 1 ? k[1] : k[0]];
            var all = Db.All(coll);
            Func<JObject, bool> match = o => filters.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).All(f =>
            {
                string[] fp = f.Split('=');
                string want = r[fp.Length > 1 ? fp[1] : fp[0]];
                return want.Length == 0 || want == "全局" || S(o, fp[0]) == want; // PkgProjectSelect's 所有友商 sends partner=全局
            });
            var rec = all.FirstOrDefault(o => keyValue.Length > 0 && S(o, key) == keyValue && match(o)); // a version is keyed by its number within its package
            switch (op)
            {
                case "list":
                    var items = all.Where(match).Select(o => Shown(coll, o, r.Base));
                    if (coll == "fields") items = items.OrderBy(Seq);
                    if (coll == "versions") items = items.OrderByDescending(o => int.TryParse(S(o, "version"), out int v) ? v : 0); // newest first: PkgProject steps to older ones downwards
                    return Reply.Ok(new JArray(items));
                case "get":
                    return rec == null ? Reply.Err("not found: " + keyValue) : Reply.Ok(Shown(coll, rec, r.Base));
                case "delete":
                    if (rec == null) return Reply.Err("not found: " + keyValue);
                    all.Remove(rec);
                    break;
                case "clear":
                    if (r["schemaId"].Length == 0) return Reply.Err("no schemaId");
                    all.RemoveAll(o => match(o));
                    break;
                case "save":
                    if (rec == null)
                    {
                        all.Add(rec = new JObject { [key] = keyValue.Length > 0 ? keyValue : NewId(), ["createTime"] = Now() });
                        rec["seq"] = all.Count;
                    }
                    string id = S(rec, key);
                    Fill(rec, r);
                    rec[key] = id;
                    rec["updateTime"] = Now();
                    rec["updTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    Alias(coll, rec);
                    Db.Commit(coll);
                    return coll == "projects" ? Reply.Ok(rec["pkgname"] ?? rec["pid"], "saved") : Reply.Ok(Shown(coll, rec, r.Base), "saved");
            }
            Db.Commit(coll);
            return Reply.Ok(null, "done");
        }

        /// <summary>A record as sent, with the links to what was uploaded for it.</summary>
        JObject Shown(string coll, JObject rec, string baseUrl)
        {
            var o = new JObject(rec);
            if (coll == "projects")
            {
                if (S(rec, "pkgtype").Length == 0) o["pkgtype"] = "1"; // the type PkgEntities loads conditions and models for
                o["imageUrl"] = o["pkgimg"] = Db.GetBlob("pkgimg", S(rec, "pid")) == null ? "" : baseUrl + "/blob/pkgimg/" + S(rec, "pid");
                o["partnerName"] = S(SeedJson("groups.json").FirstOrDefault(g => S(g, "groupid") == S(rec, "partnerid")), "groupname");
            }
            if (coll == "entities")
            {
                var img = Db.GetBlob("entityimg", S(rec, "entityid"));
                var model = LabelOf(S(rec, "entityid"));
                o["preview"] = img == null ? "" : Convert.ToBase64String(img);
                o["previewImg"] = o["bkgImg"] = img == null ? "" : baseUrl + "/blob/entityimg/" + S(rec, "entityid");
                o["labelurl"] = model == null ? "" : baseUrl + "/blob/pkgmodel/" + S(model, "modelid");
            }
            if (coll == "pkgmodels")
            {
                o["path"] = baseUrl + "/blob/pkgmodel/" + S(rec, "modelid");
                o["preview"] = baseUrl + "/img?url=" + o["path"];
            }
            return o;
        }

        /// <summary>The models uploaded for an entity, in upload order.</summary>
        IEnumerable<JObject> ModelsOf(string entityId) => Db.All("pkgmodels").Where(m => S(m, "entityid") == entityId);

        /// <summary>An entity's label: the model most recently uploaded for it.</summary>
        JObject LabelOf(string entityId) => ModelsOf(entityId).OrderBy(m => (long?)m["updateTime"] ?? 0).LastOrDefault();

        void AddPkgRoutes()
        {
            foreach (var row in PkgTable)
            {
                var t = row;
                routes[t[0]] = r => Generic(r, t[1], t[2], t[3], t[4]);
            }
            routes["/pkgentity/save"] = r =>
            {
                if (r["editType"] == "1") return Generic(r, "conditions", "save", "id", "");
                if (r["entityId"].Length == 0) r.Add("entityId", NewId());
                bool isNew = Db.Find("entities", "entityid", r["entityId"]) == null;
                var reply = Generic(r, "entities", "save", "entityid", "");
                if (isNew) AddConditions(r["entityId"], r["conditions"]);
                return reply;
            };
            routes["/pkgschema/fieldchgseq"] = r =>
            {
                foreach (string n in new[] { "1", "2" })
                {
                    var f = Db.Find("fields", "fieldid", r["fieldId" + n]);
                    if (f == null) return Reply.Err("no field " + r["fieldId" + n]);
                    f["seq"] = f["fldseq"] = r["seq" + n];
                }
                Db.Commit("fields");
                return Reply.Ok(null, "swapped");
            };
            routes["/pkgproject/upldimg"] = r => Upload(r, "pkgimg", r["pkgId"]);
            routes["/pkgdoc/up"] = r => Upload(r, "pkgdoc", r["docId"]);
            routes["/pkgentity/upimage"] = r => Upload(r, "entityimg", r["entityId"]);
            routes["/pkgentity/upxlsd"] = r =>
            {
                if (r.File == null || r["entityId"].Length == 0) return Reply.Err("no file or entity");
                string id = Md5(System.Text.Encoding.UTF8.GetBytes(r["entityId"] + "|" + r.FileName));
                var m = Db.Find("pkgmodels", "modelid", id);
                if (m == null)
                    Db.All("pkgmodels").Add(m = new JObject
                    {
                        ["modelid"] = id, ["entityid"] = r["entityId"], ["pkgid"] = r["pkgId"], ["version"] = r["version"],
                        ["modelname"] = System.IO.Path.GetFileNameWithoutExtension(r.FileName), ["seq"] = Db.All("pkgmodels").Count, ["printTimes"] = 0
                    });
                m["modelsize"] = LabelSize(LabelXml(r.File));
                m["updateTime"] = Now();
                Db.PutBlob("pkgmodel", id, r.File);
                Db.Commit("pkgmodels");
                return Reply.Ok(Shown("pkgmodels", m, r.Base), "uploaded");
            };
            routes["/pkgmodel/detail"] = r =>
            {
                var m = Db.Find("pkgmodels", "modelid", r["modelid"]);
                return m == null ? Reply.Err("no model " + r["modelid"]) : Reply.Ok(null, "OK", new JObject { ["img"] = Shown("pkgmodels", m, r.Base)["preview"] });
            };
            routes["/pkguse/buildlabel"] = r => Reply.Ok(new JArray(ModelsOf(r["entityId"])
                .Select(m => PreviewOf(Db.GetBlob("pkgmodel", S(m, "modelid")))).Where(b => b != null)
                .Select(b => new JObject { ["type"] = "bmp", ["content"] = Convert.ToBase64String(b) })));
            routes["/pkguse/pkgconfigsql"] = r =>
            {
                var p = Db.Find("projects", "pid", r["pkgId"]);
                return p == null ? Reply.Err("no package " + r["pkgId"]) : Reply.Ok(new JArray(ConfigHead(p, r["version"]).Concat(ConfigSql(r["pkgId"], r["version"]))));
            };
            // the package download of FrmOutAsPKG: description, label-type file, model ids, model files
            routes["/pkg/getpkginfo"] = r =>
            {
                var p = Db.Find("projects", "pid", r["pid"]);
                return p == null ? Reply.Err("no package " + r["pid"]) : Reply.Ok(Shown("projects", p, r.Base));
            };
            routes["/pkg/gettypejson"] = r => Reply.Ok(TypeJson(r["pid"], r["version"]));
            routes["/pkg/getmodellist"] = r => Reply.Ok(new JArray(PkgModels(r["pid"], r["version"]).Select(m => S(m, "modelid"))));
            routes["/pkg/dnldModelFile"] = r => Reply.Bytes(Db.GetBlob("pkgmodel", r["modelid"]));
        }

        Reply Upload(Req r, string kind, string id)
        {
            if (r.File == null || id.Length == 0) return Reply.Err("no file or id");
            Db.PutBlob(kind, id, r.File);
            return Reply.Ok(new JObject { ["url"] = r.Base + "/blob/" + kind + "/" + id }, "uploaded");
        }

        /// <summary>One condition record per item of the text PkgEntities.OnBtnNewEntity sends: each BeanPkgEntityCondition.ToString()
        /// ("key1=value1,key2=value2") followed by "||".</summary>
        void AddConditions(string entityId, string text)
        {
            foreach (string item in text.Split(new[] { "||" }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] pairs = item.Split(new[] { ',' }, 2);
                var c = new JObject { ["id"] = NewId(), ["entityid"] = entityId };
                for (int n = 0; n < 2; n++)
                {
                    string pair = n < pairs.Length ? pairs[n] : "";
                    int e = pair.IndexOf('=');
                    c["key" + (n + 1)] = e < 0 ? pair : pair.Substring(0, e);
                    c["value" + (n + 1)] = e < 0 ? "" : pair.Substring(e + 1);
                }
                Db.All("conditions").Add(c);
            }
            Db.Commit("conditions");
        }

        /// <summary>The label XML of an uploaded label file: its first line when that is XML, else its third (LabelFile: name,
        /// "width|height", XML, preview).</summary>
        static string LabelXml(byte[] file)
        {
            if (file == null) return "";
            string[] lines = System.Text.Encoding.UTF8.GetString(file).TrimStart('\uFEFF').Split('\n');
            return (lines[0].Contains("<") ? lines[0] : lines.Length > 2 ? lines[2] : "").Trim();
        }

        /// <summary>A label's size as LabelModel.LabelSpec gives it ("width*height"), from its header.</summary>
        static string LabelSize(string xml)
        {
            try
            {
                var doc = new System.Xml.XmlDocument();
                doc.LoadXml(xml);
                return doc.SelectSingleNode("//header/Width")?.InnerText + "*" + doc.SelectSingleNode("//header/Height")?.InnerText;
            }
            catch (System.Xml.XmlException) { return ""; }
        }

        static string Q(string v) => "'" + (v ?? "").Replace("'", "''") + "'";

        /// <summary>A record's place in its list ("seq"), 0 when it has none.</summary>
        static int Seq(JObject o) => int.TryParse(S(o, "seq"), out int s) ? s : 0;

        static string QuoteIdent(string v) => "\"" + (v ?? "").Replace("\"", "\"\"") + "\"";

        /// <summary>The 8 '#' lines the client reads before the statements (BeanPkgProjectUse.ReadFromSqlFile): id, name, version,
        /// partner, description (base64), printers, image (base64), time.</summary>
        IEnumerable<string> ConfigHead(JObject p, string version)
        {
            var img = Db.GetBlob("pkgimg", S(p, "pid"));
            return new[] { S(p, "pid"), S(p, "pkgname"), version.Length > 0 ? version : S(p, "lastversion"), S(p, "partnerid"),
                Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(S(p, "mark"))), S(p, "printers"), img == null ? "" : Convert.ToBase64String(img), S(p, "updTime") }
                .Select(v => "#" + v.Replace("\r", "").Replace("\n", " "));
        }

        static Func<JObject, bool> OfPkg(string pkgId, string version) => o => S(o, "pkgid") == pkgId && (version.Length == 0 || S(o, "version") == version);

        IEnumerable<JObject> PkgModels(string pkgId, string version) =>
            Db.All("entities").Where(OfPkg(pkgId, version)).SelectMany(e => ModelsOf(S(e, "entityid")));

        /// <summary>The label-type file (kmlabeltype.json, read by BRAVATIXPkgInstance): one object per set of condition keys and values,
        /// its "entities" the package's entities those conditions select, each with its model files as FrmOutAsPKG saves them.</summary>
        JArray TypeJson(string pkgId, string version)
        {
            var sets = new Dictionary<string, JObject>();
            foreach (var e in Db.All("entities").Where(OfPkg(pkgId, version)))
                foreach (var c in Db.All("conditions").Where(c => S(c, "entityid") == S(e, "entityid")))
                {
                    var cond = new JObject();
                    foreach (string n in new[] { "1", "2" })
                        if (S(c, "key" + n).Length > 0) cond[S(c, "key" + n)] = S(c, "value" + n);
                    string k = string.Join("\n", cond.Properties().Select(p => p.Name + "=" + p.Value).OrderBy(x => x, StringComparer.Ordinal));
                    if (!sets.TryGetValue(k, out var set)) sets[k] = set = new JObject(cond) { ["entities"] = new JArray() };
                    ((JArray)set["entities"]).Add(new JObject
                    {
                        ["EntityID"] = S(e, "entityid"), ["EntityName"] = S(e, "entityname"),
                        ["Models"] = new JArray(ModelsOf(S(e, "entityid")).Select(m => S(m, "modelid") + ".xml"))
                    });
                }
            return new JArray(sets.Values);
        }

        /// <summary>The package's stored records as the statements that fill the client's package tables (YinIDDBPkg), with each
        /// schema's table and each entity's label (the first label file uploaded for it).</summary>
        IEnumerable<string> ConfigSql(string pkgId, string version)
        {
            var ofPkg = OfPkg(pkgId, version);
            foreach (var s in Db.All("schemas").Where(ofPkg))
            {
                yield return $"INSERT OR REPLACE INTO tblTable(tablename,tabletitle,description) VALUES({Q(S(s, "schemaname"))},{Q(S(s, "title"))},{Q(S(s, "description"))});";
                var fields = Db.All("fields").Where(f => S(f, "schemaid") == S(s, "schemaid")).OrderBy(Seq).ToList();
                // the table in the layout PkgDataTableMng.BuildCreateTable gives a schema table
                yield return "create table " + QuoteIdent(S(s, "schemaname")) + "(uuid varchar(100)," +
                    string.Concat(fields.Where(f => !S(f, "fldname").Equals("uuid", StringComparison.OrdinalIgnoreCase)).Select(f => QuoteIdent(S(f, "fldname")) + " varchar(255),")) +
                    "_createtime varchar(255),_userid varchar(255),_action varchar(255),_print char(1), __submit char(1),__sync char(1),__updtime varchar(255));";
                foreach (var f in fields)
                    yield return "INSERT OR REPLACE INTO tblSchema(uuid,tablename,fldname,fldseq,fldtype,fldvalue,fldvalidate,fldinput,fldtitle,flag) VALUES(" +
                        string.Join(",", new[] { S(f, "fieldid"), S(s, "schemaname"), S(f, "fldname") }.Select(Q)) + "," + Seq(f) + "," +
                        string.Join(",", new[] { "fldtype", "fldvalue", "fldvalidate", "fldinput", "fldtitle" }.Select(c => Q(S(f, c)))) + ",1);";
            }
            foreach (var e in Db.All("entities").Where(ofPkg))
            {
                var m = LabelOf(S(e, "entityid"));
                string xml = LabelXml(Db.GetBlob("pkgmodel", S(m, "modelid")));
                yield return "INSERT OR REPLACE INTO tblEntity(entityid,entityname,modelid,modelname,modelsize,modelcontent,description) VALUES(" +
                    string.Join(",", new[] { S(e, "entityid"), S(e, "entityname"), S(m, "modelid"), S(m, "modelname"), S(m, "modelsize"), xml, S(e, "description") }.Select(Q)) + ");";
            }
            foreach (var t in Db.All("trans").Where(ofPkg))
            {
                yield return $"INSERT INTO tblDataTrans(transid,transname,srcfields,dstfields,description) VALUES({Q(S(t, "transid"))},{Q(S(t, "transname"))},{Q(S(t, "srcfields"))},{Q(S(t, "dstfields"))},{Q(S(t, "description"))});";
                foreach (var m in Db.All("methods").Where(m => S(m, "transid") == S(t, "transid")))
                    yield return $"INSERT INTO tblDataTransMethod(transid,methodid,fldname,srcfields,method) VALUES({Q(S(m, "transid"))},{Q(S(m, "methodid"))},{Q(S(m, "fldname"))},{Q(S(m, "srcfields"))},{Q(S(m, "method"))});";
            }
        }
    }
}
