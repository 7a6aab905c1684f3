/*
 * Exposes authenticated endpoints under api/requests through which an entity user files requests
 * for new locations, categories, specialties or entity/service-provider accounts, and through
 * which requests are listed, counted and moved between statuses. Each add endpoint validates the
 * body, checks that the route type matches the endpoint, resolves the caller's entity, rejects
 * duplicates and stores the request through the request service. Only when storing succeeds does
 * it enqueue a Hangfire job. The job methods run later, outside the HTTP request, so every
 * caller-dependent value is read at enqueue time and passed in as an argument. Each job pushes a
 * real-time message, stores a notification, sometimes sends a templated email, and ends by pushing
 * refreshed pending-request counts to the admin and the requesting users.
 */
using AutoMapper;
using Data.Services.Contract;
using static Data.Utility.Constants;
using Data.Utility.EnumModels;
using Hangfire;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Models;
using Models.Dto;
using Models.Dto.CategoriesSpecialty;
using Models.DB;
using Models.Dto.CategoriesSpeciality;
using Models.Dto.User;
using Models.VM;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity;
using Models.DB.Users;
using System.IO;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Authentication;
using System.Security.Claims;
using Microsoft.EntityFrameworkCore;

namespace TallaNo.Controllers
{
    /// <summary>
    /// Authorize applies to every action, so only authenticated callers reach these endpoints.
    /// </summary>
    [Route("api/requests")]
    [Authorize]
    public class RequestController : BaseController
    {
        private readonly IEntityRequestService entityRequestService;
        private readonly IBackgroundJobClient backgroundJobClient;
        private readonly INotesService notesService;
        private readonly IMessageHubService messageHub;
        private readonly INotificationService notificationService;
        private readonly UserManager<User> userManager;
        private readonly ICategoryService categoryService;
        private readonly ILocationService locationService;
        private readonly IMapper mapper;
        private readonly IEmailService emailService;
        private readonly IHostEnvironment hostEnvironment;
        private readonly IEntityService entityService;
        private readonly IConfiguration configuration;
        private readonly ISpecialtyService specialtyService;

        /// <summary>
        /// All collaborators arrive through dependency injection. Hangfire also creates an instance
        /// of this controller to run the job methods, and at that point there is no HTTP context,
        /// so those methods may only use these injected services and their own arguments.
        /// </summary>
        public RequestController(IEntityRequestService entityRequestService, IBackgroundJobClient backgroundJobClient, INotesService notesService, IMessageHubService messageHub, INotificationService notificationService, UserManager<User> userManager, ICategoryService categoryService, ILocationService locationService, IMapper mapper, IEmailService emailService, IHostEnvironment hostEnvironment, IEntityService entityService, IConfiguration configuration, ISpecialtyService specialtyService)
        {
            this.entityRequestService = entityRequestService;
            this.backgroundJobClient = backgroundJobClient;
            this.notesService = notesService;
            this.messageHub = messageHub;
            this.notificationService = notificationService;
            this.userManager = userManager;
            this.categoryService = categoryService;
            this.locationService = locationService;
            this.mapper = mapper;
            this.emailService = emailService;
            this.hostEnvironment = hostEnvironment;
            this.entityService = entityService;
            this.configuration = configuration;
            this.specialtyService = specialtyService;
        }

        /// <summary>
        /// The route segment is constrained to an integer and passed unchecked to the service. The
        /// three counts come back as a tuple, are deconstructed and are re-wrapped as an anonymous
        /// object so the JSON carries named fields.
        /// </summary>
        [HttpGet("kpis/{requestType:int}")]
        public IActionResult GetKPIs([FromRoute] int requestType)
        {
            (int pendingCount, int approvedCount, int rejectedCount) = entityRequestService.GetKPIs(requestType, UserIdOrParentId, RoleName);

            return Ok(new ResponseModel((int)HttpStatusCode.Ok, new { pendingCount, approvedCount, rejectedCount }));
        }

