/*
 * Login credentials with a remember-me flag, and ValidationModel, a list of login messages that
 * starts empty rather than null.
 */
using System.ComponentModel.DataAnnotations;

namespace Models.VM;

public class LoginVM
{
    [Required(ErrorMessage = "Email field is required")]
    public required string Email { get; set; }

    [Required(ErrorMessage = "Password field is required")]
    public required string Password { get; set; }

    public bool RememberMe { get; set; }
}

public class ValidationModel
{
    public List<string> Login { get; set; } = new();
}
