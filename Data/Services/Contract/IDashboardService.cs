/*
 * Returns dashboard KPIs for a user, admin and tenant, optionally narrowed by a type string and a
 * date range.
 */
using Microsoft.AspNetCore.Http;
using Models.Dto;
using Models.Dto.Dashboard;
using Models.Dto.User;
using Models.VM;

namespace Data.Services.Contract
{
    public interface IDashboardService
    {
        Task<DashboardKPIsDto> DashboardKPIs(string UserIdOrParentId, string AdminId, Guid TenantId, string UserId, string type = "", DateTime? from = null, DateTime? to = null);
    }
}
