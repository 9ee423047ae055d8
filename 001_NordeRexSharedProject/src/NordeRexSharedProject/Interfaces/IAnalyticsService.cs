/*
 * Sends analytics events, with no parameters, one key/value pair or a dictionary. A switch turns
 * sending on or off.
 */
using System.Collections.Generic;
namespace NordeRexSharedProject.Interfaces
{
	public interface IAnalyticsService
	{
		void SetEnableSendingAnalytics(bool enabled);
		void LogEvent(string eventId);
		void LogEvent(string eventId, string key, string val);
		void LogEvent(string eventId, IDictionary<string, object> parameters);
		void LogEventWithVersion(string eventId);
	}
}
