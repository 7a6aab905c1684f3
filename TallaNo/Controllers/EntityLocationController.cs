/*
 * Exposes two read-only endpoints for entity-location data. One returns KPI figures scoped by
 * TenantId and AdminId, and the other returns a filtered, paged list scoped by AdminId and
 * UserIdOrParentId. Both wrap the service result in a ResponseModel carrying the success code.
 */
using Data.Utility;
using static Data.Utility.Constants;
using Data.Services.Contract;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

using Models;
using Models.Dto;

namespace TallaNo.Controllers
{
    [Route("api/entity-locations")]
    [Authorize]
    public class EntityLocationController : BaseController
    {
        private readonly IEntityLocationService entityLocationService;
        public EntityLocationController(IEntityLocationService entityLocationService)
        {
            this.entityLocationService = entityLocationService;
        }

        [HttpGet]
        [Route("kpis")]
        public async Task<IActionResult> GetKPIs()
        {
            // The service computes the KPI figures; this action only passes both scope identifiers
            // and wraps the returned dto.
            EntityLocationsKPIsDto kpiDetails = await entityLocationService.GetKPIs(TenantId, AdminId);
            return Ok(new ResponseModel((int)ResponseCodes.Success, kpiDetails));
        }

        [HttpGet]
        public async Task<dynamic> GetAll([FromQuery] SearchPage<ServiceLocationSearchFilter> searchPage)
        {
            // Filter and paging values bind from the query string into SearchPage, and Timezone is
            // handed to the service along with the two scope ids.
            var result = await entityLocationService.GetAll(AdminId, UserIdOrParentId, searchPage, Timezone);
            return Ok(new ResponseModel() { StatusCode = (int)ResponseCodes.Success, Data = result });
        }
    }
}
