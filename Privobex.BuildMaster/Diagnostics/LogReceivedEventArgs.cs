using System;

namespace Privobex.BuildMaster.Diagnostics
{
    /// <summary>
    /// A message logged by an action, a provider or an executer.
    /// </summary>
    public sealed class LogReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Both values are set once here and cannot change afterwards.
        /// </summary>
        public LogReceivedEventArgs(MessageLevels logLevel, string message)
        {
            this.LogLevel = logLevel;
            this.Message = message;
        }

        public MessageLevels LogLevel { get; private set; }
        public string Message { get; private set; }
    }
}
