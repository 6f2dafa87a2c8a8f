/*
 * Carries the request's HttpContext to HttpArgument Initialize and Validate handlers.
 */
using System;
using System.Web;

namespace Privobex.Web.HttpArgs
{
    public sealed class HttpArgumentValidationEventArgs
        : EventArgs
    {
        public HttpContext Context { get; internal set; }
    }
}
