// Stand-in for the phone itself (a real phone has no such class): its main thread, the app's activity stack, what
// the system shows and records, and the entry through which a host or a test uses the app as a person would.
//
// Threading. The phone has one main (UI) thread with a message queue and a SynchronizationContext, started on first
// use. Lifecycle calls, clicks, keys and fragment transactions run on it; an `await` begun there comes back to it.
// As on a phone, StartActivity, Finish, fragment commits and PopBackStack are posted, so they take effect after the
// current call returns. Work the app starts elsewhere (Task.Run, the thread pool, sockets) runs on those threads until
// it comes back; a push message is handed to the app's messaging service on a worker thread, as the messaging client
// does.
// A host or test calls Phone's members from its own thread: each runs its work on the main thread and returns once
// the queue is empty. App objects (activities, views, dialogs) are read or changed only inside Phone.Run. Work still
// out on other threads is not waited for: WaitFor(condition) polls the screen, WaitIdle waits for a quiet spell.
// An exception that escapes a message on the main thread is a crash: it is printed and thrown from the next Phone
// call.
//
// What the phone records is printed to standard output as it happens, one line each: "[browser] <url>",
// "[clipboard] <text>", "[analytics] <event> {<parameters>}".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;
using System.Threading;
using System.Xml.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public static class Phone
    {
        static readonly MainThread sMain = new MainThread();
        static readonly List<Activity> sActivities = new List<Activity>();
        static readonly List<Dialog> sDialogs = new List<Dialog>();
        static readonly List<string> sBrowserUrls = new List<string>();
        static readonly List<KeyValuePair<string, OS.Bundle>> sAnalytics = new List<KeyValuePair<string, OS.Bundle>>();
        static readonly Lazy<Assembly> sApp = new Lazy<Assembly>(FindApp);

        /// <summary>
        /// The app: the assembly beside the program whose Resource class is marked IsApplication.
        /// </summary>
        public static Assembly App
        {
            get { return sApp.Value; }
        }

        #region driving

        /// <summary>
        /// Taps the app's icon: starts the activity marked MainLauncher, unless the app's activities are open
        /// already (the phone then just shows them). Returns the activity then on top.
        /// </summary>
        public static Activity Launch()
        {
            Run(() =>
            {
                if (sActivities.Count == 0)
                {
                    StartActivity(new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher), null, -1);
                }
            });
            return CurrentActivity;
        }

        /// <summary>
        /// Runs the function on the main thread and returns its value once the main thread's queue is empty.
        /// </summary>
        public static T Run<T>(Func<T> function)
        {
            if (sMain.IsCurrent)
            {
                return function();
            }
            T result = default;
            ExceptionDispatchInfo error = null;
            sMain.Post(() =>
            {
                try
                {
                    result = function();
                }
                catch (Exception e)
                {
                    error = ExceptionDispatchInfo.Capture(e);
                }
            });
            sMain.WaitEmpty(TimeSpan.FromSeconds(60));
            error?.Throw();
            sMain.ThrowCrash();
            return result;
        }

        public static void Run(Action action)
        {
            Run(() =>
            {
                action();
                return 0;
            });
        }

        /// <summary>
        /// Evaluates the condition on the main thread until it holds or the time runs out; tells which.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int timeoutMilliseconds = 10000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMilliseconds);
            while (!Run(condition))
            {
                if (DateTime.UtcNow > end)
                {
                    return false;
                }
                Thread.Sleep(50);
            }
            return true;
        }

        /// <summary>
        /// Waits until nothing has run on the main thread for the quiet time (background work that comes back
        /// later is not known of), or the time runs out; tells which.
        /// </summary>
        public static bool WaitIdle(int quietMilliseconds = 500, int timeoutMilliseconds = 30000)
        {
            bool quiet = sMain.WaitQuiet(TimeSpan.FromMilliseconds(quietMilliseconds), TimeSpan.FromMilliseconds(timeoutMilliseconds));
            sMain.ThrowCrash();
            return quiet;
        }

        /// <summary>
        /// The activity on top of the app's stack, or null when none is open.
        /// </summary>
        public static Activity CurrentActivity
        {
            get { return Run(() => sActivities.LastOrDefault()); }
        }

        /// <summary>
        /// The app's open activities, bottom first.
        /// </summary>
        public static IReadOnlyList<Activity> Activities
        {
            get { return Run(() => sActivities.ToList()); }
        }

        /// <summary>
        /// The dialogs showing over the current activity, front last.
        /// </summary>
        public static IReadOnlyList<Dialog> Dialogs
        {
            get { return Run(() => sDialogs.Where(d => !(d.Context is Activity a) || a == sActivities.LastOrDefault()).ToList()); }
        }

        /// <summary>
        /// The notification shade, oldest first.
        /// </summary>
        public static IReadOnlyList<Notification> Notifications
        {
            get { return Shade.Posted; }
        }

        /// <summary>
        /// Taps a notification: it goes from the shade if it cancels itself, and its intent is sent.
        /// </summary>
        public static void TapNotification(int index)
        {
            Run(() =>
            {
                var notification = Shade.Posted[index];
                if ((notification.Flags & NotificationFlags.AutoCancel) != 0)
                {
                    Shade.Cancel(notification.Id);
                }
                notification.ContentIntent?.Send();
            });
        }

        /// <summary>
        /// Presses Back: the front dialog is cancelled if cancelable, else the current activity gets the key.
        /// </summary>
        public static void Back()
        {
            Run(() =>
            {
                var dialog = Dialogs.LastOrDefault();
                if (dialog != null)
                {
                    if (dialog.Cancelable)
                    {
                        dialog.Cancel();
                    }
                    return;
                }
                var activity = sActivities.LastOrDefault();
                if (activity != null)
                {
                    activity.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, Keycode.Back));
                    activity.DispatchKeyEvent(new KeyEvent(KeyEventActions.Up, Keycode.Back));
                }
            });
        }

        /// <summary>
        /// Taps the action bar's up arrow, where the current activity shows one. Tells whether it was there.
        /// </summary>
        public static bool Up()
        {
            return Run(() =>
            {
                if (Dialogs.Count > 0 || !(sActivities.LastOrDefault() is Support.V7.App.AppCompatActivity activity) ||
                    (activity.SupportActionBar.DisplayOptions & Support.V7.App.ActionBar.DisplayHomeAsUp) == 0)
                {
                    return false;
                }
                activity.OnOptionsItemSelected(new MenuItem(Android.Resource.Id.Home));
                return true;
            });
        }

        /// <summary>
        /// Taps a view as a finger would: the first clickable view from it upwards is clicked if enabled; in a list
        /// the row is clicked. Tells whether anything took the tap.
        /// </summary>
        public static bool Tap(View view)
        {
            ArgumentNullException.ThrowIfNull(view);
            return Run(() =>
            {
                if (!view.IsShown || !InFront(view))
                {
                    return false;
                }
                for (var v = view; v != null; v = v.Parent)
                {
                    if (v.Clickable)
                    {
                        bool enabled = v.Enabled;
                        if (enabled)
                        {
                            v.PerformClick();
                        }
                        return enabled;
                    }
                    if (v.Parent is ListView list)
                    {
                        return list.TapChild(v);
                    }
                }
                return false;
            });
        }

        /// <summary>
        /// Whether the view is in the front window: the front dialog, else the current activity.
        /// </summary>
        static bool InFront(View view)
        {
            var root = view;
            while (root.Parent != null)
            {
                root = root.Parent;
            }
            var dialog = Dialogs.LastOrDefault();
            return dialog != null ? dialog.Holds(root) : root == sActivities.LastOrDefault()?.ContentView;
        }

        /// <summary>
        /// Opens a link from outside the app (a VIEW intent with the link's Uri), as a browser would.
        /// </summary>
        public static void OpenLink(string uri)
        {
            Run(() => StartActivity(new Intent(Intent.ActionView, Net.Uri.Parse(uri)).AddCategory(Intent.CategoryBrowsable), null, -1));
        }

        /// <summary>
        /// Delivers a push data message to the app's FirebaseMessagingService, on a worker thread as the
        /// messaging client does, and waits until it is handled.
        /// </summary>
        public static void DeliverPush(IDictionary<string, string> data)
        {
            var type = App.GetTypes().Single(t => t.IsSubclassOf(typeof(Firebase.Messaging.FirebaseMessagingService)));
            var service = (Firebase.Messaging.FirebaseMessagingService)Activator.CreateInstance(type, true);
            System.Threading.Tasks.Task.Run(() => service.OnMessageReceived(new Firebase.Messaging.RemoteMessage(data))).GetAwaiter().GetResult();
            Run(() => { });
        }

        /// <summary>
        /// Web and store links that went to the browser, oldest first.
        /// </summary>
        public static IReadOnlyList<string> BrowserUrls
        {
            get
            {
                lock (sBrowserUrls)
                {
                    return sBrowserUrls.ToList();
                }
            }
        }

        /// <summary>
        /// The text on the clipboard, or null.
        /// </summary>
        public static string ClipboardText
        {
            get { return ((ClipboardManager)Application.Context.GetSystemService(Context.ClipboardService)).PrimaryClip?.GetItemAt(0).Text; }
        }

        /// <summary>
        /// Analytics events collected, oldest first, with their parameters.
        /// </summary>
        public static IReadOnlyList<KeyValuePair<string, OS.Bundle>> AnalyticsEvents
        {
            get
            {
                lock (sAnalytics)
                {
                    return sAnalytics.ToList();
                }
            }
        }

        /// <summary>
        /// The name of a view id in the app's Resource.Id, or null.
        /// </summary>
        public static string IdName(int id)
        {
            return ResourceName("Id", id);
        }

        /// <summary>
        /// A fresh phone for the next test: the app's activities and dialogs are dropped without callbacks, and the
        /// shade, clipboard, records and Wi-Fi are as new. The app's own static state and files are its own.
        /// </summary>
        public static void Reset()
        {
            Run(() =>
            {
                foreach (var activity in sActivities)
                {
                    activity.State = Activity.StateDestroyed;
                }
                sActivities.Clear();
                foreach (var dialog in sDialogs.ToList())
                {
                    dialog.Dismiss();
                }
                Shade.CancelAll();
                ((ClipboardManager)Application.Context.GetSystemService(Context.ClipboardService)).PrimaryClip = null;
                Firebase.Analytics.FirebaseAnalytics.GetInstance(Application.Context).SetAnalyticsCollectionEnabled(true);
                Net.ConnectivityManager.WifiConnected = true;
            });
            lock (sBrowserUrls)
            {
                sBrowserUrls.Clear();
            }
            lock (sAnalytics)
            {
                sAnalytics.Clear();
            }
        }

        #endregion

        #region the system's part

        static NotificationManager Shade
        {
            get { return (NotificationManager)Application.Context.GetSystemService(Context.NotificationService); }
        }

        internal static void Post(Action action)
        {
            sMain.Post(action);
        }

        internal static void RunOnMainThread(Action action)
        {
            if (sMain.IsCurrent)
            {
                action();
            }
            else
            {
                sMain.Post(action);
            }
        }

        internal static void Print(string kind, string text)
        {
            Console.WriteLine("[" + kind + "] " + text);
        }

        internal static void RecordAnalyticsEvent(string name, OS.Bundle parameters)
        {
            lock (sAnalytics)
            {
                sAnalytics.Add(new KeyValuePair<string, OS.Bundle>(name, parameters));
            }
            Print("analytics", name + " " + (parameters?.ToString() ?? "{}"));
        }

        internal static void AddDialog(Dialog dialog)
        {
            RunOnMainThread(() => sDialogs.Add(dialog));
        }

        internal static void RemoveDialog(Dialog dialog)
        {
            RunOnMainThread(() => sDialogs.Remove(dialog));
        }

        /// <summary>
        /// Resolves the intent now (a link for the browser is opened, nothing able to take it throws) and starts
        /// the activity after the current call.
        /// </summary>
        internal static void StartActivity(Intent intent, Support.V4.App.Fragment fromFragment, int requestCode)
        {
            var type = Resolve(intent);
            if (type != null)
            {
                Post(() => StartNow(type, intent, fromFragment, requestCode));
            }
        }

        static Type Resolve(Intent intent)
        {
            if (intent.ComponentType != null)
            {
                return intent.ComponentType;
            }
            var activities = App.GetTypes().Where(t => t.IsSubclassOf(typeof(Activity)) && t.GetCustomAttribute<ActivityAttribute>() != null).ToList();
            if (intent.Action == Intent.ActionMain && intent.Categories.Contains(Intent.CategoryLauncher))
            {
                var launcher = activities.FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>().MainLauncher);
                if (launcher != null)
                {
                    return launcher;
                }
            }
            string scheme = intent.Data?.Scheme;
            if (scheme != null)
            {
                var handler = activities.FirstOrDefault(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f =>
                    f.Actions.Contains(intent.Action) && f.DataScheme == scheme && f.Categories != null &&
                    f.Categories.Contains(Intent.CategoryDefault) && intent.Categories.All(f.Categories.Contains)));
                if (handler != null)
                {
                    return handler;
                }
                if (intent.Action == Intent.ActionView && (scheme == "http" || scheme == "https" || scheme == "market"))
                {
                    lock (sBrowserUrls)
                    {
                        sBrowserUrls.Add(intent.Data.ToString());
                    }
                    Print("browser", intent.Data.ToString());
                    return null;
                }
            }
            throw new ActivityNotFoundException("No Activity found to handle " + intent);
        }

        static void StartNow(Type type, Intent intent, Support.V4.App.Fragment fromFragment, int requestCode)
        {
            var previous = sActivities.LastOrDefault();
            if (previous != null && previous.State == Activity.StateResumed)
            {
                previous.PerformPause();
            }
            var activity = (Activity)Activator.CreateInstance(type, true);
            activity.Intent = intent;
            if (requestCode >= 0)
            {
                activity.ResultToFragment = fromFragment;
                activity.RequestCode = requestCode;
            }
            sActivities.Add(activity);
            activity.PerformCreate();
            if (activity.IsFinishing)
            {
                FinishNow(activity);
            }
            else
            {
                activity.PerformStart();
                activity.PerformResume();
            }
            if (previous != null && previous.State == Activity.StateStarted && previous != sActivities.LastOrDefault())
            {
                previous.PerformStop();
                if (previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
                {
                    sActivities.Remove(previous);
                    Destroy(previous);
                }
            }
        }

        /// <summary>
        /// Takes a finished activity off the stack: its result goes to whoever asked, the one below resumes.
        /// </summary>
        internal static void FinishNow(Activity activity)
        {
            if (!sActivities.Contains(activity))
            {
                return;
            }
            bool wasTop = activity == sActivities.Last();
            if (activity.State == Activity.StateResumed)
            {
                activity.PerformPause();
            }
            sActivities.Remove(activity);
            if (activity.ResultToFragment?.Activity != null)
            {
                activity.ResultToFragment.OnActivityResult(activity.RequestCode, (int)activity.ResultCode, activity.ResultData);
            }
            var top = sActivities.LastOrDefault();
            if (wasTop && top != null && top.State != Activity.StateResumed)
            {
                if (top.State == Activity.StateCreated)
                {
                    top.PerformStart();
                }
                top.PerformResume();
            }
            Destroy(activity);
        }

        static void Destroy(Activity activity)
        {
            if (activity.State == Activity.StateStarted)
            {
                activity.PerformStop();
            }
            activity.PerformDestroy();
            foreach (var dialog in sDialogs.Where(d => d.Context == activity).ToList())
            {
                dialog.Dismiss();
            }
        }

        #endregion

        #region the app's resources

        static readonly Dictionary<string, Dictionary<int, string>> sResourceNames = new Dictionary<string, Dictionary<int, string>>();

        static Assembly FindApp()
        {
            var app = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(IsApp);
            if (app != null)
            {
                return app;
            }
            foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
            {
                if (ReferencesPhone(file))
                {
                    var assembly = AssemblyLoadContext.Default.LoadFromAssemblyName(AssemblyName.GetAssemblyName(file));
                    if (IsApp(assembly))
                    {
                        return assembly;
                    }
                }
            }
            throw new InvalidOperationException("No app beside the program: no assembly has [assembly: ResourceDesigner(..., IsApplication = true)].");
        }

        static bool IsApp(Assembly assembly)
        {
            return assembly.GetCustomAttribute<Runtime.ResourceDesignerAttribute>()?.IsApplication == true;
        }

        static bool ReferencesPhone(string file)
        {
            using var stream = File.OpenRead(file);
            using var pe = new PEReader(stream);
            if (!pe.HasMetadata)
            {
                return false;
            }
            var metadata = pe.GetMetadataReader();
            return metadata.IsAssembly && metadata.AssemblyReferences.Any(r => metadata.GetString(metadata.GetAssemblyReference(r).Name) == "Mono.Android");
        }

        static Dictionary<int, string> ResourceNames(string kind)
        {
            lock (sResourceNames)
            {
                if (!sResourceNames.TryGetValue(kind, out var names))
                {
                    var resource = App.GetType(App.GetCustomAttribute<Runtime.ResourceDesignerAttribute>().FullName, true);
                    var nested = resource.GetNestedType(kind);
                    names = nested == null ? new Dictionary<int, string>() : nested.GetFields(BindingFlags.Public | BindingFlags.Static)
                        .Where(f => f.FieldType == typeof(int)).ToDictionary(f => (int)f.GetValue(null), f => f.Name);
                    sResourceNames[kind] = names;
                }
                return names;
            }
        }

        /// <summary>
        /// The name of an id in a nested class of the app's Resource class (Layout, Id, Drawable, Color...).
        /// </summary>
        internal static string ResourceName(string kind, int id)
        {
            return ResourceNames(kind).TryGetValue(id, out var name) ? name : null;
        }

        internal static int ResourceId(string kind, string name)
        {
            foreach (var pair in ResourceNames(kind))
            {
                if (pair.Value == name)
                {
                    return pair.Key;
                }
            }
            throw new Content.Res.Resources.NotFoundException(kind + "/" + name);
        }

        /// <summary>
        /// A file of the app's Resources folder, which the app's build copies beside the program.
        /// </summary>
        internal static string ResourcePath(params string[] parts)
        {
            return Path.Combine(new[] { AppContext.BaseDirectory, "Resources" }.Concat(parts).ToArray());
        }

        /// <summary>
        /// A colour from the app's Resources/values, as an ARGB int.
        /// </summary>
        internal static int Color(int id)
        {
            string name = ResourceName("Color", id) ?? throw new Content.Res.Resources.NotFoundException("color 0x" + id.ToString("x8"));
            foreach (var file in Directory.GetFiles(ResourcePath("values"), "*.xml"))
            {
                var color = XDocument.Load(file).Root.Elements("color").FirstOrDefault(e => (string)e.Attribute("name") == name);
                if (color != null)
                {
                    string hex = color.Value.Trim().TrimStart('#');
                    return (int)Convert.ToUInt32(hex.Length == 6 ? "ff" + hex : hex, 16);
                }
            }
            throw new Content.Res.Resources.NotFoundException("color/" + name);
        }

        #endregion

        sealed class MenuItem : Java.Lang.Object, IMenuItem
        {
            public MenuItem(int itemId)
            {
                ItemId = itemId;
            }

            public int ItemId { get; }
        }

        /// <summary>
        /// The main thread and its message queue.
        /// </summary>
        sealed class MainThread : SynchronizationContext
        {
            readonly Queue<Action> mQueue = new Queue<Action>();
            readonly Thread mThread;
            int mPending;
            DateTime mLastWork = DateTime.UtcNow;
            Exception mCrash;

            public MainThread()
            {
                mThread = new Thread(Loop) { IsBackground = true, Name = "main" };
                mThread.Start();
            }

            public bool IsCurrent
            {
                get { return Thread.CurrentThread == mThread; }
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                Post(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                Run(() => d(state));
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }

            public void Post(Action action)
            {
                lock (mQueue)
                {
                    mQueue.Enqueue(action);
                    mPending++;
                    Monitor.PulseAll(mQueue);
                }
            }

            public void WaitEmpty(TimeSpan timeout)
            {
                var end = DateTime.UtcNow + timeout;
                lock (mQueue)
                {
                    while (mPending > 0)
                    {
                        var left = end - DateTime.UtcNow;
                        if (left <= TimeSpan.Zero)
                        {
                            throw new TimeoutException("The phone's main thread is still busy after " + timeout + ".");
                        }
                        Monitor.Wait(mQueue, left);
                    }
                }
            }

            public bool WaitQuiet(TimeSpan quiet, TimeSpan timeout)
            {
                var end = DateTime.UtcNow + timeout;
                lock (mQueue)
                {
                    while (true)
                    {
                        var now = DateTime.UtcNow;
                        if (mPending == 0 && now - mLastWork >= quiet)
                        {
                            return true;
                        }
                        if (now >= end)
                        {
                            return false;
                        }
                        var wait = mPending == 0 ? mLastWork + quiet - now : end - now;
                        Monitor.Wait(mQueue, wait < end - now ? wait : end - now);
                    }
                }
            }

            public void ThrowCrash()
            {
                Exception crash;
                lock (mQueue)
                {
                    crash = mCrash;
                    mCrash = null;
                }
                if (crash != null)
                {
                    throw new InvalidOperationException("The app crashed: " + crash.Message, crash);
                }
            }

            void Loop()
            {
                SetSynchronizationContext(this);
                while (true)
                {
                    Action action;
                    lock (mQueue)
                    {
                        while (mQueue.Count == 0)
                        {
                            Monitor.Wait(mQueue);
                        }
                        action = mQueue.Dequeue();
                    }
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        Print("crash", e.ToString());
                        lock (mQueue)
                        {
                            mCrash ??= e;
                        }
                    }
                    lock (mQueue)
                    {
                        mPending--;
                        mLastWork = DateTime.UtcNow;
                        Monitor.PulseAll(mQueue);
                    }
                }
            }
        }
    }
}
