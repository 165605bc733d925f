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

        [Fact]
        public void FeedbackExplorerRedirectsToTheFeedbackApplication()
        {
            var response = _site.Send("GET", "Service.FeedbackExplorer/Service.asmx?wsdl");
            Assert.Equal(302, (int)response.StatusCode);
            Assert.Equal("/Pulse/Feedback/Service.FeedbackExplorer/Service.asmx?wsdl", response.Headers.Location.OriginalString);
        }
    }
}
