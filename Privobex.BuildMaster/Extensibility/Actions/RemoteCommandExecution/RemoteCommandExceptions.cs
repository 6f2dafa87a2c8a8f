/*
 * Exceptions RemoteCommandManager throws to refuse a command: AlreadyExecutingException carries
 * the status of the command already running, and NotEnabledException signals that remote execution
 * is off. Both are serializable so they can cross the agent boundary, where the executer
 * recognises AlreadyExecutingException and retries.
 */
using System;
using System.Runtime.Serialization;

using Privobex.BuildMaster.Extensibility.Actions;

namespace Privobex.BuildMaster.Extensibility.Actions.RemoteCommandExecution
{
    [Serializable()]
    public abstract class RemoteCommandExecutionException : Exception
    {
        /// <summary>
        /// Common abstract base, so callers can catch every refusal by one type.
        /// </summary>
        protected RemoteCommandExecutionException() : base()
        {
        }

        protected RemoteCommandExecutionException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }
    }

    [Serializable()]
    public sealed class AlreadyExecutingException : RemoteCommandExecutionException
    {
        /// <summary>
        /// Status of the command that was running when this one was refused.
        /// </summary>
        RemoteExecutionStatus _RemoteExecutionStatus;
        public RemoteExecutionStatus RemoteExecutionStatus
        {get { return _RemoteExecutionStatus; }}

        public AlreadyExecutingException(RemoteExecutionStatus status)
        { 
            _RemoteExecutionStatus = status;
        }

        private AlreadyExecutingException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
            // Key must match the one written in GetObjectData.
            _RemoteExecutionStatus = (RemoteExecutionStatus)info.GetValue("RemoteExecutionStatus", typeof(RemoteExecutionStatus));
        }

        public override void GetObjectData(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("RemoteExecutionStatus", _RemoteExecutionStatus);
        }
    }

    [Serializable()]
    public class NotEnabledException : RemoteCommandExecutionException
    {
        public NotEnabledException() : base() { }

        protected NotEnabledException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }
    }
}
