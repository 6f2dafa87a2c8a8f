using System;
using System.Collections.Generic;

namespace Privobex.Web.ClientResources
{
    /// <summary>
    /// Represents a Dictionary of Script versions with helper method Add.
    /// </summary>
    public sealed class ResourceVersionMapDictionary : Dictionary<ResourceVersion, ClientResource>
    {
        public void Add(ResourceVersionMap versionMap)
        {
            if (versionMap == null) throw new ArgumentNullException("versionMap");
            // Dictionary.Add throws if the same Version is already mapped, so each version maps to
            // one resource.
            this.Add(versionMap.Version, versionMap.Resource);
        }
    }
}
