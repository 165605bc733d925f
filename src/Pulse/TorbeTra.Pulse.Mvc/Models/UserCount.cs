namespace TorbeTra.Pulse.Mvc.Models
{
    /// <summary>
    /// Account totals: internal accounts can view public content through some group.
    /// </summary>
    public class UserCount
    {
        public int InternalUserCount { get; set; }
        public int ExternalUserCount { get; set; }
    }
}
