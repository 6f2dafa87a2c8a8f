using System;

namespace Privobex.BuildMaster.Web
{
    /// <summary>
    /// An exception thrown on the other side of a proxy, known here by the name of its type.
    /// </summary>
    public class ProxiedException : Exception
    {
        /// <summary>
        /// Keeps only the remote type's name and message, with no inner exception or remote stack
        /// trace.
        /// </summary>
        public ProxiedException(string originalExceptionType, string message)
            : base(message)
        {
            this.OriginalExceptionType = originalExceptionType;
        }

        public string OriginalExceptionType { get; private set; }
    }
}
