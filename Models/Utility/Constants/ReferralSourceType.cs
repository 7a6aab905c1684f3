/*
 * Referral origins are numbered 1 to 3; zero, the default, names none.
 */
using System.ComponentModel.DataAnnotations;

namespace Models.Utility.Constants
{
    public enum ReferralSourceType
    {
        TeamCreated = 1,
        InboundReferral = 2,
        WebJotForm = 3
    }

}
