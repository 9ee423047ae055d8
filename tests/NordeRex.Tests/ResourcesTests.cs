using NordeRex.Resources;
using NordeRexSharedProject.Models;
using Xunit;

namespace NordeRex.Tests
{
    public class ResourcesTests
    {
        [Fact]
        public void ContentsLoaderGivesTheLanguagesOwnTextAndEnglishOtherwise()
        {
            var english = ContentsLoader.GetEULAString("en");

            Assert.Contains("(English)", english);
            Assert.Contains("(Deutsch)", ContentsLoader.GetEULAString("DE"));
            Assert.Equal(english, ContentsLoader.GetEULAString("de-DE"));
        }

        [Fact]
        public void EveryListedLanguageHasItsOwnDocuments()
        {
            foreach (var code in new[] { "es", "fr", "de", "it", "nl", "pt", "da", "fi", "no", "sv" })
            {
                Assert.NotEqual(ContentsLoader.GetEULAString("en"), ContentsLoader.GetEULAString(code));
                Assert.NotEqual(ContentsLoader.GetPrivacyPolicyString("en"), ContentsLoader.GetPrivacyPolicyString(code));
                Assert.NotEqual(ContentsLoader.GetOfferPrivacyPolicyString("en"), ContentsLoader.GetOfferPrivacyPolicyString(code));
            }
        }

        [Fact]
        public void ErrorServiceReadsTitleAndMessageFromTheResx()
        {
            Assert.Equal("No network connection", ErrorService.Instance.GetTitle(ErrorCode.E00001));
            Assert.Equal("This device is not connected to the internet. Check the connection and try again.", ErrorService.Instance.GetMessage(ErrorCode.E00001));
        }
    }
}
