using System.Diagnostics;

namespace Privobex.Diagnostics.Tracers
{
	/// <summary>
	/// A wrapper for the System.Diagnostics classes that allowed the same tracing mechanisms for .NET 2.0 and .NET 1.1,
	/// most importantly <see cref="System.Diagnostics.TraceListener"/>.
	/// </summary>
	internal sealed class SystemDiagWrapper : Tracer
	{
		/// <summary>
		/// Performs TraceListener tracing AND if messageLevel >= MessageLevels.EventLog outputs to an Event Log.
		/// Uses the static TalroVel.ApplicationName for the event source name.
		/// </summary>
		protected override void TraceMessage(MessageLevels messageLevel, string messageOrFormat, object[] args)
		{
			// Outside the try, so exceptions from the listeners still reach the caller.
			this.TraceMessageViaSystemDiag(messageLevel, messageOrFormat, args);
			try
			{
				// EventLog-level messages also go to the event log, always as Error entries. Any
				// failure here, formatting included, is swallowed so it never reaches the caller.
				if (messageLevel >= MessageLevels.EventLog)
				{
					using (EventLog eventLog = new EventLog(TalroVel.ApplicationName))
					{
						string message = args == null ? messageOrFormat : string.Format(messageOrFormat, args);
						eventLog.Source = TalroVel.ApplicationName;
						eventLog.WriteEntry(message, EventLogEntryType.Error);
					}
				}
			}
			catch
			{
				// not much we can do here
			}
		}
	}
}
