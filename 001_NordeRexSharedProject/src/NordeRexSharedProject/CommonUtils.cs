/*
 * Static helpers for an Android app. They pick locale-dependent web addresses from the device
 * region and language, compare the installed package version with versions passed in as strings,
 * format dates and model names, and percent-encode URLs. GetCurrentRegion and GetCurrentLanguage
 * drive the address and date-format choices, so their fallbacks ("GB" and "en") decide what is
 * shown when the locale lookup throws. Each version check reads the package version name through
 * the Android package manager and compares it part by part as unsigned integers. The class keeps
 * no mutable state, so its members can be called in any order.
 */
using System;
using System.Linq;
using NordeRex.Resources;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;

using Environment = System.Environment;

namespace NordeRexSharedProject
{
    public class CommonUtils
    {
        /// <summary>
        /// Separator for version strings; both the installed version name and the compared version
        /// are split on it.
        /// </summary>
        private const char delimiter = '.';
        /// <summary>
        /// Result of compareAppVersion, always read as the installed app's version relative to the
        /// version passed in.
        /// </summary>
        private enum CompareResult
        {
            High = 0,
            Low,
            Eaual,
        }

        /// <summary>
        /// The numeric values matter: getVersion uses a member's value as the index of the last
        /// version part to keep.
        /// </summary>
        private enum VersionKind
        {
            Major = 0,
            Minor,
            Build,
            Revision,
        }

        /// <summary>
        /// Get support site URL
        /// </summary>
        /// <returns>URL</returns>
        public static string GetSupportSiteUrl()
        {
            return GetSupportBrotherUrl("http://support.printer-vendor.example/g/d/a7fe/w/{0}/", "http://support.printer-vendor-jp.example/j/d/b7fe/w/{0}/");
        }

        /// <summary>
        /// Get product product registration site URL
        /// </summary>
        /// <returns>URL</returns>
        public static string GetProductRegistrationUrl()
        {
            // Only the listed region codes get a local registration page; every other region,
            // including GB, falls to the default branch.
            switch (GetCurrentRegion())
            {
                case "DE":
                    return "https://registration.printer-vendor-de.example/register-your-device";
                case "IT":
                    return "https://registration.printer-vendor-it.example/register-your-device";
                case "ES":
                    return "https://registration.printer-vendor-es.example/registra-tu-equipo";
                case "FR":
                    return "https://registration.printer-vendor-fr.example/register-your-device";
                case "CH":
                    // In CH, BE and FI the page also depends on the language: French (or Swedish
                    // for FI) gets that variant, and any other language gets the second one.
                    if (GetCurrentLanguage().Equals("fr"))
                        return "https://registration.printer-vendor-ch.example/fr-ch/register-your-device";
                    else
                        return "https://registration.printer-vendor-ch.example/de-ch/register-your-device";
                case "AT":
                    return "https://registration.printer-vendor-at.example/register-your-device";
                case "IE":
                    return "https://registration.printer-vendor-ie.example/register-your-device";
                case "NL":
                    return "https://registration.printer-vendor-nl.example/productregistratie";
                case "PT":
                    return "https://registration.printer-vendor-pt.example/registar-o-seu-dispositivo";
                case "BE":
                    if (GetCurrentLanguage().Equals("fr"))
                        return "https://registration.printer-vendor-be.example/fr-be/enregistrer-un-produit";
                    else
                        return "https://registration.printer-vendor-be.example/nl-be/product-registreren";
                case "DK":
                    return "https://registration.printer-vendor-dk.example/registrer-din-enhed";
                case "FI":
                    if (GetCurrentLanguage().Equals("sv"))
                        return "https://registration.printer-vendor-fi.example/sv-fi/register-your-device";
                    else
                        return "https://registration.printer-vendor-fi.example/fi-fi/register-your-device";
                case "NO":
                    return "https://registration.printer-vendor-no.example/registrer-din-enhet";
                case "SE":
                    return "https://registration.printer-vendor-se.example/register-your-device";
                default:
                    return "https://registration.printer-vendor-uk.example/register-your-device"; // UK
            }
        }
		
