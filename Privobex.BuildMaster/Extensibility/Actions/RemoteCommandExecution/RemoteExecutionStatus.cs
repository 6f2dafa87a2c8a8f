using System;

namespace Privobex.BuildMaster.Extensibility.Actions.RemoteCommandExecution
{
    /// <summary>
    /// What the agent is executing: the action's type, when it started and its context.
    /// </summary>
    [Serializable]
    public sealed class RemoteExecutionStatus
    {
        /// <summary>
        /// Stores the three values as given; none is checked, so a null type or context is kept.
        /// </summary>
        public RemoteExecutionStatus(Type actionType, DateTime started, ExecutionContext context)
        {
            this.ActionType = actionType;
            this.Started = started;
            this.Context = context;
        }

        public Type ActionType { get; private set; }
        public DateTime Started { get; private set; }
        public ExecutionContext Context { get; private set; }
    }
}
