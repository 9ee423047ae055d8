using Android.Net;
using NordeRex.LorveMex;
using NordeRexSharedProject;
using Xunit;

namespace NordeRex.Tests
{
    /// <summary>
    /// What the app reads from the phone: its own version from the manifest (1.2.0), and Wi-Fi.
    /// </summary>
    public class Test_Platform
    {
        [Fact]
        public void AppVersionIsComparedWithTheManifestVersion()
        {
            Assert.Equal("1.2.0", CommonUtils.GetAppVersionString());
            Assert.True(CommonUtils.IsSupportedAppVersion("1.2.0"));
            Assert.True(CommonUtils.IsSupportedAppVersion("1.1.9"));
            Assert.False(CommonUtils.IsSupportedAppVersion("1.10.0"));
            Assert.False(CommonUtils.IsOptionalUpdateExist("1.2.0"));
            Assert.True(CommonUtils.IsOptionalUpdateExist("1.2.1"));
        }

        [Fact]
        public void NetworkIsReachableOnlyOnWifi()
        {
            try
            {
                Assert.True(NetworkReachabilityService.Instance.IsWLANAvailable());
                ConnectivityManager.WifiConnected = false;
                Assert.False(NetworkReachabilityService.Instance.IsNetworkAvailable());
                Assert.False(NetworkReachabilityService.Instance.IsWLANAvailable());
            }
            finally
            {
                ConnectivityManager.WifiConnected = true;
            }
        }
    }
}