        public static string GetCompatibleModelListUrl()
        {
            // The mapping differs from the registration one: AT returns the same page as the
            // default branch, and FI does not branch on language.
            switch (GetCurrentRegion())
            {
                case "DE":
                    return "https://www.printer-vendor-de.example/verbrauchsmaterial/my-supplies-app#kompatible-modelle";
                case "IT":
                    return "https://www.printer-vendor-it.example/supplies/toner-inchiostro-originali/my-supplies-app#modelli-compatibili";
                case "ES":
                    return "https://www.printer-vendor-es.example/aplicacion-my-supplies#modelos-comp";
                case "FR":
                    return "https://www.printer-vendor-fr.example/consommables/application-my-supplies#models-compatibles";
                case "CH":
                    if (GetCurrentLanguage().Equals("fr"))
                        return "https://www.printer-vendor-ch.example/fr-ch/consommables/my-supplies-app#compatible-models";
                    else
                        return "https://www.printer-vendor-ch.example/de-ch/verbrauchsmaterial/my-supplies-app#compatible-models";
                case "AT":
                    return "https://www.printer-vendor-uk.example/supplies/genuine-ink-cartridges-and-toner-cartridges/my-supplies-app#compatible-models";
                case "IE":
                    return "https://www.printer-vendor-ie.example/supplies/my-supplies-app#compatible-models";
                case "NL":
                    return "https://www.printer-vendor-nl.example/toebehoren/my-supplies-app#compatible-models";
                case "PT":
                    return "https://www.printer-vendor-pt.example/consumiveis/aplicacao-my-supplies#modelos-comp";
                case "BE":
                    if (GetCurrentLanguage().Equals("fr"))
                        return "https://www.printer-vendor-be.example/fr-be/consommables/my-supplies#models-compatibles";
                    else
                        return "https://www.printer-vendor-be.example/nl-be/verbruiksartikelen/my-supplies#compatibele-modellen";
                case "DK":
                    return "https://www.printer-vendor-dk.example/supplies/my-supplies-app#compatible-models";
                case "FI":
                    return "https://www.printer-vendor-fi.example/supplies/my-supplies-app#compatible-models";
                case "NO":
                    return "https://www.printer-vendor-no.example/supplies/my-supplies-app#compatible-models";
                case "SE":
                    return "https://www.printer-vendor-se.example/supplies/my-supplies-app#compatible-models";
                default:
                    return "https://www.printer-vendor-uk.example/supplies/genuine-ink-cartridges-and-toner-cartridges/my-supplies-app#compatible-models"; // UK
            }
        }

        /// <summary>
        /// Builds a support address by putting the language code into the format's {0} placeholder,
        /// with region-specific overrides checked first.
        /// </summary>
        static string GetSupportBrotherUrl(string urlFormat, string urlFormatJa = null)
        {
            string lang = GetCurrentLanguage();
            // For IT the format arguments are ignored and a fixed page is returned.
            if (GetCurrentRegion() == "IT")
            {
                return "https://www.printer-vendor-it.example/supplies/toner-inchiostro-originali/my-supplies-app";
            }
            string url;
            // Japanese uses the second format when one is given; with a null second format it
            // falls back to the first.
            if (lang == "ja")
                url = urlFormatJa ?? urlFormat;
            else
                url = urlFormat;

            // Chinese in Taiwan is sent as "zh-t", so traditional-script pages are chosen; other
            // Chinese regions keep "zh".
            if (lang == "zh" && GetCurrentRegion() == "TW")
            {
                lang = "zh-t";
            }

            return string.Format(url, lang);
        }


        /// <summary>
        /// Get a language name.
        /// (language code: RFC3066, ISO-639-1)
        /// </summary>
        ///### Properties ###########################
        ///type: <string> language name
        public static string GetCurrentLanguage()
        {
            try
            {
                var cultureInfo = System.Globalization.CultureInfo.CurrentCulture;
                // Takes the two-letter ISO 639-1 code of the current .NET culture, so region
                // variants such as en-US and en-GB both give "en".
                var res = cultureInfo.TwoLetterISOLanguageName.ToLower();

                // Norwegian Bokmål ("nb") and Nynorsk ("nn") are folded into "no", the code the
                // address switches compare against.
                if (res == "nb" || res == "nn")
                {
                    res = "no";
                }
                return res;

            }
            catch (Exception)
            {
                // Any failure reading the culture yields English.
                return "en";
            }
        }


