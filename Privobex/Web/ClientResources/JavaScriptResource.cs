using System.Web.UI;

namespace Privobex.Web.ClientResources
{
    /// <summary>
    /// Represents a client script for use in rendering a page output that is a JavaScript client script.
    /// </summary>
    public sealed class JavaScriptResource : ClientResource
    {
        protected internal override void Render(HtmlTextWriter writer)
        {
            // The resolved URL is HTML-encoded because it is written inside a double-quoted src
            // attribute.
            writer.WriteLine("<script type=\"text/javascript\" src=\"{0}\"></script>", System.Web.HttpUtility.HtmlEncode(this.ResolveClientUrl(ResourcePath)));
        }
    }
}
