using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.Actions;
using Privobex.BuildMaster.Extensibility.Actions.RemoteCommandExecution;
using Privobex.BuildMaster.Extensibility.Agents;
using Privobex.BuildMaster.Extensibility.Providers;
using Privobex.BuildMaster.Util;
using Xunit;

namespace Privobex.Tests
{
    // one class: RemoteCommandManager is shared by the whole process
    public class RemoteExecutionTests
    {
        /// <summary>
        /// Holds the "wait" command until AbortCurrentExecution ends it; it is never set here.
        /// </summary>
        private static readonly ManualResetEvent Gate = new ManualResetEvent(false);

        /// <summary>
        /// Serializable so it can travel in the packaged action as a persistent property.
        /// </summary>
        [Serializable]
        public sealed class NoteProvider : ProviderBase
        {
            public void Note(string message) { this.Log(MessageLevels.Warning, message); }
        }

        public sealed class PartialAgent : AgentBase
        {
            /// <summary>
            /// Has the constructor agents are built with but none of the executer interfaces, so
            /// ZipAction's IRemoteZip requirement fails on server 2.
            /// </summary>
            public PartialAgent(string baseWorkingDirectory) { }
        }

        public class EchoAction : RemoteActionBase
        {
            [Persistent] public string Command { get; set; }
            [Persistent] public string Text { get; set; }
            [Persistent] public NoteProvider Provider { get; set; }
            public string Returned { get; private set; }

            protected override void Execute()
            {
                this.Log(MessageLevels.Information, "on the server");
                this.Returned = this.ExecuteRemoteCommand(this.Command, this.Text);
            }

            protected override string ProcessRemoteCommand(string commandName, string[] commandArgs)
            {
                this.Log(MessageLevels.Information, "on the agent: " + commandName);
                if (this.Provider != null)
                    this.Provider.Note("from the provider");
                if (commandName == "fail")
                    throw new FileNotFoundException("missing", "x.txt");
                if (commandName == "wait")
                    Gate.WaitOne();
                if (this.RemoteConfiguration != null)
                    File.WriteAllText(Path.Combine(this.RemoteConfiguration.SourceDirectory, "echo.txt"), commandArgs[0]);
                this.Context.Variables["ECHOED"] = commandArgs[0];
                return commandArgs[0].ToUpperInvariant();
            }
        }

        [RequiresInterface(typeof(IRemoteZip))]
        public sealed class ZipAction : EchoAction { }

        private static string Run(string command)
        {
            // Calls the agent side directly, as the agent does with a package it has received.
            return RemoteCommandManager.ExecuteCommand(new PackagedRemoteAction(new EchoAction { Text = "hi", Provider = new NoteProvider() }), command, new[] { "hi" });
        }

        [Fact]
        public void AgentSideRunsCommandsOfPackagedActions()
        {
            // Even the exception for a disabled manager must survive the serialization round trip.
            RemoteCommandManager.Disable();
            Assert.False(RemoteCommandManager.IsEnabled());
            var disabled = Assert.Throws<NotEnabledException>(() => Run("echo"));
            Assert.IsType<NotEnabledException>(Persistence.DeSerializeFromBase64String(Persistence.SerializeToBase64String(disabled)));
            RemoteCommandManager.Enable();
            Assert.True(RemoteCommandManager.IsEnabled());

            var result = new XmlDocument();
            result.LoadXml(Run("echo"));
            // The log, return value and variables come back as XML; the provider's warning is
            // logged with the action's entries.
            Assert.Equal("<Log><Information>on the agent: echo</Information><Warning>from the provider</Warning></Log><Return>HI</Return><Variables><Variable Name=\"ECHOED\" Value=\"hi\" /></Variables>", result.DocumentElement.InnerXml);

            // A failure is not thrown here: it comes back serialized in the result and unwraps to
            // its original type.
            result.LoadXml(Run("fail"));
            var exception = (RemoteCommandException)Persistence.DeSerializeFromBase64String(result.SelectSingleNode("/Result/Exception").InnerText);
            Assert.IsType<FileNotFoundException>(exception.ToWrappedException());

            // ResetAbort stops the abort from being raised again at the end of the catch.
            var running = new Thread(() => { try { Run("wait"); } catch (ThreadAbortException) { Thread.ResetAbort(); } });
            running.Start();
            // Waits until "wait" has started, so the echo below finds the manager busy.
            while (RemoteCommandManager.GetRemoteExecutionStatus() == null)
                Thread.Sleep(10);
            var busy = Assert.Throws<AlreadyExecutingException>(() => Run("echo"));
            Assert.Equal(typeof(EchoAction), busy.RemoteExecutionStatus.ActionType);
            RemoteCommandManager.AbortCurrentExecution();
            Assert.True(running.Join(5000));
            Assert.Null(RemoteCommandManager.GetRemoteExecutionStatus());
            busy = (AlreadyExecutingException)Persistence.DeSerializeFromBase64String(Persistence.SerializeToBase64String(busy));
            Assert.Equal(typeof(EchoAction), busy.RemoteExecutionStatus.ActionType);
        }