        /// <summary>
        /// Get a region code
        /// </summary>
        ///### Properties ###########################
        ///type: <string> region code
        public static string GetCurrentRegion()
        {
            try
            {
                // The .NET region is only a starting value; a non-empty country from the Android
                // configuration replaces it.
                var regionInfo = System.Globalization.RegionInfo.CurrentRegion;
                var region = "";
                // API 23 and below expose a single Locale; later versions expose a LocaleList, and
                // only its first, preferred entry is used.
                if ((int)Build.VERSION.SdkInt <= 23)
                {
                    region = Application.Context.Resources.Configuration.Locale.Country;

                }
                else
                {
                    Android.OS.LocaleList localelist = Application.Context.Resources.Configuration.Locales;
                    if (!localelist.IsEmpty)
                    {
                        region = localelist.Get(0).Country;

                    }
                }
                if (!String.IsNullOrEmpty(region))
                {
                    // The RegionInfo constructor throws for a country code it does not know, which
                    // lands in the catch below.
                    regionInfo = new System.Globalization.RegionInfo(region);
                }
                return regionInfo.TwoLetterISORegionName.ToUpper();

            }
            catch (Exception)
            {
                // Any failure reports the United Kingdom, which matches the default branches of
                // the address switches.
                return "GB";
            }
        }

        /// <summary>
        /// Brother from the beginning
        /// delete,
        /// Name of model returning character string
        /// </summary>
        public static string GetModelNameWithoutBrother(string name)
        {
            // Null, empty or unprefixed names come back unchanged.
            if (string.IsNullOrEmpty(name) || !name.StartsWith(BrotherModelNamePrefix))
            {
                return name;
            }
            // The hard-coded 8 equals the length of the prefix field's value; changing that prefix
            // means changing this count too.
            return name.Remove(0, 8);
        }

        /// <summary>
        /// Delete the space of the upper-case letter and return the lower-case character string of the model name
        /// </summary>
        public static string GetModelNameLowerCaseWithoutSpace(string name)
        {
            // Spaces become hyphens rather than being removed, e.g. "HL L2350" gives "hl-l2350". A
            // null name throws here.
            string temp = name.ToLower();
            temp = temp.Replace(" ", "-");
            return temp;
        }

        /// <summary>
        /// Determine whether the base version is high or below the latest version. (for Android version update)
        /// When the base version is higher than the server
        /// </summary>
        /// <param name="minVersion">Minimum application version</param>
        /// <returns>True: below the latest version false: above the latest version</returns>
        public static bool IsSupportedAppVersion(string minVersion)
        {
            // True when the installed version is equal to or higher than minVersion; only a
            // strictly lower installed version fails.
            return compareAppVersion(minVersion) != CompareResult.Low;
        }

        /// <summary>
        /// Determine whether the base version is high or below the latest version. (for Android version update)
        /// </summary>
        /// <param name="latestVersion">Latest application version</param>
        /// <returns>True: below the latest version false: above the latest version</returns>
        public static bool IsOptionalUpdateExist(string latestVersion)
        {
            // True only when the installed version is strictly lower than latestVersion; an equal
            // version means no update.
            return compareAppVersion(latestVersion) == CompareResult.Low;
        }

        /// <summary>
        /// Determine engine type for DCP-L2530DW series
        /// </summary>
        public static bool IsEngineELL(string modelName)
        {
             var ellEngineTypes = new string[]{
                "Brother DCP-L2530DW series",
                "Brother DCP-L2537DW",   
                "Brother DCP-L2550DN series",   
                "Brother HL-L2350DW series",   
                "Brother HL-L2357DW",   
                "Brother HL-L2370DN series",   
                "Brother HL-L2375DW series",   
                "Brother MFC-L2710DN series",  
                "Brother MFC-L2710DW series",  
                "Brother MFC-L2730DW series",  
                "Brother MFC-L2750DW series",
            };

            // Exact, case-sensitive match on the full name including the prefix, so a name already
            // stripped by GetModelNameWithoutBrother never matches.
            return ellEngineTypes.Contains(modelName);
        }

