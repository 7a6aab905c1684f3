/*
 * Authenticator app kinds are numbered 0 to 3, and each carries a Display attribute giving its
 * shown name.
 */
using System.ComponentModel.DataAnnotations;

namespace Models.VM
{
    public enum AuthenticatorTypeEnum
    {
        [Display(Name = "Google")]
        Google = 0,

        [Display(Name = "Microsoft")]
        Microsoft = 1,

        [Display(Name = "Authy")]
        Authy = 2,
        [Display(Name = "Authenticator")]
        Authenticator = 3,
    }
}
