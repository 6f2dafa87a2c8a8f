using System.Linq;
using System.Web;

namespace Privobex.Web.HttpArgs
{
    /// <summary>
    /// Represents an argument that is provided through the Form of a 
    /// Request that uses the <see cref="System.Web.UI.HtmlControls.HtmlForm.Method">'POST'</see> method.
    /// </summary>
    /// <remarks>
    /// <i>
    /// Requires <see cref="System.Security.Permissions.AspNetHostingPermissionAttribute"/><br />
    /// Inherits permission requirements from <see cref="HttpArgument&lt;T&gt;"/>.
    /// </i>
    /// </remarks>
    public abstract class FormArgument<T>
        : HttpArgument<T>
    {
        /// <summary>
        /// Reads only the posted form collection; an absent field gives null, which is treated as
        /// missing or default.
        /// </summary>
        protected override string GetStringValue(System.Web.HttpContext context)
        {
            return context.Request.Form[this.ArgumentName];
        }
    }
}
