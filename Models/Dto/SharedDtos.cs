namespace Models.Dto
{
    public class MaterialDto
    {
        public long Id { get; set; }
        public string? Name { get; set; }
        public string? FileExtension { get; set; }
        public string? CreateBy { get; set; }
        public string? Created_At { get; set; }
        public string? Description { get; set; }
        public string? Path { get; set; }
        public string? Link { get; set; }
    }

    public class TimeZoneModel
    {
        /// <summary>
        /// Both start empty rather than null.
        /// </summary>
        public string Name { get; set; } = string.Empty;
        public string Language { get; set; } = string.Empty;
    }

    public class UserSocialLinksDto
    {
        public string? WebLink { get; set; }
        public string? FacebookLink { get; set; }
        public string? LinkedInLink { get; set; }
        public string? TwitterLink { get; set; }
    }

    public class ReferralInboundKPIsDto
    {
        public int TotalCount { get; set; }
        public int PendingReferrals { get; set; }
        /// <summary>
        /// The rates are double while the counts are int; nothing here fixes their scale.
        /// </summary>
        public double AcceptanceRate { get; set; }
        public int EscalatedReferrals { get; set; }
        public int ServiceCompleted { get; set; }
        public double ServiceCompletedPercentage { get; set; }
    }

    public class ReferralOutboundKPIsDto
    {
        public int TotalCount { get; set; }
        public int PendingReferrals { get; set; }
        public int PendingConnection { get; set; }
        public int LateAcceptance { get; set; }
        public double AcceptanceRate { get; set; }
        public int EscalatedReferrals { get; set; }
        /// <summary>
        /// Named ServiceCompleted in the inbound type; renaming one does not rename the other.
        /// </summary>
        public int ServiceCompletedCount { get; set; }
        public double ServiceCompletedPercentage { get; set; }
    }

    public class CategoryKPIsDto
    {
        public string? TopCategoryByReferral { get; set; }
        public string? TopCategoryInNetwork { get; set; }
    }

    public class EntityLocationsKPIsDto
    {
        public string? TopLocation { get; set; }
        public int TotalCities { get; set; }
        public int TotalStates { get; set; }
    }

    /// <summary>
    /// Also used for SPKPIsDto in DashboardKPIsDto, so a new member shows up in both.
    /// </summary>
    public class EntityKPIsDto
    {
        public int ActiveCount { get; set; }
        public int InActiveCount { get; set; }
        public int PendingCount { get; set; }
    }
}
