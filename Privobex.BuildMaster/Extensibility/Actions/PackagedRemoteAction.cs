using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Util;

namespace Privobex.BuildMaster.Extensibility.Actions
{
    /// <summary>
    /// A remote action as it is carried to the agent: its type, its persistent properties,
    /// its context and its remote configuration.
    /// </summary>
    [Serializable]
    public sealed class PackagedRemoteAction
    {
        private readonly string actionType;
        private readonly Dictionary<string, object> properties;
        private readonly ExecutionContext context;
        private readonly RemoteAgentConfiguration remoteConfiguration;

        public PackagedRemoteAction(RemoteActionBase action)
        {
            // The assembly-qualified name lets Type.GetType find the type on the agent, provided
            // the same assembly can be loaded there.
            this.actionType = action.GetType().AssemblyQualifiedName;
            // Property values are captured now, so later changes to the action are not in this
            // package.
            this.properties = Persistence.GetPersistentProperties(action.GetType(), true).ToDictionary(p => p.Name, p => p.GetValue(action, null));
            this.context = action.Context;
            this.remoteConfiguration = action.RemoteConfiguration;
        }

        /// <summary>
        /// Creates the action again from the package.
        /// </summary>
        public RemoteActionBase Unpack()
        {
            // Throws, rather than returning null, when the type cannot be found.
            var type = Type.GetType(this.actionType, true);
            // The action type needs a public parameterless constructor.
            var action = (RemoteActionBase)Activator.CreateInstance(type);
            // Properties are set by name; a name the type no longer has makes this throw.
            foreach (var property in this.properties)
                type.GetProperty(property.Key).SetValue(action, property.Value, null);

            // Context and configuration are set last, replacing whatever the constructor put
            // there.
            action.Context = this.context;
            action.RemoteConfiguration = this.remoteConfiguration;
            return action;
        }
    }
}
