/*
 * Declares service-location operations for entities: adding and updating a location by city, state
 * and county ids plus a location string, paged search, and per-tenant admin KPIs over an optional
 * date range.
 */
using Models.DB;
using Models.Dto;
using Models;

namespace Data.Services.Contract
{
    public interface IEntityLocationService
    {
        Task<long> Add(Guid tenantId, int city, int state, int county, string location, long entityId, string createdById);
        Task<bool> Update(int city, int state, int county, string location, long entityId);
        Task<SearchPage<ServiceLocationSearchFilter>> GetAll(string Admin, string userId, SearchPage<ServiceLocationSearchFilter> searchPage, string timezone);
        Task<EntityLocationsKPIsDto> GetKPIs(Guid TenantId, string adminId, DateTime? from = null, DateTime? to = null);
    }
}
