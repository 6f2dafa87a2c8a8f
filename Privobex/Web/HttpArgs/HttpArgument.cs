using System;
using System.Linq;
using System.Web;

namespace Privobex.Web.HttpArgs
{
    /// <summary>
    /// Non-generic base that lets the manager hold arguments of any value type; the internal
    /// constructor limits direct derivation to this assembly.
    /// </summary>
    public abstract class HttpArgument
    {
        private string _ArgumentName;

        /// <summary>
        /// Gets or sets the name of the argument within the query string or form.
        /// </summary>
        protected internal string ArgumentName
        {
            get { return this._ArgumentName; }
            set { this._ArgumentName = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this argument is required.  If set to true, 
        /// validation will raise an exception when the argument is missing.
        /// </summary>
        protected internal bool Required { get; set; }

        internal HttpArgument()
        {
            // The lookup name defaults to the concrete type name, e.g. a nested class
            // MyFirstArgument reads the key "MyFirstArgument".
            this._ArgumentName = this.GetType().Name;
            // Subscribing here means the required check runs for every argument, ahead of any
            // Validate handlers derived classes add later.
            this.Validate += new EventHandler<HttpArgumentValidationEventArgs>(ValidateRequired);
        }

        private static void ValidateRequired(object sender, HttpArgumentValidationEventArgs e)
        {
            HttpArgument Arg = (HttpArgument)sender;

            if (Arg.Required)
            {
                // Null and empty strings both count as missing, so an empty form field fails a
                // required check.
                if (String.IsNullOrEmpty(Arg.GetStringValue(e.Context)))
                {
                    throw new HttpArgumentMissingException(Arg);
                }
            }
        }

        /// <summary>
        /// Raised when the argument is initialized by the HttpArgumentManager.
        /// </summary>
        protected event EventHandler<HttpArgumentValidationEventArgs> Initialize;

        /// <summary>
        /// Raises the Initialize event.
        /// </summary>
        internal void DoInitialize(HttpContext httpContext)
        {
            if (this.Initialize != null)
                this.Initialize(this, new HttpArgumentValidationEventArgs() { Context = httpContext });
        }

        /// <summary>
        /// Raised when an argument may be validated after the HttpManager has been initialized.
        /// </summary>
        protected event EventHandler<HttpArgumentValidationEventArgs> Validate;

        /// <summary>
        /// Raises the Validate event after the HttpManager has been initialized.
        /// </summary>
        internal void DoValidate(HttpContext httpContext)
        {
            if (this.Validate != null)
                this.Validate(this, new HttpArgumentValidationEventArgs() { Context = httpContext });
        }

        /// <summary>
        /// Gets the string value of this argument from the 
        /// <see cref="System.Web.HttpContext">HttpContext</see>.
        /// </summary>
        /// <remarks>
        /// All derived classes must implement this method according
        /// to it's value from the form or URL.
        /// </remarks>
        protected abstract string GetStringValue(HttpContext context);
    }
}
