using System;
using System.Data;
using System.IO;
using Privobex;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.Actions;
using Privobex.BuildMaster.Extensibility.Actions.RemoteCommandExecution;

namespace RemoteExecutionExample
{
    /// <summary>
    /// The host's part of a remote action: a servers data file, the agent side enabled,
    /// and one action run through its executer.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Writes a file into its source folder on the agent and reports the folder as a variable.
        /// </summary>
        public sealed class WriteFileAction : RemoteActionBase
        {
            [Persistent] public string FileName { get; set; }

            protected override void Execute()
            {
                this.Log(MessageLevels.Information, "Asking the agent to write " + this.FileName);
                string written = this.ExecuteRemoteCommand("write", this.FileName);
                this.Log(MessageLevels.Information, "The agent wrote " + written);
            }

            protected override string ProcessRemoteCommand(string commandName, string[] commandArgs)
            {
                File.WriteAllText(commandArgs[0], "written on the agent");
                this.Context.Variables["WRITTEN"] = commandArgs[0];
                this.Log(MessageLevels.Information, "Wrote " + commandArgs[0]);
                return new FileInfo(commandArgs[0]).Length + " bytes";
            }
        }

        public static void Main()
        {
            string root = Path.Combine(Path.GetTempPath(), "RemoteExecutionExample");
            Directory.CreateDirectory(root);
            var servers = new DataTable("Servers");
            servers.Columns.Add("Server_Id", typeof(int));
            servers.Columns.Add("Server_Name");
            servers.Columns.Add("Agent_Type");
            servers.Columns.Add("BaseWorkingDirectory");
            servers.Rows.Add(1, "build-01", "", root);
            var dataSet = new DataSet("BuildMaster");
            dataSet.Tables.Add(servers);
            StoredProcs.ServersFile = Path.Combine(root, "servers.xml");
            dataSet.WriteXml(StoredProcs.ServersFile, XmlWriteMode.WriteSchema);

            RemoteCommandManager.Enable();

            var action = new WriteFileAction { ServerId = 1, FileName = "%SRCDIR%/hello.txt" };
            action.Context.ApplicationId = 1;
            action.Context.DeployableId = 2;
            var executer = new RemoteActionExecuter(action);
            executer.LogReceived += (s, e) => Console.WriteLine("{0}: {1}", e.LogLevel, e.Message);
            executer.Execute();

            foreach (var variable in action.Context.Variables)
                Console.WriteLine("Variable {0} = {1}", variable.Key, variable.Value);
            foreach (var folder in Directory.GetDirectories(root, "*", SearchOption.AllDirectories))
                Console.WriteLine("Folder {0}", folder);
            foreach (var file in Directory.GetFiles(Path.Combine(root, "_A1"), "*", SearchOption.AllDirectories))
                Console.WriteLine("File {0}", file);
        }
    }
}
