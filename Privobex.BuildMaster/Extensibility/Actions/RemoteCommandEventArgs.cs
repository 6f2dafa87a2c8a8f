using System;

namespace Privobex.BuildMaster.Extensibility.Actions
{
    /// <summary>
    /// The handler must set ReturnValue before returning, because the raiser reads it right after
    /// the call.
    /// </summary>
    public sealed class RemoteCommandEventArgs : EventArgs
    {
        public RemoteCommandEventArgs(PackagedRemoteAction remoteActionPackage, string commandName, string[] commandArgs)
        {
            this.RemoteActionPackage = remoteActionPackage;
            this.CommandName = commandName;
            this.CommandArgs = commandArgs;
        }

        public PackagedRemoteAction RemoteActionPackage { get; private set; }
        public string CommandName { get; private set; }
        public string[] CommandArgs { get; private set; }

        /// <summary>
        /// Gets or sets what the command returned on the agent.
        /// </summary>
        public string ReturnValue { get; set; }
    }
}
