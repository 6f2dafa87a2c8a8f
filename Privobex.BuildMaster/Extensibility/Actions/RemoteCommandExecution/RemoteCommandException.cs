/*
 * Exception that carries another exception across the agent boundary. It copies the original's
 * message, help link, source and stack trace into its own fields and keeps a base64 serialized
 * copy of the original. Custom serialization writes and reads these same fields.
 * ToWrappedException returns the original exception when it can be rebuilt, and this exception
 * otherwise.
 */
using System;
using System.Text;
using System.Runtime.Serialization;

using Privobex.BuildMaster.Extensibility.Agents;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Util;

namespace Privobex.BuildMaster.Extensibility.Actions.RemoteCommandExecution
{
    [Serializable()]
    public class RemoteCommandException : ApplicationException
    {
        public RemoteCommandException(Exception exceptionToWrap)
        {
            if (exceptionToWrap == null)
                throw new ArgumentNullException("exceptionToWrap");

            // If the original cannot be serialized, innerb64 stays null, but the copied text
            // fields below still describe the error.
            try { this.innerb64 = Persistence.SerializeToBase64String(exceptionToWrap); }
            catch { this.innerb64 = null; }

            this.message = exceptionToWrap.Message;
            this.helpLink = exceptionToWrap.HelpLink;
            this.source = exceptionToWrap.Source;
            this.stackTrace = exceptionToWrap.StackTrace;
        }

        string innerb64;

        #region Property overrides
        string message;
        /// <summary>
        /// Each override returns the copied value rather than the base class's, so the details
        /// survive even without the serialized original.
        /// </summary>
        public override string Message
        {
            get { return this.message; }
        }
        string helpLink;
        public override string HelpLink
        {
            get { return this.helpLink; }
        }
        string source;
        public override string Source
        {
            get { return this.source; }
        }
        string stackTrace;
        public override string StackTrace
        {
            get { return this.stackTrace; }
        }
        #endregion

        public Exception ToWrappedException()
        {
            Exception inner = null;
            // Whether deserialization fails or yields null, the method falls back to this
            // exception.
            try { inner = (Exception)Util.Persistence.DeSerializeFromBase64String(this.innerb64); }
            catch { } // eat it.

            return inner ?? this;
        }


        #region Remoting stuff
        /// <summary>
        /// Reads the same keys GetObjectData writes; renaming one on only one side breaks
        /// deserialization.
        /// </summary>
        protected RemoteCommandException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.message = info.GetString("message");
            this.helpLink = info.GetString("helpLink");
            this.source = info.GetString("source");
            this.stackTrace = info.GetString("stackTrace");

            this.innerb64 = info.GetString("innerb64");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("message", this.message);
            info.AddValue("helpLink", this.helpLink);
            info.AddValue("source", this.source);
            info.AddValue("stackTrace", this.stackTrace);

            info.AddValue("innerb64", this.innerb64);
        }
        #endregion
    }
}
