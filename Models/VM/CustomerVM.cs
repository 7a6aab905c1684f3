/*
 * Request body for creating or editing a customer. Its fields are grouped into basic details,
 * address, privacy and contact preferences, and the service the customer is inquiring about.
 */
using System.ComponentModel.DataAnnotations;
using Models.Dto;

namespace Models.VM;

public class CustomerVM
{
    //Basic Information
	[Required(ErrorMessage = "First Name field is required")]
	public string? FirstName { get; set; }
    public string? MiddleName { get; set; }
	[Required(ErrorMessage = "Last Name field is required")]
	public string? LastName { get; set; }
	[Required]
    public DateTime DOB { get; set; }
    public int? Gender { get; set; }
    [Required(ErrorMessage = "Phone is required"), DataType(DataType.PhoneNumber)]
	public string? Phone { get; set; }
	[Required(ErrorMessage = "Country code is required")]
	public string? CountryCode { get; set; }
	/// <summary>
	/// The second phone and its country code are optional and carry no validation.
	/// </summary>
	public string? Phone2 { get; set; }
	public string? CountryCode2 { get; set; }
	/// <summary>
	/// Email is both a C# required member and has a Required attribute, so initializers must set it
	/// and model validation also checks it.
	/// </summary>
	[Required(ErrorMessage = "Email field is required"), DataType(DataType.EmailAddress)]
	public required string Email { get; set; }

	//Address Information

	[Required(ErrorMessage = "Address Line 1 field is required")]
	public required string AddressLine1 { get; set; }
    public string? AddressLine2 { get; set; }
	/// <summary>
	/// Coordinates are kept as strings, unlike the float coordinates in OrganizationVM.
	/// </summary>
	public string? Latitude { get; set; }
	public string? Longitude { get; set; }
	
	//Privacy and Communication preferences
	public int PreferredContact { get; set; }
	public int PreferredLanguage { get; set; }
    public bool PrivacyRegulation { get; set; }
	public bool CommunicationChannels { get; set; }
    public bool IPLogging { get; set; }

	//care need information
	public int ServiceInquiryInfo { get; set; }
	public string? ServiceInquiryInfoWebsite { get; set; }
	public DateTime? InquiryDate { get; set; }
	public int? ServiceIndustry { get; set; }
	/// <summary>
	/// ServiceSpecialty can hold several int values, while ServiceIndustry holds at most one.
	/// </summary>
	public int[]? ServiceSpecialty { get; set; }
    public string? InquiryDetails { get; set; }
}
