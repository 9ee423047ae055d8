// Stand-in for the phone's Android.App, Android.Content, Android.Content.PM, Android.OS and Android.Runtime:
// the application context, the package manager reading the app's manifest, and the build figures of a current phone.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;

namespace Android.App
{
    public class Application
    {
        static Content.Context context;

        /// <summary>
        /// The application's context, made on first use from the app's manifest.
        /// </summary>
        public static Content.Context Context
        {
            get { return context ??= new Content.Context(); }
        }
    }
}

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string ConnectivityService = "connectivity";
        public const string WifiService = "wifi";
        public const string NsdService = "servicediscovery";

        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        readonly Dictionary<string, object> mServices = new Dictionary<string, object>();

        public Context()
        {
            // The app's build copies its manifest beside the program.
            Manifest = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root;
            PackageName = (string)Manifest.Attribute("package");
            PackageManager = new PM.PackageManager(this);
        }

        internal XElement Manifest { get; }

        internal static string AndroidAttribute(XElement element, string name)
        {
            return (string)element.Attribute(AndroidNs + name);
        }

        public string PackageName { get; }

        public PM.PackageManager PackageManager { get; }

        public Res.Resources Resources { get; } = new Res.Resources();

        public object GetSystemService(string name)
        {
            lock (mServices)
            {
                if (!mServices.TryGetValue(name, out var service))
                {
                    service = name switch
                    {
                        ConnectivityService => new Net.ConnectivityManager(),
                        WifiService => new Net.Wifi.WifiManager(),
                        NsdService => new Net.Nsd.NsdManager(),
                        _ => null,
                    };
                    mServices[name] = service;
                }
                return service;
            }
        }
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        public Configuration Configuration { get; } = new Configuration();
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
    public class PackageManager
    {
        readonly Context mContext;

        internal PackageManager(Context context)
        {
            mContext = context;
        }

        /// <summary>
        /// Only the app's own package is installed on this phone.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            if (packageName != mContext.PackageName)
            {
                throw new NameNotFoundException(packageName);
            }
            long code = long.Parse(Context.AndroidAttribute(mContext.Manifest, "versionCode") ?? "0");
            return new PackageInfo
            {
                PackageName = packageName,
                VersionName = Context.AndroidAttribute(mContext.Manifest, "versionName"),
                LongVersionCode = code,
                VersionCode = (int)code,
            };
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
        public string PackageName { get; set; }
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
        public long LongVersionCode { get; set; }
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        LollipopMr1 = 22,
        M = 23,
        N = 24,
        P = 28,
        Q = 29,
        R = 30,
        S = 31,
        Tiramisu = 33,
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
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}
