using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using Privobex;
using Privobex.Diagnostics;
using Privobex.Web.ClientResources;
using Privobex.Web.HttpArgs;
using Xunit;

namespace Privobex.Tests
{
    public class PrivobexTests
    {
        private sealed class RecordingListener : TraceListener
        {
            public readonly List<string> Events = new List<string>();
            // the list is written and read under its own lock: the listener stays added, and other tests trace from other threads
            public override void TraceEvent(TraceEventCache cache, string source, TraceEventType type, int id, string message) { lock (this.Events) this.Events.Add(type + ":" + message); }
            public override void TraceEvent(TraceEventCache cache, string source, TraceEventType type, int id, string format, params object[] args) { lock (this.Events) this.Events.Add(type + ":" + string.Format(format, args)); }
            public override void Write(string message) { }
            public override void WriteLine(string message) { }
        }

        [Fact]
        public void TracerReachesAddedListenersWithTheMatchingEventType()
        {
            var listener = new RecordingListener();
            Tracer.AddListener(listener);

            // Debug reaches listeners as the Verbose event type.
            Tracer.Debug("d");
            Tracer.Information("i {0}", 1);
            Tracer.Warning("w");
            Tracer.Error("e {0}{1}", 2, 3);

            var expected = new[] { "Verbose:d", "Information:i 1", "Warning:w", "Error:e 23" };
            lock (listener.Events)
                Assert.Equal(expected, listener.Events.Where(expected.Contains)); // other tests trace at the same time
        }

        /// <summary>
        /// Count comes from the query string with no default, Name is required from the form body,
        /// and Flag comes from the query string with true as its default.
        /// </summary>
        public sealed class ArgumentProvider : IHttpArgumentProvider
        {
            public sealed class Count : QueryStringArgument<int> { }
            public sealed class Name : FormArgument<string> { public Name() { this.Required = true; } }
            public sealed class Flag : QueryStringArgument<bool> { protected override bool GetDefaultValue() { return true; } }
            public IEnumerable<Type> GetArgumentTypes() { return new[] { typeof(Count), typeof(Name), typeof(Flag) }; }
        }

        /// <summary>
        /// Two argument types both named Count, one from the query and one from the form; the
        /// manager refuses the pair when it is constructed.
        /// </summary>
        public sealed class DuplicateProvider : IHttpArgumentProvider
        {
            public sealed class Count : FormArgument<int> { }
            public IEnumerable<Type> GetArgumentTypes() { return new[] { typeof(ArgumentProvider.Count), typeof(Count) }; }
        }

        private sealed class PostRequest : SimpleWorkerRequest
        {
            private readonly byte[] body;
            /// <summary>
            /// The query is passed raw, without "?"; the form text is the whole POST body.
            /// </summary>
            public PostRequest(string query, string form) : base("/", "/", "page.aspx", query, new StringWriter()) { this.body = Encoding.ASCII.GetBytes(form); }
            public override string GetHttpVerbName() { return "POST"; }
            /// <summary>
            /// The content type and length let ASP.NET parse the preloaded body as form fields;
            /// every other header is absent.
            /// </summary>
            public override string GetKnownRequestHeader(int index) { return index == HeaderContentType ? "application/x-www-form-urlencoded" : index == HeaderContentLength ? this.body.Length.ToString() : null; }
            public override byte[] GetPreloadedEntityBody() { return this.body; }
            public override bool IsEntireEntityBodyIsPreloaded() { return true; }
        }

        [Fact]
        public void HttpArgumentsGiveTypedValuesDefaultsAndValidation()
        {
            var manager = new HttpArgumentManager(new ArgumentProvider(), new HttpContext(new PostRequest("Count=42", "Name=abc")));
            manager.ValidateArguments();
            Assert.Equal(42, manager.GetArgument<ArgumentProvider.Count>().Value);
            Assert.Equal("abc", manager.GetArgument<ArgumentProvider.Name>().Value);
            Assert.True(manager.GetArgument<ArgumentProvider.Flag>().Value);

            var missing = new HttpArgumentManager(new ArgumentProvider(), new HttpContext(new PostRequest("", "")));
            // A missing optional int reads as 0; only validation fails, and it names the missing
            // required argument.
            Assert.Equal(0, missing.GetArgument<ArgumentProvider.Count>().Value);
            var ex = Assert.Throws<HttpArgumentMissingException>(() => missing.ValidateArguments());
            Assert.Contains("Name", ex.Message);

            Assert.Throws<InvalidOperationException>(() => new HttpArgumentManager(new DuplicateProvider(), new HttpContext(new PostRequest("", ""))));
        }

