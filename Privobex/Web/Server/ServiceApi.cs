using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Privobex.Web.Server
{
    /// <summary>
    /// Installs and removes Windows services through the Service Control Manager (advapi32.dll).
    /// </summary>
    /// <remarks>
    /// Each method throws a <see cref="Win32Exception"/> when the Service Control Manager refuses the call.
    /// </remarks>
    public static class ServiceApi
    {
        private const uint SC_MANAGER_ALL_ACCESS = 0xF003F;
        private const uint SERVICE_ALL_ACCESS = 0xF01FF;
        private const uint SERVICE_WIN32_OWN_PROCESS = 0x10;
        private const uint SERVICE_AUTO_START = 2;
        private const uint SERVICE_ERROR_NORMAL = 1;
        private const uint SERVICE_CONFIG_DESCRIPTION = 1;
        private const uint SERVICE_STOPPED = 1;

        [StructLayout(LayoutKind.Sequential)]
        private struct SERVICE_STATUS
        {
            public uint dwServiceType, dwCurrentState, dwControlsAccepted, dwWin32ExitCode, dwServiceSpecificExitCode, dwCheckPoint, dwWaitHint;
        }

        /// <summary>
        /// Ansi matches the "A" entry points, so characters outside the system's ANSI code page
        /// cannot pass through unchanged.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct SERVICE_DESCRIPTION
        {
            public string lpDescription;
        }

        /// <summary>
        /// SetLastError lets the parameterless Win32Exception in Check pick up the error code of
        /// this call.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "OpenSCManagerA", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern IntPtr NativeOpenSCManager(string machineName, string databaseName, uint desiredAccess);

        [DllImport("advapi32.dll", EntryPoint = "CreateServiceA", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern IntPtr NativeCreateService(IntPtr scManager, string serviceName, string displayName, uint desiredAccess, uint serviceType,
            uint startType, uint errorControl, string binaryPathName, string loadOrderGroup, IntPtr tagId, string dependencies, string serviceStartName, string password);

        [DllImport("advapi32.dll", EntryPoint = "OpenServiceA", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern IntPtr NativeOpenService(IntPtr scManager, string serviceName, uint desiredAccess);

        [DllImport("advapi32.dll", EntryPoint = "ChangeServiceConfig2A", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern bool NativeChangeServiceConfig2(IntPtr service, uint infoLevel, ref SERVICE_DESCRIPTION info);

        [DllImport("advapi32.dll", EntryPoint = "QueryServiceStatus", SetLastError = true)]
        private static extern bool NativeQueryServiceStatus(IntPtr service, out SERVICE_STATUS status);

        [DllImport("advapi32.dll", EntryPoint = "DeleteService", SetLastError = true)]
        private static extern bool NativeDeleteService(IntPtr service);

        [DllImport("advapi32.dll", EntryPoint = "CloseServiceHandle", SetLastError = true)]
        private static extern bool NativeCloseServiceHandle(IntPtr handle);

        /// <summary>
        /// Opens the Service Control Manager of this machine.
        /// </summary>
        public static IntPtr OpenSCManager()
        {
            // Null machine and database names mean the local machine and its active service
            // database.
            return Check(NativeOpenSCManager(null, null, SC_MANAGER_ALL_ACCESS));
        }

        /// <summary>
        /// Creates a service that starts automatically in its own process and returns its handle.
        /// </summary>
        /// <param name="dependencies">The names of the services it depends upon, or null.</param>
        public static IntPtr CreateService(IntPtr scManager, string name, string displayName, string binaryPathAndArguments, string user, string password, string[] dependencies)
        {
            // The dependency list is double-null-terminated: {"A", "B"} becomes "A\0B\0", and the
            // marshaller adds the final terminator. Null means no dependencies.
            string dependencyList = dependencies == null ? null : string.Join("\0", dependencies) + "\0";
            // A null user makes the service run as LocalSystem. No load order group or tag is
            // used.
            return Check(NativeCreateService(scManager, name, displayName, SERVICE_ALL_ACCESS, SERVICE_WIN32_OWN_PROCESS, SERVICE_AUTO_START,
                SERVICE_ERROR_NORMAL, binaryPathAndArguments, null, IntPtr.Zero, dependencyList, user, password));
        }

        /// <summary>
        /// Sets the text shown as the service's description. Throws Win32Exception if the call
        /// fails.
        /// </summary>
        public static void ChangeServiceDescription(IntPtr service, string description)
        {
            var info = new SERVICE_DESCRIPTION { lpDescription = description };
            Check(NativeChangeServiceConfig2(service, SERVICE_CONFIG_DESCRIPTION, ref info));
        }

        public static IntPtr OpenService(IntPtr scManager, string name)
        {
            return Check(NativeOpenService(scManager, name, SERVICE_ALL_ACCESS));
        }

        /// <summary>
        /// Only SERVICE_STOPPED counts, so start-pending and stop-pending services read as not
        /// stopped.
        /// </summary>
        public static bool IsStopped(IntPtr service)
        {
            SERVICE_STATUS status;
            Check(NativeQueryServiceStatus(service, out status));
            return status.dwCurrentState == SERVICE_STOPPED;
        }

        /// <summary>
        /// The service is only marked for deletion. It is removed once it has stopped and all
        /// handles to it are closed.
        /// </summary>
        public static void DeleteService(IntPtr service)
        {
            Check(NativeDeleteService(service));
        }

        /// <summary>
        /// Handles from OpenSCManager, OpenService and CreateService are plain IntPtrs that the
        /// caller must close here.
        /// </summary>
        public static void CloseServiceHandle(IntPtr handle)
        {
            Check(NativeCloseServiceHandle(handle));
        }

        /// <summary>
        /// Throws right after the call, before any other call can overwrite the last error.
        /// </summary>
        private static IntPtr Check(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
                throw new Win32Exception();
            return handle;
        }

        private static void Check(bool succeeded)
        {
            if (!succeeded)
                throw new Win32Exception();
        }
    }
}
