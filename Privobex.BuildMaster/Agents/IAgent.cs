using Privobex.BuildMaster.Extensibility.Actions;

namespace Privobex.BuildMaster.Agents
{
    /// <summary>
    /// An agent as the server talks to it.
    /// </summary>
    public interface IAgent
    {
        /// <summary>
        /// Executers poll this until the status is Idle before sending a command.
        /// </summary>
        AgentInfo GetAgentInfo();

        /// <summary>
        /// Runs a command of a packaged remote action on the agent and returns the result XML.
        /// </summary>
        string ExecuteCommand(PackagedRemoteAction package, string commandName, string[] commandArgs);
    }

    /// <summary>
    /// Only Idle lets a command be sent; Executing makes the executer wait a second and ask again.
    /// </summary>
    public enum AgentStatuses
    {
        Idle,
        Executing
    }

    public sealed class AgentInfo
    {
        public AgentInfo(AgentStatuses status)
        {
            this.Status = status;
        }

        public AgentStatuses Status { get; private set; }
    }
}
