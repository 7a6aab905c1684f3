/*
 * Aggregates customer figures: counts of active customers and of dissatisfied, neutral and
 * satisfied ones, satisfaction averages and likelihood scores, and text summaries for lead source,
 * contact method and language. Those text members start empty, so they are not null unless null is
 * assigned.
 */
namespace Models.Dto.Clients
{
    public class CustomerKPIsDto
    {

        public int ActiveCustomers {  get; set; }
        public int DissatisfiedCustomers { get; set; }
        public int NeutralCustomers { get; set; }
        public int SatisfiedCustomers {  get; set; }
        public double AvgCustomerSatisfication { get; set; }
        public string LeadSourceBreakdown { get; set; } = string.Empty;

        public string PreferredContactMethod { get; set; } = string.Empty;
        public string LanguagePreference { get; set; } = string.Empty;
        public decimal LikelihoodRecommendReferral { get; set; }
        public decimal LikelihoodReturnProvider { get; set; }
        public double ProviderServiceSatisfication { get; set; }
        
    }
}