        [HttpGet("all/status")]
        public IActionResult GetAllStatus()
        {
            var response = new List<EnumStatusModel>();
            // Enum.GetValues yields every value of EntityRequestType, so the list holds all
            // declared request types in declaration order, each wrapped in an EnumStatusModel.
            var requestStatus = new List<EntityRequestType>((EntityRequestType[])Enum.GetValues(typeof(EntityRequestType)));
            foreach (var status in requestStatus)
            {
                response.Add(new EnumStatusModel(status));
            }
            return Ok(new ResponseModel() { StatusCode = 200, Data = response });
        }

        [HttpGet("{requestId:int}")]
        public IActionResult Get([FromRoute] int requestId)
        {
            // The caller is treated as a parent when either their own role or their parent's role
            // is the entity role. Several endpoints below compute this flag the same way before
            // calling the service.
            var isParent = ParentRoleName.Equals(RolesConstant.EntityRole) || RoleName.Equals(RolesConstant.EntityRole);
            // The service receives the caller's timezone together with the role data, and applies
            // both to the single request it returns.
            var response = entityRequestService.Get(requestId, UserIdOrParentId, RoleName, Timezone, isParent);

            return Ok(new ResponseModel() { StatusCode = 200, Data = response });
        }

        [HttpGet("all")]
        public async Task<IActionResult> GetAll([FromQuery] EntityRequestType requestType, [FromQuery] SearchPage<RequestFilter> searchPage)
        {
            var isParent = ParentRoleName.Equals(RolesConstant.EntityRole) || RoleName.Equals(RolesConstant.EntityRole);
            // The request type and the paging/filter model are both bound from the query string,
            // so a GET with no query binds the default values.
            var response = await entityRequestService.GetAll(requestType, UserIdOrParentId, RoleName, Timezone, isParent, searchPage);

            return Ok(new ResponseModel() { StatusCode = 200, Data = response });
        }

        [HttpGet("all-KPIs")]
        public async Task<IActionResult> GetAllKPIs()
        {
            var isParent = ParentRoleName.Equals(RolesConstant.EntityRole) || RoleName.Equals(RolesConstant.EntityRole);
            // Unlike GetAll, only the effective user id and the parent flag reach the service
            // here; role name and timezone are not passed.
            var response = await entityRequestService.GetAllKPIs( UserIdOrParentId, isParent);

            return Ok(new ResponseModel() { StatusCode = 200, Data = response });
        }

        [HttpGet("count/pending")]
        public IActionResult GetTotalPendingRequest()
        {
            var isParent = ParentRoleName.Equals(RolesConstant.EntityRole) || RoleName.Equals(RolesConstant.EntityRole);
            // This returns a single figure covering every request type.
            // SendTotalPendingRequestCounts asks the same service method for per-type and
            // referral-specific figures.
            var resp = entityRequestService.GetTotalPendingRequest(UserIdOrParentId, isParent);

            return Ok(new ResponseModel() { StatusCode = 200, Data = resp });
        }


        /// <summary>
        /// Validation runs in this order: model state, route type, caller's entity, duplicate
        /// title. The first failing step returns 400 and nothing is stored. For example, posting to
        /// location/{n} where n is not EntityRequestType.Location returns "Invalid Request Type"
        /// before any lookup runs.
        /// </summary>
        [HttpPost("location/{requestType:int}")]
        public async Task<IActionResult> AddLocation([FromBody] LocationVM dto, [FromRoute] int requestType)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(new ResponseModel()
                {
                    StatusCode = (int)HttpStatusCode.BadRequest,
                    Title = ExceptionErrors.InvalidInputData,
                    Data = ModelState
                });
            }

            if ((int)EntityRequestType.Location != requestType)
            {
                return BadRequest(new ResponseModel() { StatusCode = (int)HttpStatusCode.BadRequest, Errors = "Invalid Request Type" });
            }

            // A null entity id means the effective user is not linked to an entity. The request
            // needs an owning entity, so the call stops here.
            var entityId = entityService.GetUserEntityId(UserIdOrParentId);
            if (entityId == null)
            {
                return BadRequest(new ResponseModel() { StatusCode = (int)HttpStatusCode.BadRequest, Errors = "You cannot request to admin" });
            }

