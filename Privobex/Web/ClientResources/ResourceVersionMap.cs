using System;

namespace Privobex.Web.ClientResources
{
    /// <summary>
    /// Maps a <see cref="ResourceVersion"/> to the <see cref="ClientResource"/> used for that version.
    /// </summary>
    public sealed class ResourceVersionMap
    {
        /// <summary>
        /// Plain immutable pair; ResourceVersionMapDictionary.Add uses Version as the key and
        /// Resource as the value.
        /// </summary>
        public ResourceVersionMap(ResourceVersion version, ClientResource resource)
        {
            this.Version = version;
            this.Resource = resource;
        }

        public ClientResource Resource { get; private set; }
        public ResourceVersion Version { get; private set; }
    }
}
