/*
 * Dashboard summary with four totals and optional maps from a string key to a count, for
 * categories, specialties, insurance usage, referral networks and top specialties.
 */
namespace Models.VM
{
    public class DashboardVM
    {
        public int TotalNetworks { get; set; }
        public int TotalClients { get; set; }
        public int TotalInBounds { get; set; }
        public int TotalOutBounds { get; set; }

        /// <summary>
        /// Any of these dictionaries may be null.
        /// </summary>
        public Dictionary<string, int>? Categories { get; set; }
        public Dictionary<string, int>? Specialties { get; set; }
        public Dictionary<string, int>? InsuranceUsage { get; set; }
        public Dictionary<string, int>? ReferralNetworks { get; set; }
        public Dictionary<string, int>? TopSpecialties { get; set; }
    }
}
