/*
 * Turns a requested icon size into an embedded resource name under the F3Silk prefix, using one
 * fixed base path per instance.
 */
namespace DalriLor
{
    internal sealed class EmbeddedF3SilkIcon : Icon
    {
        private readonly string _BaseResourcePath;

        public EmbeddedF3SilkIcon(string baseResourcePath)
        {
            _BaseResourcePath = baseResourcePath;
        }

        protected override string GetResourceName(IconDimensions dimensions)
        {
            // Height comes before width, so height 16, width 32 and base "a.png" give
            // "F3Silk/16x32/a.png".
            return string.Format("F3Silk/{0}x{1}/{2}", dimensions.Height, dimensions.Width, _BaseResourcePath);
        }
    }
}
