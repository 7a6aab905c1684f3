/*
 * Builds the dashboard KPI bundle: DashboardKPIs resolves one date window, passes the same From
 * and To to the customer, referral, category, location and entity services, and packs their
 * results into a single DashboardKPIsDto. The class keeps no state besides the injected services.
 * Its awaited calls run one after another, not in parallel.
 */
using Data.Services.Contract;
using Microsoft.EntityFrameworkCore.Metadata;
using Models;
using Models.Dto;
using Models.Dto.Dashboard;
using Models.Dto.User;
using Models.VM;
using System.Linq.Expressions;

namespace Data.Services.Implementation
{
    public class DashboardService : IDashboardService
    {
        private readonly ICustomerService _clientService;
        private readonly IReferService _referralService;
        private readonly ICategoryService _categoryService;
        private readonly IEntityLocationService _entityLocationService;
        private readonly IEntityService _entityService;
        private readonly ICustomerService _customerService;
        private readonly IReferService _iOBoundService;

        /// <summary>
        /// Both ICustomerService arguments and both IReferService arguments are stored in separate
        /// fields. DashboardKPIs reads the client and referral fields, while Get reads the customer
        /// and bound fields.
        /// </summary>
        public DashboardService(ICustomerService clientService, IReferService referralService, ICategoryService categoryService, IEntityLocationService entityLocationService, IEntityService entityService, ICustomerService customerService, IReferService iOBoundService)
        {
            _clientService = clientService;
            _referralService = referralService;
            _categoryService = categoryService;
            _entityLocationService = entityLocationService;
            _entityService = entityService;
            _customerService = customerService;
            _iOBoundService = iOBoundService;
        }
        public void Get(string userId)
        {
            _entityService.Count(userId);
            _customerService.Count(userId);
            _iOBoundService.CountOutBound(userId);
            _iOBoundService.CountInBound(userId);
        }

        //Aggregates KPI data from customers, refers, categories, entity locations, and entity map, returning a comprehensive dashboard DTO with metrics for each area.
        public async Task<DashboardKPIsDto> DashboardKPIs(string UserIdOrParentId, string AdminId, Guid TenantId, string UserId, string type = "", DateTime? from = null, DateTime? to = null)
        {
            // GetRange decides how type, from and to map to the window. Every call below receives
            // this same From and To, so all KPI areas describe one period.
            var (From, To) = Data.Utility.Helpers.GetDateRange.GetRange(type, from, to);
            var customerSurveyKPIs = await _clientService.GetCustomerKPIs(UserIdOrParentId, From, To);
            // Unlike the calls around them, the inbound and outbound referral KPI calls are made
            // without await.
            var inboundKPIs = _referralService.GetInboundKPIs(UserIdOrParentId, From, To);
            var outboundKPIs = _referralService.GetOutboundKPIs(UserIdOrParentId, From, To);
            var categoryKpis = await _categoryService.GetKPIs(AdminId, UserIdOrParentId, From, To);
            // Location KPIs are scoped by tenant and admin, not by the user-or-parent id used
            // above.
            var entityLocationsKPIs = await _entityLocationService.GetKPIs(TenantId, AdminId, From, To);
            var locationMap = await _entityService.GetMapKPIs(UserId, From, To);
            // The same GetKPIs method is called twice with different entity types cast to int:
            // Insurance here and ServiceProvider next. The results fill EntityKPIsDto and
            // SPKPIsDto.
            var entityKpis = _entityService.GetKPIs((int)Utility.Constants.EntityTypes.Insurance, UserId, From, To);
            var spKpis = _entityService.GetKPIs((int)Utility.Constants.EntityTypes.ServiceProvider, UserId, From, To);
            return new DashboardKPIsDto
            {
                CustomerKPIsDto = customerSurveyKPIs,
                ReferralInboundKPIsDto = inboundKPIs,
                ReferralOutboundKPIsDto = outboundKPIs,
                CategoryKPIsDto = categoryKpis,
                EntityLocationsKPIsDto = entityLocationsKPIs,
                EntityMapKPIsVM = locationMap,
                SPKPIsDto = spKpis,
                EntityKPIsDto = entityKpis
            };
        }

    }
}
