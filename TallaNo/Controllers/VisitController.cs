/*
 * Records a customer visit under api/visit for authenticated users. The referral named in the
 * request must exist, then the visit service stores the visit. On success a Visit trail entry with
 * status Visited is written, naming the customer, the visit date and the referrer.
 */
using Data.Services.Contract;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Models;
using Models.VM;
namespace TallaNo.Controllers
{
    [Route("api/visit")]
    [Authorize]
    public class VisitController : BaseController
    {
        private readonly IVisitService visitService;
        private readonly ITrailService trailService;
        private readonly IEntityService entityService;
        private readonly IReferService referService;
        public VisitController(IVisitService visitService, ITrailService trailService, IEntityService entityService, IReferService referService)
        {
            this.visitService = visitService;
            this.trailService = trailService;
            this.entityService = entityService;
            this.referService = referService;
        }

        [HttpPost]
        [Route("")]
        public async Task<IActionResult> Add(VisitVM vm)
        {
            // The referral is loaded first so that its customer and referrer names and ReferById
            // are available for the trail entry.
            var refer = await referService.Get(vm.ReferId);
            if (refer == null)
            {
                return BadRequest(new ResponseModel { StatusCode = 400, Errors = "Refer is not found" });
            }
            // A trail entry is written only when the visit service reports success, and the
            // response depends only on this result.
            var res = await visitService.Add(vm);
            if (res)
            {
                var entityId = entityService.GetUserEntityId(UserIdOrParentId);
                // .Date keeps the day but sets the time to midnight, and its default formatting in
                // the text still prints that time, for example a 14:30 visit reads with 00:00:00.
                string comments = $"Visit confirmed {refer?.Customer?.FirstName} {refer?.Customer?.LastName} on {vm.VisitDateTime.Date}, referred by {refer?.ReferBy?.FirstName} {refer?.ReferBy?.LastName}.";
                // The entry links the caller's UserIdOrParentId as ReferToId and the referral's
                // referrer, and is dated at the full VisitDateTime.
                var trailModel = new Models.DB.Customers.Trail()
                {
                    Title = "Customer Visited",
                    CustomerId = vm.CustomerId,
                    Comments = comments,
                    Notes = vm.Notes,
                    ReferToId = UserIdOrParentId,
                    Type = (int)Data.Utility.Constants.TrailTypes.Visit,
                    Date = vm.VisitDateTime,
                    ReferById = refer.ReferById,
                    Status = (int)Data.Utility.Constants.ReferalStatus.Visited,
                };

                //Add trail
                await trailService.Add(trailModel);
            }
            return !res
                ? BadRequest(new ResponseModel { StatusCode = 400, Title = "The visit could not be added. Please try again." })
                : Ok(new ResponseModel { StatusCode = 200, Title = "The visit has been successfully added." });
        }
    }
}
