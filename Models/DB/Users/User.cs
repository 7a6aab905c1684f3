/*
 * Extends the Identity user with profile, notification, account-type, status and approval fields,
 * plus multi-factor and logout timeout settings. It also links to a tenant, a cover image, a
 * two-factor record, social links, settings, customers, locations and user entities. The timeout
 * amounts are stored as strings beside their enum types, and this class does no parsing of them.
 * ParentId and AdminId are plain strings with no navigation, so this model does not tie them to
 * other User rows.
 */
using Microsoft.AspNetCore.Identity;
using Models.DB.Clients;
using Models.Utility;
using Models.Utility.Constants;
using Models.VM;
using System.ComponentModel.DataAnnotations.Schema;


namespace Models.DB.Users;

public class User : IdentityUser
{
    /// <summary>
    /// FirstName starts as an empty string, so it is non-null on new instances.
    /// </summary>
    public string FirstName { get; set; } = "";
    public string? LastName { get; set; }
    public string? CountryCode { get; set; }
    public bool NotificationByEmail { get; set; }
    public bool NotificationByMobile { get; set; }
    public int SuperAdminApprovalStatus { get; set; } //0-Pending,1-Approved, 2-Declined
    public int Status { get; set; } //1-> Active, 2->Inactive, 3-> Deleted (-1)
    public string? ProfileImage { get; set; }
    public string? ProfileImagePath { get; set; }
    public string? JobTitle { get; set; }
    public AccountType AccountType { get; set; }
    public bool IsAdmin2FaConfigured { get; set; }
    /// <summary>
    /// Is2FaEnabled, IsTwoFactorEnabled and the inherited TwoFactorEnabled are separate columns,
    /// and nothing in this class keeps them in step.
    /// </summary>
    public bool Is2FaEnabled { get; set; }
    public TimeoutTypeEnum MfaTimeoutType { get; set; }
    public string? MfaTimeout { get; set; }
    public LogoutTimeoutTypeEnum LogoutTimeoutType { get; set; }
    public string? LogoutTimeoutHour { get; set; }
    public string? LogoutTimeoutMinute { get; set; }
    public bool IsTwoFactorEnabled { get; set; }
    public AuthenticatorTypeEnum AuthenticatorType { get; set; }
    public string? AuthenticatorKey { get; set; }
    public string? ParentId { get; set; }
    public string? AdminId { get; set; }
    [ForeignKey("UserTwoFactorAuth")]
    
    public long? UserTwoFactorAuthId { get; set; }
    public UserTwoFactorAuth? UserTwoFactorAuth { get; set; }
    [ForeignKey("CoverImages")]
    public int? CoverImagesId { get; set; }
    public CoverImages? CoverImages { get; set; }
    [ForeignKey("Tenant")]
    public Guid? TenantId { get; set; }
    public Tenant? Tenant { get; set; }
    public UserSocialLinks? UserSocialLinks { get; set; }
    public Settings? Settings { get; set; }
    public ICollection<Customer>? Clients { get; set; }
    public ICollection<Location>? Location { get; set; }
    public ICollection<UserEntity>? UserEntities { get; set; }

}
