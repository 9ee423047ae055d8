// Stand-in for the Firebase client on the phone (Firebase.Messaging, Firebase.Analytics, Firebase.Iid): push
// messages that Phone.DeliverPush hands to the app's messaging service, analytics that records and prints each event
// while collection is on, and the instance id token, made once per install and kept in the app's storage.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Security.Cryptography;
using Android.App;
using Android.Content;
using Android.OS;

namespace Firebase.Messaging
{
    public class FirebaseMessagingService : Service
    {
        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }
    }

    /// <summary>
    /// A push data message.
    /// </summary>
    public sealed class RemoteMessage : Java.Lang.Object
    {
        public RemoteMessage(IDictionary<string, string> data)
        {
            Data = new Dictionary<string, string>(data);
        }

        public IDictionary<string, string> Data { get; }
    }
}

namespace Firebase.Analytics
{
    public sealed class FirebaseAnalytics : Java.Lang.Object
    {
        static readonly FirebaseAnalytics sInstance = new FirebaseAnalytics();
        volatile bool mEnabled = true;

        FirebaseAnalytics()
        {
        }

        public static FirebaseAnalytics GetInstance(Context context)
        {
            return sInstance;
        }

        /// <summary>
        /// On at first; while off, events are dropped.
        /// </summary>
        public void SetAnalyticsCollectionEnabled(bool enabled)
        {
            mEnabled = enabled;
        }

        public void LogEvent(string name, Bundle parameters)
        {
            if (mEnabled)
            {
                Phone.RecordAnalyticsEvent(name, parameters);
            }
        }
    }
}

namespace Firebase.Iid
{
    public sealed class FirebaseInstanceId : Java.Lang.Object
    {
        const string TokenFile = "firebase_iid_token";

        FirebaseInstanceId()
        {
        }

        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        /// <summary>
        /// The push token of this install: made on first use, then read back from the app's storage.
        /// </summary>
        public string Token
        {
            get
            {
                lock (this)
                {
                    var storage = IsolatedStorageFile.GetUserStoreForApplication();
                    if (storage.FileExists(TokenFile))
                    {
                        using var reader = new StreamReader(storage.OpenFile(TokenFile, FileMode.Open));
                        return reader.ReadToEnd();
                    }
                    string token = Random(11) + ":APA91b" + Random(134);
                    using (var writer = new StreamWriter(storage.OpenFile(TokenFile, FileMode.Create)))
                    {
                        writer.Write(token);
                    }
                    return token;
                }
            }
        }

        static string Random(int length)
        {
            return Convert.ToBase64String(RandomNumberGenerator.GetBytes(length)).Replace('+', '-').Replace('/', '_').Substring(0, length);
        }
    }
}