        [Fact]
        public void ClientResourcesRenderInDependencyOrderWithResolvedUrls()
        {
            // Site version 2.1 and application path /app, which takes the place of "~" in resource
            // paths.
            var manager = new ClientResourceManager(new ResourceVersion(2, 1), "/app");
            var jquery = new JavaScriptResource { ResourcePath = "~/jquery.js" };
            var mapped = new VersionMappedClientResource();
            // Only the map for 2.1 is given, and it is the one rendered.
            mapped.VersionMaps.Add(new ResourceVersionMap(new ResourceVersion(2, 1), new JavaScriptResource { ResourcePath = "~/ui-2.1.js" }));
            var page = new JavaScriptResource { ResourcePath = "/abs/page.js" };
            // Compatible under site 2.1 because the major version is the same and the minor is not
            // newer.
            page.CompatibleVersions.Add(new ResourceVersion(2, 0));
            var dependent = new DependentClientResource(page);
            dependent.Dependencies.Add(jquery);
            dependent.Dependencies.Add(mapped);

            // Registered before its own dependency, jquery; rendering still puts dependencies
            // first and jquery only once.
            manager.Register(dependent);
            manager.Register(jquery);
            var text = new StringWriter();
            manager.Render(new HtmlTextWriter(text));

            Assert.Equal(
                "<script type=\"text/javascript\" src=\"/app/jquery.js\"></script>\n" +
                "<script type=\"text/javascript\" src=\"/app/ui-2.1.js\"></script>\n" +
                "<script type=\"text/javascript\" src=\"/abs/page.js\"></script>\n",
                text.ToString().Replace("\r\n", "\n"));

            // Refused when the major version differs or the minor is newer than the manager's.
            var otherMajor = new JavaScriptResource { ResourcePath = "~/old.js" };
            otherMajor.CompatibleVersions.Add(new ResourceVersion(1, 0));
            Assert.Throws<InvalidOperationException>(() => manager.Register(otherMajor));
            var newerMinor = new JavaScriptResource { ResourcePath = "~/new.js" };
            newerMinor.CompatibleVersions.Add(new ResourceVersion(2, 2));
            Assert.Throws<InvalidOperationException>(() => manager.Register(newerMinor));

            // a wrapper is as compatible as what it wraps: refused before its dependencies are registered
            var oldPage = new DependentClientResource(otherMajor);
            oldPage.Dependencies.Add(new JavaScriptResource { ResourcePath = "~/old-dependency.js" });
            Assert.Throws<InvalidOperationException>(() => manager.Register(oldPage));
            text = new StringWriter();
            manager.Render(new HtmlTextWriter(text));
            Assert.DoesNotContain("old-dependency.js", text.ToString());
        }

        [Fact]
        public void UtilHelpers()
        {
            Assert.True(3.In(1, 2, 3));
            Assert.False("x".In("a", "b"));

            // The helper gives null, not an exception, when the attribute is absent.
            Assert.NotNull(typeof(SerializableHolder).GetCustomAttribute<SerializableAttribute>());
            Assert.Null(typeof(PrivobexTests).GetCustomAttribute<SerializableAttribute>());

            // The arguments come from the ancestor that matches the open generic type:
            // Dictionary<int, string> gives int and string.
            Assert.Equal(new[] { typeof(int), typeof(string) }, typeof(DerivedDictionary).GetGenericArgumentsFromAncestor(typeof(Dictionary<,>)));
            // No such ancestor gives an empty array; a closed type such as List<int> throws
            // ArgumentException.
            Assert.Empty(typeof(string).GetGenericArgumentsFromAncestor(typeof(List<>)));
            Assert.Throws<ArgumentException>(() => typeof(string).GetGenericArgumentsFromAncestor(typeof(List<int>)));
        }

        [Serializable] private sealed class SerializableHolder { }
        private sealed class DerivedDictionary : Dictionary<int, string> { }
    }
}
