using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Privobex.Web.Server
{
    /// <summary>
    /// Reads and changes the URL reservations of HTTP.SYS (httpapi.dll).
    /// </summary>
    /// <remarks>
    /// Each method throws a <see cref="Win32Exception"/> when HTTP.SYS refuses the call.
    /// </remarks>
    public static class HttpApi
    {
        private const uint HTTP_INITIALIZE_CONFIG = 2;
        private const int HttpServiceConfigUrlAclInfo = 2;
        private const int HttpServiceConfigQueryNext = 1;
        private const uint ERROR_INSUFFICIENT_BUFFER = 122;
        private const uint ERROR_NO_MORE_ITEMS = 259;

        [StructLayout(LayoutKind.Sequential)]
        private struct HTTPAPI_VERSION
        {
            public ushort Major, Minor;
        }

        /// <summary>
        /// Unicode matches the wide-character strings that httpapi.dll takes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct HTTP_SERVICE_CONFIG_URLACL_SET
        {
            public string UrlPrefix;
            public string StringSecurityDescriptor;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct HTTP_SERVICE_CONFIG_URLACL_QUERY
        {
            /// <summary>
            /// Enumeration works by index: with QueryNext, Token selects which reservation is
            /// returned.
            /// </summary>
            public int QueryDesc;
            public string UrlPrefix;
            public uint Token;
        }

        [DllImport("httpapi.dll")]
        private static extern uint HttpInitialize(HTTPAPI_VERSION version, uint flags, IntPtr reserved);

        [DllImport("httpapi.dll")]
        private static extern uint HttpTerminate(uint flags, IntPtr reserved);

        [DllImport("httpapi.dll")]
        private static extern uint HttpSetServiceConfiguration(IntPtr handle, int configId, ref HTTP_SERVICE_CONFIG_URLACL_SET configInfo, int configInfoLength, IntPtr overlapped);

        [DllImport("httpapi.dll")]
        private static extern uint HttpDeleteServiceConfiguration(IntPtr handle, int configId, ref HTTP_SERVICE_CONFIG_URLACL_SET configInfo, int configInfoLength, IntPtr overlapped);

        [DllImport("httpapi.dll")]
        private static extern uint HttpQueryServiceConfiguration(IntPtr handle, int configId, ref HTTP_SERVICE_CONFIG_URLACL_QUERY inputConfigInfo, int inputConfigInfoLength,
            IntPtr outputConfigInfo, int outputConfigInfoLength, out int returnLength, IntPtr overlapped);

        /// <summary>
        /// Gets every URL reservation of the machine.
        /// </summary>
        public static UrlReservation[] GetAllReservations()
        {
            var reservations = new List<UrlReservation>();
            Call(() =>
            {
                var query = new HTTP_SERVICE_CONFIG_URLACL_QUERY { QueryDesc = HttpServiceConfigQueryNext };
                while (true)
                {
                    int length;
                    // A first call without a buffer learns the size. ERROR_INSUFFICIENT_BUFFER
                    // means an entry exists at Token, and ERROR_NO_MORE_ITEMS ends the walk as a
                    // success, so a machine with no reservations gives an empty array. Any other
                    // result is thrown by Call.
                    uint result = HttpQueryServiceConfiguration(IntPtr.Zero, HttpServiceConfigUrlAclInfo, ref query, Marshal.SizeOf(query), IntPtr.Zero, 0, out length, IntPtr.Zero);
                    if (result != ERROR_INSUFFICIENT_BUFFER)
                        return result == ERROR_NO_MORE_ITEMS ? 0 : result;

                    IntPtr buffer = Marshal.AllocHGlobal(length);
                    try
                    {
                        result = HttpQueryServiceConfiguration(IntPtr.Zero, HttpServiceConfigUrlAclInfo, ref query, Marshal.SizeOf(query), buffer, length, out length, IntPtr.Zero);
                        if (result != 0)
                            return result;

                        // The strings point into the buffer, so they are copied out into managed
                        // strings before the finally block frees it.
                        var info = (HTTP_SERVICE_CONFIG_URLACL_SET)Marshal.PtrToStructure(buffer, typeof(HTTP_SERVICE_CONFIG_URLACL_SET));
                        reservations.Add(new UrlReservation(info.UrlPrefix, info.StringSecurityDescriptor));
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(buffer);
                    }
                    // Moves to the next index. The query is passed by ref, so the next call sees
                    // the new Token.
                    query.Token++;
                }
            });
            // If any call fails, Call throws and the reservations gathered so far are never
            // returned.
            return reservations.ToArray();
        }

        /// <summary>
        /// Reserves a URL for the accounts of <paramref name="reservation"/>.
        /// </summary>
        public static void ReserveUrl(UrlReservation reservation)
        {
            var info = new HTTP_SERVICE_CONFIG_URLACL_SET { UrlPrefix = reservation.Url, StringSecurityDescriptor = reservation.ToSddl() };
            Call(() => HttpSetServiceConfiguration(IntPtr.Zero, HttpServiceConfigUrlAclInfo, ref info, Marshal.SizeOf(info), IntPtr.Zero));
        }

        /// <summary>
        /// Deletes the reservation of a URL.
        /// </summary>
        public static void DeleteReservation(string url)
        {
            // Deleting needs only the prefix, so the descriptor is left null.
            var info = new HTTP_SERVICE_CONFIG_URLACL_SET { UrlPrefix = url };
            Call(() => HttpDeleteServiceConfiguration(IntPtr.Zero, HttpServiceConfigUrlAclInfo, ref info, Marshal.SizeOf(info), IntPtr.Zero));
        }

        // runs a configuration call between HttpInitialize and HttpTerminate, and throws the error it returns
        private static void Call(Func<uint> call)
        {
            // HTTP.SYS configuration calls must run inside this pair. Version 1.0 is requested,
            // and HttpTerminate takes the same flag that initialized it.
            uint result = HttpInitialize(new HTTPAPI_VERSION { Major = 1 }, HTTP_INITIALIZE_CONFIG, IntPtr.Zero);
            if (result == 0)
            {
                // A failed HttpInitialize skips the call, and its own error is thrown. The result
                // of HttpTerminate is ignored, so the error reported is always the first one.
                try { result = call(); }
                finally { HttpTerminate(HTTP_INITIALIZE_CONFIG, IntPtr.Zero); }
            }

            if (result != 0)
                throw new Win32Exception((int)result);
        }
    }
}
