using System.Security.Principal;

namespace Privobex.Web.Server
{
    /// <summary>
    /// An account of a URL reservation, known by its SID.
    /// </summary>
    public sealed class UrlReservationAccount
    {
        /// <summary>
        /// Initializes a new account from its domain and user name.
        /// </summary>
        /// <exception cref="IdentityNotMappedException">The account cannot be translated into a SID.</exception>
        public UrlReservationAccount(string domain, string user)
        {
            var account = string.IsNullOrEmpty(domain) ? new NTAccount(user) : new NTAccount(domain, user);
            this.Sid = (SecurityIdentifier)account.Translate(typeof(SecurityIdentifier));
        }

        /// <summary>
        /// Throws unless the text is a SID in string form, as read from a reservation's descriptor.
        /// </summary>
        internal UrlReservationAccount(string sid)
        {
            this.Sid = new SecurityIdentifier(sid);
        }

        public SecurityIdentifier Sid { get; private set; }

        /// <summary>
        /// Returns the account's name, or its SID when it has no name here.
        /// </summary>
        public override string ToString()
        {
            try { return this.Sid.Translate(typeof(NTAccount)).Value; }
            catch (IdentityNotMappedException) { return this.Sid.Value; }
        }
    }
}
