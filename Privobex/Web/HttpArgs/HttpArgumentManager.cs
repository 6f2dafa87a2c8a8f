using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace Privobex.Web.HttpArgs
{
    /// <summary>
    /// Maintains a set of <see cref="HttpArgument">HttpArguments</see> and manages behavior
    /// between the arguments.
    /// </summary>
    public sealed class HttpArgumentManager
    {
        /// <summary>
        /// Holds at most one instance per argument type and one argument per name.
        /// </summary>
        private HttpContext _context;
        private Dictionary<Type, HttpArgument> _arguments = new Dictionary<Type, HttpArgument>();
        private List<string> _argumentNames = new List<string>();

        /// <summary>
        /// Initializes a new <b>HttpArgumentManager</b> with an <see cref="IHttpArgumentProvider" />.
        /// </summary>
        /// <param name="argumentProvider">An object responsible for providing all http arguments for the manager.</param>
        /// <param name="context">The HttpContext from which the arguments are derived.</param>
        /// <remarks>
        /// You must create a new type that derives from <see cref="IHttpArgumentProvider" /> and specify
        /// all types that derive from <see cref="HttpArgument"/> that you wish to use in a business layer through
        /// the manager.
        /// </remarks>
        public HttpArgumentManager(IHttpArgumentProvider argumentProvider, HttpContext context)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            this._context = context;

            if (argumentProvider == null)
                throw new ArgumentNullException("args");

            IEnumerable<Type> ArgumentTypes = argumentProvider.GetArgumentTypes();

            if (ArgumentTypes == null)
                throw new InvalidOperationException("The HttpArgumentProvider provided a null Argument enumerator.");

            HttpArgument Arg;

            foreach (Type ArgType in ArgumentTypes)
            {
                // Each type needs a parameterless constructor; a type not deriving from
                // HttpArgument fails the cast with InvalidCastException.
                Arg = (HttpArgument)Activator.CreateInstance(ArgType);
                // Initialization runs before the duplicate-name check, so Initialize handlers may
                // change ArgumentName and the check sees the final name.
                Arg.DoInitialize(this._context);
                // Names must be unique across form and query string arguments alike; a duplicate
                // aborts construction of the whole manager.
                if (this._argumentNames.Contains(Arg.ArgumentName))
                    throw new InvalidOperationException("The HttpArgumentProvider has already provided an argument with a name of \"" + Arg.ArgumentName + "\".");

                this._argumentNames.Add(Arg.ArgumentName);
                // A repeated type normally trips the name check first; otherwise Dictionary.Add
                // throws here.
                this._arguments.Add(ArgType, Arg);
            }
        }

        /// <summary>
        /// Gets a strongly typed argument for the current HTTP Request.
        /// </summary>
        public T GetArgument<T>()
            where T : HttpArgument, new()
        {
            // Lookup is by exact type, so only types returned by the provider are found, not their
            // base types.
            if (!this._arguments.ContainsKey(typeof(T)))
                throw new ArgumentOutOfRangeException("Argument " + typeof(T).Name + " not found.");

            return (T)this._arguments[typeof(T)];
        }

        /// <summary>
        /// Causes all managed arguments to validate themselves.  Will throw an exception 
        /// if any argument does not validate.
        /// </summary>
        public void ValidateArguments()
        {
            // Validation follows dictionary enumeration order and stops at the first argument that
            // throws.
            foreach (HttpArgument Arg in this._arguments.Values)
            {
                Arg.DoValidate(this._context);
            }
        }
    }
}
