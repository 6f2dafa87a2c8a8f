using System;

namespace Privobex.BuildMaster.Extensibility.Actions
{
    /// <summary>
    /// The base of an action that runs its commands on the agent of a server.
    /// </summary>
    /// <remarks>
    /// On the server, <see cref="ExecuteRemoteCommand"/> raises <see cref="RemoteCommand"/>, which carries the
    /// packaged action to the agent; there the unpacked action runs the command in <see cref="ProcessRemoteCommand"/>.
    /// </remarks>
    public abstract class RemoteActionBase : ActionBase
    {
        /// <summary>
        /// Must be positive; the executer rejects 0 or less as unset.
        /// </summary>
        public int ServerId { get; set; }
        /// <summary>
        /// Null or empty means not overridden. A leading "~\" or "~/" makes the path relative to
        /// the application folder.
        /// </summary>
        public string OverriddenSourceDirectory { get; set; }
        public string OverriddenTargetDirectory { get; set; }

        /// <summary>
        /// Gets or sets the folders of the action on the agent.
        /// </summary>
        public RemoteAgentConfiguration RemoteConfiguration { get; set; }

        /// <summary>
        /// Raised before the action runs, to set up its <see cref="RemoteConfiguration"/>.
        /// </summary>
        public event EventHandler<RemoteConfigurationEventArgs> InitializeRemoteConfiguration;

        /// <summary>
        /// Raised when the action runs one of its commands on the agent.
        /// </summary>
        public event EventHandler<RemoteCommandEventArgs> RemoteCommand;

        /// <summary>
        /// Raised after the action ran.
        /// </summary>
        public event EventHandler AfterExecute;

        /// <summary>
        /// Order matters. The configuration must be in place before Execute, because commands are
        /// packaged with it, and AfterExecute relies on the final folders.
        /// </summary>
        internal override void Run()
        {
            var configurationArgs = new RemoteConfigurationEventArgs();
            // With no subscriber, the configuration comes from untouched event args.
            if (this.InitializeRemoteConfiguration != null)
                this.InitializeRemoteConfiguration(this, configurationArgs);
            this.RemoteConfiguration = configurationArgs.RemoteConfiguration;

            this.Execute();

            // Skipped when Execute throws.
            if (this.AfterExecute != null)
                this.AfterExecute(this, EventArgs.Empty);
        }

        /// <summary>
        /// Runs a command of this action on the agent and returns what it returned.
        /// </summary>
        protected string ExecuteRemoteCommand(string commandName, params string[] commandArgs)
        {
            // Only a remote action executer subscribes here; without one, nothing carries the
            // command to the agent.
            if (this.RemoteCommand == null)
                throw new InvalidOperationException("The action is not executed by a remote action executer.");

            // A new package is made for each command, so the property and context changes made so
            // far go with it.
            var args = new RemoteCommandEventArgs(new PackagedRemoteAction(this), commandName, commandArgs);
            this.RemoteCommand(this, args);
            // Null if the handler left ReturnValue unset.
            return args.ReturnValue;
        }

        /// <summary>
        /// When overridden in a derived class, runs a command of this action on the agent.
        /// </summary>
        protected internal abstract string ProcessRemoteCommand(string commandName, string[] commandArgs);
    }
}
