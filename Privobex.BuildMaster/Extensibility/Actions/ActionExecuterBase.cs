using System;
using Privobex.BuildMaster.Diagnostics;

namespace Privobex.BuildMaster.Extensibility.Actions
{
    /// <summary>
    /// Executes an action for the host, and keeps the log of the execution: its own messages and the action's.
    /// </summary>
    public abstract class ActionExecuterBase
    {
        protected ActionExecuterBase(ActionBase action)
        {
            if (action == null)
                throw new ArgumentNullException("action");

            this.Action = action;
            // The action's own messages are forwarded into this executer's log, so subscribers
            // here see both. The subscription is never removed.
            this.Action.LogReceived += (s, e) => this.Log(e.LogLevel, e.Message);
        }

        /// <summary>
        /// Gets the action that is executed.
        /// </summary>
        public ActionBase Action { get; private set; }

        /// <summary>
        /// Raised for each message of the execution's log.
        /// </summary>
        public event EventHandler<LogReceivedEventArgs> LogReceived;

        /// <summary>
        /// Executes the action.
        /// </summary>
        public void Execute()
        {
            // Run, not Execute, so that a remote action's setup and AfterExecute steps also
            // happen.
            this.Action.Run();
        }

        /// <summary>
        /// Writes a message to the execution's log.
        /// </summary>
        protected void Log(MessageLevels logLevel, string message)
        {
            // Every message goes to the diagnostic log at Debug, whatever its level, before the
            // event is raised.
            Logger.Debug(message);
            var handler = this.LogReceived;
            if (handler != null)
                handler(this, new LogReceivedEventArgs(logLevel, message));
        }
    }
}