        private static CompareResult compareAppVersion(string baseVersion)
        {
            var appVersion = getPlatformVersionString();
            var versionNumbers = appVersion.Split(delimiter);
            // uint.Parse throws on any non-numeric or negative part, such as a suffix like
            // "1.0-beta"; callers get the exception.
            var versionPiece = versionNumbers.Select(uint.Parse).ToArray();
            var newVersionPiece = baseVersion.Split(delimiter).Select(uint.Parse).ToArray();


            // The shorter array is padded with zeros by Array.Resize. Installed "2.1" against
            // "2.1.3" becomes [2,1,0] against [2,1,3], and the third part gives Low.
            if (versionPiece.Length > newVersionPiece.Length)
                Array.Resize(ref newVersionPiece, versionPiece.Length);
            else if (versionPiece.Length < newVersionPiece.Length)
                Array.Resize(ref versionPiece, newVersionPiece.Length);

            // The first differing part decides the result; later parts are not looked at.
            for (int i = 0; i < versionPiece.Length; ++i)
            {
                if (versionPiece[i] < newVersionPiece[i])
                    return CompareResult.Low;
                else if (versionPiece[i] > newVersionPiece[i])
                    return CompareResult.High;
            }
            return CompareResult.Eaual;
        }

        /// <summary>
        /// Get the general version of the running program
        /// </summary>
        public static string GetAppVersionString()
        {
            string version = getPlatformVersionString();
            var vers = getVersion(version.Split(delimiter), VersionKind.Build);
            return vers.ToString();
        }

        public static string GetDetailedAppVersionString()
        {
            // Returns the same three-part string as GetAppVersionString.
            return GetAppVersionString();
        }

        private static Version getVersion(string[] versionNumbers, VersionKind target)
        {
            var temp = versionNumbers[0];
            // System.Version needs at least two parts, so a major-only request gets ".0" appended.
            if (target == VersionKind.Major)
                temp = $"{temp}.0";
            else
            {
                for (int i = 1; i <= (int)target; ++i)
                {
                    // Parts missing from the input are filled with "0" up to the requested kind.
                    var number = versionNumbers.Length <= i ? "0" : versionNumbers[i];
                    temp = $"{temp}.{number}";
                }
            }
            // Throws if a kept part is not numeric.
            return new Version(temp);
        }

        private static string getPlatformVersionString()
        {
            string version = "";
            Context context = Application.Context;
            // Flag 0 asks for no extra package details; only the version fields are read.
            PackageInfo info = context.PackageManager.GetPackageInfo(context.PackageName, 0);
            version = info.VersionName;
            return version;
        }

        private static string getInternalVersion()
        {
            string version = string.Empty;
            Context context = Application.Context;
            PackageInfo info = context.PackageManager.GetPackageInfo(context.PackageName, 0);
            // From API 28 the long version code is read, since the int VersionCode property is
            // superseded there.
            version = ((int)Build.VERSION.SdkInt >= 28) ? info.LongVersionCode.ToString() : info.VersionCode.ToString();
            return version;
        }

        /// <summary>
        /// Check production version
        /// </summary>
        public static bool IsReleaseVersion()
        {
            // Fixed value; callers cannot switch it at run time.
            return true;
        }
        /// <summary>
        ///If you want to use QA for minikura server connection. EBIS return true for version enabled
        /// </summary>
        public static bool IsEbisVersionQA()
        {
            return true;
        }

        /// <summary>
        ///If you want to use QA for minikura server connection, please do. Return true for BIC to enable version
        /// </summary>
        public static bool IsBICVersionQA()
        {
            return false;
        }

        /// <summary>
        /// Get EULA + Privacy Policy
        /// </summary>
        public static string GetEULAWithPrivacyPolicy()
        {
            // Both texts are loaded for the same current language and are separated by one blank
            // line.
            return ContentsLoader.GetEULAString(GetCurrentLanguage()) + Environment.NewLine + Environment.NewLine +
                ContentsLoader.GetPrivacyPolicyString(GetCurrentLanguage());
        }

