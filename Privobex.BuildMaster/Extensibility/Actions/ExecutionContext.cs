using System;
using System.Collections.Generic;

namespace Privobex.BuildMaster.Extensibility.Actions
{
    /// <summary>
    /// The context in which an action executes: its application, its deployable and the variables it sets.
    /// </summary>
    [Serializable]
    public sealed class ExecutionContext
    {
        /// <summary>
        /// Serializable because it travels inside PackagedRemoteAction. Variables starts empty,
        /// never null.
        /// </summary>
        public ExecutionContext()
        {
            this.Variables = new Dictionary<string, string>();
        }

        /// <summary>
        /// These ids name the agent folders: ApplicationId 12 gives "_A12", DeployableId 3 gives
        /// "_S3".
        /// </summary>
        public int ApplicationId { get; set; }
        public int DeployableId { get; set; }

        /// <summary>
        /// Gets the variables of the execution, by name.
        /// </summary>
        public Dictionary<string, string> Variables { get; private set; }
    }
}
