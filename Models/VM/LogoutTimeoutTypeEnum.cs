/*
 * Logout timeout modes are numbered 0 to 3; Display attributes give their labels, such as "Time
 * based" for TimeBased.
 */
using System.ComponentModel.DataAnnotations;

namespace Models.VM
{
    public enum LogoutTimeoutTypeEnum
    {
        [Display(Name = "Default")]
        Default = 0,

        [Display(Name = "Custom")]
        Custom = 1,
        [Display(Name = "Never")]
        Never = 2,
        [Display(Name = "Time based")]
        TimeBased = 3,
    }
}
