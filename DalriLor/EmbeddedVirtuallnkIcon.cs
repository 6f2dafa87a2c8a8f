/*
 * Turns a requested icon size into an embedded resource name under the Virtuallnk prefix, using
 * one fixed base path per instance.
 */
namespace DalriLor
{
    internal sealed class EmbeddedVirtuallnkIcon : Icon
    {
        private readonly string _BaseResourcePath;

        public EmbeddedVirtuallnkIcon(string baseResourcePath)
        {
            _BaseResourcePath = baseResourcePath;
        }

        protected override string GetResourceName(IconDimensions dimensions)
        {
            // Height is written first, so height 24, width 48 and base "b.png" give
            // "Virtuallnk/24x48/b.png".
            return string.Format("Virtuallnk/{0}x{1}/{2}", dimensions.Height, dimensions.Width, _BaseResourcePath);
        }
    }
}
