using Privobex.BuildMaster.Agents.Local;

namespace Privobex.BuildMaster.Agents
{
    public static class AgentHelper
    {
        /// <summary>
        /// Creates a proxy to the agent of a server.
        /// </summary>
        public static LocalAgent CreateNewRemoteProxy(int serverId)
        {
            // Throws InvalidCastException when the agent created for the server is not a
            // LocalAgent.
            return (LocalAgent)Util.Agents.CreateAgentFromId(serverId);
        }
    }
}
