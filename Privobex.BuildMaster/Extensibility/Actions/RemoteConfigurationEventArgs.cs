using System;

namespace Privobex.BuildMaster.Extensibility.Actions
{
    /// <summary>
    /// Event data whose one configuration a handler may assign.
    /// </summary>
    public sealed class RemoteConfigurationEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the folders of the action on the agent; the action keeps what is set.
        /// </summary>
        public RemoteAgentConfiguration RemoteConfiguration { get; set; }
    }
}
