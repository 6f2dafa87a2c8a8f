using System;
using System.Web.UI;
using System.Collections.Generic;
using System.Web;

namespace Privobex.Web.ClientResources
{
    /// <summary>
    /// Represents a client resource that depends upon other client resources.
    /// </summary>
    public class DependentClientResource : ClientResource
    {
        /// <summary>
        /// Initializes a new <see cref="DependentClientResource"/> instance with the provided dependent <see cref="ClientResource" />.
        /// </summary>
        /// <param name="wrappedResource">The dependent <see cref="ClientResource" />.</param>
        public DependentClientResource(ClientResource wrappedResource)
        {
            // Refusing nested wrappers means Register only ever has to unwrap one level.
            if (wrappedResource is DependentClientResource)
                throw new ArgumentException("wrappedResource cannot be a DependentClientResource", "wrappedResource");

            this.WrappedResource = wrappedResource;
            this.Dependencies = new List<ClientResource>();
        }

        /// <summary>
        /// Gets a collection that contains <see cref="ClientResource">ClientResources</see> that are needed by the parent.
        /// </summary>
        public List<ClientResource> Dependencies { get; private set; }

        /// <summary>
        /// Path, name and versions forward to the wrapped resource, so Register judges a wrapper's
        /// compatibility exactly as it would the wrapped resource's.
        /// </summary>
        public override string ResourcePath
        {
            get { return this.WrappedResource.ResourcePath; }
            set { this.WrappedResource.ResourcePath = value; }
        }

        public override string Name
        {
            get
            {
                return this.WrappedResource.Name;
            }
            set
            {
                this.WrappedResource.Name = value;
            }
        }

        public override IList<ResourceVersion> CompatibleVersions
        {
            get { return this.WrappedResource.CompatibleVersions; }
        }

        internal ClientResource WrappedResource { get; private set; }

        /// <summary>
        /// <b>Cannot</b> be called.
        /// </summary>
        protected internal override void Render(HtmlTextWriter writer)
        {
            // ClientResourceManager never stores a wrapper, only its dependencies and its wrapped
            // resource, so this is never reached through it.
            throw new InvalidOperationException("Cannot directly render");
        }
    }

    /// <summary>
    /// Creates T through its parameterless constructor. A T that is itself a
    /// DependentClientResource makes the base constructor throw ArgumentException.
    /// </summary>
    public sealed class DependentClientResource<T>
        : DependentClientResource where T : ClientResource, new()
    {
        public DependentClientResource()
            : base(new T())
        { }
    }
}
