/*
 * Starts as a Windows service when "/s" is present, and otherwise hands the arguments to the
 * console framework, which dispatches to one of six actions. Actions that change the system first
 * check for administrator rights. When those are missing, they relaunch this executable with the
 * "runas" verb, forwarding the action name and the urls, user, domain and password values, and
 * return the child's exit code. The urls value is a semicolon-separated list. Failures return -1
 * for missing input, -2 when an operation fails and -3 when elevation cannot be started.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Privobex.ConsoleUtilities;
using Privobex.Web.Server;
using System.ServiceProcess;

namespace Privobex.ProGet.WebServer
{
    /// <summary>
    /// Main entry point for the web server.
    /// </summary>
    public sealed class Program : ConsoleApplicationBase
    {
        #region Main Entry

        /// <summary>
        /// The entry point for the web server.
        /// </summary>
        /// <param name="args">The arguments for the web server.</param>
        /// <returns>The results of invoking the web server.</returns>
        public static int Main(string[] args)
        {
            // "/s" must match an argument exactly; the service command line written by Install
            // supplies it together with the quoted /urls= argument.
            if (args.Contains("/s"))
            {
                string urls = args.Where(a => a.StartsWith("/urls=", StringComparison.OrdinalIgnoreCase)).First().Substring("/urls=".Length).Trim();
                string[] urlArray = urls.Split(new char[]{';'}, StringSplitOptions.RemoveEmptyEntries);
                var service = new ProGetWebServer(urlArray);
                ServiceBase.Run(service);
                // ServiceBase.Run blocks until the service stops, so ExitCode is read after the
                // service has finished.
                return service.ExitCode;
            }
            else
                return RunConsoleApplication<Program>(args);
        }

        #endregion

        #region Console Overrides

        /// <summary>
        /// Retrieves an array of actions that are supported by the console application.
        /// </summary>
        /// <returns>An array of console actions.</returns>
        protected override ConsoleAction[] GetActions()
        {
            // Checked once so that each system-changing action's description carries the
            // "*Requires elevation*" note only when the current process lacks administrator
            // rights.
            bool elevate = IsRunningAsAdmin();

            return new ConsoleAction[]
            {
                new ConsoleAction("Run", "Runs the Web Server interactively.", this.RunInteractively),
                new ConsoleAction("Install", "Installs the Web Server as a Windows Service." + (elevate ? "" : " *Requires elevation*"), this.Install),
                new ConsoleAction("Uninstall", "Uninstalls the Web Server Windows Service." +  (elevate ? "" : " *Requires elevation*"), this.Uninstall),
                new ConsoleAction("ListReservations", "Displays the URL reservations in the system.", this.ListReservations),
                new ConsoleAction("ReserveUrls", "Reserves one or more URL's with HTTP.SYS." +  (elevate ? "" : " *Requires elevation*"), this.ReserveUrls),
                new ConsoleAction("DeleteReservations", "Deletes one or more URL reservations." +  (elevate ? "" : " *Requires elevation*"), this.DeleteReservations)
            };
        }

        protected override ConsoleArgument[] GetArguments()
        {
            // Each argument defaults to an empty string, and the actions treat an empty value as
            // not supplied.
            return new ConsoleArgument[]
            {
                new ConsoleArgument<string>("urls", "URL reservations to associate with the service.", string.Empty),
                new ConsoleArgument<string>("user", "User account for installing the service or making URL reservations.", string.Empty),
                new ConsoleArgument<string>("domain", "Domain of the user account for installing the service or making URL reservations.", string.Empty),
                new ConsoleArgument<string>("password", "Password for user account. Used when installing the service.", string.Empty)
            };
        }

        #endregion

        #region Public Actions

        private static bool IsRunningAsAdmin()
        {
            var currentIdentity = WindowsIdentity.GetCurrent();
            return new WindowsPrincipal(currentIdentity).IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Builds the child's command line from the action name plus all four argument values, so
        /// the elevated process repeats the same action with the same input.
        /// </summary>
        private int Elevate(string command)
        {
            Console.WriteLine("Requesting elevation...");
            var args = new StringBuilder();
            args.Append(command);
            args.Append(' ');
            args.AppendFormat("/urls=\"{0}\"", this.Args("urls").GetValue());
            args.AppendFormat(" /user=\"{0}\"", this.Args("user").GetValue());
            args.AppendFormat(" /domain=\"{0}\"", this.Args("domain").GetValue());
            args.AppendFormat(" /password=\"{0}\"", this.Args("password").GetValue());

            try
            {
                // UseShellExecute must be true for the "runas" verb to raise the elevation prompt;
                // the child runs this same executable in the same working directory.
                var process = Process.Start(new ProcessStartInfo
                {
                    UseShellExecute = true,
                    FileName = typeof(Program).Assembly.Location,
                    WorkingDirectory = Environment.CurrentDirectory,
                    Verb = "runas",
                    Arguments = args.ToString()
                });

                // Waiting makes the elevated child's exit code this action's result.
                process.WaitForExit();
                return process.ExitCode;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Unable to elevate: {0}", ex.Message);
                // Declining the elevation prompt also lands here, because Process.Start throws
                // when the user cancels.
                return -3;
            }
        }

        private int RunInteractively()
        {
            Console.WriteLine();
            Console.WriteLine("Interactive Mode");
            Console.WriteLine("Press CTRL+C to quit.");
            try
            {
                ProGetWebServer.RunInteractively(this.Args("urls").GetValue().Split(new char[]{';'}, StringSplitOptions.RemoveEmptyEntries));
            }
            catch
            {
                return -2; // the web server did not start; why is written
            }
            // The handler is attached only after a successful start. Setting e.Cancel keeps the
            // runtime from ending the process, so the loop below sees IsRunning turn false and
            // returns 0.
            Console.CancelKeyPress += (s, e) =>
                {
                    Console.WriteLine("CANCEL detected. Stopping...");
                    ProGetWebServer.ServiceStop();
                    Console.WriteLine("Stopped.");
                    e.Cancel = true;
                };
            // Polls every 100 ms; the loop also ends if the server stops for any other reason.
            while (ProGetWebServer.IsRunning)
            {
                Thread.Sleep(100);
            }
            return 0;
        }

        private int Install()
        {
            // The URL is validated before the administrator check, so a missing URL fails with -1
            // without raising an elevation prompt.
            string url = (this.Args("urls").GetValue() ?? "").Trim();
            if (string.IsNullOrEmpty(url))
            {
                Console.Error.WriteLine("URL must be specified.");
                return -1;
            }

            if (!IsRunningAsAdmin())
                return this.Elevate("Install");

            string serviceName = ProGetWebServer.GetServiceName();
            string friendlyName = ProGetWebServer.GetFriendlyServiceName();
            string serviceDescription = ProGetWebServer.GetServiceDescription();
            string user = (this.Args("user").GetValue() ?? "").Trim();
            // An empty user means the service runs as NetworkService, and that same account
            // receives the temp-directory permissions below.
            if (string.IsNullOrEmpty(user))
                user = "NetworkService";
            string domain = (this.Args("domain").GetValue() ?? "").Trim();
            // strip machine name if it is present
            if (domain == "." || string.Equals(domain, Environment.MachineName, StringComparison.OrdinalIgnoreCase))
                domain = "";

            // Unlike the other values, the password is not trimmed or defaulted and is passed to
            // CreateService as given.
            string password = this.Args("password").GetValue();

            Console.WriteLine("Installing {0} service...", serviceName);
            IntPtr hScManager = IntPtr.Zero;
            IntPtr hService = IntPtr.Zero;
            // InitializeASPNET reports its own failures and returns normally, so installation
            // continues even if the temp directory or web.config could not be prepared. Only a
            // Win32Exception becomes -2 here.
            try
            {
                // grant the user the right to use ASP.NET
                InitializeASPNET(new NTAccount(domain, user));

                // create the service
                hScManager = ServiceApi.OpenSCManager();
                hService = ServiceApi.CreateService(hScManager, serviceName, friendlyName + " (" + serviceName + ")", string.Format("\"{0}\" /s \"/urls={1}\"", typeof(Program).Assembly.Location, url), user, password, null);
                ServiceApi.ChangeServiceDescription(hService, serviceDescription);
            }
            catch (Win32Exception ex)
            {
                Console.Error.WriteLine("Unable to install service: {0}", ex.Message);
                return -2;
            }
            finally
            {
                // Both handles are closed whether or not creation succeeded, and each close has
                // its own try so one failing close cannot skip the other.
                try { if (hScManager != IntPtr.Zero) ServiceApi.CloseServiceHandle(hScManager); } catch { }
                try { if (hService != IntPtr.Zero) ServiceApi.CloseServiceHandle(hService); } catch { }
            }

            Console.WriteLine("Service installed.");
            Console.WriteLine();
            return 0;
        }

        private int Uninstall()
        {
            if (!IsRunningAsAdmin())
                return this.Elevate("Uninstall");

            Console.WriteLine("Uninstalling service... ");
            IntPtr hScManager = IntPtr.Zero;
            IntPtr hService = IntPtr.Zero;
            try
            {
                // uninstall the service that is running
                hScManager = ServiceApi.OpenSCManager();
                hService = ServiceApi.OpenService(hScManager, ProGetWebServer.GetServiceName());
                // A service that is not stopped is left in place and -2 is returned; the finally
                // block still closes both handles.
                if (ServiceApi.IsStopped(hService))
                    ServiceApi.DeleteService(hService);
                else
                {
                    Console.WriteLine("Cannot remove service unless it's stopped.");
                    return -2;
                }
            }
            catch (Win32Exception ex)
            {
                Console.WriteLine("Unable to uninstall service: {0}", ex.Message);
                return -2;
            }
            finally
            {
                try { if (hScManager != IntPtr.Zero) ServiceApi.CloseServiceHandle(hScManager); } catch { }
                try { if (hService != IntPtr.Zero) ServiceApi.CloseServiceHandle(hService); } catch { }
            }

            Console.WriteLine("Service removed.");
            Console.WriteLine();
            return 0;
        }

        private int ListReservations()
        {
            // Runs without an administrator check and prints each reservation through its string
            // form.
            var reservations = HttpApi.GetAllReservations();
            Console.WriteLine("All URL reservations on {0}:", Environment.MachineName);
            foreach (var reservation in reservations)
                Console.WriteLine(reservation);
            Console.WriteLine();
            return 0;
        }

        private int ReserveUrls()
        {
            string url = (this.Args("urls").GetValue() ?? "").Trim();
            if (string.IsNullOrEmpty(url))
            {
                Console.Error.WriteLine("URL must be specified to make a reservation.");
                return -1;
            }

            if (!IsRunningAsAdmin())
                return this.Elevate("ReserveUrls");

            string user = (this.Args("user").GetValue() ?? "").Trim();
            if (string.IsNullOrEmpty(user))
                user = "NETWORK SERVICE"; // use the 'NETWORK SERVICE' account to match the service's default account

            string domain = (this.Args("domain").GetValue() ?? "").Trim();

            UrlReservationAccount reservationUser;
            UrlReservation reservation;
            try
            {
                // The account is built once before the loop, so an unusable user or domain ends
                // the action with -2 before any URL is reserved.
                reservationUser = new UrlReservationAccount(domain, user);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Unabled to parse user name into SID: {0}", ex.Message);
                return -2;
            }

            bool errored = false;

            // process each delimited URL
            foreach (string s in url.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                try
                {
                    // Each reservation grants access to the single account built above.
                    reservation = new UrlReservation(s, new UrlReservationAccount[] { reservationUser });
                    HttpApi.ReserveUrl(reservation);
                    Console.WriteLine("Reserved {0}", reservation);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("Error reserving URL: {0}", ex.Message);
                    errored = true;
                }
            }

            Console.WriteLine();

            return errored ? -2 : 0;
        }

        private int DeleteReservations()
        {
            string url = (this.Args("urls").GetValue() ?? "").Trim();
            if (string.IsNullOrEmpty(url))
            {
                Console.Error.WriteLine("URL to delete must be specified.");
                return -1;
            }

            if (!IsRunningAsAdmin())
                return this.Elevate("DeleteReservations");

            // Follows the same pattern as ReserveUrls: every URL is attempted, and any failure
            // makes the result -2.
            bool errored = false;

            // process each delimited URL
            foreach (string s in url.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                try
                {
                    // Deletes by URL string alone, with no account involved.
                    HttpApi.DeleteReservation(s);
                    Console.WriteLine("Deleted {0}", s);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("Error deleting reservation: {0}", ex.Message);
                    errored = true;
                }
            }

            Console.WriteLine();

            return errored ? -2 : 0;
        }

        private static void InitializeASPNET(IdentityReference identity)
        {
            // Resolves under the common application data folder, e.g.
            // C:\ProgramData\ProGet\Temporary ASP.NET Files on a typical system.
            string tempFilesDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ProGet", "Temporary ASP.NET Files");

            // Create the temp directory, set permissions
            try
            {
                // CreateDirectory does nothing when the directory already exists, so a repeated
                // install reuses it.
                Directory.CreateDirectory(tempFilesDir);
                var acl = Directory.GetAccessControl(tempFilesDir);
                // Two allow rules give the identity read/execute and write access on the
                // directory. Any failure in this block prints a message and skips the web.config
                // edit.
                acl.AddAccessRule(new FileSystemAccessRule(identity, FileSystemRights.ReadAndExecute, AccessControlType.Allow));
                acl.AddAccessRule(new FileSystemAccessRule(identity, FileSystemRights.Write, AccessControlType.Allow));
                Directory.SetAccessControl(tempFilesDir, acl);
            }
            catch
            {
                Console.Error.WriteLine("Unable to create {0}", tempFilesDir);
                return;
            }

            // configure the web.config to point to that temp directory
            string webConfigPath = Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), "..", "WebApp", "web.config");
            // Reaches the same WebApp folder as GetCanonicalWebAppPath, but starts from the
            // assembly's location rather than the AppDomain base directory.
            webConfigPath = Path.GetFullPath(webConfigPath);
            try
            {
                // Clears only the read-only attribute and keeps the others, so Save can overwrite
                // the file.
                File.SetAttributes(webConfigPath, File.GetAttributes(webConfigPath) & ~FileAttributes.ReadOnly);
                XDocument doc = XDocument.Load(webConfigPath);
                // If configuration, system.web or compilation is missing, Element returns null,
                // and the resulting exception is caught below and reported.
                var compilation = doc.Element("configuration").Element("system.web").Element("compilation");
                // SetAttributeValue adds tempDirectory or replaces an existing value.
                compilation.SetAttributeValue("tempDirectory", tempFilesDir);
                doc.Save(webConfigPath);
            }
            catch
            {
                Console.Error.WriteLine("Unable to edit {0}", webConfigPath);
            }
        }

        #endregion
    }
}