        /// <summary>
        /// Return time and date
        /// </summary>
        public static string GetUpdateTimeString(DateTime? date, bool isDateOnly = false)
        {
            // A null date gives "-".
            if (date.HasValue)
            {
                // A Local or Unspecified date is treated as local time here, so the check compares
                // its UTC instant with the Unix epoch.
                var time = new DateTimeOffset(date.Value);
                // Dates before the Unix epoch also give "-".
                if (time.ToUnixTimeSeconds() >= 0)
                {
                    //Set local time
                    var localTime = TimeZoneInfo.ConvertTime(date.Value, TimeZoneInfo.Local);

                    string format = string.Empty;

                    // Region codes are compared case-insensitively: US shows month first, JP shows
                    // year first, and every other region shows day first. All use a 24-hour clock.
                    if (string.Compare(GetCurrentRegion(), "us", true) == 0)
                    {
                        format = isDateOnly ? "MM/dd/yyyy" : "MM/dd/yyyy HH:mm";                        
                    }
                    else if (string.Compare(GetCurrentRegion(), "jp", true) == 0)
                    {
                        format = isDateOnly ? "yyyy/MM/dd" : "yyyy/MM/dd HH:mm";

                    }
                    else
                    {
                        format = isDateOnly ? "dd/MM/yyyy" : "dd/MM/yyyy HH:mm";
                    }

                    return localTime.ToString(format);
                }
            }

            return "-";
        }

        /// <summary>
        /// Return Escape URL encoded (must be of type String)
        /// </summary>
        /// <param name="url">URL</param>
        /// <returns>The return value is return value, but if you want to pass it over to the plugin,
        /// returns null when exception occurs and you pass it.</returns>
        public static string GetEncodedUrl(string url)
        {
            // Null or empty input gives null, not an empty string.
            if (string.IsNullOrEmpty(url)) return null;

            string encodedUrl = string.Empty;

            try
            {
                //cf.http://stackoverflow.com/questions/15660101/net-equivalent-for-javascript-encodeuri
                encodedUrl = Uri.EscapeUriString(url);
            }
            catch (Exception)
            {
                return null;
            }

            // Only absolute, well-formed URIs pass, so a relative path such as "a/b" gives null
            // even after encoding.
            if (Uri.IsWellFormedUriString(encodedUrl, UriKind.Absolute) == false)
            {
                return null;
            }

            return encodedUrl;
        }

        /// <summary>
        /// Convert DateTime to UnixTime and return the value
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public static long GetUnixTimeFromDateTime(DateTime time)
        {
            try
            {
                // The implicit conversion applies the local offset to Local and Unspecified values
                // and can throw when that offset moves the value outside the DateTime range.
                DateTimeOffset dt = time;
                return dt.ToUnixTimeSeconds();
            }
            catch (Exception)
            {
                // Int64.MinValue marks a failed conversion; callers must test for it, since it is
                // not a real time.
                return Int64.MinValue;
            }
        }

        /// <summary>
        /// Minimum value of DateTime
        /// </summary>
        public static DateTime MinDateTime
        {
            get
            {
                // A new value with Unspecified kind is created on each read, so it is not marked
                // as UTC.
                return new DateTime(1970, 1, 1);
            }
        }

        /// <summary>
        /// Maximum value of DateTime
        /// </summary>
        public static DateTime MaxDateTime
        {
            get
            {
                return DateTime.MaxValue;
            }
        }

        /// <summary>
        /// Boolean with Firebase log output
        /// </summary>
        public static bool IsFirebaseLogEnabled
        {
            get
            {
                // Fixed value; log output cannot be switched off at run time through this
                // property.
                return true;
            }
        }

        /// <summary>
        /// Brother model name prefix (2020.06.24 After supplies format release, I added because CS with BEST API becomes difficult as model name with BEST is acquired)
        /// </summary>
        public static readonly string BrotherModelNamePrefix = "Brother ";
    }
}
