using Xunit;

namespace TorbeTra.Pulse.Mvc.Tests
{
    [Collection("Site")]
    public class UiTests
    {
        private Site _site;

        public UiTests(Site site)
        {
            _site = site;
        }

        [Fact]
        public void Error402ShowsTheExpiredActivationMessage()
        {
            var body = _site.Send("GET", "Error/402").Content.ReadAsStringAsync().Result;
            Assert.Contains("Your Pulse server activation has expired.  Please contact TorbeTra Software to renew your license.", body);
        }

        [Fact]
        public void AnotherErrorShowsTheGeneralMessage()
        {
            var body = _site.Send("GET", "TorbeTra/Error/500").Content.ReadAsStringAsync().Result;
            Assert.Contains("An error has occurred.", body);
        }

        [Theory]
        [InlineData("Service.FeedbackExplorer/Service.asmx?wsdl", "/Pulse/Feedback/Service.FeedbackExplorer/Service.asmx?wsdl")]
        [InlineData("/Service.FeedbackExplorer/Service.asmx?wsdl", "/Feedback/Service.FeedbackExplorer/Service.asmx?wsdl")]
        public void FeedbackExplorerRedirectsToTheFeedbackApplication(string path, string location)
        {
            var response = _site.Send("GET", path);
            Assert.Equal(302, (int)response.StatusCode);
            Assert.Equal(location, response.Headers.Location.OriginalString);
        }
    }
}
