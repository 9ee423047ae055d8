// Stand-in for the phone's Android.Content, Android.Content.Res and Android.Content.PM: the contexts (application,
// activities, services) sharing the app's manifest and the phone's system services, intents, the clipboard and the
// package manager, on which only this app is installed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string ConnectivityService = "connectivity";
        public const string WifiService = "wifi";
        public const string NsdService = "servicediscovery";
        public const string NotificationService = "notification";
        public const string ClipboardService = "clipboard";
        public const string LayoutInflaterService = "layout_inflater";

        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        // The app's build copies its manifest beside the program; every context reads the same one.
        static readonly Lazy<XElement> sManifest = new Lazy<XElement>(() => XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root);
        static readonly Lazy<PM.PackageManager> sPackageManager = new Lazy<PM.PackageManager>(() => new PM.PackageManager());
        static readonly Res.Resources sResources = new Res.Resources();
        static readonly Dictionary<string, object> sServices = new Dictionary<string, object>();

        internal static XElement Manifest
        {
            get { return sManifest.Value; }
        }

        internal static string AndroidAttribute(XElement element, string name)
        {
            return (string)element.Attribute(AndroidNs + name);
        }

        public string PackageName
        {
            get { return (string)Manifest.Attribute("package"); }
        }

        public PM.PackageManager PackageManager
        {
            get { return sPackageManager.Value; }
        }

        public Res.Resources Resources
        {
            get { return sResources; }
        }

        /// <summary>
        /// The phone's services are one per phone; a layout inflater is made for the context that asks.
        /// </summary>
        public object GetSystemService(string name)
        {
            if (name == LayoutInflaterService)
            {
                return new Views.LayoutInflater(this);
            }
            lock (sServices)
            {
                if (!sServices.TryGetValue(name, out var service))
                {
                    service = name switch
                    {
                        ConnectivityService => new Net.ConnectivityManager(),
                        WifiService => new Net.Wifi.WifiManager(),
                        NsdService => new Net.Nsd.NsdManager(),
                        NotificationService => new App.NotificationManager(),
                        ClipboardService => new ClipboardManager(),
                        _ => null,
                    };
                    sServices[name] = service;
                }
                return service;
            }
        }

        /// <summary>
        /// Starts the activity the intent names or resolves to; a web or store link opens the browser. Throws
        /// ActivityNotFoundException when nothing on the phone handles it.
        /// </summary>
        public virtual void StartActivity(Intent intent)
        {
            App.Phone.StartActivity(intent, null, -1);
        }

        /// <summary>
        /// Nothing on this phone listens for broadcasts.
        /// </summary>
        public void SendBroadcast(Intent intent)
        {
        }
    }

    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// An intent: an explicit activity class, or an action with data and categories, plus extras.
    /// </summary>
    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";

        readonly List<string> mCategories = new List<string>();
        OS.Bundle mExtras;

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            ComponentType = type;
        }

        /// <summary>
        /// The activity class of an explicit intent.
        /// </summary>
        internal Type ComponentType { get; }

        public string Action { get; set; }

        public Net.Uri Data { get; set; }

        public ICollection<string> Categories
        {
            get { return mCategories; }
        }

        /// <summary>
        /// A copy of the extras, or null when none were put.
        /// </summary>
        public OS.Bundle Extras
        {
            get { return mExtras == null ? null : new OS.Bundle(mExtras); }
        }

        public Intent SetData(Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent AddCategory(string category)
        {
            if (!mCategories.Contains(category))
            {
                mCategories.Add(category);
            }
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            (mExtras ??= new OS.Bundle()).PutString(name, value);
            return this;
        }

        public Intent PutExtra(string name, int value)
        {
            (mExtras ??= new OS.Bundle()).PutInt(name, value);
            return this;
        }

        public string GetStringExtra(string name)
        {
            return mExtras?.GetString(name);
        }

        public override string ToString()
        {
            var parts = new List<string>();
            if (Action != null)
            {
                parts.Add("act=" + Action);
            }
            if (mCategories.Count > 0)
            {
                parts.Add("cat=[" + string.Join(",", mCategories) + "]");
            }
            if (Data != null)
            {
                parts.Add("dat=" + Data);
            }
            if (ComponentType != null)
            {
                parts.Add("cmp=" + ComponentType.FullName);
            }
            if (mExtras != null)
            {
                parts.Add("(has extras)");
            }
            return "Intent { " + string.Join(" ", parts) + " }";
        }
    }

    public enum DialogButtonType
    {
        Negative = -2,
        Positive = -1,
    }

    public class DialogClickEventArgs : EventArgs
    {
    }

    /// <summary>
    /// The phone's clipboard; each clip put on it is printed and kept (Phone.ClipboardText).
    /// </summary>
    public class ClipboardManager : Java.Lang.Object
    {
        ClipData mClip;

        public ClipData PrimaryClip
        {
            get { return mClip; }
            set
            {
                mClip = value;
                if (value != null)
                {
                    App.Phone.Print("clipboard", value.GetItemAt(0).Text);
                }
            }
        }
    }

    public class ClipData : Java.Lang.Object
    {
        readonly List<Item> mItems = new List<Item>();

        ClipData()
        {
        }

        public static ClipData NewPlainText(string label, string text)
        {
            var clip = new ClipData();
            clip.mItems.Add(new Item(text));
            return clip;
        }

        public Item GetItemAt(int index)
        {
            return mItems[index];
        }

        public class Item : Java.Lang.Object
        {
            public Item(string text)
            {
                Text = text;
            }

            public string Text { get; }
        }
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        public Configuration Configuration { get; } = new Configuration();

        public class NotFoundException : Exception
        {
            public NotFoundException(string name) : base(name)
            {
            }
        }
    }

    /// <summary>
    /// The phone's language settings, read from the process culture at each call.
    /// </summary>
    public class Configuration
    {
        public Java.Util.Locale Locale
        {
            get { return new Java.Util.Locale(CultureInfo.CurrentCulture); }
        }

        public OS.LocaleList Locales
        {
            get { return new OS.LocaleList(Locale); }
        }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Portrait = 1,
        Nosensor = 5,
    }

    public enum LaunchMode
    {
        SingleTask = 2,
    }

    /// <summary>
    /// Only the app's own package is installed on this phone; its activities are those its manifest lists.
    /// </summary>
    public class PackageManager
    {
        internal PackageManager()
        {
        }

        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            if (packageName != (string)Context.Manifest.Attribute("package"))
            {
                throw new NameNotFoundException(packageName);
            }
            long code = long.Parse(Context.AndroidAttribute(Context.Manifest, "versionCode") ?? "0");
            return new PackageInfo
            {
                VersionName = Context.AndroidAttribute(Context.Manifest, "versionName"),
                LongVersionCode = code,
                VersionCode = (int)code,
            };
        }

        /// <summary>
        /// The launch intent of an installed package: no other app is installed, so null for any other package.
        /// </summary>
        public Intent GetLaunchIntentForPackage(string packageName)
        {
            if (packageName != (string)Context.Manifest.Attribute("package"))
            {
                return null;
            }
            return new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher);
        }

        /// <summary>
        /// The manifest's activities whose intent filters take the intent's action and all its categories.
        /// </summary>
        public IList<ResolveInfo> QueryIntentActivities(Intent intent, int flags)
        {
            string package = (string)Context.Manifest.Attribute("package");
            var found = new List<ResolveInfo>();
            foreach (var activity in Context.Manifest.Descendants("activity"))
            {
                bool matches = activity.Elements("intent-filter").Any(filter =>
                    filter.Elements("action").Any(a => Context.AndroidAttribute(a, "name") == intent.Action) &&
                    intent.Categories.All(c => filter.Elements("category").Any(e => Context.AndroidAttribute(e, "name") == c)));
                if (matches)
                {
                    found.Add(new ResolveInfo
                    {
                        ActivityInfo = new ActivityInfo
                        {
                            Name = Context.AndroidAttribute(activity, "name"),
                            ApplicationInfo = new ApplicationInfo { PackageName = package },
                        },
                    });
                }
            }
            return found;
        }

        public class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name) : base(name)
            {
            }
        }
    }

    public class PackageInfo
    {
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
        public long LongVersionCode { get; set; }
    }

    public class ResolveInfo : Java.Lang.Object
    {
        public ActivityInfo ActivityInfo { get; set; }
    }

    public class ActivityInfo : Java.Lang.Object
    {
        public string Name { get; set; }
        public ApplicationInfo ApplicationInfo { get; set; }
    }

    public class ApplicationInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
    }
}
