using NordeRex.Resources;
using Xunit;

namespace NordeRex.Tests
{
    public class ResourcesTests
    {
        [Fact]
        public void ContentsLoaderGivesEnglishForACodeItDoesNotList()
        {
            var english = ContentsLoader.GetEULAString("en");

            Assert.Contains("(English)", english);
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
    }
}
