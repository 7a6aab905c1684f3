/*
 * Serves create, read, update and delete endpoints for locations, passing AdminId to most service
 * calls. Each action first checks its input (a positive id, a valid ModelState) and then asks the
 * service whether the name or row exists before making the change. A successful add or update also
 * records a notification attributed to UserId. Failures answer 400 with a ResponseModel whose
 * StatusCode is FailureBadRequest, and successes answer 200 with Success. Delete calls
 * GetLocationToAllAssociatedEntities before anything else, and any exception from that call stops
 * the delete.
 */
using Data.Services.Contract;
using Data.Utility;
using static Data.Utility.Constants;
using Data.Utility.Helpers;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

using Models;
using Models.DB;
using Models.VM;

namespace TallaNo.Controllers
{
    [Route("api/locations")]
    [Authorize]
    public class LocationController : BaseController
    {
        private readonly ILocationService locationService;
        private readonly INotificationService notificationService;

        public LocationController(ILocationService locationService, INotificationService notificationService)
        {
            this.locationService = locationService;
            this.notificationService = notificationService;
        }

        [HttpGet]
        [Route("{id:int}")]
        public async Task<dynamic> Get(int id)
        {
            // The route constraint :int still admits zero and negative ids, so this guard rejects
            // them before any service call.
            if (id <= 0)
            {
                return BadRequest(new ResponseModel()
                {
                    StatusCode = (int)ResponseCodes.FailureBadRequest,
                    Title = ExceptionErrors.InvalidInputData,
                    Data = false
                });
            }
            var res = await locationService.Get(id, AdminId);
            if (res != null)
            {
                // Created_at is converted to the caller's Timezone only when a location was found;
                // a null result still returns 200 with null Data.
                res.Created_at = TimeZoneConverter.ConvertToTimezone(res.Created_at, Timezone);
            }
            return Ok(new ResponseModel()
            {
                StatusCode = (int)ResponseCodes.Success,
                Data = res
            });
        }

        /// <summary>
        /// Return all Location for drop-down and simple usage
        /// </summary>
        [HttpGet]
        [Route("ddl")]
        public async Task<dynamic> GetAll()
        {
            // No paging or filtering is applied: Data holds everything the service returns for
            // AdminId.
            var res = await locationService.GetAll(AdminId);
            return Ok(new ResponseModel()
            {
                StatusCode = (int)ResponseCodes.Success,
                Data = res
            });
        }

        [HttpPost]
        [Route("")]
        public async Task<dynamic> Add([FromBody] LocationVM dto)
        {
            // On failure the whole ModelState dictionary is returned as Data, so the client can
            // see the error for each field of LocationVM.
            if (!ModelState.IsValid)
            {
                return BadRequest(new ResponseModel()
                {
                    StatusCode = (int)ResponseCodes.FailureBadRequest,
                    Title = ExceptionErrors.InvalidInputData,
                    Data = ModelState
                });
            }
            // A name match within AdminId refuses the add with "Location already exist"; only when
            // no match is found is the location added with AdminId and UserId.
            var location = await locationService.GetByName(dto.Title, AdminId);
            if (location == null)
            {
                await locationService.Add(dto, AdminId, UserId);
            }
            else
            {
                return BadRequest(new ResponseModel()
                {
                    StatusCode = (int)ResponseCodes.FailureBadRequest,
                    Errors = $"Location already exist"
                });
            }

            // The notification is reached only on the add path and repeats the title, e.g.
            // "Location Depot is successfully added".
            await notificationService.Add(new Notification()
            {
                Message = "Location " + dto.Title + " is successfully added",
                NotifyById = UserId,
            });

            return Ok(new ResponseModel()
            {
                StatusCode = (int)ResponseCodes.Success,
                Title = "Location " + dto.Title + " is successfully added"
            });
        }

        [HttpPut]
        [Route("{id:int}")]
        public async Task<dynamic> Update([FromBody] LocationVM vm, [FromRoute] int id)
        {
            // Same id guard as Get, applied before the body's ModelState is checked.
            if (id <= 0)
            {
                return BadRequest(new ResponseModel()
                {
                    StatusCode = (int)ResponseCodes.FailureBadRequest,
                    Title = ExceptionErrors.InvalidInputData,
                    Data = false
                });
            }
            var isUpdatable = ModelState.IsValid;
            if (!isUpdatable)
            {
                return BadRequest(new ResponseModel()
                {
                    StatusCode = (int)ResponseCodes.FailureBadRequest,
                    Title = ExceptionErrors.InvalidInputData,
                    Data = ModelState
                });
            }
            // IsExist receives the new title together with the id being edited; a false result
            // stops the request with the duplicate-name message before Update is called.
            var isLocationExist = await locationService.IsExist(vm.Title, id, AdminId);
            if (!isLocationExist)
            {
                return BadRequest(new ResponseModel()
                {
                    StatusCode = (int)ResponseCodes.FailureBadRequest,
                    Errors = $"Location already exist"
                });
            }
            // Update reports success as a bool. Only true produces the notification and a 200 with
            // Data true, and false falls through to the UpdatingDataHasBeenFailed response.
            bool res = await locationService.Update(id, vm, AdminId);
            if (res)
            {
                await notificationService.Add(new Notification()
                {
                    Message = "Location " + vm.Title + " is successfully updated",
                    NotifyById = UserId,
                });
                return Ok(new ResponseModel()
                {
                    StatusCode = (int)ResponseCodes.Success,
                    Title = $"Location {vm.Title} is successfully updated",
                    Data = res
                });
            }

            return BadRequest(new ResponseModel()
            {
                StatusCode = (int)ResponseCodes.FailureBadRequest,
                Title = ExceptionErrors.UpdatingDataHasBeenFailed,
                Errors = ExceptionErrors.UpdatingDataHasBeenFailed
            });
        }

        [HttpDelete]
        [Route("{id:int}")]
        public async Task<dynamic> Delete([FromRoute] int id)
        {
            if (id <= 0)
            {
                return BadRequest(new ResponseModel()
                {
                    StatusCode = (int)ResponseCodes.FailureBadRequest,
                    Title = ExceptionErrors.InvalidInputData,
                    Data = false
                });
            }
            // This call runs before the existence lookup. Any exception it throws aborts the
            // delete, and its message becomes both Title and Errors.
            try
            {
                await locationService.GetLocationToAllAssociatedEntities(id);
            }
            catch (Exception ex)
            {
                return BadRequest(new ResponseModel()
                {
                    StatusCode = (int)ResponseCodes.FailureBadRequest,
                    Title = ex.Message,
                    Errors = ex.Message,
                });
            }
            // The location is fetched first so a missing row answers "Location not found", and so
            // its Title is still available for the success message after deletion.
            var location = await locationService.Get(id, AdminId);
            if (location == null)
            {
                return BadRequest(new ResponseModel()
                {
                    StatusCode = (int)ResponseCodes.FailureBadRequest,
                    Title = $"Location not found",
                    Data = false
                });
            }
            else
            {
                bool res = await locationService.Delete(id, AdminId);
                // A false result from Delete gives DeleteFailed. True returns 200 with the title
                // captured before deletion, e.g. "Location Depot is successfully deleted".
                return !res ? BadRequest(new ResponseModel()
                {
                    StatusCode = (int)ResponseCodes.FailureBadRequest,
                    Title = ExceptionErrors.DeleteFailed,
                    Data = false
                }) : Ok(new ResponseModel()
                {
                    StatusCode = (int)ResponseCodes.Success,
                    Title = "Location " + location.Title + " is successfully deleted",
                    Data = res
                });
            }
        }
    }
}
