using System;
using System.Collections.Generic;

namespace Privobex.Web.Server
{
    /// <summary>
    /// The configuration of an <see cref="IntegratedServer"/>: the ASP.NET application it serves and the URL prefixes it listens on.
    /// </summary>
    public sealed class WebServerConfiguration
    {
        /// <summary>
        /// Defaults are the root virtual path and no prefixes; PhysicalPath stays null until it is
        /// set.
        /// </summary>
        public WebServerConfiguration()
        {
            this.VirtualPath = "/";
            this.Prefixes = new List<WebServerPrefix>();
        }

        /// <summary>
        /// Gets or sets the virtual path of the application, such as "/".
        /// </summary>
        public string VirtualPath { get; set; }

        /// <summary>
        /// Gets or sets the folder of the application.
        /// </summary>
        public string PhysicalPath { get; set; }

        /// <summary>
        /// Gets or sets whether a request for a folder gets the folder's default page.
        /// </summary>
        public bool UseDefaultPages { get; set; }

        public List<WebServerPrefix> Prefixes { get; private set; }

        /// <summary>
        /// A URL prefix that the server listens on, such as http://localhost:8080/.
        /// </summary>
        public sealed class WebServerPrefix
        {
            private readonly string prefix;

            /// <summary>
            /// Private, so every instance comes from Parse and always ends in a slash.
            /// </summary>
            private WebServerPrefix(string prefix)
            {
                this.prefix = prefix;
            }

            /// <summary>
            /// Parses an http or https URL prefix; a missing final slash is added.
            /// </summary>
            /// <exception cref="FormatException"><paramref name="url"/> is not an http or https prefix.</exception>
            public static WebServerPrefix Parse(string url)
            {
                url = (url ?? "").Trim();
                // schemeEnd is -1 without "://" and 0 when the text starts with it; both leave the
                // scheme empty, so the text is refused.
                int schemeEnd = url.IndexOf("://", StringComparison.Ordinal);
                string scheme = schemeEnd > 0 ? url.Substring(0, schemeEnd) : "";
                if (!scheme.Equals("http", StringComparison.OrdinalIgnoreCase) && !scheme.Equals("https", StringComparison.OrdinalIgnoreCase) || url.Length == schemeEnd + 3)
                    throw new FormatException("\"" + url + "\" is not an http or https URL prefix.");

                return new WebServerPrefix(url.EndsWith("/") ? url : url + "/");
            }

            public override string ToString()
            {
                return this.prefix;
            }
        }
    }
}
