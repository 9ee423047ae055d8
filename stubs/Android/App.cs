// Stand-in for the phone's Android.App, Android.OS and Android.Runtime: the application context, activities with
// their lifecycle (driven by Phone), services, dialogs, the notification shade with pending intents, bundles, the
// manifest attributes, and the build figures of a current phone.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public class Application
    {
        static Context context;

        /// <summary>
        /// The application's context.
        /// </summary>
        public static Context Context
        {
            get { return context ??= new Context(); }
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public Content.PM.ScreenOrientation ScreenOrientation { get; set; }
        public Content.PM.LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1,
    }

    /// <summary>
    /// An activity. Phone creates it for an intent and moves it through its lifecycle (created, started, resumed, and
    /// back down when another covers it or it finishes); the app hooks OnCreate, and OnResume each time it comes to
    /// the front. Every start makes a new instance on top (launch modes are not applied); a NoHistory activity goes once
    /// another covers it.
    /// </summary>
    public class Activity : Context
    {
        internal const int StateDestroyed = -1, StateCreated = 1, StateStarted = 2, StateResumed = 3;

        readonly Views.ViewGroup mContent;
        string mTitle;
        bool mTrackingBack;

        public Activity()
        {
            // The window's content frame, which holds the layout set with SetContentView.
            mContent = new Widget.FrameLayout(this) { Id = Android.Resource.Id.Content };
        }

        internal int State { get; set; }
        internal Result ResultCode { get; private set; } = Result.Canceled;
        internal Intent ResultData { get; private set; }
        internal Support.V4.App.Fragment ResultToFragment { get; set; }
        internal int RequestCode { get; set; } = -1;

        public Intent Intent { get; set; }

        /// <summary>
        /// The action bar's title; at first the activity's Label, else the application's label.
        /// </summary>
        public string Title
        {
            get { return mTitle ??= GetType().GetCustomAttribute<ActivityAttribute>()?.Label ?? AndroidAttribute(Manifest.Element("application"), "label"); }
            set { mTitle = value; }
        }

        public bool IsFinishing { get; private set; }

        public bool IsDestroyed
        {
            get { return State == StateDestroyed; }
        }

        public LayoutInflater LayoutInflater
        {
            get { return new LayoutInflater(this); }
        }

        public void SetContentView(int layoutResID)
        {
            mContent.RemoveAllViews();
            LayoutInflater.Inflate(layoutResID, mContent, true);
        }

        public View FindViewById(int id)
        {
            return mContent.FindViewById(id);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)FindViewById(id);
        }

        public void SetResult(Result resultCode)
        {
            SetResult(resultCode, null);
        }

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        /// <summary>
        /// Asks for the activity to close: it is taken off after the current call returns, and the one below
        /// resumes with this one's result.
        /// </summary>
        public void Finish()
        {
            if (!IsFinishing)
            {
                IsFinishing = true;
                Phone.Post(() => Phone.FinishNow(this));
            }
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnResume()
        {
        }

        /// <summary>
        /// Back finishes the activity through OnBackPressed on key-up, but only if this method also saw its
        /// key-down.
        /// </summary>
        public virtual bool DispatchKeyEvent(KeyEvent e)
        {
            if (e.KeyCode != Keycode.Back)
            {
                return false;
            }
            if (e.Action == KeyEventActions.Down)
            {
                mTrackingBack = true;
            }
            else if (mTrackingBack)
            {
                mTrackingBack = false;
                OnBackPressed();
            }
            return true;
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item)
        {
            return false;
        }

        internal View ContentView
        {
            get { return mContent; }
        }

        internal void PerformCreate()
        {
            OnCreate(null);
            State = StateCreated;
        }

        internal void PerformStart()
        {
            State = StateStarted;
            DispatchFragments(StateStarted);
        }

        internal void PerformResume()
        {
            OnResume();
            State = StateResumed;
            DispatchFragments(StateResumed);
        }

        internal void PerformPause()
        {
            DispatchFragments(StateStarted);
            State = StateStarted;
        }

        internal void PerformStop()
        {
            DispatchFragments(StateCreated);
            State = StateCreated;
        }

        internal void PerformDestroy()
        {
            IsFinishing = true;
            DispatchFragments(0);
            State = StateDestroyed;
        }

        /// <summary>
        /// Moves the activity's fragments along with it (FragmentActivity).
        /// </summary>
        internal virtual void DispatchFragments(int activityState)
        {
        }
    }

    public class Service : Context
    {
    }

    /// <summary>
    /// A dialog window over its activity. Phone.Dialogs lists those showing over the current activity; Back cancels
    /// the front one when it is cancelable.
    /// </summary>
    public class Dialog : Java.Lang.Object
    {
        public Dialog(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public bool IsShowing { get; private set; }

        internal bool Cancelable { get; private set; } = true;

        public event EventHandler DismissEvent;

        public void SetCancelable(bool flag)
        {
            Cancelable = flag;
        }

        public void Show()
        {
            if (!IsShowing)
            {
                IsShowing = true;
                Phone.AddDialog(this);
            }
        }

        public void Dismiss()
        {
            if (IsShowing)
            {
                IsShowing = false;
                Phone.RemoveDialog(this);
                DismissEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Cancel()
        {
            Dismiss();
        }

        /// <summary>
        /// Whether the view tree with this root is in the dialog's window.
        /// </summary>
        internal virtual bool Holds(View root)
        {
            return false;
        }
    }

    [Flags]
    public enum NotificationFlags
    {
        AutoCancel = 16,
    }

    /// <summary>
    /// A posted notification; its title and text are in Extras under ExtraTitle and ExtraText.
    /// </summary>
    public class Notification : Java.Lang.Object
    {
        public const string ExtraTitle = "android.title";
        public const string ExtraText = "android.text";
        public const string ExtraBigText = "android.bigText";

        public string ChannelId { get; internal set; }
        public Bundle Extras { get; } = new Bundle();
        public PendingIntent ContentIntent { get; internal set; }
        public NotificationFlags Flags { get; internal set; }

        /// <summary>
        /// The id it was posted under.
        /// </summary>
        internal int Id { get; set; }
    }

    /// <summary>
    /// The notification shade: posted notifications, newest last; posting under an id already shown replaces it.
    /// </summary>
    public class NotificationManager : Java.Lang.Object
    {
        readonly List<Notification> mPosted = new List<Notification>();

        public void Notify(int id, Notification notification)
        {
            lock (mPosted)
            {
                mPosted.RemoveAll(n => n.Id == id);
                notification.Id = id;
                mPosted.Add(notification);
            }
        }

        public void Cancel(int id)
        {
            lock (mPosted)
            {
                mPosted.RemoveAll(n => n.Id == id);
            }
        }

        public void CancelAll()
        {
            lock (mPosted)
            {
                mPosted.Clear();
            }
        }

        internal List<Notification> Posted
        {
            get
            {
                lock (mPosted)
                {
                    return mPosted.ToList();
                }
            }
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000,
    }

    /// <summary>
    /// An intent to start an activity later, from outside the app (a tapped notification); a one-shot one works once.
    /// </summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        readonly Intent mIntent;
        readonly PendingIntentFlags mFlags;
        bool mCanceled;

        PendingIntent(Intent intent, PendingIntentFlags flags)
        {
            mIntent = intent;
            mFlags = flags;
        }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent(intent, flags);
        }

        public void Send()
        {
            if (mCanceled)
            {
                throw new CanceledException();
            }
            mCanceled = (mFlags & PendingIntentFlags.OneShot) != 0;
            Phone.StartActivity(mIntent, null, -1);
        }

        public class CanceledException : Exception
        {
        }
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        LollipopMr1 = 22,
        UpsideDownCake = 34,
    }

    public static class Build
    {
        public static string Model { get; } = "Pixel 8";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt { get; } = BuildVersionCodes.UpsideDownCake;
        }
    }

    public class LocaleList
    {
        readonly Java.Util.Locale[] mLocales;

        public LocaleList(params Java.Util.Locale[] locales)
        {
            mLocales = locales;
        }

        public bool IsEmpty
        {
            get { return mLocales.Length == 0; }
        }

        public Java.Util.Locale Get(int index)
        {
            return mLocales[index];
        }
    }

    /// <summary>
    /// Values by key, as intents' extras, fragments' arguments and analytics parameters carry them.
    /// </summary>
    public sealed class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> mMap;

        public Bundle()
        {
            mMap = new Dictionary<string, object>();
        }

        public Bundle(Bundle b)
        {
            mMap = new Dictionary<string, object>(b.mMap);
        }

        public object Get(string key)
        {
            return mMap.TryGetValue(key, out var value) ? value : null;
        }

        public void PutBoolean(string key, bool value)
        {
            mMap[key] = value;
        }

        public void PutInt(string key, int value)
        {
            mMap[key] = value;
        }

        public void PutLong(string key, long value)
        {
            mMap[key] = value;
        }

        public void PutString(string key, string value)
        {
            mMap[key] = value;
        }

        public bool GetBoolean(string key, bool defaultValue)
        {
            return mMap.TryGetValue(key, out var value) && value is bool b ? b : defaultValue;
        }

        public string GetString(string key)
        {
            return Get(key) as string;
        }

        public override string ToString()
        {
            return "{" + string.Join(", ", mMap.Select(p => p.Key + "=" + p.Value)) + "}";
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    /// <summary>
    /// Names the app's generated Resource class; the phone finds the app's assembly by it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; }

        public bool IsApplication { get; set; }
    }
}
