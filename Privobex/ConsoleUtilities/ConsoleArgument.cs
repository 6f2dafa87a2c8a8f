using System;

namespace Privobex.ConsoleUtilities
{
    /// <summary>
    /// A named argument of a console application, given on the command line as /name=value.
    /// </summary>
    public abstract class ConsoleArgument
    {
        protected ConsoleArgument(string name, string description, string defaultValue)
        {
            this.Name = name;
            this.Description = description;
            this.DefaultValue = defaultValue;
        }

        public string Name { get; private set; }
        public string Description { get; private set; }
        public string DefaultValue { get; private set; }

        /// <summary>
        /// Stays null until the command line gives the argument; an empty value from "/name=" is
        /// kept, not replaced by the default.
        /// </summary>
        internal string Value { get; set; }

        /// <summary>
        /// Gets the value given on the command line, else the default value.
        /// </summary>
        public string GetValue()
        {
            return this.Value ?? this.DefaultValue;
        }
    }

    /// <summary>
    /// A named argument whose default is a value of type <typeparamref name="T"/>.
    /// </summary>
    public sealed class ConsoleArgument<T> : ConsoleArgument
    {
        /// <summary>
        /// The default is stored as text through Convert.ToString, which uses the current culture,
        /// so 1.5 reads "1,5" under a comma-decimal culture.
        /// </summary>
        public ConsoleArgument(string name, string description, T defaultValue)
            : base(name, description, Convert.ToString(defaultValue))
        {
        }
    }
}
