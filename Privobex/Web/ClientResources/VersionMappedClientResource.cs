using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;

namespace Privobex.Web.ClientResources
{
    /// <summary>
    /// Maintains a set of version mapped scripts.
    /// </summary>
    public sealed class VersionMappedClientResource : ClientResource
    {
        /// <summary>
        /// Starts with no mappings, so reading ResourcePath or CompatibleVersions fails until the
        /// manager's target version has an entry.
        /// </summary>
        public VersionMappedClientResource()
        {
            this.VersionMaps = new ResourceVersionMapDictionary();
        }

        /// <summary>
        /// Gets the list of compatible versions for this script.
        /// </summary>
        /// <remarks>
        /// This property should not be accessed before <see cref="ClientResourceManager"/> 
        /// has been set on this object.
        /// </remarks>
        /// <exception cref="System.InvalidOperationException">this property was accessed 
        /// when the ResourceManager was not set, or had no matching version</exception>
        public override IList<ResourceVersion> CompatibleVersions
        {
            get
            {
                // Throws unless the manager's target version is mapped, even though the returned
                // list is the full key set.
                validateVersion();
                // Returns a read-only copy, so versions cannot be added through it; add them
                // through VersionMaps instead.
                return new List<ResourceVersion>(this.VersionMaps.Keys).AsReadOnly();
            }
        }

        /// <summary>
        /// This property is not directly settable; the path is taken from the version map
        /// matching the ResourceManager's target version.
        /// </summary>
        public override string ResourcePath
        {
            get
            {
                this.validateVersion();
                // Indexing cannot miss here because validateVersion has just confirmed the key
                // exists.
                return this.VersionMaps[this.ResourceManager.TargetVersion].ResourcePath;
            }
            set
            {
                // The path always comes from the mapped resource, so an assignment is rejected
                // rather than silently ignored.
                throw new InvalidOperationException("The ScriptPath for VersionMappedClientScript cannot be set directly.");
            }
        }

        /// <summary>
        /// Gets the collection of script versions values mapped to the determining Version.
        /// </summary>
        public ResourceVersionMapDictionary VersionMaps { get; private set; }


        // ensures the ResourceManager, its target version and a matching version map are available
        private void validateVersion()
        {
            if (this.ResourceManager == null)
                throw new InvalidOperationException("ResourceManager must be set prior to reading properties.");

            if (this.ResourceManager.TargetVersion == null)
                throw new InvalidOperationException("ResourceManager must have TargetVersion set prior to reading properties.");

            if (!this.VersionMaps.ContainsKey(this.ResourceManager.TargetVersion))
            {
                throw new InvalidOperationException(string.Format("There are no matching script versions for the Scripter's current version ({0})", this.ResourceManager.TargetVersion));
            }
        }

        /// <summary>
        /// Cannot be called.
        /// </summary>
        protected internal override void Render(HtmlTextWriter writer)
        {
            // Rendering always throws; this type only selects which mapped resource applies to the
            // target version.
            throw new InvalidOperationException("Cannot directly render");
        }
    }
}
