/*
 * Exposes an authorized POST endpoint under api/appointment that schedules an appointment against
 * an existing referral. The referral is loaded first, and a missing one ends the request with 400
 * before anything is saved. When the appointment service reports success, a trail entry is written
 * that records who referred the customer and when the appointment is set. The HTTP result depends
 * only on whether the appointment was added.
 */
using Data.Services.Contract;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Models;
using Models.DB.Customers;
using Models.VM;
using static Data.Utility.Constants;

namespace TallaNo.Controllers
{
    [Route("api/appointment")]
    [Authorize]
    public class AppointmentController : BaseController
    {
        readonly IAppointmentService appointmentService;
        readonly ITrailService trailService;
        readonly IEntityService entityService;
        readonly IReferService referService;
        public AppointmentController(IAppointmentService appointmentService,
            ITrailService trailService,
            IEntityService entityService,
            IReferService referService)
        {
            this.appointmentService = appointmentService;
            this.trailService = trailService;
            this.entityService = entityService;
            this.referService = referService;
        }


        /// <summary>
        /// POST api/appointment: returns 400 if the referral is missing or the appointment is not
        /// saved, otherwise 200.
        /// </summary>
        [HttpPost]
        [Route("")]
        public async Task<IActionResult> Add(AppointmentVM vm)
        {
            // The referral is needed both to check the request and to build the trail text and the
            // ReferById value.
            var existingReferral = await referService.Get(vm.ReferId);
            if(existingReferral == null)
            {
                return BadRequest(new ResponseModel
                {
                    StatusCode = ResponseCode.BAD_REQUEST,
                    Errors = "Refer is not found"
                });
            }
            // The trail is written only after this call reports success, so a failed add leaves no
            // trail entry.
            var res = await appointmentService.Add(vm);

            if (res)
            {
                // Using .Date drops the time of day, but the interpolated DateTime is still
                // formatted with the current culture's date and time pattern; a missing customer
                // or referrer name becomes empty text.
                var traildescri = $"Appointment confirmed for {existingReferral?.Customer?.FirstName} {existingReferral?.Customer?.LastName} on " +
                    $"{vm.AppointmentDateTime.Date}, referred by {existingReferral?.ReferBy?.FirstName} {existingReferral?.ReferBy?.LastName}.";
                // The trail records the current user, or their parent, as the one referred to, and
                // takes the referrer from the loaded referral.
                await trailService.Add(new Trail()
                {
                    Title = "Scheduled Appointment",
                    CustomerId = vm.CustomerId,
                    Notes = vm.Notes,
                    Comments = traildescri,
                    ReferToId = UserIdOrParentId,
                    Type = 2,
                    Date = vm.AppointmentDateTime,
                    ReferById = existingReferral.ReferById,
                    Status = 14
                });
            }
            return !res
                ? BadRequest(new ResponseModel
                {
                    StatusCode = ResponseCode.BAD_REQUEST,
                    Title = "The appointment could not be scheduled"
                })
                : Ok(new ResponseModel
                {
                    StatusCode = ResponseCode.SUCCESS,
                    Title = "The appointment has been successfully scheduled"
                });
        }
    }
}
