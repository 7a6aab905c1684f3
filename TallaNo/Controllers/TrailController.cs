/*
 * Serves a customer's activity trail under api/trail for authenticated users through two views of
 * the same trailService.Get call. One is the referral path, built from Refer, Booking and Visit
 * entries, and the other is the profile audit, built from CProfile entries. Both reject an empty
 * customer id and work out whether the caller or its parent holds the admin role. They then pass
 * paging, the caller's UserIdOrParentId and Timezone to the service.
 */
using Data.Services;
using Data.Services.Contract;
using static Data.Utility.Constants;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Models;

namespace TallaNo.Controllers
{
    [Route("api/trail")]
    [Authorize]
    public class TrailController : BaseController
    {
        private readonly IConfiguration configuration;
        private readonly ITrailService trailService;

        public TrailController(IConfiguration configuration, ITrailService trailService)
        {
            this.configuration = configuration;
            this.trailService = trailService;
        }

        [HttpGet]
        [Route("{customerId}")]
        public async Task<IActionResult> GetReferralPath(
            [FromRoute] Guid customerId, [FromQuery] bool allTrail, int pageNo = 1, int pageSize = 10)
        {
            // An empty Guid is refused before the service is called.
            if (Guid.Empty.Equals(customerId))
            {
                return BadRequest(new ResponseModel { StatusCode = 400, Errors = ExceptionErrors.CustomerIsRequired, Title = ExceptionErrors.CustomerIsRequired });
            }
            // Admin rights come from either the caller's own role or its parent's role, so a
            // sub-user of an admin is treated as an admin when the service applies this flag.
            bool isAdmin = RoleName.Equals(RolesConstant.AdminRole) || ParentRoleName.Equals(RolesConstant.AdminRole);
            var trailTypes = new[] { TrailTypes.Refer, TrailTypes.Booking, TrailTypes.Visit };


            // pageNo and pageSize default to 1 and 10 when omitted and are passed through as
            // given.
            var result = await trailService.Get(customerId, trailTypes, isAdmin, new SearchPage<int>() { CurrentPage = pageNo, PageSize = pageSize }, UserIdOrParentId, Timezone);

            return Ok(new ResponseModel { StatusCode = 200, Data = result });
        }

        [HttpGet]
        [Route("audit/{customerId}")]
        public async Task<IActionResult> GetCustomerAudit(
        [FromRoute] Guid customerId, int pageNo = 1, int pageSize = 10)
        {
            if (Guid.Empty.Equals(customerId))
            {
                return BadRequest(new ResponseModel { StatusCode = 400, Errors = ExceptionErrors.CustomerIsRequired, Title = ExceptionErrors.CustomerIsRequired });
            }
            bool isAdmin = RoleName.Equals(RolesConstant.AdminRole) || ParentRoleName.Equals(RolesConstant.AdminRole);


            // The audit view asks only for profile-change entries, with the same admin flag,
            // paging and timezone as the referral path.
            var result = await trailService.Get(customerId, new[] { TrailTypes.CProfile }, isAdmin, new SearchPage<int>() { CurrentPage = pageNo, PageSize = pageSize }, UserIdOrParentId, Timezone);

            return Ok(new ResponseModel { StatusCode = 200, Data = result });
        }
    }
}
