/*
 * Loads the label resource table from kmlabeltype.json into static state and answers lookups
 * against it. loadPath or loadEmbed chooses how BRAVATIXFile reads the file, then loaddefault
 * rebuilds keylist and listPkgConditions. findLabel must run only after a load, since both lists
 * start null. KMPkgCondition.Match reads keylist to decide which argument keys it compares.
 */
using PelriRio.core;
using PelriRio.json;
using PelriRio.Utils;
using System.Collections.Generic;
using System.Linq;

namespace WelviVia.pkguse;

internal class KMPkgInstance
{
    public static List<string> keylist;

    public static List<KMPkgCondition> listPkgConditions;

    /// <summary>
    /// Sets BRAVATIXFile's mode and path before loading, since loaddefault reads through BRAVATIXFile.
    /// </summary>
    public static void loadPath(string pkgpath)
    {
        BRAVATIXFile.g_pkgmode = 1;
        BRAVATIXFile.g_pkgpath = pkgpath;
        loaddefault();
    }

    public static void loadEmbed()
    {
        BRAVATIXFile.g_pkgmode = 0;
        loaddefault();
    }

    public static void loaddefault()
    {
        // Both lists are replaced before parsing, so a file that fails to parse leaves them empty
        // rather than holding the previous load.
        keylist = new();
        listPkgConditions = new();
        Clog.V("初始标签资源表");

        string pkgfilename = BRAVATIXFile.LoadStringFromFile("kmlabeltype.json");
        JSONArray jrootarray;
        try
        {
            jrootarray = new JSONArray(pkgfilename);
        }
        catch (System.Exception e)
        {
            Clog.V("装入标签资源表：" + e.Message);
            return;
        }

        for (int i = 0; i < jrootarray.Length(); i++)
        {
            JSONObject jcond = jrootarray.GetJSONObject(i);
            List<string> keys = jcond.GetKeys();
            KMPkgCondition pk = new();
            foreach (string key in keys)
            {
                if (!key.Equals(""))
                {
                    // The fixed id key and entities hold the entity array; every other non-empty
                    // key becomes a condition value and is added once to keylist, in first-seen
                    // order.
                    if (key.Equals("fa2105bc-073b-4545-b436-d3d578a2e73f") || key.Equals("entities"))
                    {
                        JSONArray jentities = jcond.GetJSONArray(key);

                        for (int j = 0; j < jentities.Length(); j++)
                        {
                            JSONObject jentity = jentities.GetJSONObject(j);
                            pk.AddEntity(jentity);
                        }
                    }
                    else
                    {
                        if (!keylist.Contains(key))
                        {
                            keylist.Add(key);
                        }

                        string val = jcond.GetString(key);
                        pk.AddKeyVal(key, val);
                    }
                }
            }

            // A condition is added even with no key/value pairs; such a condition matches only an
            // empty argument set, because both lengths are zero.
            listPkgConditions.Add(pk);
        }

        Clog.V(string.Format("完成标签资源表构造，共有{0}个资源", listPkgConditions.Count()));
    }

    public static List<KMPkgEntity> findLabel(BRAVATIXArgs args)
    {
        // Conditions are tried in file order and the first match wins; its own entity list is
        // returned, not a copy, and null means no match.
        for (int i = 0; i < listPkgConditions.Count(); i++)
        {
            KMPkgCondition pkg = listPkgConditions[i];
            if (pkg.Match(args))
            {
                return pkg.GetAll();
            }
        }

        Clog.V("无匹配实体");
        return null;

    }
}
