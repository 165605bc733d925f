using System;
using System.IO;
using Xunit;

namespace TorbeTra.Pulse.Mvc.Tests
{
    // On a database made from the schema, at the test assembly's own connection string.
    public class DatabaseTests
    {
        private const string Staff = "00000000-0000-0000-0000-00000000000a";
        private const string Customers = "00000000-0000-0000-0000-00000000000b";

        public DatabaseTests()
        {
            var database = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Pulse.db");
            File.Delete(database);
            Site.Sql(database, File.ReadAllText(Path.Combine(Site.Root, "src/Pulse/TorbeTra.Pulse.Mvc/App_Data/Pulse.sql")) + $@"
INSERT INTO [Group] (Id, Name, CanViewPublicContent) VALUES ('{Staff}', 'Staff', 1), ('{Customers}', 'Customers', 0);
INSERT INTO Account (Id, FeedId, Deleted) VALUES ('a', 'feed-a', 0), ('b', 'feed-b', 0), ('c', 'feed-c', 1), ('d', 'feed-d', 0), ('e', 'feed-e', 0);
INSERT INTO [User] (AccountId) VALUES ('a'), ('b'), ('c'), ('d'), ('e');
INSERT INTO GroupMember (Id, GroupId, AccountId) VALUES
    ('1', '{Staff}', 'a'), ('2', '{Customers}', 'a'), ('3', '{Customers}', 'b'), ('4', '{Staff}', 'c'), ('5', '{Customers}', 'd');
INSERT INTO Invite (AccountId, [Key]) VALUES ('a', 'key-a'), ('b', 'key-b');");
        }

        [Fact]
        public void UserCountCountsInternalAndExternalAccountsLeavingDeletedOnesOut()
        {
            var count = Database.GetUserCount();
            Assert.Equal(1, count.InternalUserCount);
            Assert.Equal(2, count.ExternalUserCount);
        }

        [Fact]
        public void UserCountWithGroupChangesCountsAsIfTheGroupHeldExactlyThoseAccounts()
        {
            var count = Database.GetUserCountWithGroupChanges(new Guid(Customers), new[] { "feed-b", "feed-e" }, true);
            Assert.Equal(3, count.InternalUserCount);
            Assert.Equal(0, count.ExternalUserCount);
        }

        [Fact]
        public void InvitedUserCanViewPublicContentOnlyInAnInternalGroup()
        {
            Assert.True(Database.GetInvitedUserCanViewPublicContent("key-a"));
            Assert.False(Database.GetInvitedUserCanViewPublicContent("key-b"));
            Assert.False(Database.GetInvitedUserCanViewPublicContent("key-unknown"));
        }
    }
}
