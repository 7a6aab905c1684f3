/*
 * Names the dashboard report kinds; values are implicit, running from CustomerProfiles at 0 to
 * ServiceProvider at 7.
 */
namespace Models.Dto.Dashboard;

public enum ReportTypes
{
    CustomerProfiles,

    InboundReferrals,

    OutboundReferrals,

    MyNetworkServiceCategories,

    MyNetworkServiceLocations,

    NetworkManagementNetwork,
    Entities,
    ServiceProvider
}
