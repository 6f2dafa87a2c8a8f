using Privobex.Diagnostics;

namespace Privobex.BuildMaster.Diagnostics
{
    /// <summary>
    /// BuildMaster's diagnostic log: written through the library's <see cref="Tracer"/>.
    /// </summary>
    public static class Logger
    {
        public static void Debug(string message)
        {
            Tracer.Debug(message);
        }

        /// <summary>
        /// The format and the arguments are passed to Tracer.Debug unchanged.
        /// </summary>
        public static void Debug(string format, params object[] args)
        {
            Tracer.Debug(format, args);
        }
    }
}
