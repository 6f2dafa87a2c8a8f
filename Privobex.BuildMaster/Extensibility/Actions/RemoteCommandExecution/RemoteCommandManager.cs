/*
 * Agent-side gate that runs one remote command at a time. Static state guarded by lockObject holds
 * the enabled flag, the running command's status and thread, and the log it collects.
 * ExecuteCommand refuses when disabled or busy, claims the slot, runs the command while capturing
 * log messages from the action and its providers, and frees the slot. It then returns a Result XML
 * with Log, Return, Variables and an optional Exception, the format RemoteActionExecuterBase
 * parses.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;

using Privobex.BuildMaster;
using Privobex.BuildMaster.Diagnostics;
using Privobex.BuildMaster.Extensibility.Actions;
using Privobex.BuildMaster.Extensibility.Agents;
using Privobex.BuildMaster.Extensibility.Providers;
using Privobex.BuildMaster.Util;

namespace Privobex.BuildMaster.Extensibility.Actions.RemoteCommandExecution
{
    public static class RemoteCommandManager
    {
        static readonly object lockObject = new object();
        /// <summary>
        /// executionStatus being non-null is what marks the slot as taken; executionThread is kept
        /// so the run can be aborted.
        /// </summary>
        static Thread executionThread = null;
        static RemoteExecutionStatus executionStatus;
        static readonly List<KeyValuePair<MessageLevels, string>> executionLog = new List<KeyValuePair<MessageLevels, string>>();
        static bool _isEnabled = false;

        /// <summary>
        /// Execution starts disabled; Enable must be called before any command is accepted.
        /// </summary>
        static RemoteCommandManager()
        {
            lock (lockObject)
            {
                _isEnabled = false;
                ResetExecutionStatus();
            }
        }

        public static bool IsEnabled()
        {
            lock (lockObject)
            {
                return _isEnabled;
            }
        }

        public static void Enable()
        {
            lock (lockObject)
            {
                _isEnabled = true;
            }
        }

        public static void Disable()
        {
            lock (lockObject)
            {
                _isEnabled = false;
            }
        }

        public static RemoteExecutionStatus GetRemoteExecutionStatus()
        {
            lock (lockObject)
            {
                return executionStatus;
            }
        }

        /// <summary>
        /// Aborts the recorded thread and frees the slot immediately, so the next command can
        /// start.
        /// </summary>
        public static void AbortCurrentExecution()
        {
            lock (lockObject)
            {
                if (executionThread != null)
                    executionThread.Abort();
                ResetExecutionStatus();
            }
        }

        /// <summary>
        /// Callers must hold lockObject.
        /// </summary>
        private static void ResetExecutionStatus()
        {
            executionThread = null;
            executionLog.Clear();
            executionStatus = null;
        }

        /// <summary>
        /// On abort the slot is freed here too, so an aborted command does not leave the manager
        /// busy.
        /// </summary>
        public static string ExecuteCommand(PackagedRemoteAction package, string commandName, string[] commandArgs)
        {
            try
            {
                return ExecuteCommandInternal(package, commandName, commandArgs);
            }
            catch (ThreadAbortException)
            {
                lock (lockObject)
                {
                    ResetExecutionStatus();
                }
                throw;
            }
        }
        private static string ExecuteCommandInternal(PackagedRemoteAction package, string commandName, string[] commandArgs)
        {
            Logger.Debug("Remote Command Received: {0}", commandName);

            // The executer is created before the checks, so construction happens even for a
            // command that is then refused.
            RemoteCommandExecuter executer = new RemoteCommandExecuter(package);

            lock (lockObject)
            {
                // The check and the claim happen under one lock, so two concurrent callers cannot
                // both start.
                if (_isEnabled == false)
                    throw new NotEnabledException(); // cannot execute remote command
                if (executionStatus != null)
                    throw new AlreadyExecutingException(executionStatus);

                executionStatus = new RemoteExecutionStatus(executer.RemoteAction.GetType(), DateTime.Now, executer.ExecutionContext);
                executionThread = Thread.CurrentThread;
            }
            // Messages from the action and every provider go to the same shared log.
            executer.RemoteAction.LogReceived += new EventHandler<LogReceivedEventArgs>(remoteAction_LogReceived);
            foreach (ProviderBase provider in executer.Providers)
                provider.LogReceived += new EventHandler<LogReceivedEventArgs>(remoteAction_LogReceived);

            string result = null;
            RemoteCommandException exception = null;

            Logger.Debug("Executing Remote Command {0} on {1}.", commandName, executer.RemoteAction.GetType().FullName);

            try
            {
                result = executer.ExecuteCommand(commandName, commandArgs);
            }
            catch (ThreadAbortException)
            {
                Logger.Debug("Thread aborted.");
                throw;
            }
            catch (Exception ex)
            {
                Logger.Debug("Exception on Remote Command {0}: {1}", commandName, ex);
                exception = new RemoteCommandException(ex);
            }

            // The log is copied before the reset below clears it.
            KeyValuePair<MessageLevels, string>[] messageList = executionLog.ToArray();

            lock (lockObject)
            {
                ResetExecutionStatus();
            }

            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateElement("Result"));
            doc.DocumentElement.AppendChild(doc.CreateElement("Log"));
            doc.DocumentElement.AppendChild(doc.CreateElement("Return"));
            doc.DocumentElement.AppendChild(doc.CreateElement("Variables"));

            // The Exception element is written only on failure; its absence is how the caller
            // knows the command succeeded.
            if (exception != null)
            {
                doc.DocumentElement.AppendChild(doc.CreateElement("Exception"));
                doc.SelectSingleNode("/Result/Exception").InnerText = Persistence.SerializeToBase64String(exception);
            }

            foreach (KeyValuePair<MessageLevels, string> message in messageList)
            {
                // Each element is named after the message level, which the caller parses back with
                // Enum.Parse.
                XmlElement messageElement = doc.CreateElement(message.Key.ToString());
                messageElement.InnerText = message.Value;
                doc.SelectSingleNode("/Result/Log").AppendChild(messageElement);
            }

            doc.SelectSingleNode("/Result/Return").InnerText = result;

            // All context variables are returned, not only ones changed by the command.
            foreach (KeyValuePair<string, string> variable in executer.ExecutionContext.Variables)
            {
                XmlElement variableElement = doc.CreateElement("Variable");
                variableElement.SetAttribute("Name", variable.Key);
                variableElement.SetAttribute("Value", variable.Value);
                doc.SelectSingleNode("/Result/Variables").AppendChild(variableElement);
            }

            return doc.OuterXml;
        }

        /// <summary>
        /// Also writes each message to the agent's own debug log.
        /// </summary>
        private static void remoteAction_LogReceived(object sender, LogReceivedEventArgs e)
        {
            Logger.Debug(e.Message);
            lock (lockObject)
                executionLog.Add(new KeyValuePair<MessageLevels, string>(e.LogLevel, e.Message));
        }
    }
}
