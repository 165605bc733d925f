// Stand-in for Pulse's data layer and context: reads and changes Pulse's database (App_Data/Pulse.sql)
// through System.Data.SqlClient. Pulse's sign-in is not rebuilt: the caller names its account id in the
// X-Pulse-Account request header, and without it nobody is signed in.
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Web;

namespace Pulse
{
    public enum AccessLevel
    {
        Contribute
    }

    public interface IFeed
    {
        Guid Id { get; }
    }

    public interface IHasFeed
    {
    }

    public class Feed : IFeed
    {
        public Guid Id { get; set; }
        public string Kind { get; set; }
    }

    public class Account : IHasFeed
    {
        public Guid Id { get; set; }
    }

    public class PageSummary : IHasFeed
    {
        public Guid FeedId { get; set; }
    }

    public class ListSummary : IHasFeed
    {
        public Guid FeedId { get; set; }
    }

    public class Group
    {
        public bool CanViewPublicContent { get; set; }
    }

    public class ForbiddenPulseException : Exception
    {
    }

    public class AccessDeniedPulseException : Exception
    {
    }

    public class PulseConfiguration
    {
        public static PulseConfiguration Current
        {
            get { return new PulseConfiguration(); }
        }

        public string ConnectionString
        {
            get { return ConfigurationManager.ConnectionStrings["Pulse"].ConnectionString; }
        }
    }

    public class PulseContext
    {
        public static PulseContext Current
        {
            get { return new PulseContext(); }
        }

        public SecurityContext SecurityContext
        {
            get { return new SecurityContext(); }
        }
    }

    public class SecurityContext
    {
        public Account Account
        {
            get
            {
                Guid id;
                return Guid.TryParse(HttpContext.Current.Request.Headers["X-Pulse-Account"], out id) ? new Account { Id = id } : null;
            }
        }
    }

    public class Backend
    {
        public AccountManager Accounts
        {
            get { return new AccountManager(); }
        }

        public FeedManager Feeds
        {
            get { return new FeedManager(); }
        }

        // Runs one statement with its @Key parameter; returns the first column of the first row, if any.
        internal static object Query(string sql, object key)
        {
            using (var conn = new SqlConnection(PulseConfiguration.Current.ConnectionString))
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = sql;
                    cmd.Parameters.AddWithValue("@Key", key);
                    return cmd.ExecuteScalar();
                }
            }
        }
    }

    public class AccountManager
    {
        public Group GetGroupByName(string name)
        {
            var canViewPublicContent = Backend.Query("SELECT CanViewPublicContent FROM [Group] WHERE Name = @Key", name);
            return canViewPublicContent == null ? null : new Group { CanViewPublicContent = Convert.ToBoolean(canViewPublicContent) };
        }

        public void Delete(Account account, FeedManager feeds)
        {
            Backend.Query("UPDATE Account SET Deleted = 1 WHERE Id = @Key", account.Id);
        }

        public void EnableAccount(Account account)
        {
            Backend.Query("UPDATE Account SET Disabled = 0 WHERE Id = @Key", account.Id);
        }

        public void DisableAccount(Account account)
        {
            Backend.Query("UPDATE Account SET Disabled = 1 WHERE Id = @Key", account.Id);
        }
    }

    public class FeedManager
    {
        public IHasFeed GetStreamByFeed(IFeed feed)
        {
            var accountId = Backend.Query("SELECT Id FROM Account WHERE FeedId = @Key", feed.Id);
            if (accountId != null)
            {
                return new Account { Id = Guid.Parse(accountId.ToString()) };
            }

            switch (((Feed)feed).Kind)
            {
                case "Page":
                    return new PageSummary { FeedId = feed.Id };
                case "List":
                    return new ListSummary { FeedId = feed.Id };
                default:
                    return null;
            }
        }

        public void DeletePage(PageSummary page)
        {
            this.DeleteEntity(page.FeedId);
        }

        public void DeleteList(ListSummary list)
        {
            this.DeleteEntity(list.FeedId);
        }

        public void DeleteEntity(IFeed feed)
        {
            this.DeleteEntity(feed.Id);
        }

        private void DeleteEntity(Guid feedId)
        {
            Backend.Query("DELETE FROM Feed WHERE Id = @Key", feedId);
        }
    }
}
