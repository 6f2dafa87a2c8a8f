using System.Linq;
using System.Web;

namespace Privobex.Web.HttpArgs
{
    /// <summary>
    /// Represents an argument in a request that is implied to be in the URL.
    /// </summary>
    /// <remarks>
    /// <para>
    /// A query string argument is one that appears after the '?' of the request URL,
    /// such as <c>Execute.aspx?pr=2&amp;p=2&amp;am=5&amp;a=73</c>.
    /// </para>
    /// <para>
    /// <i>Inherits security permissions from <see cref="HttpArgument&lt;T&gt;"/>.</i>
    /// </para>
    /// </remarks>
    public abstract class QueryStringArgument<T>
        : HttpArgument<T>
    {
        /// <summary>
        /// Reads only the URL query string, e.g. ArgumentName "p" on Execute.aspx?pr=2&amp;p=2
        /// yields "2"; an absent key gives null.
        /// </summary>
        protected override string GetStringValue(System.Web.HttpContext context)
        {
            return context.Request.QueryString[this.ArgumentName];
        }
    }
}
