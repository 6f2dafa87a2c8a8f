using System.Web.Caching;
using System.Web.Hosting;
using System.Web;

namespace Privobex.Web.VirtualPathing
{
    /// <summary>
    /// Manages versioned content for use in aggregating Javascripts and other client resources.
    /// </summary>
    public sealed class VirtualPathManager
    {
        private bool _initialized = false;

        /// <summary>
        /// Once the flag is set, every later call returns immediately without doing any work.
        /// </summary>
        private void EnsureInitialized()
        {
            if (this._initialized)
                return;

            this._initialized = true;
        }
    }
}
