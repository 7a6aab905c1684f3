/*
 * Two customer data shapes: an emergency contact whose phone is split into country code and
 * number, and a completed referral's customer name, e-mail and numeric language, with a long
 * UserEntityId.
 */
namespace Models.Dto.Clients
{
    public class EmergencyContactDto
    {
        public int Id { get; set; }
        public string? FullName { get; set; }
        public string? Phone { get; set; }
        public string? CountryCode { get; set; }
        public int? RelationshipWithInsured { get; set; }
    }

    public class CustomerReferralCompletedDto
    {
        public Guid CustomerId { get; set; }
        public string? CustomerName { get; set; }
        public string? CustomerEmail { get; set; }
        public int CustomerLanguage { get; set; }
        public long UserEntityId { get; set; }
    }
}
