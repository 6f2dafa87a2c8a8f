/*
 * Prepares agent-side working directories for a remote action, runs its commands on the agent, and
 * tidies the directories afterwards, all through event handlers hooked onto the action.
 * Initialization checks the server id and the agent's interfaces. It then builds a per-application
 * and per-deployable folder tree, publishes the folder paths as variables, and hands back a
 * RemoteAgentConfiguration. Each remote command waits until the agent is idle, runs it, and
 * unpacks the Result XML built by RemoteCommandManager into log entries, an exception, a return
 * value and context variables. After execution, an unused target folder is replaced by the source
 * folder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Xml;
using System.IO;

using Privobex.BuildMaster.Agents;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Diagnostics;
using Privobex.BuildMaster.Extensibility.Agents;
using Privobex.BuildMaster.Extensibility.Providers;
using Privobex.BuildMaster.Templating;
using Privobex.BuildMaster.Util;
using Privobex.BuildMaster.Web;

namespace Privobex.BuildMaster.Extensibility.Actions.RemoteCommandExecution
{
    public abstract class RemoteActionExecuterBase : ActionExecuterBase
    {
        /// <summary>
        /// The only agent interfaces the requirement check considers; any other interface an action
        /// declares is ignored.
        /// </summary>
        private static readonly Type[] AgentInterfaces = 
        {
            typeof(IFileOperationsExecuter),
            typeof(IRemoteCommandExecuter),
            typeof(IRemoteProcessExecuter),
            typeof(IPersistedObjectExecuter),
            typeof(IRemoteZip)
        };

        /// <summary>
        /// Handlers are attached only when the action is a RemoteActionBase; for any other action
        /// this executer adds no behaviour.
        /// </summary>
        protected RemoteActionExecuterBase(ActionBase action)
            : base(action)
        {
            RemoteActionBase remoteAction = action as RemoteActionBase;
            if (remoteAction != null)
            {
                remoteAction.RemoteCommand += new EventHandler<RemoteCommandEventArgs>(remoteAction_RemoteCommand);
                remoteAction.InitializeRemoteConfiguration += new EventHandler<RemoteConfigurationEventArgs>(remoteAction_InitializeRemoteConfiguration);
                remoteAction.AfterExecute += new EventHandler(remoteAction_AfterExecute);
            }
        }

        #region Event Handlers

        private void remoteAction_InitializeRemoteConfiguration(object sender, RemoteConfigurationEventArgs e)
        {
            RemoteActionBase remoteAction = (RemoteActionBase)sender;
            // Zero or a negative value means no server was chosen, so no agent can be created.
            if (remoteAction.ServerId <= 0)
                throw new InvalidOperationException("ServerId has not been set.");

            IEnumerable<Type> declaredInterfaces = Util.Reflection.GetCustomAttributes<RequiresInterfaceAttribute>(remoteAction.GetType()).Select(a => a.RequiredInterface);
            // Declarations are filtered to the known list: an action declaring IRemoteZip and one
            // unlisted interface is checked for IRemoteZip alone. An action declaring none of them
            // must support all five.
            Type[] requiredAgentInterfaces = declaredInterfaces.Where(t => AgentInterfaces.Contains(t)).ToArray();

            //we only want specific interfaces - especially since it has been moved to an extension library. Some action might declare that they require something stupid like IRemoteAgent... which should not be tolerated.
            if (requiredAgentInterfaces.Length == 0)
                requiredAgentInterfaces = AgentInterfaces; //if they did not declare action attributes, we'll just let it in

            //make sure that the app/agent supports what the remote action requires
            using (AgentBase agent = Util.Agents.CreateAgentFromId(remoteAction.ServerId))
            {
                // The first missing interface stops initialization before any directory is
                // touched.
                foreach (Type type in requiredAgentInterfaces)
                    if (!Util.Reflection.ImplementsInterface(agent.GetType(), type))
                        throw new InvalidOperationException(string.Format("Action is not supported on this type of agent (requires {0})", type.Name));

                // set up the agent side stuff, and get the file system info from the agent (using the fileops agent)
                IFileOperationsExecuter fileOps = (IFileOperationsExecuter)agent;

                // Application folder under the agent's base working directory, ending with the
                // agent's separator, e.g. ApplicationId 5 gives "_A5" plus the separator.
                var appDir = fileOps.CombinePath(fileOps.GetBaseWorkingDirectory(), "_A" + remoteAction.Context.ApplicationId) + fileOps.GetDirectorySeparator();

                // Deployable folder inside the application folder, e.g. DeployableId 12 gives
                // "_S12".
                var sdir = fileOps.CombinePath(appDir, "_S" + remoteAction.Context.DeployableId);

                string overriddenSourceDir = remoteAction.OverriddenSourceDirectory;
                if (overriddenSourceDir != null)
                {
                    // A leading "~\" or "~/" makes the override relative to the application
                    // folder: "~/lib" becomes CombinePath(appDir, "lib").
                    if (overriddenSourceDir.StartsWith(@"~\") || overriddenSourceDir.StartsWith("~/"))
                    {
                        overriddenSourceDir = fileOps.CombinePath(appDir, overriddenSourceDir.Substring(2));
                    }
                }

                string overriddenTargetDir = remoteAction.OverriddenTargetDirectory;
                if (overriddenTargetDir != null)
                {
                    if (overriddenTargetDir.StartsWith(@"~\") || overriddenTargetDir.StartsWith("~/"))
                    {
                        overriddenTargetDir = fileOps.CombinePath(appDir, overriddenTargetDir.Substring(2));
                    }
                }

                string tdir = fileOps.CombinePath(sdir, "TMP");

                // TMP is deleted and recreated so each initialization starts with an empty
                // temporary folder.
                fileOps.DeleteDirectories(new string[] { tdir });
                fileOps.CreateDirectory(tdir);

                // Without overrides both source and target are the WRK folder; with an override
                // the path is placed under WRK.
                string srcDir = String.IsNullOrEmpty(overriddenSourceDir) ? fileOps.CombinePath(sdir, "WRK") : fileOps.CombinePath(sdir, fileOps.CombinePath("WRK", overriddenSourceDir));
                string trgtDir = String.IsNullOrEmpty(remoteAction.OverriddenTargetDirectory) ? fileOps.CombinePath(sdir, "WRK") : fileOps.CombinePath(sdir, fileOps.CombinePath("WRK", overriddenTargetDir));
                fileOps.CreateDirectory(srcDir);
                fileOps.CreateDirectory(trgtDir);

                // With no overrides, source and target are still the same WRK folder. The
                // following steps give the action a separate empty target.
                if (String.IsNullOrEmpty(overriddenSourceDir) && String.IsNullOrEmpty(overriddenTargetDir))
                {
                    //if nothing is overridden, set them both to the "source" folder for backwards
                    //compatibility with actions that expect a target folder
                    Log(MessageLevels.Debug, "Source and Target directory same; splitting.");

                    srcDir = fileOps.CombinePath(sdir, "SRC");
                    // Clears any SRC folder left by an earlier run, so the move below has a free
                    // destination.
                    fileOps.DeleteDirectories(new string[] { srcDir });

                    // The current contents of WRK become SRC, and a fresh empty WRK becomes the
                    // target. remoteAction_AfterExecute later folds SRC back if the target stays
                    // empty.
                    fileOps.MoveDirectory(trgtDir, srcDir);
                    fileOps.CreateDirectory(trgtDir);
                }

                var rootDir = fileOps.GetBaseWorkingDirectory();

                string serverName = null;
                // The server row is looked up only to put a readable name in the debug log; a
                // missing row leaves the name null.
                DataRow server = StoredProcs
                    .Environments_GetServer(remoteAction.ServerId)
                    .ExecuteDataRow();
                if (server != null)
                    serverName = server["Server_Name"] as string;

                Log(MessageLevels.Debug, "RemoteAction Initialization Complete:");
                Log(MessageLevels.Debug, "  Temp Directory: " + tdir);
                Log(MessageLevels.Debug, "  Source Directory: " + srcDir);
                Log(MessageLevels.Debug, "  Target Directory: " + trgtDir);
                Log(MessageLevels.Debug, "  Server: " + serverName + " (Id: " + remoteAction.ServerId + ")");

                // The variables are replaced into the action's properties only after all folders
                // are final, so properties referencing them see the real paths.
                var replacer = new ActionPropertiesVariableReplacer();
                replacer.CreateVariable(VariableNames.SRCDIR, srcDir);
                replacer.CreateVariable(VariableNames.TRGTDIR, trgtDir);
                replacer.CreateVariable(VariableNames.WRKDIR, tdir);
                replacer.CreateVariable(VariableNames.APPDIR, appDir);
                replacer.CreateVariable(VariableNames.ROOTDIR, rootDir);

                replacer.ApplyVariableReplacementsToActionProperties(remoteAction);

                // The action keeps this configuration; remoteAction_AfterExecute reads its
                // SourceDirectory and TargetDirectory.
                e.RemoteConfiguration = new RemoteAgentConfiguration(tdir, srcDir, trgtDir);
            }
        }

        private void remoteAction_RemoteCommand(object sender, RemoteCommandEventArgs e)
        {
            RemoteActionBase remoteAction = (RemoteActionBase)sender;

            string result = null;

            IAgent agent = Util.Agents.CreateLegacyWrap(Util.Agents.CreateAgentFromId(remoteAction.ServerId));

            // Polls once a second until the command has actually run. A busy agent, or a refusal
            // with AlreadyExecutingException, sends the loop round again.
            bool isIdle;
            do
            {
                isIdle = agent.GetAgentInfo().Status == AgentStatuses.Idle;
                if (!isIdle)
                    Log(MessageLevels.Debug, "Not Idle, waiting...");
                else
                {
                    try
                    {
                        result = agent.ExecuteCommand(e.RemoteActionPackage, e.CommandName, e.CommandArgs);
                    }
                    catch (ProxiedException proxyEx)
                    {
                        // Across a proxy the original exception type is known only by its full
                        // name, so the name is compared as a string. Other proxied errors
                        // propagate.
                        if (proxyEx.OriginalExceptionType == typeof(AlreadyExecutingException).FullName)
                        {
                            Log(MessageLevels.Debug, "Already executing, waiting...");
                            isIdle = false;
                        }
                        else
                            throw;
                    }
                    catch (AlreadyExecutingException)
                    {
                        Log(MessageLevels.Debug, "Already executing, waiting...");
                        isIdle = false;
                    }
                }

                if (!isIdle)
                    Thread.Sleep(1000);
            }
            while (!isIdle);

            //move the response out of the structure
            XmlDocument resultXml = new XmlDocument();
            // With no resolver, loading the reply does not fetch external resources.
            resultXml.XmlResolver = null;
            resultXml.LoadXml(result);

            // The reply has the shape RemoteCommandManager writes: Result with Log, Return,
            // Variables and, only on failure, Exception.
            XmlElement logRoot = (XmlElement)resultXml.SelectSingleNode("/Result/Log");
            XmlElement exceptionRoot = (XmlElement)resultXml.SelectSingleNode("/Result/Exception");
            XmlElement variables = (XmlElement)resultXml.SelectSingleNode("/Result/Variables");

            // Each log element is named after a MessageLevels member, because the manager writes
            // the level with ToString, so Enum.Parse turns it back into the level.
            foreach (XmlNode child in logRoot.ChildNodes)
                Log((MessageLevels)Enum.Parse(typeof(MessageLevels), child.Name), child.InnerText);

            // The log is replayed before the exception is thrown, so the remote messages are kept
            // even when the command failed.
            if (exceptionRoot != null)
            {
                RemoteCommandException rce = null;
                try { rce = (RemoteCommandException)Util.Persistence.DeSerializeFromBase64String(exceptionRoot.InnerText); }
                catch (Exception ex) { throw new Exception("An unexpected error occurred DeSerializing a RemoteCommandException:" + ex.Message, ex); }
                // Throws the original remote exception if it can be rebuilt, otherwise the
                // RemoteCommandException itself.
                throw rce.ToWrappedException();
            }

            e.ReturnValue = resultXml.SelectSingleNode("/Result/Return").InnerText;

            // Variables set on the agent overwrite local context variables of the same name.
            foreach (XmlNode variable in variables.ChildNodes)
                Action.Context.Variables[variable.Attributes["Name"].Value] = variable.Attributes["Value"].Value;
        }

        private void remoteAction_AfterExecute(object sender, EventArgs e)
        {
            RemoteActionBase remoteAction = (RemoteActionBase)sender;

            // Runs only in the no-override case, mirroring the SRC/WRK split made during
            // initialization.
            if (string.IsNullOrEmpty(remoteAction.OverriddenSourceDirectory) && string.IsNullOrEmpty(remoteAction.OverriddenTargetDirectory))
            {
                var agentHelper = AgentHelper.CreateNewRemoteProxy(remoteAction.ServerId);
                if (agentHelper.DirectoryEmpty(remoteAction.RemoteConfiguration.TargetDirectory))
                {
                    //the target was not used, fold the source into the target
                    Log(MessageLevels.Debug, "Target directory unused; joining with source.");

                    // The empty target is removed so the source folder can be moved into its
                    // place, leaving the files in WRK for later actions.
                    agentHelper.DeleteDirectories(new string[] { remoteAction.RemoteConfiguration.TargetDirectory });

                    // Moves a directory that may exist on a remote server
                    agentHelper.MoveDirectory(remoteAction.RemoteConfiguration.SourceDirectory, remoteAction.RemoteConfiguration.TargetDirectory);

                }
                else
                {
                    // SRC is left where it is; the target keeps what the action produced.
                    Log(MessageLevels.Debug, "Target directory used. Abandoning source.");
                }
            }
        }

        #endregion
    }
}
