using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Extensibility.Providers;
using Privobex.BuildMaster.Util;

namespace Privobex.BuildMaster.Extensibility.Actions.RemoteCommandExecution
{
    /// <summary>
    /// Runs the commands of a packaged remote action on the agent.
    /// </summary>
    public abstract class RemoteCommandExecuterBase
    {
        protected RemoteCommandExecuterBase(PackagedRemoteAction package)
        {
            // The package is unpacked once here, and every later member works on this same action
            // instance.
            this.RemoteAction = package.Unpack();
        }

        /// <summary>
        /// Gets the action, unpacked.
        /// </summary>
        public RemoteActionBase RemoteAction { get; private set; }

        /// <summary>
        /// Gets the action's execution context, whose variables are reported back to the server.
        /// </summary>
        public ExecutionContext ExecutionContext
        {
            get { return this.RemoteAction.Context; }
        }

        /// <summary>
        /// Gets the providers that the action holds in its persistent properties.
        /// </summary>
        public IEnumerable<ProviderBase> Providers
        {
            get
            {
                // Base-class properties are included. Null values and values that are not
                // providers drop out, and a new array is built on each get.
                return Persistence.GetPersistentProperties(this.RemoteAction.GetType(), true)
                    .Select(p => p.GetValue(this.RemoteAction, null))
                    .OfType<ProviderBase>()
                    .ToArray();
            }
        }

        /// <summary>
        /// Runs a command of the action and returns what it returned.
        /// </summary>
        public string ExecuteCommand(string commandName, string[] commandArgs)
        {
            return this.RemoteAction.ProcessRemoteCommand(commandName, commandArgs);
        }
    }
}
