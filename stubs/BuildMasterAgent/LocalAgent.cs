// Stand-in for BuildMaster's agent service, which runs on another machine and is not part of this project.
// This agent works on this machine: file operations on the local file system, under the server's base working
// directory, and remote commands run through RemoteCommandManager in this process.
using System.IO;
using System.Linq;
using Privobex.BuildMaster.Extensibility.Actions;
using Privobex.BuildMaster.Extensibility.Actions.RemoteCommandExecution;
using Privobex.BuildMaster.Extensibility.Agents;
using Privobex.BuildMaster.Util;

namespace Privobex.BuildMaster.Agents.Local
{
    public sealed class LocalAgent : AgentBase, IAgent, IFileOperationsExecuter, IRemoteCommandExecuter, IRemoteProcessExecuter, IPersistedObjectExecuter, IRemoteZip
    {
        private readonly string baseWorkingDirectory;

        public LocalAgent(string baseWorkingDirectory)
        {
            this.baseWorkingDirectory = baseWorkingDirectory;
        }

        public AgentInfo GetAgentInfo()
        {
            return new AgentInfo(RemoteCommandManager.GetRemoteExecutionStatus() == null ? AgentStatuses.Idle : AgentStatuses.Executing);
        }

        public string ExecuteCommand(PackagedRemoteAction package, string commandName, string[] commandArgs)
        {
            // the package crosses to the agent as it would over the wire
            var received = (PackagedRemoteAction)Persistence.DeSerializeFromBase64String(Persistence.SerializeToBase64String(package));
            return RemoteCommandManager.ExecuteCommand(received, commandName, commandArgs);
        }

        public string CombinePath(params string[] paths)
        {
            return Path.Combine(paths);
        }

        public string GetBaseWorkingDirectory()
        {
            return this.baseWorkingDirectory;
        }

        public char GetDirectorySeparator()
        {
            return Path.DirectorySeparatorChar;
        }

        public void DeleteDirectories(string[] directories)
        {
            foreach (var directory in directories.Where(Directory.Exists))
                Directory.Delete(directory, true);
        }

        public void CreateDirectory(string directory)
        {
            Directory.CreateDirectory(directory);
        }

        public void MoveDirectory(string sourceDirectory, string targetDirectory)
        {
            Directory.Move(sourceDirectory, targetDirectory);
        }

        public bool DirectoryEmpty(string directory)
        {
            return !Directory.Exists(directory) || !Directory.EnumerateFileSystemEntries(directory).Any();
        }
    }
}
