/*
 * Employee count bands are numbered 1 to 5; zero, the default, names no band.
 */
using System.ComponentModel.DataAnnotations;

namespace Models.Utility.Constants
{
    public enum EmployeeRange
    {
        OnlyMe = 1,
        OneToTen = 2,
        ElevenToFifty = 3,
        FiftyOneToTwoFifty = 4,
        MoreThanTwoFifty = 5
    }
}
