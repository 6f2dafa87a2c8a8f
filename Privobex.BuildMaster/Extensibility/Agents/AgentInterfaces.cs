namespace Privobex.BuildMaster.Extensibility.Agents
{
    /// <summary>
    /// An agent that works on the files of its server.
    /// </summary>
    public interface IFileOperationsExecuter
    {
        /// <summary>
        /// The agent supplies its own separator and combining rules, so paths meant for the agent
        /// should be built through these members rather than System.IO.Path.
        /// </summary>
        string CombinePath(params string[] paths);
        string GetBaseWorkingDirectory();
        char GetDirectorySeparator();
        /// <summary>
        /// Takes every directory in one call.
        /// </summary>
        void DeleteDirectories(string[] directories);
        void CreateDirectory(string directory);
        void MoveDirectory(string sourceDirectory, string targetDirectory);
    }

    /// <summary>
    /// An agent that runs the commands of remote actions.
    /// </summary>
    public interface IRemoteCommandExecuter
    {
    }

    /// <summary>
    /// An agent that starts processes on its server.
    /// </summary>
    public interface IRemoteProcessExecuter
    {
    }

    /// <summary>
    /// An agent that runs persisted objects.
    /// </summary>
    public interface IPersistedObjectExecuter
    {
    }

    /// <summary>
    /// An agent that zips and unzips files.
    /// </summary>
    public interface IRemoteZip
    {
    }
}
