using System;

namespace Privobex.BuildMaster.Extensibility.Agents
{
    /// <summary>
    /// The base of the agent of a server; what it can do is told by the interfaces it implements.
    /// </summary>
    public abstract class AgentBase : IDisposable
    {
        /// <summary>
        /// Does nothing here; derived agents override it when they hold resources.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }
}
