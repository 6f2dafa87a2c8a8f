using System;
using System.Linq;
using System.Web;

namespace Privobex.Web.HttpArgs
{
    /// <summary>
    /// Represents a strongly typed HttpArgument.
    /// </summary>
    /// <remarks>
    /// Do not inherit directly from HttpArgument&lt;T&gt;, use one of the derived classes
    /// FormArgument&lt;T&gt; or QueryStringArgument&lt;T&gt;.
    /// </remarks>
    public abstract class HttpArgument<T>
        : HttpArgument
    {
        /// <summary>
        /// Subscribing lets the manager's DoInitialize hand over the context; Value throws until
        /// that has happened.
        /// </summary>
        public HttpArgument()
        {
            this.Initialize += new EventHandler<HttpArgumentValidationEventArgs>(HttpArgument_Initialize);
        }

        private static void HttpArgument_Initialize(object sender, HttpArgumentValidationEventArgs e)
        {
            HttpArgument<T> Argument = (HttpArgument<T>)sender;
            // The context is kept per instance, so Value always reads the request the manager was
            // built with.
            Argument._context = e.Context;
        }

        private HttpContext _context;

        /// <summary>
        /// Gets the strongly typed value of this argument.
        /// </summary>
        public virtual T Value
        {
            get
            {
                if (this._context == null)
                    throw new InvalidOperationException("the HttpArgument has not been properly.");

                string Input = GetStringValue(this._context);

                // Absent and empty inputs both yield GetDefaultValue, e.g. default(int) is 0, so a
                // missing int argument reads as 0.
                if (String.IsNullOrEmpty(Input))
                    return GetDefaultValue();
                else
                    return GetValue(Input);
            }
        }
        /// <summary>
        /// Gets the argument value from the input value in the HTTP Context.
        /// </summary>
        protected virtual T GetValue(string stringValue)
        {
            if (typeof(string).IsAssignableFrom(typeof(T)))
            {
                // The cast goes through object because T is not known to be string at compile
                // time.
                return (T)(Object)stringValue;
            }
            else if (typeof(IConvertible).IsAssignableFrom(typeof(T)))
            {
                // Convert.ChangeType uses the current culture and throws FormatException on text
                // such as "abc" for int.
                return (T)Convert.ChangeType(stringValue, typeof(T));
            }
            else
            {
                throw new InvalidOperationException(String.Format("Cannot convert string \"{0}\" to type {1}; the GetValue method should be overridden to provide conversion.", stringValue, typeof(T).Name));
            }
        }

        /// <summary>
        /// Gets a strongly typed default value for the argument.
        /// </summary>
        protected virtual T GetDefaultValue()
        {
            return default(T);
        }
    }
}
