using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Privobex.Web.Server
{
    /// <summary>
    /// A URL reserved with HTTP.SYS for the accounts that may listen on it.
    /// </summary>
    public sealed class UrlReservation
    {
        /// <summary>
        /// Takes the SID of each allow entry granting GX; entries with other rights or flags are
        /// skipped.
        /// </summary>
        private static readonly Regex AllowedSid = new Regex(@"\(A;;GX;;;(?<sid>[^)]+)\)");

        public UrlReservation(string url, UrlReservationAccount[] accounts)
        {
            if (string.IsNullOrEmpty(url))
                throw new ArgumentNullException("url");

            this.Url = url;
            this.Accounts = accounts ?? new UrlReservationAccount[0];
        }

        /// <summary>
        /// A null descriptor gives a reservation with no accounts.
        /// </summary>
        internal UrlReservation(string url, string sddl)
            : this(url, AllowedSid.Matches(sddl ?? "").Cast<Match>().Select(m => new UrlReservationAccount(m.Groups["sid"].Value)).ToArray())
        {
        }

        public string Url { get; private set; }
        public UrlReservationAccount[] Accounts { get; private set; }

        /// <summary>
        /// Returns the security descriptor that lets the accounts listen on the URL.
        /// </summary>
        internal string ToSddl()
        {
            // Two accounts give "D:(A;;GX;;;S1)(A;;GX;;;S2)"; no accounts give "D:".
            return "D:" + string.Concat(this.Accounts.Select(a => "(A;;GX;;;" + a.Sid + ")"));
        }

        public override string ToString()
        {
            return this.Url + " (" + string.Join(", ", this.Accounts.Select(a => a.ToString())) + ")";
        }
    }
}
