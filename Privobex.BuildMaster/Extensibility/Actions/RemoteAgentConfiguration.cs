using System;

namespace Privobex.BuildMaster.Extensibility.Actions
{
    /// <summary>
    /// The folders of a remote action on the agent.
    /// </summary>
    [Serializable]
    public sealed class RemoteAgentConfiguration
    {
        /// <summary>
        /// Serializable so it can travel inside the package. The paths are the agent's, built with
        /// the agent's own path rules.
        /// </summary>
        public RemoteAgentConfiguration(string tempDirectory, string sourceDirectory, string targetDirectory)
        {
            this.TempDirectory = tempDirectory;
            this.SourceDirectory = sourceDirectory;
            this.TargetDirectory = targetDirectory;
        }

        public string TempDirectory { get; private set; }
        public string SourceDirectory { get; private set; }
        public string TargetDirectory { get; private set; }
    }
}
