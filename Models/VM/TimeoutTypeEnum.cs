/*
 * Timeout modes mirror the logout ones, except that value 0 is Ask rather than Default.
 */
using System.ComponentModel.DataAnnotations;

namespace Models.VM
{
    public enum TimeoutTypeEnum
    {
        [Display(Name = "Ask")]
        Ask = 0,

        [Display(Name = "Custom")]
        Custom = 1,
        [Display(Name = "Never")]
        Never = 2,
        [Display(Name = "Time based")]
        TimeBased = 3,
    }
}
