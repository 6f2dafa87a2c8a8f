using System;

namespace Privobex.Web.HttpArgs
{
    /// <summary>
    /// Thrown when a required <see cref="HttpArgument"/> is missing from the request.
    /// </summary>
    public sealed class HttpArgumentMissingException : Exception
    {
        public HttpArgumentMissingException(HttpArgument argument)
            : base("The required argument \"" + argument.ArgumentName + "\" is missing.")
        {
            this.Argument = argument;
        }

        public HttpArgument Argument { get; private set; }
    }
}