        [Fact]
        public void ServerSideRunsRemoteActionsOnTheAgentOfTheirServer()
        {
            string root = Path.Combine(Path.GetTempPath(), "bm" + Guid.NewGuid().ToString("N"));
            var servers = new DataTable("Servers");
            servers.Columns.Add("Server_Id", typeof(int));
            servers.Columns.Add("Server_Name");
            servers.Columns.Add("Agent_Type");
            servers.Columns.Add("BaseWorkingDirectory");
            servers.Rows.Add(1, "local", "", root);
            servers.Rows.Add(2, "partial", typeof(PartialAgent).AssemblyQualifiedName, root);
            var dataSet = new DataSet("BuildMaster");
            dataSet.Tables.Add(servers);
            Directory.CreateDirectory(root);
            // The schema is written with the data so that Server_Id is read back as int.
            StoredProcs.ServersFile = Path.Combine(root, "servers.xml");
            dataSet.WriteXml(StoredProcs.ServersFile, XmlWriteMode.WriteSchema);
            RemoteCommandManager.Enable();

            // For application 3 and deployable 4 under root R, this gives source R/_A3/_S4/SRC,
            // target .../WRK, working .../TMP, application R/_A3/ and root R.
            var action = new EchoAction { ServerId = 1, Command = "echo", Text = "%SRCDIR%|%TRGTDIR%|%WRKDIR%|%APPDIR%|%ROOTDIR%" };
            action.Context.ApplicationId = 3;
            action.Context.DeployableId = 4;
            var executer = new RemoteActionExecuter(action);
            var log = new List<string>();
            executer.LogReceived += (s, e) => log.Add(e.LogLevel + ": " + e.Message);
            executer.Execute();

            string app = Path.Combine(root, "_A3") + Path.DirectorySeparatorChar, deployable = Path.Combine(app, "_S4");
            string expected = string.Join("|", Path.Combine(deployable, "SRC"), Path.Combine(deployable, "WRK"), Path.Combine(deployable, "TMP"), app, root);
            Assert.Equal(expected, action.Text);
            Assert.Equal(expected.ToUpperInvariant(), action.Returned);
            Assert.Equal(expected, action.Context.Variables["ECHOED"]);
            // With the target unused, the command's source directory is the target's WRK, and SRC
            // is not left behind.
            Assert.Equal(expected, File.ReadAllText(Path.Combine(deployable, "WRK", "echo.txt")));
            Assert.False(Directory.Exists(Path.Combine(deployable, "SRC")));
            Assert.True(Directory.Exists(Path.Combine(deployable, "TMP")));
            Assert.Contains("Information: on the server", log);
            Assert.Contains("Information: on the agent: echo", log);
            Assert.Contains("Debug: Target directory unused; joining with source.", log);

            // Paths starting with "~" resolve under the application folder, which is _A0 when no
            // ApplicationId is set; both are created even though the command fails.
            var failing = new EchoAction { ServerId = 1, Command = "fail", Text = "x", OverriddenSourceDirectory = "~/in", OverriddenTargetDirectory = "~/out" };
            // The agent's failure is thrown again on the server as its original type.
            Assert.Throws<FileNotFoundException>(() => new RemoteActionExecuter(failing).Execute());
            Assert.True(Directory.Exists(Path.Combine(root, "_A0", "in")) && Directory.Exists(Path.Combine(root, "_A0", "out")));

            var noServer = Assert.Throws<InvalidOperationException>(() => new RemoteActionExecuter(new EchoAction { Command = "echo" }).Execute());
            Assert.Contains("ServerId", noServer.Message);
            var partial = Assert.Throws<InvalidOperationException>(() => new RemoteActionExecuter(new ZipAction { ServerId = 2, Command = "echo" }).Execute());
            Assert.Contains("IRemoteZip", partial.Message);

            Directory.Delete(root, true);
        }

        [Fact]
        public void RemoteCommandExceptionCarriesTheOriginalException()
        {
            var wrapped = new RemoteCommandException(new ArgumentException("bad value", "name"));
            var received = (RemoteCommandException)Persistence.DeSerializeFromBase64String(Persistence.SerializeToBase64String(wrapped));

            Assert.Equal(wrapped.Message, received.Message);
            var original = Assert.IsType<ArgumentException>(received.ToWrappedException());
            Assert.Equal("name", original.ParamName);
        }
    }
}
