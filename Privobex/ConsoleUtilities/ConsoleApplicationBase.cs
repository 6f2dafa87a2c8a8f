using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Privobex.ConsoleUtilities
{
    /// <summary>
    /// The base of a console application that runs one of its actions, named by the first
    /// command-line argument that isn't /name=value, with the named arguments given as /name=value.
    /// </summary>
    public abstract class ConsoleApplicationBase
    {
        /// <summary>
        /// Filled from GetArguments when RunConsoleApplication starts, so Args fails before that.
        /// </summary>
        private ConsoleArgument[] arguments;

        /// <summary>
        /// When overridden in a derived class, returns the actions of the application.
        /// </summary>
        protected abstract ConsoleAction[] GetActions();

        /// <summary>
        /// When overridden in a derived class, returns the named arguments of the application.
        /// </summary>
        protected abstract ConsoleArgument[] GetArguments();

        /// <summary>
        /// Gets the named argument <paramref name="name"/>.
        /// </summary>
        protected ConsoleArgument Args(string name)
        {
            // Names match ignoring case, and the first of any duplicates wins.
            var argument = this.arguments.FirstOrDefault(a => string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase));
            if (argument == null)
                throw new ArgumentOutOfRangeException("name", "No argument is named " + name + ".");
            return argument;
        }

        /// <summary>
        /// Runs the action named in <paramref name="args"/> and returns its exit code;
        /// prints the usage and returns -1 when no known action is named.
        /// </summary>
        public static int RunConsoleApplication<T>(string[] args) where T : ConsoleApplicationBase, new()
        {
            // The command line is parsed into the arguments before GetActions is called, so
            // GetActions can already read values through Args.
            var application = new T();
            application.arguments = application.GetArguments();
            string actionName = null;

            foreach (string arg in args)
            {
                int equals = arg.IndexOf('=');
                // equals > 1 needs at least one name character, so "/=x" and "/x" fall through and
                // may become the action name.
                if (arg.StartsWith("/") && equals > 1)
                {
                    string name = arg.Substring(1, equals - 1);
                    var argument = application.arguments.FirstOrDefault(a => string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase));
                    // Unknown names are silently ignored, a repeated name keeps its last value,
                    // and "/a=" sets an empty value that overrides the default.
                    if (argument != null)
                        argument.Value = arg.Substring(equals + 1);
                }
                else if (actionName == null)
                    actionName = arg;
            }

            var actions = application.GetActions();
            // With no bare argument actionName stays null, which matches only an action whose Name
            // is null.
            var action = actions.FirstOrDefault(a => string.Equals(a.Name, actionName, StringComparison.OrdinalIgnoreCase));
            if (action != null)
                return action.Execute();

            if (actionName != null)
                Console.WriteLine("Unknown action: {0}", actionName);
            // GetEntryAssembly can return null when hosted from unmanaged code, hence the fallback
            // to the assembly of T.
            Console.WriteLine("Usage: {0} <action> [/argument=value ...]", Path.GetFileName((Assembly.GetEntryAssembly() ?? typeof(T).Assembly).Location));
            Console.WriteLine();
            Console.WriteLine("Actions:");
            foreach (var a in actions)
                Console.WriteLine("  {0,-22}{1}", a.Name, a.Description);
            Console.WriteLine();
            Console.WriteLine("Arguments:");
            foreach (var a in application.arguments)
                Console.WriteLine("  {0,-22}{1}", "/" + a.Name + "=", a.Description);
            return -1;
        }
    }
}
