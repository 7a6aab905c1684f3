using Microsoft.AspNetCore.Http;
using Models.Utility.Constants;
using System.ComponentModel.DataAnnotations;

namespace Models.VM;

/// <summary>
/// Sign-up form. It is posted as multipart form data so that OrganizationLogo can carry a file.
/// </summary>
public class RegisterVM
{
    [Required(ErrorMessage = "Email is required"), EmailAddress]
    public required string Email { get; set; }
    [Required(ErrorMessage = "Password is required")]
    public required string Password { get; set; }
    [Required(ErrorMessage = "First name is required")]
    public required string FirstName { get; set; }
    public string? LastName { get; set; }
    public string? CountryCode { get; set; }
    public string? Phone { get; set; }
    public string? JobTitle { get; set; }
    /// <summary>
    /// Defaults to SoloProfessional when the form omits it. The organization fields below are read
    /// only when this is Organization.
    /// </summary>
    public AccountType AccountType { get; set; } = AccountType.SoloProfessional;

    //Organization
    public string? OrganizationName { get; set; }
    public OrganizationIndustry OrganizationIndustry { get; set; }
    public string? CustomOrganizationIndustry { get; set; }
    public EmployeeRange NumberOfEmployees { get; set; }
    public ExpectedUserRange NumberOfUsers { get; set; }
    public string? OrganizationCountryCode { get; set; }
    public string? OrganizationPhone { get; set; }
    public string? OrganizationAddress { get; set; }
    public string? OrganizationCity { get; set; }
    public string? OrganizationState { get; set; }
    public string? OrganizationZipCode { get; set; }
    public string? OrganizationCountry { get; set; }
    public string? CompanyWebsite { get; set; }
    public IFormFile? OrganizationLogo { get; set; }
    /// <summary>
    /// Kept as strings and parsed leniently by Register, so missing or unparsable text becomes
    /// zero.
    /// </summary>
    public string? Latitude { get; set; }
    public string? Longitude { get; set; }
}

/// <summary>
/// Token is the URL-escaped, encrypted payload from the reset email, not the raw Identity token.
/// </summary>
public class ResetPasswordVM
{
    [Required(ErrorMessage = "Token is required")]
    public required string Token { get; set; }
    [Required(ErrorMessage = "Password is required")]
    public required string Password { get; set; }
}
