/*
 * Language choices numbered 1 to 15 used by Customer.PreferredLanguage; zero, the default, names
 * no language.
 */
using System.ComponentModel.DataAnnotations;

namespace Models.Utility.Constants;

public enum PreferredLanguage
{
    English = 1,
    Spanish = 2,
    Mexican = 3,
    French = 4,
    Russian = 5,
    German = 6,
    Chinese = 7,
    Italian = 8,
    Arabic = 9,
    Korean = 10,
    Portuguese = 11,
    Dutch = 12,
    HaitianCreole = 13,
    Urdu = 14,
    Hindi = 15
}
