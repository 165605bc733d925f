using System.Data.SqlClient;
using TorbeTra.Pulse.Mvc.Models;
using Pulse;
using System;

namespace TorbeTra.Pulse.Mvc
{
    /// <summary>
    /// All counts cover only accounts that have a User row, belong to at least one group, and are
    /// not deleted.
    /// </summary>
    public static class Database
    {

        public static UserCount GetUserCount()
        {
            using (var conn = new SqlConnection(PulseConfiguration.Current.ConnectionString))
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    // An account is internal if any of its groups can view public content (MAX).
                    // COUNT(NULLIF(x,0)) counts the 1s and COUNT(NULLIF(x,1)) counts the 0s.
                    // Without GROUP BY the outer aggregate always returns one row, giving 0 and 0
                    // when nothing matches.
                    cmd.CommandText = @"SELECT COUNT(NULLIF(CanViewPublicContent, 0)) as InternalUserCount,
COUNT(NULLIF(CanViewPublicContent, 1)) as ExternalUserCount
FROM (
	SELECT u.AccountId, MAX(CAST(g.CanViewPublicContent AS int)) as CanViewPublicContent 
	FROM [GroupMember] m
		JOIN [Group] g ON m.GroupId = g.Id
		JOIN [User] u ON u.AccountId = m.AccountId
		JOIN [Account] a ON a.Id = u.AccountId
	where a.Deleted = 0
	group by u.AccountId
) t";
                    using (var reader = cmd.ExecuteReader())
                    {

                        if (reader.Read())
                        {
                            return new UserCount()
                            {
                                ExternalUserCount = Convert.ToInt32(reader["ExternalUserCount"]),
                                InternalUserCount = Convert.ToInt32(reader["InternalUserCount"])
                            };
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Counts as if the group's members were replaced by the accounts whose FeedId is in users,
        /// and its CanViewPublicContent flag replaced. users must not be empty, or "IN ()" is
        /// invalid SQL.
        /// </summary>
        public static UserCount GetUserCountWithGroupChanges(Guid groupId, string[] users, bool canViewPublicContent)
        {
            using (var conn = new SqlConnection(PulseConfiguration.Current.ConnectionString))
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    // The SELECT * branches depend on table column order matching the literal
                    // branches: GroupMember (Id, GroupId, AccountId) and Group (Id, Name,
                    // Description, IsSystem, CanViewPublicContent).
                    var sql = @"SELECT COUNT(NULLIF(CanViewPublicContent, 0)) AS InternalUserCount,
	COUNT(NULLIF(CanViewPublicContent, 1)) AS ExternalUserCount
FROM (
	SELECT u.AccountId, MAX(CAST(g.CanViewPublicContent AS int)) AS CanViewPublicContent 
	FROM (
			SELECT * 
			FROM [GroupMember]
			WHERE GroupId <> @GroupId

			UNION
			
			SELECT null AS Id, @GroupId AS GroupId, [Account].Id AS AccountId
			FROM [Account]
			WHERE FeedId IN ({0})
		) m	
		JOIN
		(
			SELECT * 
			FROM [Group]
			WHERE Id <> @GroupId

			UNION

			SELECT g.Id, g.Name, g.[Description], g.IsSystem, @CanViewPublicContent AS CanViewPublicContent
			FROM [Group] g
			WHERE Id = @GroupId
		) g ON g.Id = m.GroupId
		JOIN [User] u ON u.AccountId = m.AccountId
		JOIN [Account] a ON a.Id = u.AccountId
	WHERE a.Deleted = 0
	GROUP BY u.AccountId
) t";
                    cmd.Parameters.AddWithValue("@GroupId", groupId);
                    cmd.Parameters.AddWithValue("@CanViewPublicContent", canViewPublicContent);
                    var paramz = new string[users.Length];
                    for (int c = 0; c < users.Length; c++)
                    {
                        // Only parameter names go into the SQL text. For two users, {0} becomes
                        // "@FeedId0,@FeedId1"; the values stay parameters.
                        paramz[c] = "@FeedId" + c;
                    }

                    cmd.CommandText = String.Format(sql, String.Join(",", paramz));
                    for (int c = 0; c < users.Length; c++)
                    {
                        cmd.Parameters.AddWithValue(paramz[c], users[c]);
                    }

                    using (var reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            return new UserCount()
                            {
                                ExternalUserCount = Convert.ToInt32(reader["ExternalUserCount"]),
                                InternalUserCount = Convert.ToInt32(reader["InternalUserCount"])
                            };
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns false when the invite key is unknown or its account belongs to no group.
        /// </summary>
        public static bool GetInvitedUserCanViewPublicContent(string inviteCode)
        {
            using (var conn = new SqlConnection(PulseConfiguration.Current.ConnectionString))
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {

                    cmd.CommandText = @"SELECT i.AccountId, MAX(CAST(CanViewPublicContent AS int)) as CanViewPublicContent
FROM Invite i
	JOIN GroupMember gm ON i.AccountId = gm.AccountId
	JOIN [Group] g ON g.Id = gm.GroupId
WHERE i.[Key] = @InviteCode
GROUP BY i.AccountId";

                    cmd.Parameters.AddWithValue("@InviteCode", inviteCode);

                    using (var reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            return Convert.ToBoolean(reader["CanViewPublicContent"]);
                        }
                    }
                }
            }
            return false;
        }

    }
}
