using System;
using System.Reflection;

namespace Privobex
{
    /// <summary>
    /// Settings of the TalroVel library for the application that uses it.
    /// </summary>
    public static class TalroVel
    {
        private static string applicationName;

        /// <summary>
        /// Gets or sets the name of the application, used as the trace and event source name;
        /// by default the name of the entry assembly.  Never empty.
        /// </summary>
        public static string ApplicationName
        {
            get
            {
                // An empty name set through the setter counts as unset, so the getter falls back
                // and never returns an empty string.
                if (!string.IsNullOrEmpty(applicationName))
                    return applicationName;

                // GetEntryAssembly returns null when the process was started by unmanaged code, so
                // the fixed name is used instead.
                var entryAssembly = Assembly.GetEntryAssembly();
                return entryAssembly != null ? entryAssembly.GetName().Name : "TalroVel";
            }
            set { applicationName = value; }
        }
    }
}
