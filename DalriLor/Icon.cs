using System;
using System.IO;

namespace DalriLor
{
    /// <summary>
    /// An icon of one of DalriLor's embedded icon sets, whose images are available in several sizes.
    /// </summary>
    public abstract class Icon
    {
        /// <summary>
        /// Gets the icon of the F3Silk set at <paramref name="path"/>.
        /// </summary>
        public static Icon GetF3SilkIcon(string path)
        {
            // Each call creates a new icon object; nothing is cached, so two calls with the same
            // path give two distinct instances.
            return new EmbeddedF3SilkIcon(path);
        }

        /// <summary>
        /// Gets the icon of the Virtuallnk set at <paramref name="path"/>.
        /// </summary>
        public static Icon GetVirtuallnkIcon(string path)
        {
            return new EmbeddedVirtuallnkIcon(path);
        }

        /// <summary>
        /// When overridden in a derived class, returns the name of the embedded resource that holds the image of the given size.
        /// </summary>
        protected abstract string GetResourceName(IconDimensions dimensions);

        /// <summary>
        /// Opens the image of this icon at the given size.
        /// </summary>
        /// <exception cref="FileNotFoundException">The icon has no image of that size.</exception>
        public Stream OpenImage(IconDimensions dimensions)
        {
            string resourceName = this.GetResourceName(dimensions);
            // The resource is looked up in the assembly that defines Icon, not in the derived
            // class's assembly, so every set's images must be embedded here.
            Stream stream = typeof(Icon).Assembly.GetManifestResourceStream(resourceName);
            // GetManifestResourceStream returns null, rather than throwing, for an unknown name.
            if (stream == null)
                throw new FileNotFoundException("No icon image is embedded as " + resourceName + ".", resourceName);

            // The caller owns the returned stream and must dispose it.
            return stream;
        }
    }
}
