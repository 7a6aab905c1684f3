/*
 * Profile and organization settings for a user, plus small request and response types for MFA,
 * logout timeouts, authenticator tokens and profile images. ProfileVM combines personal details,
 * password change fields, notification and two-factor flags, timeout settings held as strings, and
 * social links. It also carries organization details typed with enums from Constants.
 */
using Microsoft.AspNetCore.Http;
using Models.Dto;
using Models.Utility;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Models.VM;

public class ProfileVM
{

    /// <summary>
    /// IsAdmin starts true on every new instance unless the caller sets it.
    /// </summary>
    public bool IsAdmin { get; set; } = true;
    /// <summary>
    /// The constructor creates a new UserSocialLinksDto so UserSocialLinks is not null on a new
    /// instance.
    /// </summary>
    public ProfileVM()
    {
        UserSocialLinks = new UserSocialLinksDto();
    }
    //Profile Settings
    [Required(ErrorMessage = "First name is required")]
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? JobTitle { get; set; }
    public string? Phone { get; set; }
    public string? CountryCode { get; set; }
    public string? Email { get; set; }
    /// <summary>
    /// The password change fields are all optional. Compare fails when ConfirmNewPassword differs
    /// from NewPassword, including when one is null and the other is not, and passes when both are
    /// null.
    /// </summary>
    public string? CurrentPassword { get; set; }
    public string? NewPassword { get; set; }
    [Compare("NewPassword", ErrorMessage = "New Password and Confirm New Password is not match")]
    public string? ConfirmNewPassword { get; set; }
    public bool NotificationByEmail { get; set; }
    public bool NotificationByMobile { get; set; }
    public bool IsAdmin2FaConfigured { get; set; }
    public bool Is2FaEnabled { get; set; }

    /// <summary>
    /// Timeout settings are strings here, while the request types below carry them as ints.
    /// </summary>
    public string? MfaTimeoutType { get; set; }
    public string? MfaTimeout { get; set; }

    public string? LogoutTimeoutType { get; set; }
    public string? LogoutTimeoutHour { get; set; }
    public string? LogoutTimeoutMinute { get; set; }

    public UserSocialLinksDto UserSocialLinks { get; set; }

    //Organization Settings
    [DataType(DataType.Text)]
    public required string OrganizationName { get; set; }
    /// <summary>
    /// Enum properties keep the enum's default value when not set.
    /// </summary>
    public Models.Utility.Constants.OrganizationIndustry OrganizationIndustry { get; set; } 

    public string? CustomOrganizationIndustry { get; set; }
    public Models.Utility.Constants.EmployeeRange OrganizationNoOfEmployees { get; set; }
    public Models.Utility.Constants.ExpectedUserRange OrganizationNoOfExpectedUsers { get; set; }

    [DataType(DataType.PhoneNumber)]
    public required string OrganizationPhone { get; set; }
    public string? OrganizationCountryCode { get; set; }
    public required string OrganizationAddress { get; set; }
    public string? OrganizationCity { get; set; }
    public string? OrganizationState { get; set; }
    public string? OrganizationZipCode { get; set; }
    public string? OrganizationCountry { get; set; }
    public string? OrganizationWebsite { get; set; }
    public string? Latitude { get; set; }
    public string? Longitude { get; set; }
}


public class ProfileImgVM
{
    [Required(ErrorMessage = "Please select profile image")]
    public required IFormFile Photo { get; set; }
}

/// <summary>
/// CoverPhoto is an int rather than an uploaded file, unlike ProfileImgVM.
/// </summary>
public class ProfileCoverVM
{
    [Required(ErrorMessage = "Please select cover image")]
    public required int CoverPhoto { get; set; }
}
//Profile Settings
public class ToggleMfaRequest
{
    /// <summary>
    /// Each of these request types has a nullable userId, so a request may omit it.
    /// </summary>
    public ToggleMfaRequest() { }
    public string? userId { get; set; }
    public bool IsMfa { get; set; }
}

public class EnableDisableMfaRequest
{
    public EnableDisableMfaRequest() { }
    public string? userId { get; set; }
}


/// <summary>
/// Timeout is nullable, so a request may give a type with no value.
/// </summary>
public class ConfigureMfaSessionRequest
{
    public ConfigureMfaSessionRequest() { }
    public string? userId { get; set; }
    public int TimeoutType { get; set; }
    public int? Timeout { get; set; }   
}

/// <summary>
/// Hour and Minute are separate nullable ints, matching the separate hour and minute strings in
/// ProfileVM.
/// </summary>
public class ConfigureLogoutSessionRequest
{
    public ConfigureLogoutSessionRequest() { }
    public string? userId { get; set; }
    public int LogoutTimeoutType { get; set; }
    public int? Hour { get; set; }
    public int? Minute { get; set; }
}

public class CreateAuthTokenRequest
{
    public string? userId { get; set; }
    public string? Token { get; set; }
}

public class ProfileUserIdRequest
{
    public string? userId { get; set; }
}

public class AuthenticatorTokenResponse
{
    public string? Id { get; set; }
    public bool IsTwoFactorEnabled { get; set; }
    /// <summary>
    /// AuthenticatorKey may be null.
    /// </summary>
    public string? AuthenticatorKey { get; set; }
}
