using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace Privobex.Web.Server
{
    /// <summary>
    /// A request as it crosses into the ASP.NET application's domain.
    /// </summary>
    [Serializable]
    internal sealed class AspNetRequest
    {
        /// <summary>
        /// Serializable, so each request is copied into the application's domain instead of being
        /// referenced across it.
        /// </summary>
        public string Verb, Page, Query, Protocol, LocalAddress, RemoteAddress;
        public int LocalPort, RemotePort;
        /// <summary>
        /// Parallel arrays: HeaderValues[i] is the value of HeaderNames[i].
        /// </summary>
        public string[] HeaderNames, HeaderValues;
        public byte[] Body;
    }

    /// <summary>
    /// A response as it comes back from the ASP.NET application's domain.
    /// </summary>
    [Serializable]
    internal sealed class AspNetResponse
    {
        /// <summary>
        /// If ASP.NET never calls SendStatus, the response stays at 200 OK.
        /// </summary>
        public int Status = 200;
        public string StatusDescription = "OK";
        public List<string> HeaderNames = new List<string>(), HeaderValues = new List<string>();
        public byte[] Body;
    }

    /// <summary>
    /// Runs requests through ASP.NET in the domain that <see cref="ApplicationHost"/> creates for the application.
    /// </summary>
    internal sealed class AspNetHost : MarshalByRefObject
    {
        public override object InitializeLifetimeService()
        {
            // A null lease never expires, so the caller's proxy stays valid however long it sits
            // idle between requests.
            return null; // lives as long as the application
        }

        public AspNetResponse ProcessRequest(AspNetRequest request)
        {
            var workerRequest = new WorkerRequest(request);
            // HttpRuntime.ProcessRequest may return before an asynchronous handler finishes, so
            // Output is read only after EndOfRequest sets Ended. This blocks the calling thread
            // until then.
            HttpRuntime.ProcessRequest(workerRequest);
            workerRequest.Ended.WaitOne();
            workerRequest.Response.Body = workerRequest.Output.ToArray();
            return workerRequest.Response;
        }

        private sealed class WorkerRequest : SimpleWorkerRequest
        {
            private readonly AspNetRequest request;

            public WorkerRequest(AspNetRequest request)
                : base(request.Page, request.Query, TextWriter.Null)
            {
                this.request = request;
            }

            public readonly AspNetResponse Response = new AspNetResponse();
            public readonly MemoryStream Output = new MemoryStream();
            public readonly ManualResetEvent Ended = new ManualResetEvent(false);

            public override string GetHttpVerbName() { return this.request.Verb; }
            public override string GetHttpVersion() { return this.request.Protocol; }
            public override string GetLocalAddress() { return this.request.LocalAddress; }
            public override int GetLocalPort() { return this.request.LocalPort; }
            public override string GetRemoteAddress() { return this.request.RemoteAddress; }
            public override int GetRemotePort() { return this.request.RemotePort; }
            public override byte[] GetPreloadedEntityBody() { return this.request.Body; }
            /// <summary>
            /// The whole body is supplied up front, so ASP.NET never asks to read more of it.
            /// </summary>
            public override bool IsEntireEntityBodyIsPreloaded() { return true; }

            public override string GetKnownRequestHeader(int index)
            {
                return this.GetHeader(GetKnownRequestHeaderName(index));
            }

            public override string GetUnknownRequestHeader(string name)
            {
                return this.GetHeader(name);
            }

            public override string[][] GetUnknownRequestHeaders()
            {
                // Known headers are left out because ASP.NET asks for those by index through
                // GetKnownRequestHeader.
                return this.request.HeaderNames.Where(n => GetKnownRequestHeaderIndex(n) < 0)
                    .Select(n => new[] { n, this.GetHeader(n) }).ToArray();
            }

            private string GetHeader(string name)
            {
                // Names are compared case-insensitively and the first match wins. A missing header
                // gives null.
                int index = Array.FindIndex(this.request.HeaderNames, n => n.Equals(name, StringComparison.OrdinalIgnoreCase));
                return index < 0 ? null : this.request.HeaderValues[index];
            }

            public override void SendStatus(int statusCode, string statusDescription)
            {
                this.Response.Status = statusCode;
                this.Response.StatusDescription = statusDescription;
            }

            public override void SendKnownResponseHeader(int index, string value)
            {
                // Known headers go into the same lists by name. Order is kept and repeated names
                // stay separate entries.
                this.SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value);
            }

            public override void SendUnknownResponseHeader(string name, string value)
            {
                this.Response.HeaderNames.Add(name);
                this.Response.HeaderValues.Add(value);
            }

            public override void SendResponseFromMemory(byte[] data, int length)
            {
                this.Output.Write(data, 0, length);
            }

            public override void SendResponseFromFile(string filename, long offset, long length)
            {
                using (var file = File.OpenRead(filename))
                    this.SendResponseFromFile(file, offset, length);
            }

            public override void SendResponseFromFile(IntPtr handle, long offset, long length)
            {
                // ownsHandle is false, so disposing the stream leaves the handle passed in by
                // ASP.NET open.
                using (var file = new FileStream(new Microsoft.Win32.SafeHandles.SafeFileHandle(handle, false), FileAccess.Read))
                    this.SendResponseFromFile(file, offset, length);
            }

            private void SendResponseFromFile(Stream file, long offset, long length)
            {
                // A negative length means the rest of the file: a 1000-byte file at offset 200
                // gives 800 bytes.
                var data = new byte[length < 0 ? file.Length - offset : length];
                file.Seek(offset, SeekOrigin.Begin);
                int read = 0, count;
                // Read may return fewer bytes than asked for, so the loop continues until the
                // buffer is full or the file ends. Only the bytes actually read are written.
                while (read < data.Length && (count = file.Read(data, read, data.Length - read)) > 0)
                    read += count;
                this.Output.Write(data, 0, read);
            }

            public override void FlushResponse(bool finalFlush)
            {
            }

            public override void EndOfRequest()
            {
                this.Ended.Set();
            }
        }
    }
}
