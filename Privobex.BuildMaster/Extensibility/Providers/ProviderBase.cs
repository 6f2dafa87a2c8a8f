using System;
using Privobex.BuildMaster.Diagnostics;

namespace Privobex.BuildMaster.Extensibility.Providers
{
    /// <summary>
    /// The base of a provider that an action uses, held in one of the action's persistent properties.
    /// </summary>
    [Serializable]
    public abstract class ProviderBase
    {
        /// <summary>
        /// Raised for each message the provider logs.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<LogReceivedEventArgs> LogReceived;

        /// <summary>
        /// The event field is not serialized, so after deserialization no handler is attached and
        /// messages are dropped until one subscribes.
        /// </summary>
        protected void Log(MessageLevels logLevel, string message)
        {
            // Copied first so an unsubscribe between the check and the call cannot leave a null
            // delegate.
            var handler = this.LogReceived;
            if (handler != null)
                handler(this, new LogReceivedEventArgs(logLevel, message));
        }
    }
}
