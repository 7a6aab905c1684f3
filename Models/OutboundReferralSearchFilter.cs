/*
 * Selects the field an outbound referral search matches; All, zero, is the default.
 */
namespace Models;

public enum OutboundReferralSearchFilter
{
    All,
    CustomerName,
    ReferredTo,
}
