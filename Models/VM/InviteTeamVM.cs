/*
 * Request shapes for sending an auth token, checking a one-time password for an email, inviting a
 * team member with a name, email and role, and updating a team member's name and role.
 */
using System.ComponentModel.DataAnnotations;

namespace Models.VM;

public class AuthTokenVM
{
    [Required(ErrorMessage = "Token is required")]
    public required string Token { get; set; }
}

public class TwoFactorAuthVM
{
    [Required(ErrorMessage = "OTP is required")]
    public required string OTP { get; set; }
    public required string Email { get; set; }
}

public class InviteTeamVM
{
    [Required(ErrorMessage = "First name is required")]
    public required string FirstName { get; set; }

    [Required(ErrorMessage = "Last name is required")]
    public required string LastName { get; set; }

    [Required(ErrorMessage = "Email is required")]
    public required string Email { get; set; }

    [Required(ErrorMessage = "Role field is required")]
    public required string RoleId { get; set; }
}
/// <summary>
/// The update model has required members but no validation attributes, and it has no email.
/// </summary>
public class TeamUserUpdateVM
{
    public required string FirstName { get; set; }
    public required string LastName { get; set; }
    public required string RoleId { get; set; }
}
