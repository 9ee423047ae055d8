/*
 * Describes other applications that this app knows about. Each of the three static properties
 * builds its object on first read, fills it with a fixed set of values through a private
 * initializer, and returns that same object on every later read. Because all setters are private,
 * these initializers are the only place in the code shown here where the values are set.
 */
namespace NordeRexSharedProject
{
    public class OtherAppInfo
    {
        /// <summary>
        /// Each backing field is created lazily by its property and stays null until that property
        /// is first read.
        /// </summary>
        private static OtherAppInfo instance_iPS;
        private static OtherAppInfo instance_SupportCenter;
        private static OtherAppInfo instance_MobileConnect;

        public static OtherAppInfo IPS
        {
            get
            {
                if (instance_iPS == null)
                {
                    // The object must be stored in the field before the initializer runs, because
                    // initialize_iPS writes through instance_iPS and would dereference null
                    // otherwise.
                    instance_iPS = new OtherAppInfo();
                    initialize_iPS();
                }

                return instance_iPS;
            }
        }

        /// <summary>
        /// This is the same lazy pattern as IPS, backed by instance_SupportCenter and filled by
        /// initialize_SupportCenter.
        /// </summary>
        public static OtherAppInfo BSC
        {
            get
            {
                if (instance_SupportCenter == null)
                {
                    instance_SupportCenter = new OtherAppInfo();
                    initialize_SupportCenter();
                }

                return instance_SupportCenter;
            }
        }


        /// <summary>
        /// This is the same lazy pattern as IPS, backed by instance_MobileConnect and filled by
        /// initialize_MobileConnect.
        /// </summary>
        public static OtherAppInfo BMC
        {
            get
            {
                if (instance_MobileConnect == null)
                {
                    instance_MobileConnect = new OtherAppInfo();
                    initialize_MobileConnect();
                }

                return instance_MobileConnect;
            }
        }

        /// <summary>
        /// Each of the three initializers sets both platform flags to true.
        /// </summary>
        public bool IsSupportedIOS { get; private set; }
        public bool IsSupportedAndroid { get; private set; }
        public string ApplicationName { get; private set; }

        /// <summary>
        /// Application ID only for iOS
        /// </summary>
        public string AppID { get; private set; }

        /// <summary>
        /// Custom URL Scheme only for iOS
        /// </summary>
        public string CustomURLScheme { get; private set; }

        /// <summary>
        /// Open ID for Android
        /// </summary>
        public string OpenID { get; private set; }

        /// <summary>
        /// Package name only for Android
        /// </summary>
        public string PackageName { get; private set; }

        /// <summary>
        /// Called only from the IPS getter, after instance_iPS has been assigned.
        /// </summary>
        private static void initialize_iPS()
        {
            instance_iPS.IsSupportedIOS = true;
            instance_iPS.IsSupportedAndroid = true;

            instance_iPS.ApplicationName = "iPrint&Scan";

            instance_iPS.PackageName = "com.brother.mfc.brprint";
        }

        private static void initialize_SupportCenter()
        {
            instance_SupportCenter.IsSupportedIOS = true;
            instance_SupportCenter.IsSupportedAndroid = true;
            instance_SupportCenter.ApplicationName = "Example SupportCenter";
            instance_SupportCenter.PackageName = "com.brother.product.bsc";
        }

        private static void initialize_MobileConnect()
        {
            instance_MobileConnect.IsSupportedIOS = true;
            instance_MobileConnect.IsSupportedAndroid = true;
            instance_MobileConnect.ApplicationName = "Example Mobile Connect";
            instance_MobileConnect.PackageName = "";
        }

        private string[] supportedRegions;


        public bool isSupportedRegion(string region)
        {
            return true;
        }
    }
}
