/*
 * Selects the field an inbound referral search matches; All, zero, is the default.
 */
namespace Models;

public enum InboundReferralSearchFilter
{
    All,
    CustomerName,
    ReferredBy,
    Note
}
