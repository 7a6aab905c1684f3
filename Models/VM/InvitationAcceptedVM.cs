/*
 * Accepts an invitation by setting a password and carries the invitation token. Compare makes
 * validation fail unless ConfirmPassword equals Password.
 */
using System.ComponentModel.DataAnnotations;

namespace Models.VM;

public class InvitationAcceptedVM
{
    [Required(ErrorMessage = "Password is required")]
    public required string Password { get; set; }

    [Required(ErrorMessage = "Confirm Password is required"), Compare("Password", ErrorMessage = "Password and Confirm Password is not match")]
    public required string ConfirmPassword { get; set; }
    public required string Token { get; set; }
}
