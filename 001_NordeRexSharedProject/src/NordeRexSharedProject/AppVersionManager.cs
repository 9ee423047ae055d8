/*
 * Asks a server whether this app's version may still run and whether a newer optional version
 * exists, caching the outcome in static properties shared by all instances. CheckAppVersion
 * requires network access, fetches the version list through EBISAccessUtil, parses it as JSON into
 * JsonServiceVersionList and compares only the android entry's min and latest values.
 */
using System;

using NordeRexSharedProject.Models;
using NordeRexSharedProject.Interfaces;
using System.Threading.Tasks;

namespace NordeRexSharedProject
{
    class AppVersionManager
    {
        #region Public Properties

        public static bool IsSupportedVersion { get; private set; }

        public static bool IsOptionalUpdateExists { get; private set; }
        #endregion

        private INetworkReachability mNetworkReachability;

        public AppVersionManager(INetworkReachability nw)
        {
            mNetworkReachability = nw;
        }

        #region Public methods

        public async Task<ErrorCode> CheckAppVersion()
        {
            // Once a check has found the version supported, later calls return success without
            // fetching; an optional update found earlier is then visible only through
            // IsOptionalUpdateExists.
            if (IsSupportedVersion)
            {
                return ErrorCode.E00000;
            }

            // A null reachability checker is treated the same as no network.
            if (mNetworkReachability == null ||
                !mNetworkReachability.IsNetworkAvailable())
            {
                return ErrorCode.E00001;
            }

            var ebisAccessUtil = new EBISAccessUtil();
            var result = await ebisAccessUtil.GetAppVersion();

            if (result.Item1 != ErrorCode.E00000)
            {
                return result.Item1;
            }

            var jsonData = NordeRex.Resources.JsonHelper.GetObjectFromJsonString<JsonServiceVersionList>(result.Item2);
            // A non-null second item means parsing failed.
            if (jsonData.Item2 != null)
            {
                return ErrorCode.E00010;
            }

            IsSupportedVersion = CommonUtils.IsSupportedAppVersion(jsonData.Item1.android.min);
            IsOptionalUpdateExists = CommonUtils.IsOptionalUpdateExist(jsonData.Item1.android.latest);
            
            // An unsupported version is reported ahead of any optional update.
            if (!IsSupportedVersion)
            {
                return ErrorCode.E00023;
            }
            else if (IsOptionalUpdateExists)
            {
                return ErrorCode.E00027;
            }
            else
            {
                return ErrorCode.E00000;
            }
        }
        #endregion

    }

    public class JsonServiceVersionList
    {
        public JsonAppVersion ios { get; set; }

        public JsonAppVersion android { get; set; }

        public JsonAppVersion windows { get; set; }

        public JsonAppVersion mac { get; set; }
    }

    public class JsonAppVersion
    {
        public string latest { get; set; }

        public string min { get; set; }
    }
}