            // Existing locations are looked up by title under the admin's id. Any match, whatever
            // its status, blocks the request.
            var result = await locationService.GetByName(dto.Title, AdminId);
            if (result == null)
            {
                var isSuccessLocationRequest = await entityRequestService.Add(dto, entityId.Value, requestType);

                // The job is enqueued only after the request is stored. Hangfire captures the
                // argument values now, so the admin id, names and parent role reflect the caller
                // of this HTTP request.
                if (isSuccessLocationRequest)
                    backgroundJobClient.Enqueue(() => AddLocationBgJob(AdminId, UserName, UserId, requestType, UserIdOrParentId, ParentRoleName));

                return isSuccessLocationRequest
                    ? Ok(new ResponseModel() { StatusCode = (int)HttpStatusCode.Ok, Title = $"Location request for {dto.Title} successfully sent" })
                    : BadRequest(new ResponseModel() { StatusCode = (int)HttpStatusCode.BadRequest, Title = ExceptionErrors.AddingDataHasBeenFailed });

            }

            // This is reached only when a location with the same title was found.
            return BadRequest(new ResponseModel() { StatusCode = (int)HttpStatusCode.BadRequest, Errors = "Location already exist" });
        }

        /// <summary>
        /// Follows the same sequence as AddLocation. The duplicate check is by name within the
        /// tenant rather than under the admin's id.
        /// </summary>
        [HttpPost("category/{requestType:int}")]
        public async Task<IActionResult> AddCategory([FromBody] CategoriesRequestDto vm, [FromRoute] int requestType)
        {

            if (!ModelState.IsValid)
            {
                return BadRequest(new ResponseModel()
                {
                    StatusCode = (int)HttpStatusCode.BadRequest,
                    Title = ExceptionErrors.InvalidInputData,
                    Data = ModelState
                });
            }

            if ((int)EntityRequestType.Category != requestType)
            {
                return BadRequest(new ResponseModel() { StatusCode = (int)HttpStatusCode.BadRequest, Errors = "Invalid Request Type" });
            }

            var entityId = entityService.GetUserEntityId(UserIdOrParentId);
            if (entityId == null)
            {
                return BadRequest(new ResponseModel() { StatusCode = (int)HttpStatusCode.BadRequest, Errors = "You cannot request to admin" });
            }

            var category = await categoryService.GetByName(TenantId, vm.Name);
            if (category != null)
            {
                return BadRequest(new ResponseModel() { StatusCode = (int)HttpStatusCode.BadRequest, Errors = "Category already exist" });
            }

            // The DTO is passed as-is, with the caller's entity id and the already-validated
            // request type, and the service stores it.
            var isSuccessCategoryRequest = await entityRequestService.Add(vm, entityId.Value, requestType);

            if (isSuccessCategoryRequest)
                backgroundJobClient.Enqueue(() => AddCategoryBgJob(AdminId, UserName, UserId, requestType, UserIdOrParentId, ParentRoleName));

            return isSuccessCategoryRequest
                ? Ok(new ResponseModel() { StatusCode = (int)HttpStatusCode.Ok, Title = $"Category request for {vm.Name} successfully sent" })
                : BadRequest(new ResponseModel() { StatusCode = (int)HttpStatusCode.BadRequest, Title = ExceptionErrors.AddingDataHasBeenFailed });
        }

        /// <summary>
        /// One request covers several specialties under a single category. Every name must be new
        /// before anything is stored.
        /// </summary>
        [HttpPost("speciality/{requestType:int}")]
        public async Task<IActionResult> AddSpeciality([FromBody] AddSpecialtyRequestDto vm, [FromRoute] int requestType)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(new ResponseModel()
                {
                    StatusCode = (int)HttpStatusCode.BadRequest,
                    Title = ExceptionErrors.InvalidInputData,
                    Data = ModelState
                });
            }

            if ((int)EntityRequestType.Speciality != requestType)
            {
                return BadRequest(new ResponseModel() { StatusCode = (int)HttpStatusCode.BadRequest, Errors = "Invalid Request Type" });
            }

            var entityId = entityService.GetUserEntityId(UserIdOrParentId);
            if (entityId == null)
            {
                return BadRequest(new ResponseModel() { StatusCode = (int)HttpStatusCode.BadRequest, Errors = "You cannot request to admin" });
            }
            
            // The loop stops at the first specialty name that already exists under the category,
            // and its name goes into the error. A null name is looked up as an empty string.
            foreach (var specialtyRequestDto in vm.Specialties)
            {
                var specialty = await specialtyService.GetByName(vm.CategoryId, specialtyRequestDto.Name ?? "", AdminId);

                if (specialty != null)
                {
                    return BadRequest(new ResponseModel() { StatusCode = (int)HttpStatusCode.BadRequest, Errors = $"Speciality {specialtyRequestDto.Name} already exist" });
                }
            }
            
            // The category's existence is checked only after the duplicate-name checks, so an
            // unknown category with a colliding name reports the duplicate first.
            var category = await categoryService.Get(vm.CategoryId, TenantId);
            if (category == null)
            {
                return BadRequest(new ResponseModel()
                {
                    StatusCode = (int)HttpStatusCode.BadRequest,
                    Title = ExceptionErrors.CategoryNotFound,
                    Errors = ExceptionErrors.CategoryNotFound
                });
            }

            // The category's colour is copied onto the DTO before storing, so the saved request
            // carries the colour of the category it will belong to.
            vm.Color = category.Color;
            var isSuccessSpecialtyRequest = await entityRequestService.Add(vm, entityId.Value, requestType);

            if (isSuccessSpecialtyRequest)
                backgroundJobClient.Enqueue(() => AddSpecialityBgJob(AdminId, UserName, UserId, requestType, UserIdOrParentId, ParentRoleName));

            return isSuccessSpecialtyRequest
                ? Ok(new ResponseModel() { StatusCode = (int)HttpStatusCode.Ok, Title = "Specialities request for category successfully sent" })
                : BadRequest(new ResponseModel() { StatusCode = (int)HttpStatusCode.BadRequest, Title = ExceptionErrors.AddingDataHasBeenFailed });
        }

        /// <summary>
        /// This endpoint requests a new entity or service-provider account. The route type decides
        /// which entity type the body must declare.
        /// </summary>
        [HttpPost("entity/{requestType:int}")]
        public async Task<IActionResult> AddEntity([FromBody] RequestEntityVM vm, [FromRoute] int requestType)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(new ResponseModel()
                {
                    StatusCode = (int)HttpStatusCode.BadRequest,
                    Title = ExceptionErrors.InvalidInputData,
                    Data = ModelState
                });
            }

            if ((int)EntityRequestType.SpLocation != requestType && (int)EntityRequestType.EntityLocation != requestType)
            {
                return BadRequest(new ResponseModel() { StatusCode = (int)HttpStatusCode.BadRequest, Errors = "Invalid Request Type" });
            }

            // The route type and the body's entity type must pair up. SpLocation requires
            // ServiceProvider and EntityLocation requires Entity. For example, requestType
            // SpLocation with EntityType Entity returns 400.
            if (requestType == (int)EntityRequestType.SpLocation && vm.EntityType != (int)EntityTypes.ServiceProvider)
            {
                return BadRequest(new ResponseModel() { StatusCode = (int)HttpStatusCode.BadRequest, Errors = "Invalid Entity Type for Service Provider Request" });
            }

            if (requestType == (int)EntityRequestType.EntityLocation && vm.EntityType != (int)EntityTypes.Entity)
            {
                return BadRequest(new ResponseModel() { StatusCode = (int)HttpStatusCode.BadRequest, Errors = "Invalid Entity Type for Entity Request" });
            }

            if (vm.CategoryId < 1)
            {
                return BadRequest(new ResponseModel() { StatusCode = (int)HttpStatusCode.BadRequest, Errors = "Category is required" });
            }

            // This is a guard on the top-level specialty list only; the category check below looks
            // at the addresses' specialty ids.
            if (!vm.SpecialtyIds.Any())
            {
                return BadRequest(new ResponseModel() { StatusCode = (int)HttpStatusCode.BadRequest, Errors = "Specialty at least one is required" });
            }

            var category = await categoryService.Get(vm.CategoryId, TenantId);
            if (category == null)
            {
                return BadRequest(new ResponseModel()
                {
                    StatusCode = (int)HttpStatusCode.BadRequest,
                    Title = ExceptionErrors.CategoryNotFound,
                    Errors = ExceptionErrors.CategoryNotFound
                });
            }
            // Passes only when at least one specialty of the category has an id listed in some
            // address's SpecialtyIds. A null Specialties collection or null UserAddress both count
            // as no match and return SpecialtyNotFound.
            if (category != null && !(category.Specialties?.Any(x => vm.UserAddress?.SelectMany(c => c.SpecialtyIds).Contains(x.Id) ?? false) ?? false))
            {
                return BadRequest(new ResponseModel()
                {
                    StatusCode = (int)HttpStatusCode.BadRequest,
                    Title = ExceptionErrors.SpecialtyNotFound,
                    Errors = ExceptionErrors.SpecialtyNotFound
                });
            }

            // Here the full basic details are loaded rather than just the entity id, and entity.Id
            // becomes the owner of the stored request.
            var entity = await entityService.GetEntityBasicDetailsById(UserIdOrParentId);

            if (entity == null)
            {
                return BadRequest(new ResponseModel() { StatusCode = (int)HttpStatusCode.BadRequest, Errors = "You cannot request to admin" });
            }

            // This label appears in the duplicate error, the success title and the job's
            // notification text.
            var entityTypeName = vm.EntityType == (int)EntityTypes.ServiceProvider ? "Service Provider" : EntityTypes.Entity.ToString();

            // The requested email must not belong to any existing user, because approving the
            // request would create an account with it.
            var user = await userManager.FindByEmailAsync(vm.Email);
            if (user != null)
            {
                return BadRequest(new ResponseModel() { StatusCode = (int)HttpStatusCode.BadRequest, Errors = $"{entityTypeName} already exist" });
            }

            var isSuccessEntityRequest = await entityRequestService.Add(vm, entity.Id, requestType);

            if (isSuccessEntityRequest)
                backgroundJobClient.Enqueue(() => AddEntityBgJob(AdminId, UserName, UserId, requestType, entityTypeName, vm, UserIdOrParentId, ParentRoleName));

            return isSuccessEntityRequest
                ? Ok(new ResponseModel() { StatusCode = (int)HttpStatusCode.Ok, Title = $"{entityTypeName} request for {vm.FirstName ?? string.Empty} {vm.LastName ?? string.Empty} successfully sent" })
                : BadRequest(new ResponseModel() { StatusCode = (int)HttpStatusCode.BadRequest, Title = ExceptionErrors.AddingDataHasBeenFailed });
        }

        /// <summary>
        /// A zero request id or zero status is rejected at once. Any other status value goes
        /// straight to the service, which applies the change.
        /// </summary>
        [HttpPut("changeStatus/{requestId:int}/{status:int}")]
        public async Task<IActionResult> ChangeStatus([FromRoute] long requestId, [FromRoute] int status, [FromBody] EntityRequestNotesVM notes)
        {
            if (requestId == 0 || status == 0)
                return BadRequest(new ResponseModel() { StatusCode = (int)HttpStatusCode.BadRequest, Errors = ExceptionErrors.InvalidInputData });

            EntityRequest? request = null;
            // The display text comes from the EntityRequestStatus name for the numeric status and
            // is used in the success title.
            string statusText = Enum.GetName(typeof(EntityRequestStatus), status)!;
            try
            {
                // This lookup only confirms that the request exists and reads its type. The status
                // change itself happens further down.
                var requestKey = await entityRequestService.Get(requestId);

                if (requestKey == null)
                    return BadRequest(new ResponseModel() { StatusCode = (int)HttpStatusCode.BadRequest, Errors = ExceptionErrors.DataNotFound });

                long? noteId = null;
                long? rejectionNoteId = null;

                // Notes on entity and service-provider location requests are stored as location
                // notes. Every other request type stores them as category notes.
                var noteType = ((int)EntityRequestType.EntityLocation == requestKey.RequestType || (int)EntityRequestType.SpLocation == requestKey.RequestType)
                    ? (int)NoteType.Location 
                    : (int)NoteType.Category; 

                // The general note and the rejection note are stored independently. Each one is
                // stored only when its text is non-empty, and its id is then linked to the status
                // change.
                if (!string.IsNullOrEmpty(notes.Notes))
                {
                    noteId = await notesService.AddNotes(new NotesVM() { NoteType = noteType, Note = notes.Notes }, UserIdOrParentId, UserId);
                }
                if (!string.IsNullOrEmpty(notes.RejectionNotes))
                {
                    rejectionNoteId = await notesService.AddNotes(new NotesVM() { NoteType = noteType, Note = notes.RejectionNotes }, UserIdOrParentId,UserId);
                }

                // A null result means the service did not apply the change, and the method returns
                // UpdatingDataHasBeenFailed below.
                request = await entityRequestService.ChangeStatus(requestId, status, UserIdOrParentId, noteId, rejectionNoteId);

                if (request != null)
                {
                    // The stored JSON payload is read back as a RequestEntityVM. The job is
                    // enqueued only when that yields an object, so a null payload leaves the
                    // status changed but sends no notifications.
                    var obj = JsonConvert.DeserializeObject<RequestEntityVM>(request.JsonObj);

                    if (obj != null)
                    {
                        // Clearing the entity's request collection keeps it and its
                        // back-references out of the job arguments that Hangfire serializes.
                        request.UserEntity.EntityRequests = null;
                        backgroundJobClient.Enqueue(() => ChangeStatusBgJob(AdminId, UserName, UserId, status, request.RequestType, request.UserEntity, obj, UserIdOrParentId, ParentRoleName, notes));
                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception from the lookups, note storage or status change becomes a 400
                // carrying the exception message.
                return BadRequest(new ResponseModel() { StatusCode = (int)HttpStatusCode.BadRequest, Errors = ex.Message });
            }

            return request == null
                ? BadRequest(new ResponseModel() { StatusCode = (int)HttpStatusCode.BadRequest, Title = ExceptionErrors.UpdatingDataHasBeenFailed })
                : Ok(new ResponseModel() { StatusCode = (int)HttpStatusCode.Ok, Title = $"Request has been {statusText} successfully" });
        }

        /// <summary>
        /// Public so that Hangfire can invoke it, and NonAction so that MVC does not route it as an
        /// endpoint; the other job methods follow the same pattern. It pushes a live message to the
        /// admin, stores a matching notification from the requester, then refreshes pending counts.
        /// </summary>
        [NonAction]
        public async Task AddLocationBgJob(string adminId, string username, string userId, int requestType, string userIdOrParentId, string parentRoleName)
        {
            await messageHub.SendNotification(new string[] { adminId }, $"{username} sent you new location request");
            await notificationService.Add(new Notification()
            {
                Message = $"sent you new location request",
                NotifyById = userId,
                NotifyToId = adminId /* sendTo */
            });
            //Send total pending request count to both user and admin
            await SendTotalPendingRequestCounts(requestType, userId, adminId, userIdOrParentId, parentRoleName);
        }
        /// <summary>
        /// Same sequence as AddLocationBgJob, with category wording.
        /// </summary>
        [NonAction]
        public async Task AddCategoryBgJob(string adminId, string username, string userId, int requestType, string userIdOrParentId, string parentRoleName)
        {
            await messageHub.SendNotification(new string[] { adminId }, $"{username} sent you new category request");
            await notificationService.Add(new Notification()
            {
                Message = $"sent you new category request",
                NotifyById = userId,
                NotifyToId = adminId /* sendTo */
            });

            //Send total pending request count to both user and admin
            await SendTotalPendingRequestCounts(requestType, userId, adminId, userIdOrParentId, parentRoleName);
        }
        /// <summary>
        /// Same sequence as AddLocationBgJob, with speciality wording.
        /// </summary>
        [NonAction]
        public async Task AddSpecialityBgJob(string adminId, string username, string userId, int requestType, string userIdOrParentId, string parentRoleName)
        {
            await messageHub.SendNotification(new string[] { adminId }, $"{username} sent you new speciality request");
            await notificationService.Add(new Notification()
            {
                Message = $"sent you new speciality request",
                NotifyById = userId,
                NotifyToId = adminId /* sendTo */
            });

            //Send total pending request count to both user and admin
            await SendTotalPendingRequestCounts(requestType, userId, adminId, userIdOrParentId, parentRoleName);
        }

        /// <summary>
        /// Reacts to a status change that has already been saved. The branch depends on the new
        /// status: accepted or rejected notifies the entity, cancelled notifies the admin, and any
        /// other status only refreshes counts.
        /// </summary>
        [NonAction]
        public async Task ChangeStatusBgJob(string adminId, string username, string userId,
                  int status, int requestType, UserEntity userEntityObj, RequestEntityVM obj, string userIdOrParentId, string parentRoleName, EntityRequestNotesVM notes)
        {
            // The tracked UserEntity passed through the job is mapped to a basic-details model
            // before its ids and names are read.
            var userEntity = mapper.Map<UserEntityBasicDetails>(userEntityObj);

            string statusText = Enum.GetName(typeof(EntityRequestStatus), status)!;
            string requestText = Enum.GetName(typeof(EntityRequestType), requestType)!;

            // Both outcomes are pushed to the entity and stored as a notification from the admin.
            if (status == (int)EntityRequestStatus.Accepted || status == (int)EntityRequestStatus.Rejected)
            {
                await messageHub.SendNotification(new string[] { userEntity.EntityId }, $"{username} has {statusText} your {requestText} request");
                await notificationService.Add(new Notification()
                {
                    Message = $"has {statusText} your {requestText} request",
                    NotifyById = adminId,
                    NotifyToId = userEntity.EntityId /* sendTo */
                });

                // The subject and template follow the outcome. The email goes out only for
                // EntityLocation and SpLocation requests, whose payload describes a person;
                // rejection notes are passed along and default to empty.
                var subject = status == (int)EntityRequestStatus.Accepted ? "Entity Approved" : "Entity Rejected";
                var templateName = status == (int)EntityRequestStatus.Accepted ? "entity-approved.html" : "entity-rejected.html";
                if (requestType == (int)EntityRequestType.EntityLocation || requestType == (int)EntityRequestType.SpLocation)
                    await SendEntityRequestEmail($"{userEntity.Entity.FirstName} {userEntity.Entity.LastName}", $"{username}", obj, subject, userEntity?.Entity?.Email ?? string.Empty, templateName, notes.RejectionNotes ?? "");
            }
            else if (status == (int)EntityRequestStatus.Cancelled)
            {
                // The message is pushed to the admin even when the entity details are missing, in
                // which case the name parts become empty strings.
                await messageHub.SendNotification(new string[] { adminId }, $"{userEntity?.Entity?.FirstName ?? string.Empty} {userEntity?.Entity?.LastName ?? string.Empty} has canceled {requestText} request");

                // The stored notification needs a sender id, so it is written only when the entity
                // id is non-empty.
                if (!string.IsNullOrEmpty(userEntity?.EntityId))
                {
                    await notificationService.Add(new Notification()
                    {
                        Message = $"has canceled {requestText} request",
                        NotifyById = userEntity.EntityId,
                        NotifyToId = adminId /* sendTo */
                    });
                }
            }

            //Send total pending request count to both user and admin
            await SendTotalPendingRequestCounts(requestType, userId, adminId, userIdOrParentId, parentRoleName);
        }

        /// <summary>
        /// Besides the live message and stored notification, this job emails the admin a summary of
        /// the requested entity. The admin's name and address are loaded by id when the job runs.
        /// </summary>
        [NonAction]
        public async Task AddEntityBgJob(string adminId, string username, string userId, int requestType, string entityTypeName, RequestEntityVM vm, string userIdOrParentId, string parentRoleName)
        {
            await messageHub.SendNotification(new string[] { adminId }, $"{username} sent you new {entityTypeName} request");
            await notificationService.Add(new Notification()
            {
                Message = $"sent you new {entityTypeName} request",
                NotifyById = userId,
                NotifyToId = adminId /* sendTo */
            });
            var user = await userManager.FindByIdAsync(adminId);

            // The email goes to the admin's address, or an empty string when none is set. The
            // template is entity-request.html with no rejection notes.
            await SendEntityRequestEmail($"{user.FirstName} {user.LastName}", $"{username}", vm, "New Entity Request", user.Email ?? string.Empty, "entity-request.html");

            //Send total pending request count to both user and admin
            await SendTotalPendingRequestCounts(requestType, userId, adminId, userIdOrParentId, parentRoleName);
        }
        /// <summary>
        /// Builds the placeholder map for an HTML template and hands it to the email service.
        /// Values that come from the request are HTML-encoded before insertion.
        /// </summary>
        private async Task SendEntityRequestEmail(string userNameTo, string userNameFrom, RequestEntityVM vm, string subject, string receiverEmail, string templateName, string rejectionNotes = "")
        {
            var entityType = vm.EntityType == (int)EntityTypes.ServiceProvider ? "Service Provider" : EntityTypes.Entity.ToString();

            // apiUrl is the configured ApiBaseUrl plus "/EmailTemplates" and is passed to the
            // template as a value. button is always empty.
            var templateParams = new Dictionary<string, string>() {
                        {"apiUrl", configuration["ApiBaseUrl"] + "/EmailTemplates"},
                        {"userNameTo", userNameTo},
                        {"button", string.Empty},
                        {"userNameFrom", userNameFrom},
                        {"newEntityName", System.Net.WebUtility.HtmlEncode(vm.FirstName + " " + vm.LastName)},
                        {"phone", System.Net.WebUtility.HtmlEncode(vm.Phone)},
                        {"email", System.Net.WebUtility.HtmlEncode(vm.Email)},
                        {"address", System.Net.WebUtility.HtmlEncode(vm.AddressLine1)},
                        {"address1", System.Net.WebUtility.HtmlEncode(vm.AddressLine2 ?? "")},
                        {"address1PlaceHolder", !string.IsNullOrEmpty(vm.AddressLine2) ? $@"<div style=""margin-top: 6px; text-align: left;"">
                    <span class=""address-number"">2</span>
                    <span class=""bold"">{System.Net.WebUtility.HtmlEncode(vm.AddressLine2)}</span>
                </div>" :  "" },
                        {"rejectionNotes", System.Net.WebUtility.HtmlEncode(rejectionNotes)},
                        {"entityType", entityType},
                    };
            // Templates are read from wwwroot/EmailTemplates under the content root. The receiver
            // falls back to an empty string when null.
            await emailService.Send(new EmailTemplateData(subject, receiverEmail ?? string.Empty,
                Path.Combine(hostEnvironment.ContentRootPath, "wwwroot", "EmailTemplates"), templateName, templateParams));
        }

        /// <summary>
        /// Pushes four counts over the message hub. The first two are for the given request type,
        /// one to the admin and one to the requesting users. The other two are the totals across
        /// all types, sent under EntityRequestType.All.
        /// </summary>
        private async Task SendTotalPendingRequestCounts(int requestType, string userId, string adminId, string userIdOrParentId, string parentRoleName)
        {
            // The requesting user always receives the user-side counts. The effective user is
            // added only when the parent role is the entity role, so a parent entity's screen
            // updates along with its sub-user's.
            List<string> entitiesIds = new List<string>() { userId };
            if (parentRoleName.Equals(RolesConstant.EntityRole))
            {
                entitiesIds.Add(userIdOrParentId);
            }

            //Send total pending request count of specific service (Location, Category, Specialty, Sp Location, Entity Location) to both user and admin
            var specificPendingTotalAdmin = entityRequestService.GetTotalPendingRequest(userIdOrParentId, isReferral: true, requestType: requestType);
            await messageHub.TotalPendingRequests(new string[] { adminId }, specificPendingTotalAdmin, requestType);
            var specificPendingTotalUser = entityRequestService.GetTotalPendingRequest(userIdOrParentId, isReferral: false, requestType: requestType);
            await messageHub.TotalPendingRequests(entitiesIds.ToArray(), specificPendingTotalUser, requestType);

            //Send all pending request count to both user and admin
            var totalPendingCountAdmin = entityRequestService.GetTotalPendingRequest(userIdOrParentId, isReferral: true);
            await messageHub.TotalPendingRequests(new string[] { adminId }, totalPendingCountAdmin, (int)EntityRequestType.All);
            var totalPendingCountUser = entityRequestService.GetTotalPendingRequest(userIdOrParentId, isReferral: false);
            await messageHub.TotalPendingRequests(entitiesIds.ToArray(), totalPendingCountUser, (int)EntityRequestType.All);
        }
    }
}
