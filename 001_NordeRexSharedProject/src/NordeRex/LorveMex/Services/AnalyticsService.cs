/*
 * Sends the app's events to Firebase Analytics through a lazily created static Instance. Init
 * applies the stored usage agreement to collection, so events logged afterwards are collected only
 * while that agreement is on. Every LogEvent overload ends in FirebaseAnalytics.LogEvent. The
 * two-string overload builds a one-entry dictionary first, and the dictionary overload turns its
 * entries into a Bundle.
 */
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Firebase.Analytics;
using NordeRexSharedProject;
using NordeRexSharedProject.Interfaces;
using NordeRexSharedProject.Services;

namespace NordeRex.LorveMex.Services
{
    /// <summary>
    /// Sends the app's events to Firebase Analytics, while the user agrees to it.
    /// </summary>
    public class AnalyticsService : AnalyticsServiceBase, IAnalyticsService
    {
        private static AnalyticsService instance;

        /// <summary>
        /// Taken from the application context, so the instance holds no activity.
        /// </summary>
        private readonly FirebaseAnalytics mFirebaseAnalytics = FirebaseAnalytics.GetInstance(Application.Context);

        public static AnalyticsService Instance
        {
            // Created on the first read and then returned to every later caller.
            get { return instance ??= new AnalyticsService(); }
        }

        /// <summary>
        /// Turns collection on or off as the stored usage-information agreement says.
        /// </summary>
        public override void Init()
        {
            SetEnableSendingAnalytics(StorageDataDao.GetGAAgree());
        }

        public void SetEnableSendingAnalytics(bool enabled)
        {
            mFirebaseAnalytics.SetAnalyticsCollectionEnabled(enabled);
        }

        public void LogEvent(string eventId)
        {
            mFirebaseAnalytics.LogEvent(eventId, null);
        }

        public void LogEvent(string eventId, string key, string val)
        {
            LogEvent(eventId, new Dictionary<string, object> { { key, val } });
        }

        /// <summary>
        /// Numbers go as numbers, anything else as its string.
        /// </summary>
        public void LogEvent(string eventId, IDictionary<string, object> parameters)
        {
            var bundle = new Bundle();
            foreach (var parameter in parameters)
            {
                // Only int values are put as longs: for example, 3 is put as 3L, while a long or
                // double is sent as its string. A null value is put as a null string.
                if (parameter.Value is int number)
                {
                    bundle.PutLong(parameter.Key, number);
                }
                else
                {
                    bundle.PutString(parameter.Key, parameter.Value?.ToString());
                }
            }
            mFirebaseAnalytics.LogEvent(eventId, bundle);
        }

        public void LogEventWithVersion(string eventId)
        {
            // Sends the event with the parameter set that GetFirebaseSendDataAppVersion builds in
            // the base class.
            LogEvent(eventId, GetFirebaseSendDataAppVersion());
        }
    }
}
