/*
 * Selects which customer profile field a search matches; All, value zero, is the default.
 */
namespace Models;

public enum CustomerProfileSearchFilter
{
    All,
    CustomerName,
    Phone,
    Email,
    ReferralSource,
    ServiceSpecialty,
    ServiceIndustry,
    PrefLanguage,
    PrefMedium,
    Address,
    CreatedBy
}
