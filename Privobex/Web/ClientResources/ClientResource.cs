using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web;

namespace Privobex.Web.ClientResources
{
    /// <summary>
    /// Base class for object that represent a ClientScript or other stylesheet or formatting resource on a page.
    /// </summary>
    public abstract class ClientResource
    {
        /// <summary>
        /// Every resource starts with an empty, writable version list that derived constructors can
        /// add to; the private setter keeps the list itself from being replaced.
        /// </summary>
        public ClientResource()
        {
            this.CompatibleVersions = new List<ResourceVersion>();
        }

        /// <summary>
        /// Gets or sets a value representing the <see cref="ClientResourceManager"/> 
        /// within which this <see cref="ClientResource"/> is being registered.
        /// </summary>
        /// <remarks>
        /// This property will always be set prior to the <see cref="ClientResource"/> 
        /// being rendered or checked for compatibility.
        /// </remarks>
        internal ClientResourceManager ResourceManager { get; set; }

        /// <summary>
        /// When overridden in a derived class, provides the functionality 
        /// to write this client resource directive to the resulting html
        /// of the page.
        /// </summary>
        /// <param name="writer">The HtmlTextWriter used to render this instance to HTML.</param>
        protected internal abstract void Render(HtmlTextWriter writer);

        /// <summary>
        /// Helper method that expands a URL path using the 
        /// <see cref="System.Web.Handlers.AssemblyResourceLoader" /> syntax into a server readable URL.
        /// The decision of what url to appply is based upon the version of the <see cref="Privobex.Web.ClientResources.ClientResourceManager"/>
        /// that this ClientResource belongs to.
        /// </summary>
        /// <param name="relativeUrl">The relative url to resolve for client use.</param>
        /// <returns>The <paramref name="relativeUrl" /> after the "assembly=" portion has been expanded into an absolute
        /// URL relative to the server.</returns>
        protected string ResolveClientUrl(string relativeUrl)
        {
            // An empty path is rejected just like null, since there is nothing to resolve.
            if (string.IsNullOrEmpty(relativeUrl)) throw new ArgumentNullException("relativeUrl");
            // Resolution depends on the owning manager, so this fails until the resource has been
            // registered with one.
            if (this.ResourceManager == null) throw new InvalidOperationException("Scripter has not been set");

            // The manager, not this resource, decides which URL form applies for its version.
            return this.ResourceManager.ResolveUrl(relativeUrl);
        }

        /// <summary>
        /// Gets a list of compatible versions for this client Script.
        /// </summary>
        /// <remarks>
        /// Derived classes can decorate classes with <see cref="ResourceVersionAttribute"/> 
        /// declarations.  These versions do not need to contain 100% of defined versions, some may be
        /// altered to be more restrictive or more specific to a contained ClientScript object.
        /// 
        /// If you are defining a single simple script, you only need to declare a single <see cref="ResourceVersionAttribute"/>
        /// matching the version that the script supports.  "2.0" is assumed be compatible fro implicitly with "2.1" dependents except in 
        /// the case where a major lower version or a major.minor higher version is explicity declared on the derived type.
        /// 
        /// If you are defining a script that wraps other ClientScripts to do a merge, transformation or insertion of any type, 
        /// the values of this collection should represent an intersetion of the versions supported by the ClientScript objects that it 
        /// it may wrap.  The <see cref="DependentClientResource"/> collection allows you to define these internal scripts for purposes of
        /// dependency ordering and client resource compatibility checking.
        /// 
        /// If you are defining a script that merges, transforms or inserts the content of other ClientScript objects into 
        /// the same client request without further combining their definition (eg. a JavaScript combiner), you have to support
        /// the intersection of supported versions in a derived <see cref="ClientResource"/> object.
        /// 
        /// These values do not take into account other <see cref="VersionMappedClientResource"/> objects that may have
        /// lesser or greater support for various version.  The <see cref="CompatibleVersions"/> collection must not contain
        /// conflicting major versions.
        /// </remarks>
        public virtual IList<ResourceVersion> CompatibleVersions { get; private set; }

        /// <summary>
        /// Gets or sets the base script path for this ClientScript.
        /// </summary>
        /// <remarks>
        /// This value will be set on derived <see cref="ClientResource"/> objects by default from the <see cref="ClientResourceAttribute.ScriptPath" />.
        /// </remarks>
        public virtual string ResourcePath { get; set; }

        /// <summary>
        /// Gets or sets the name of this client script.
        /// </summary>
        /// <remarks>
        /// This value will be set on derived <see cref="ClientResource"/> objects by default from the <see cref="ClientResourceAttribute.Name" />.
        /// </remarks>
        public virtual string Name { get; set; }

        /// <summary>
        /// Falls back to the path when no name was given, and returns null if neither is set.
        /// </summary>
        public override string ToString()
        {
            // On a VersionMappedClientResource without a Name, this reads ResourcePath, which
            // throws unless a manager with a mapped target version is set.
            return this.Name ?? this.ResourcePath;
        }
    }
}
