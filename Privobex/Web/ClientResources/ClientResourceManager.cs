using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;

namespace Privobex.Web.ClientResources
{
    /// <summary>
    /// Registers the <see cref="ClientResource">ClientResources</see> of a page for one target version,
    /// orders them after their dependencies and renders each of them once.
    /// </summary>
    public sealed class ClientResourceManager
    {
        private readonly List<ClientResource> resources = new List<ClientResource>();
        private readonly string applicationPath;

        /// <summary>
        /// Initializes a new <see cref="ClientResourceManager"/>.
        /// </summary>
        /// <param name="targetVersion">The version of the resources to use.</param>
        /// <param name="applicationPath">The virtual path of the application, against which "~/" is resolved.</param>
        public ClientResourceManager(ResourceVersion targetVersion, string applicationPath)
        {
            this.TargetVersion = targetVersion;
            // A null path counts as the root, so ResolveUrl("~/a.js") gives "/a.js".
            this.applicationPath = applicationPath ?? "/";
        }

        /// <summary>
        /// Gets the version that registered resources must be compatible with.
        /// </summary>
        public ResourceVersion TargetVersion { get; private set; }

        /// <summary>
        /// Registers a resource after its dependencies.
        /// </summary>
        /// <exception cref="InvalidOperationException">The resource is not compatible with <see cref="TargetVersion"/>.</exception>
        public void Register(ClientResource resource)
        {
            if (resource == null) throw new ArgumentNullException("resource");

            resource.ResourceManager = this;
            // A resource that declares no versions is accepted for any target. With target 2.3, a
            // resource declaring 2.1 is accepted, but one declaring only 2.4 or 3.0 throws.
            if (resource.CompatibleVersions.Count > 0 && !resource.CompatibleVersions.Any(this.IsCompatible))
                throw new InvalidOperationException(string.Format("{0} is not compatible with version {1}.", resource, this.TargetVersion));

            var dependent = resource as DependentClientResource;
            // A wrapper is never stored. Its dependencies are registered first, recursively, and
            // then its wrapped resource, so dependencies always render earlier. A resource that is
            // already listed keeps its first position.
            if (dependent != null)
            {
                foreach (var dependency in dependent.Dependencies)
                    this.Register(dependency);
                this.Register(dependent.WrappedResource);
            }
            else if (!this.resources.Contains(resource))
                this.resources.Add(resource);
        }

        /// <summary>
        /// Renders the registered resources in the order of their registration.
        /// </summary>
        public void Render(HtmlTextWriter writer)
        {
            foreach (var resource in this.resources)
            {
                // A version-mapped resource renders the resource mapped to the target version in
                // its place.
                var mapped = resource as VersionMappedClientResource;
                var rendered = mapped != null ? mapped.VersionMaps[this.TargetVersion] : resource;
                // The mapped resource was never passed to Register, so it gets the manager here.
                rendered.ResourceManager = this;
                rendered.Render(writer);
            }
        }

        /// <summary>
        /// Expands an application-relative URL ("~/...") against the application's virtual path.
        /// </summary>
        public string ResolveUrl(string relativeUrl)
        {
            // A null URL throws NullReferenceException, and other URLs pass through unchanged.
            if (!relativeUrl.StartsWith("~/"))
                return relativeUrl;

            // "/app/" with "~/x.js" gives "/app" + "/x.js" = "/app/x.js", and the root "/" gives
            // "/x.js".
            return this.applicationPath.TrimEnd('/') + relativeUrl.Substring(1);
        }

        // a declared version serves targets of its major version and the same or a later minor version
        private bool IsCompatible(ResourceVersion version)
        {
            return version.Major == this.TargetVersion.Major && version.Minor <= this.TargetVersion.Minor;
        }
    }
}
