using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Principal;
using Privobex.Web.Server;
using Xunit;

namespace Privobex.Tests
{
    // one class: the stand-ins' folder is a setting of the whole process
    public class WindowsApiTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own instance, so each test starts with a fresh empty folder.
        /// </summary>
        private readonly string stubsDir = Path.Combine(Path.GetTempPath(), "stubs" + Guid.NewGuid().ToString("N"));

        public WindowsApiTests()
        {
            Directory.CreateDirectory(this.stubsDir);
            // Each constructor points the process-wide variable at its own folder before its test
            // runs.
            Environment.SetEnvironmentVariable("PRIVOBEX_STUBS_DIR", this.stubsDir);
        }

        public void Dispose()
        {
            Directory.Delete(this.stubsDir, true);
        }

        [Fact]
        public void ServicesAreCreatedOpenedAndDeleted()
        {
            IntPtr manager = ServiceApi.OpenSCManager();
            // The service record is written as one Key=Value line per setting. The description set
            // afterwards is appended last.
            IntPtr created = ServiceApi.CreateService(manager, "TESTSRV", "Test (TESTSRV)", "\"/opt/srv.exe\" /s", "NetworkService", null, null);
            ServiceApi.ChangeServiceDescription(created, "Serves tests.");
            ServiceApi.CloseServiceHandle(created);
            Assert.Equal(
                new[] { "DisplayName=Test (TESTSRV)", "BinaryPathName=\"/opt/srv.exe\" /s", "ServiceStartName=NetworkService", "Description=Serves tests." },
                File.ReadAllLines(Path.Combine(this.stubsDir, "services", "TESTSRV")));
            // Creating a second service with the same name fails, even with different arguments.
            Assert.Throws<Win32Exception>(() => ServiceApi.CreateService(manager, "TESTSRV", "Again", "x", null, null, new[] { "Other" }));

            IntPtr service = ServiceApi.OpenService(manager, "TESTSRV");
            Assert.True(ServiceApi.IsStopped(service));
            ServiceApi.DeleteService(service);
            ServiceApi.CloseServiceHandle(service);
            // After DeleteService the name can no longer be opened, and the native code is 1060.
            var missing = Assert.Throws<Win32Exception>(() => ServiceApi.OpenService(manager, "TESTSRV"));
            Assert.Equal(1060, missing.NativeErrorCode);
            ServiceApi.CloseServiceHandle(manager);
        }

        [Fact]
        public void UrlsAreReservedListedAndDeleted()
        {
            var account = new UrlReservationAccount("NT AUTHORITY", "NETWORK SERVICE");
            HttpApi.ReserveUrl(new UrlReservation("http://+:8624/", new[] { account }));
            // An account with an empty domain is listed by its name alone.
            HttpApi.ReserveUrl(new UrlReservation("http://localhost:8625/app/", new[] { account, new UrlReservationAccount("", "Everyone") }));

            Assert.Equal(
                new[] { "http://+:8624/ (NT AUTHORITY\\NETWORK SERVICE)", "http://localhost:8625/app/ (NT AUTHORITY\\NETWORK SERVICE, Everyone)" },
                HttpApi.GetAllReservations().Select(r => r.ToString()));
            Assert.Throws<Win32Exception>(() => HttpApi.ReserveUrl(new UrlReservation("http://+:8624/", new[] { account })));

            HttpApi.DeleteReservation("http://+:8624/");
            Assert.Equal(new[] { "http://localhost:8625/app/" }, HttpApi.GetAllReservations().Select(r => r.Url));
            // Deleting a reservation that is already gone fails with native code 2.
            var missing = Assert.Throws<Win32Exception>(() => HttpApi.DeleteReservation("http://+:8624/"));
            Assert.Equal(2, missing.NativeErrorCode);

            // Account names are resolved when the account is constructed, so an unknown name
            // throws there.
            Assert.Throws<IdentityNotMappedException>(() => new UrlReservationAccount("", "no-such-user-here"));
        }
    }
}
