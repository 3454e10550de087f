/*
 * Holds one label entity's name, id and model strings, as filled by KMPkgCondition.AddEntity.
 */
using System.Collections.Generic;

namespace WelviVia.pkguse;

public class KMPkgEntity
{
    public string entityName;

    public string entityId;

    public List<string> models;

    public KMPkgEntity()
    {
        models = new();
    }
}
