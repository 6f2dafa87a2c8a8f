/*
 * Hosts the web application either as a Windows service or for a console caller, with both paths
 * sharing one static server instance. RunInteractively builds a configuration from the URL list
 * and the WebApp folder one level above the base directory, then creates and starts the server.
 * ServiceStop stops that server and IsRunning reports on it. OnStart and OnStop route the service
 * control manager's calls into these same static methods.
 */
using System;
using System.ServiceProcess;
using Privobex.Web.Server;

namespace Privobex.ProGet.WebServer
{
    /// <summary>
    /// Service class for the web server.
    /// </summary>
    internal sealed class ProGetWebServer : ServiceBase
    {
        /// <summary>
        /// Static so the service instance, the console loop's IsRunning polling and the Ctrl+C
        /// handler all reach the same server; it stays null until Create succeeds.
        /// </summary>
        private static IntegratedServer webServer;
        private string[] urls = null;

        public ProGetWebServer()
        {
            this.ServiceName = GetServiceName();
        }

        /// <summary>
        /// Used by the /s service path; the stored URLs are what OnStart later hands to
        /// RunInteractively.
        /// </summary>
        public ProGetWebServer(string[] urls)
        {
            this.urls = urls;
        }

        public static bool IsRunning
        {
            get
            {
                return webServer != null && webServer.IsRunning;
            }
        }

        public static string GetServiceName()
        {
            return "INEDOPROGETWEBSRV";
        }

        public static string GetFriendlyServiceName()
        {
            return "ProGet Web Server";
        }

        public static string GetServiceDescription()
        {
            return "Hosts the ProGet web application.";
        }

        /// <summary>
        /// Executes the web server interactively.
        /// </summary>
        public static void RunInteractively(string[] urls)
        {
            Console.WriteLine("Starting the Web Server...");

            try
            {
                webServer = IntegratedServer.Create(GetWebServerConfig(urls));
                webServer.Start();
            }
            catch (Exception ex)
            {
                // The message is written before rethrowing because console callers turn the
                // exception into an exit code without printing it.
                Console.Error.WriteLine(ex.Message);
                throw;
            }
        }

        public static void ServiceStop()
        {
            if (webServer != null)
            {
                Console.WriteLine("Stopping the Web Server...");
                webServer.Stop();
            }
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                // Uses the URLs given at construction, not the args supplied by the control
                // manager.
                ProGetWebServer.RunInteractively(this.urls);
            }
            catch
            {
                //the service will exit gracefully on its own
                this.Stop();
            }
        }

        protected override void OnStop()
        {
            ServiceStop();
        }

        private static WebServerConfiguration GetWebServerConfig(string[] urls)
        {
            var config = new WebServerConfiguration
            {
                VirtualPath = "/",
                PhysicalPath = GetCanonicalWebAppPath(),
                UseDefaultPages = false
            };

            // An empty array leaves Prefixes empty, so the check below throws rather than starting
            // a server that listens nowhere.
            foreach (var url in urls)
                config.Prefixes.Add(WebServerConfiguration.WebServerPrefix.Parse(url));

            if (config.Prefixes.Count == 0)
                throw new InvalidOperationException("No server URL's specified; web server cannot start.");

            return config;
        }

        private static string GetCanonicalWebAppPath()
        {
            // With a base directory of C:\App\Bin\, GetFullPath collapses the ".." and the result
            // is C:\App\WebApp.
            string webAppPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "WebApp");
            webAppPath = System.IO.Path.GetFullPath(webAppPath);
            if (System.IO.Directory.Exists(webAppPath))
                return webAppPath;
            else
                throw new InvalidOperationException("Cannot find web application path.");
        }
    }
}
