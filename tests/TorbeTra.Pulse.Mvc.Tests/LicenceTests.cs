using System;
using Xunit;

namespace TorbeTra.Pulse.Mvc.Tests
{
    // The Feedback stand-in always answers that the trial has expired, on no enterprise edition.
    [Collection("Site")]
    public class LicenceTests
    {
        private Site _site;

        public LicenceTests(Site site)
        {
            _site = site;
        }

        [Theory]
        [InlineData("access/registrations", null, "{}")]
        [InlineData("access/groups/6f9619ff-8b86-d011-b42d-00cf4fc964ff", "6f9619ff-8b86-d011-b42d-00c04fc964ff", "{\"Users\":[\"6f9619ff-8b86-d011-b42d-00c04fc964ff\"]}")]
        [InlineData("streams/invites", "6f9619ff-8b86-d011-b42d-00c04fc964ff", "{\"Profile\":{\"Groups\":\"Staff\"}}")]
        public void ServicesRefuseAnExpiredTrial(string path, string account, string json)
        {
            var response = _site.Send("POST", "services/public/" + path, account == null ? (Guid?)null : Guid.Parse(account), json);
            Assert.Equal(402, (int)response.StatusCode);
            Assert.Equal("Trial has expired", response.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void StreamsNeedPayment()
        {
            Assert.Equal(402, (int)_site.Send("GET", "streams/all").StatusCode);
        }

        [Fact]
        public void AuthenticationSettingsAreDisabledBeyondTheEnterpriseEdition()
        {
            var response = _site.Send("GET", "settings/authentication");
            Assert.Equal(404, (int)response.StatusCode);
            Assert.Equal("", response.Content.ReadAsStringAsync().Result);
        }
    }
}
