/*
 * Industry choices have implicit values, from HealthCare at 0 through Other at 5.
 */
using System.ComponentModel.DataAnnotations;

namespace Models.Utility.Constants
{
    public enum OrganizationIndustry
    {
        HealthCare,

        Legal,

        Finance,

        Education,

        Tech,

        Other
    }
}
