using System;
using System.Data;
using Privobex.BuildMaster.Agents;
using Privobex.BuildMaster.Agents.Local;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.Agents;

namespace Privobex.BuildMaster.Util
{
    public static class Agents
    {
        /// <summary>
        /// Creates the agent of a server: the agent type of its row (a <see cref="LocalAgent"/> when none is named),
        /// given the server's base working directory.
        /// </summary>
        public static AgentBase CreateAgentFromId(int serverId)
        {
            DataRow server = StoredProcs.Environments_GetServer(serverId).ExecuteDataRow();
            if (server == null)
                throw new InvalidOperationException("Server " + serverId + " does not exist.");

            string agentType = server["Agent_Type"] as string;
            // With throwOnError set, an unknown name throws instead of giving null. A bare type
            // name resolves only in the calling assembly or mscorlib.
            Type type = string.IsNullOrEmpty(agentType) ? typeof(LocalAgent) : Type.GetType(agentType, true);
            // The agent type needs a public constructor taking one string. A DBNull directory
            // becomes a null argument.
            return (AgentBase)Activator.CreateInstance(type, server["BaseWorkingDirectory"] as string);
        }

        /// <summary>
        /// Gets the <see cref="IAgent"/> through which the server talks to <paramref name="agent"/>.
        /// </summary>
        public static IAgent CreateLegacyWrap(AgentBase agent)
        {
            var wrapped = agent as IAgent;
            if (wrapped == null)
                throw new NotSupportedException(agent.GetType().Name + " does not run remote commands.");

            return wrapped;
        }
    }
}
