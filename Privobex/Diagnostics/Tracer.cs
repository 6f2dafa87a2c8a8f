using System.Linq;
using System.Diagnostics;
using Privobex.Diagnostics.Tracers;
using Privobex.Factories;

namespace Privobex.Diagnostics
{
	/// <summary>
	/// Supports Tracing for logging, debugging, or diagnostic purposes.
	/// </summary>
	public abstract class Tracer : AbstractFactoryBase<Tracer>
	{
		/// <summary>
		/// Every static method goes through the single FactoryInstance. Its source is named once,
		/// when the instance is created, and passes all levels, so the listeners decide what is
		/// written.
		/// </summary>
		internal readonly TraceSource _trace = new TraceSource(TalroVel.ApplicationName, SourceLevels.All);

		protected Tracer()
        {
            
        }

		#region Core Implementation
		/// <summary>
		/// Outputs a trace message with the specified level.
		/// </summary>
		/// <param name="messageLevel">The level of the message to be traced.</param>
		/// <param name="messageOrFormat">The message to be traced or a format for the message.</param>
		/// <param name="args">The args used to format the message, or null.</param>
		protected abstract void TraceMessage(MessageLevels messageLevel, string messageOrFormat, object[] args);
		/// <summary>
		/// Outputs a trace message to the registered listener(s) using the tracing backwards-compatibility provided by
		/// the System.Diagnostics namespace.
		/// </summary>
		/// <param name="messageLevel">The level of the message to be traced.</param>
		/// <param name="messageOrFormat">The message to be traced or a format for the message.</param>
		/// <param name="args">The args used to format the message, or null.</param>
		internal void TraceMessageViaSystemDiag(MessageLevels messageLevel, string messageOrFormat, object[] args)
		{
			TraceEventType eventType;
            // Debug maps to Verbose; any level not listed, EventLog included, gets
            // default(TraceEventType).
            switch (messageLevel)
            {
				case MessageLevels.Error: eventType = TraceEventType.Error; break;
				case MessageLevels.Warning: eventType = TraceEventType.Warning; break;
				case MessageLevels.Information: eventType = TraceEventType.Information; break;
				case MessageLevels.Debug: eventType = TraceEventType.Verbose; break;
				default: eventType = default(TraceEventType); break;
            }

			// Without args the text goes through the non-format overload, so braces in a plain
			// message are not parsed as format items.
			if (args == null)
				this._trace.TraceEvent(eventType, 0, messageOrFormat);
			else
				this._trace.TraceEvent(eventType, 0, messageOrFormat, args);
		}
		#endregion

		#region Static Functionality

		/// <summary>
		/// Adds a TraceListener to the System.Diagnostics.TraceSource encapsulted by the current Tracer instance.
		/// </summary>
		public static void AddListener(TraceListener listener)
		{
			// Adds to the factory instance's source. For any instance other than the wrapper,
			// having a listener also turns on Message's output to the listeners.
			FactoryInstance._trace.Listeners.Add(listener);
		}

		/// <summary>
		/// Traces a Debug Message.
		/// </summary>
		/// <param name="message">The message to trace</param>
		public static void Debug(string message)
		{
			// Null args marks an unformatted message all the way down.
			Message(MessageLevels.Debug, message, null);
		}
		/// <summary>
		/// Traces a formatted Debug Message.
		/// </summary>
		/// <param name="format">The format of the message to be traced.</param>
		/// <param name="args">Arguments to be used in the formatting of the message</param>
		public static void Debug(string format, params object[] args)
		{
			// A call with one explicit null argument binds args to null, so the format is then
			// written as plain text.
			Message(MessageLevels.Debug, format, args);
		}
		/// <summary>
		/// Traces an Informational Message.
		/// </summary>
		/// <param name="message">The message to trace</param>
		public static void Information(string message)
		{
			Message(MessageLevels.Information, message, null);
		}
		/// <summary>
		/// Traces a formatted Informational Message.
		/// </summary>
		/// <param name="format">The format of the message to be traced.</param>
		/// <param name="args">Arguments to be used in the formatting of the message</param>
		public static void Information(string format, params object[] args)
		{
			Message(MessageLevels.Information, format, args);
		}
		/// <summary>
		/// Traces a Warning.  An application should always be able to continue in the face of
		/// a warning.
		/// </summary>
		/// <param name="message">The message to trace</param>
		public static void Warning(string message)
		{
			Message(MessageLevels.Warning, message, null);
		}
		/// <summary>
		/// Traces a formatted Warning.  An application should always be able to continue in the face 
		/// of a warning.
		/// </summary>
		/// <param name="format">The format of the message to be traced.</param>
		/// <param name="args">Arguments to be used in the formatting of the message</param>
		public static void Warning(string format, params object[] args)
		{
			Message(MessageLevels.Warning, format, args);
		}
		/// <summary>
		/// Traces an Error.  An error should be fatal, causing the application to terminate, although some 
		/// applications may wish to gracefully handle the error.
		/// </summary>
		/// <param name="message">The message to trace</param>
		public static void Error(string message)
		{
			Message(MessageLevels.Error, message, null);
		}
		/// <summary>
		/// Traces a formatted Error.  An error should be fatal, causing the application to terminate, although 
		/// some applications may wish to gracefully handle the error.
		/// </summary>
		/// <param name="format">The format of the message to be traced.</param>
		/// <param name="args">Arguments to be used in the formatting of the message</param>
		public static void Error(string format, params object[] args)
		{
			Message(MessageLevels.Error, format, args);
		}
		/// <summary>
		/// Listeners are written first and the implementation's own output second; an exception
		/// from the first skips the second.
		/// </summary>
		private static void Message(MessageLevels messageLevel, string messageOrFormat, object[] args)
		{
			// skip if the instance is a SystemDiagWrapper (it traces to the listeners itself)
			// or there aren't any trace listeners configured.
			if (!(FactoryInstance is SystemDiagWrapper) && FactoryInstance._trace.Listeners.Count > 0)
				FactoryInstance.TraceMessageViaSystemDiag(messageLevel, messageOrFormat, args);

			// The wrapper reaches the listeners only through this call, so each message gets to
			// them once.
			FactoryInstance.TraceMessage(messageLevel, messageOrFormat, args);
		}
		#endregion
	}
}
