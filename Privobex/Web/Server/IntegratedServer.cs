using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web.Hosting;

namespace Privobex.Web.Server
{
    /// <summary>
    /// A web server that serves an ASP.NET application on the prefixes of its configuration:
    /// HttpListener takes the requests and ASP.NET, hosted in the application's own domain, runs them.
    /// </summary>
    /// <remarks>
    /// ASP.NET loads the host from the application's bin folder, so Privobex.dll must be there.
    /// </remarks>
    public sealed class IntegratedServer
    {
        /// <summary>
        /// The order matters: the first of these that exists in the folder is used.
        /// </summary>
        private static readonly string[] DefaultPages = { "Default.aspx", "default.aspx", "index.html" };
        private readonly WebServerConfiguration configuration;
        private HttpListener listener;
        private AspNetHost host;

        private IntegratedServer(WebServerConfiguration configuration)
        {
            this.configuration = configuration;
        }

        /// <summary>
        /// Creates a server for <paramref name="configuration"/>.
        /// </summary>
        public static IntegratedServer Create(WebServerConfiguration configuration)
        {
            if (configuration == null)
                throw new ArgumentNullException("configuration");
            // Checked here so that a wrong path fails on creation rather than at the first
            // request.
            if (!Directory.Exists(configuration.PhysicalPath))
                throw new DirectoryNotFoundException("The web application's folder " + configuration.PhysicalPath + " does not exist.");

            return new IntegratedServer(configuration);
        }

        public bool IsRunning
        {
            get { return this.listener != null && this.listener.IsListening; }
        }

        /// <summary>
        /// Starts the server; returns once it listens.
        /// </summary>
        public void Start()
        {
            if (this.IsRunning)
                throw new InvalidOperationException("The server is already running.");

            // Each Start creates the application's domain, and this is a proxy into it.
            this.host = (AspNetHost)ApplicationHost.CreateApplicationHost(typeof(AspNetHost), this.configuration.VirtualPath, this.configuration.PhysicalPath);
            var httpListener = new HttpListener();
            foreach (var prefix in this.configuration.Prefixes)
                httpListener.Prefixes.Add(prefix.ToString());
            // HttpListener.Start throws HttpListenerException if the prefixes are reserved for
            // someone else, or if the account may not listen on them.
            httpListener.Start();
            // The field is set only after Start succeeds, so IsRunning stays false when Start
            // throws.
            this.listener = httpListener;
            // A background thread does not keep the process alive. The local listener is passed
            // in, so Stop clearing the field does not affect the loop.
            new Thread(() => this.Listen(httpListener)) { IsBackground = true, Name = "IntegratedServer" }.Start();
        }

        /// <summary>
        /// Stops the server.
        /// </summary>
        public void Stop()
        {
            // The field is cleared first so IsRunning turns false at once. Close makes the blocked
            // GetContext throw, which ends Listen.
            var httpListener = this.listener;
            this.listener = null;
            if (httpListener != null)
                httpListener.Close();
        }

        private void Listen(HttpListener httpListener)
        {
            while (httpListener.IsListening)
            {
                HttpListenerContext context;
                try { context = httpListener.GetContext(); }
                catch (Exception) { return; } // closed by Stop
                // context is declared inside the loop, so each work item gets its own. The pool
                // keeps one slow request from holding up accepting the next.
                ThreadPool.QueueUserWorkItem(_ => this.Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                var request = context.Request;
                string path = request.Url.AbsolutePath;
                // Appends the first default page found in the folder. If none exists,
                // FirstOrDefault gives null, which appends nothing, and the path stays as it is.
                if (path.EndsWith("/") && this.configuration.UseDefaultPages)
                {
                    // The URL path is escaped (for example %20), but file names on disk are not.
                    string folder = Path.Combine(this.configuration.PhysicalPath, Uri.UnescapeDataString(this.GetAppRelativePath(path)));
                    path += DefaultPages.FirstOrDefault(p => File.Exists(Path.Combine(folder, p)));
                }

                byte[] body;
                using (var input = new MemoryStream())
                {
                    // The whole body is buffered because it crosses into the application's domain
                    // as a byte array.
                    request.InputStream.CopyTo(input);
                    body = input.ToArray();
                }

                var result = this.host.ProcessRequest(new AspNetRequest
                {
                    Verb = request.HttpMethod,
                    Page = this.GetAppRelativePath(path),
                    Query = request.Url.Query.TrimStart('?'),
                    Protocol = "HTTP/" + request.ProtocolVersion,
                    HeaderNames = request.Headers.AllKeys,
                    HeaderValues = request.Headers.AllKeys.Select(k => request.Headers[k]).ToArray(),
                    Body = body,
                    LocalAddress = request.LocalEndPoint.Address.ToString(),
                    LocalPort = request.LocalEndPoint.Port,
                    RemoteAddress = request.RemoteEndPoint.Address.ToString(),
                    RemotePort = request.RemoteEndPoint.Port
                });

                response.StatusCode = result.Status;
                response.StatusDescription = result.StatusDescription;
                for (int i = 0; i < result.HeaderNames.Count; i++)
                {
                    // Content-Length is skipped because the length is set below from the actual
                    // body.
                    if (result.HeaderNames[i].Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
                        continue;
                    if (result.HeaderNames[i].Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                        response.ContentType = result.HeaderValues[i];
                    else
                        response.AddHeader(result.HeaderNames[i], result.HeaderValues[i]);
                }
                response.ContentLength64 = result.Body.Length;
                response.OutputStream.Write(result.Body, 0, result.Body.Length);
            }
            catch (Exception ex)
            {
                try { response.StatusCode = 500; } catch { } // the headers may be gone
                Console.Error.WriteLine(ex);
            }
            finally
            {
                try { response.Close(); } catch { } // the client may be gone
            }
        }

        // the path of a request below the application's virtual path, without its leading slash
        private string GetAppRelativePath(string path)
        {
            // "/app" and "/app/" both become "/app/", so "/APP/x/y.aspx" gives "x/y.aspx". A path
            // outside the virtual path only loses its leading slashes.
            string virtualPath = this.configuration.VirtualPath.TrimEnd('/') + "/";
            return path.StartsWith(virtualPath, StringComparison.OrdinalIgnoreCase) ? path.Substring(virtualPath.Length) : path.TrimStart('/');
        }
    }
}
