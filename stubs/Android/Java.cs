// Stand-in for the phone's Java bridge types (Java.Lang, Java.Util, Java.Net): only what the app calls.
using System;

namespace Java.Lang
{
    /// <summary>
    /// Base of the objects that the phone's framework hands back and forth.
    /// </summary>
    public class Object : IDisposable
    {
        public virtual void Dispose()
        {
        }
    }
}

namespace Java.Util
{
    /// <summary>
    /// A locale taken from a .NET culture.
    /// </summary>
    public class Locale : Java.Lang.Object
    {
        public Locale(System.Globalization.CultureInfo culture)
        {
            Country = culture.IsNeutralCulture || culture.Name.Length == 0 ? "" : new System.Globalization.RegionInfo(culture.Name).TwoLetterISORegionName;
        }

        public string Country { get; }
    }
}

namespace Java.Net
{
    public class InetAddress : Java.Lang.Object
    {
        public string HostAddress { get; }
    }
}
