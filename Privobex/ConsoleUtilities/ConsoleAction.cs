using System;

namespace Privobex.ConsoleUtilities
{
    /// <summary>
    /// An action of a console application, chosen by its name on the command line.
    /// </summary>
    public sealed class ConsoleAction
    {
        /// <summary>
        /// Actions are looked up by Name ignoring case, and only the first action with a matching
        /// name can ever run.
        /// </summary>
        public ConsoleAction(string name, string description, Func<int> execute)
        {
            this.Name = name;
            this.Description = description;
            this.Execute = execute;
        }

        public string Name { get; private set; }
        public string Description { get; private set; }

        /// <summary>
        /// Gets the method that runs the action and returns the application's exit code.
        /// </summary>
        public Func<int> Execute { get; private set; }
    }
}
