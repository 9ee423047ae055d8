using NordeRexSharedProject;
using Xunit;

namespace NordeRex.Tests
{
    /// <summary>
    /// The app's own version from the manifest (1.2.0) against the server's figures.
    /// </summary>
    public class Test_Platform
    {
        [Fact]
        public void AppVersionIsComparedWithTheManifestVersion()
        {
            Assert.True(CommonUtils.IsSupportedAppVersion("1.2.0"));
            Assert.True(CommonUtils.IsSupportedAppVersion("1.1.9"));
            Assert.False(CommonUtils.IsSupportedAppVersion("1.10.0"));
            Assert.False(CommonUtils.IsOptionalUpdateExist("1.2.0"));
            Assert.True(CommonUtils.IsOptionalUpdateExist("1.2.1"));
        }
    }
}
