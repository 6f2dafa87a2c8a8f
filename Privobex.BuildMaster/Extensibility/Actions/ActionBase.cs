using System;
using Privobex.BuildMaster.Diagnostics;

namespace Privobex.BuildMaster.Extensibility.Actions
{
    /// <summary>
    /// The base class of every action.  Its properties marked with <see cref="PersistentAttribute"/>
    /// are its persistent properties.
    /// </summary>
    public abstract class ActionBase
    {
        protected ActionBase()
        {
            // Every action starts with its own empty context, so Context is non-null until a
            // caller replaces it.
            this.Context = new ExecutionContext();
        }

        /// <summary>
        /// Gets or sets the context in which the action executes.
        /// </summary>
        public ExecutionContext Context { get; set; }

        /// <summary>
        /// Raised for each message the action logs.
        /// </summary>
        public event EventHandler<LogReceivedEventArgs> LogReceived;

        /// <summary>
        /// When overridden in a derived class, does the work of the action.
        /// </summary>
        protected abstract void Execute();

        /// <summary>
        /// Executers call Run rather than Execute, so that overrides can add steps before and after
        /// Execute.
        /// </summary>
        internal virtual void Run()
        {
            this.Execute();
        }

        /// <summary>
        /// Logs a message of the action.
        /// </summary>
        protected void Log(MessageLevels logLevel, string message)
        {
            // Copying the handler first keeps a concurrent unsubscribe from nulling it between the
            // check and the call. With no subscriber, the message is dropped.
            var handler = this.LogReceived;
            if (handler != null)
                handler(this, new LogReceivedEventArgs(logLevel, message));
        }
    }
}
