using System;
using Xunit;

namespace TorbeTra.Pulse.Mvc.Tests
{
    [Collection("Site")]
    public class StreamServiceTests
    {
        private Site _site;
        private Guid _me;
        private Guid _myFeed;

        public StreamServiceTests(Site site)
        {
            _site = site;
            _myFeed = this.AddFeed("Account");
            _me = this.AddAccount(_myFeed);
        }

        [Fact]
        public void DeletingAnotherAccountsFeedDeletesTheAccount()
        {
            var feed = this.AddFeed("Account");
            var account = this.AddAccount(feed);
            Assert.Equal(200, this.Send("DELETE", feed));
            Assert.Equal(1L, _site.Sql($"SELECT Deleted FROM Account WHERE Id = '{account}'"));
        }

        [Fact]
        public void DeletingYourOwnFeedIsForbidden()
        {
            Assert.Equal(403, this.Send("DELETE", _myFeed));
            Assert.Equal(0L, _site.Sql($"SELECT Deleted FROM Account WHERE Id = '{_me}'"));
        }

        [Theory]
        [InlineData("Page")]
        [InlineData("List")]
        [InlineData("Comment")]
        public void DeletingAFeedThatIsNoAccountsRemovesIt(string kind)
        {
            var feed = this.AddFeed(kind);
            Assert.Equal(200, this.Send("DELETE", feed));
            Assert.Null(_site.Sql($"SELECT Id FROM Feed WHERE Id = '{feed}'"));
        }

        [Fact]
        public void DeletingAnIdThatIsNoGuidIsNotFound()
        {
            Assert.Equal(404, this.Send("DELETE", "me"));
        }

        [Fact]
        public void DisablingAndEnablingAnAccountsFeedDisablesAndEnablesTheAccount()
        {
            var feed = this.AddFeed("Account");
            var account = this.AddAccount(feed);
            Assert.Equal(200, this.Send("POST", feed + "/status", "{\"Enabled\":false}"));
            Assert.Equal(1L, _site.Sql($"SELECT Disabled FROM Account WHERE Id = '{account}'"));
            Assert.Equal(200, this.Send("POST", feed + "/status", "{\"Enabled\":true}"));
            Assert.Equal(0L, _site.Sql($"SELECT Disabled FROM Account WHERE Id = '{account}'"));
        }

        [Fact]
        public void DisablingYourOwnFeedIsForbidden()
        {
            Assert.Equal(403, this.Send("POST", _myFeed + "/status", "{\"Enabled\":false}"));
            Assert.Equal(0L, _site.Sql($"SELECT Disabled FROM Account WHERE Id = '{_me}'"));
        }

        [Fact]
        public void DisablingAFeedThatIsNoAccountsIsNotFound()
        {
            Assert.Equal(404, this.Send("POST", this.AddFeed("Page") + "/status", "{\"Enabled\":false}"));
        }

        private int Send(string method, object stream, string json = null)
        {
            return (int)_site.Send(method, "services/public/streams/" + stream, _me, json).StatusCode;
        }

        private Guid AddFeed(string kind)
        {
            var feed = Guid.NewGuid();
            _site.Sql($"INSERT INTO Feed (Id, Kind) VALUES ('{feed}', '{kind}')");
            return feed;
        }

        private Guid AddAccount(Guid feed)
        {
            var account = Guid.NewGuid();
            _site.Sql($"INSERT INTO Account (Id, FeedId) VALUES ('{account}', '{feed}')");
            return account;
        }
    }
}
