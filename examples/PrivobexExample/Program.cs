using System;
using System.Diagnostics;
using System.Web.UI;
using Privobex.Diagnostics;
using Privobex.Web.ClientResources;

namespace PrivobexExample
{
    /// <summary>
    /// Traces to the console and renders the script tags of a page's client resources.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            Tracer.AddListener(new ConsoleTraceListener());
            Tracer.Information("Rendering the scripts of {0}", "/app");

            var page = new DependentClientResource(new JavaScriptResource { ResourcePath = "~/page.js" });
            page.Dependencies.Add(new JavaScriptResource { ResourcePath = "~/jquery.js" });

            var manager = new ClientResourceManager(new ResourceVersion(2, 1), "/app");
            manager.Register(page);
            manager.Render(new HtmlTextWriter(Console.Out));
        }
    }
}
