/*
 * Maps a customer profile keyed by Guid: identity and contact details, preferences, consents,
 * inquiry and referral data, and links to related records such as notes, visits, appointments and
 * trails. Several preference and referral fields appear twice, as an enum given an nvarchar(100)
 * column type and as a parallel free-text string.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.DB.CategoriesSpecialty;
using Models.DB.CustomFields;
using Models.DB.Customers;
using Models.DB.Surveys;
using Models.DB.Users;
using Models.Utility.Constants;

namespace Models.DB.Clients;

public class Customer : BaseModel<Guid>
{
    public string? ClientRefId { get; set; }
    /// <summary>
    /// The Required attributes make these columns non-nullable, but unlike the C# required members
    /// below they are not enforced when the object is constructed.
    /// </summary>
    [Required] public string FirstName { get; set; }
    public string? MiddleName { get; set; }
    [Required] public string LastName { get; set; }
    [Required] public DateTime DOB { get; set; }
    public int? Gender { get; set; }
    /// <summary>
    /// Phone and CountryCode are kept separately; the combined PhoneWithCountryCode fields are
    /// nullable, and nothing here keeps them in step with the parts.
    /// </summary>
    public required string Phone { get; set; }
    public required string CountryCode { get; set; }
    public string? Phone2 { get; set; }
    public string? CountryCode2 { get; set; }
    public string? PhoneWithCountryCode { get; set; }
    public string? PhoneWithCountryCode2 { get; set; }
    public required string Email { get; set; }
    public required string AddressLine1 { get; set; }
    public string? AddressLine2 { get; set; }
    /// <summary>
    /// Both coordinates are nullable decimals, so a profile can exist without a location.
    /// </summary>
    public decimal? Latitude { get; set; }
    public decimal? Longitude { get; set; }
    /// <summary>
    /// Each enum column here has a paired string column; the model does not keep the two in step.
    /// </summary>
    [Column(TypeName = "nvarchar(100)")] public PreferredContact? PreferredContact { get; set; }
    [Column(TypeName = "nvarchar(100)")] public string? PreferredContactString { get; set; }
    [Column(TypeName = "nvarchar(100)")] public PreferredLanguage? PreferredLanguage { get; set; }
    [Column(TypeName = "nvarchar(100)")] public string? PreferredLanguageString { get; set; }
    public bool PrivacyRegulation { get; set; }
    public bool CommunicationChannels { get; set; }
    public bool IPLogging { get; set; }
    /// <summary>
    /// ServiceInquiryInfo is a plain int with no enum type bound to it here.
    /// </summary>
    public int ServiceInquiryInfo { get; set; }
    public string? ServiceInquiryInfoWebsite { get; set; }
    public DateTime? InquiryDate { get; set; }
    /// <summary>
    /// ServiceIndustry reuses Category and is joined through ServiceIndustryId, as the ForeignKey
    /// attribute names it; a null id means no industry.
    /// </summary>
    public int? ServiceIndustryId { get; set; }
    [ForeignKey("ServiceIndustryId")] public Category? ServiceIndustry { get; set; }
    /// <summary>
    /// Specialties arrive through EntitySpecialty rows whose CustomerId points at this customer.
    /// </summary>
    public ICollection<EntitySpecialty>? ServiceSpecialty { get; set; }
    public string? InquiryDetails { get; set; }
    public bool IsReferred { get; set; }
    [Column(TypeName = "nvarchar(100)")] public ReferralSourceType? ReferralSource { get; set; }
    [Column(TypeName = "nvarchar(100)")] public string? ReferralSourceString { get; set; }
    /// <summary>
    /// User and CreatedBy are two separate links to User; each is matched by name to its own string
    /// key.
    /// </summary>
    public string? UserId { get; set; }
    public User? User { get; set; }
    public string? CreatedById { get; set; }
    public User? CreatedBy { get; set; }
    /// <summary>
    /// EmergencyContact holds the foreign key ClientId back to this customer.
    /// </summary>
    public EmergencyContact? EmergencyContact { get; set; }
    public CustomerSurvey? CustomerSurvey { get; set; }
    public ICollection<InOutBound>? InOutBounds { get; set; }
    public ICollection<Notes>? Notes { get; set; }
    public ICollection<Materials>? Materials { get; set; }
    public ICollection<Visits>? Visits { get; set; }
    public ICollection<Appointment>? Appointments { get; set; }
    public ICollection<CustomerCustomFields>? CustomerCustomFields { get; set; }
    public ICollection<Trail>? Trails { get; set; }
}
