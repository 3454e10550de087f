/*
 * Represents one entry of the label resource table: a set of key/value conditions plus the label
 * entities returned when they match. KMPkgInstance fills it through AddKeyVal and AddEntity while
 * loading. Match compares request arguments against it using the shared key list that loading
 * builds.
 */
using PelriRio.core;
using PelriRio.json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelviVia.pkguse;

public class KMPkgCondition
{
    BRAVATIXArgs m_keyvals;

    public List<KMPkgEntity> m_entities;

    string m_desp;

    public KMPkgCondition()
    {
        m_keyvals = new();
        m_entities = new();
        m_desp = "";
    }

    /// <summary>
    /// Requires the same number of entries as the condition, then checks only keys found in
    /// KMPkgInstance.keylist, which must be present here with an exactly equal value. With
    /// condition {type:A,size:S}, args {type:A,size:S} match and args {type:A} fail on count; a key
    /// that no condition uses is counted but not compared.
    /// </summary>
    public bool Match(BRAVATIXArgs args)
    {
        int argslength = args.Length();
        int pkglength = m_keyvals.Length();
        if (argslength != pkglength)
        {
            return false;
        }

        foreach (KeyValuePair<string, string> ety in args.m_args)
        {
            string key = ety.Key;
            string val = ety.Value;
            string pkgval = m_keyvals.GetString(key, "");
            if (KMPkgInstance.keylist.Contains(key))
            {
                // limited keys
                if (!m_keyvals.Has(key))
                {
                    return false;
                }

                if (!val.Equals(pkgval))
                {
                    return false;
                }
            }
        }

        return true;
    }

    public void AddKeyVal(string key, string value) { m_keyvals.Put(key, value); }

    public KMPkgEntity Get(int i)
    {
        if (i < 0 || i >= m_entities.Count)
        {
            return null;
        }

        return m_entities[i];
    }

    public List<KMPkgEntity> GetAll() { return m_entities; }

    public string GetFirstKeyId()
    {
        if (m_keyvals != null)
        {
            // First throws InvalidOperationException when the condition holds no keys; m_keyvals
            // is assigned only in the constructor.
            return m_keyvals.m_args.First().Key;
        }

        return "";
    }

    public string GetFirstKeyValue()
    {
        if (m_keyvals != null)
        {
            return m_keyvals.m_args.First().Value;
        }

        return "";
    }
    public string GetDescription() { return m_desp; }

    internal void AddEntity(JSONObject jentity)
    {
        KMPkgEntity pe = new();
        // Each field tries the label-style name first and the entity-style name when that gives
        // null; if both are missing, the value stays null and the later ToString or Length call
        // throws.
        object ob1 = jentity.Opt("LabelName");
        ob1 ??= jentity.Opt("EntityName");
        pe.entityName = ob1.ToString();
        object ob2 = jentity.Opt("LabelID");
        ob2 ??= jentity.Opt("EntityID");

        pe.entityId = ob2.ToString();
        JSONArray jmodels = jentity.GetJSONArray("LabelContent");
        jmodels ??= jentity.GetJSONArray("Models");

        for (int i = 0; i < jmodels.Length(); i++)
        {
            string mo = jmodels.GetString(i);

            pe.models.Add(mo);
        }

        m_entities.Add(pe);
    }
}
