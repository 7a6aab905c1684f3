/*
 * Exposes an authorized HTTP API under api/entities for listing, reading, creating, updating,
 * deleting and changing the status of entity users. Each action takes the caller's identity values
 * (UserId, AdminId, UserIdOrParentId, TenantId, role names) inherited from BaseController and
 * passes them to the injected services. Creating an entity follows a fixed order: validate the
 * form and addresses, reject a taken email, check the category and photo, upload the photo, create
 * the Identity user, add settings and the entity role, save the entity record, copy request notes,
 * then queue the invite email through Hangfire. SendInviteEmail wraps a password reset token in an
 * encrypted payload inside the link it mails. Every response is wrapped in ResponseModel.
 */
using Data.Services.Contract;
using Hangfire;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Models;
using Models.DB.Users;
using Models.Dto;
using Models.Dto.CategoriesSpecialty;
using Models.VM;
using Newtonsoft.Json;
using System.Linq.Expressions;
using static Data.Utility.Constants;

namespace TallaNo.Controllers
{
    /// <summary>
    /// Every action lives under api/entities, and Authorize rejects unauthenticated requests before
    /// any action runs.
    /// </summary>
    [Route("api/entities")]
    [Authorize]
    public class EntityController : BaseController
    {
        #region Services       
        /// <summary>
        /// All dependencies arrive through the constructor and are readonly, so none is replaced
        /// after construction.
        /// </summary>
        private readonly IEntityService entityService;
        private readonly INotesService notesService;
        private readonly IBackgroundJobClient BackgroundJob;
        private readonly IGoogleCloudStorageService googleCloudStorageService;
        private readonly IEntityRequestService entityRequestService;
        /// <summary>
        /// Referral service kept under the name IOBoundService; Get uses it to count an entity's
        /// inbound and outbound links.
        /// </summary>
        private readonly IReferService IOBoundService;
        private readonly IEmailService emailService;
        private readonly ICategoryService categoryService;
        private readonly IHostEnvironment hostEnvironment;
        /// <summary>
        /// Configuration supplies InviteUserPassword for new users, and AppBaseUrl and ApiBaseUrl
        /// for the links inside emails.
        /// </summary>
        private readonly IConfiguration configration;
        private readonly UserManager<User> userManager;
        private readonly ILogger<EntityController> logger;
        private readonly ISettingService settingService;

        /// <summary>
        /// Only stores each injected dependency in its field; no other work happens here.
        /// </summary>
        public EntityController(IEntityService entityService,
			INotesService notesService,
			IBackgroundJobClient backgroundJobClient,
			IGoogleCloudStorageService googleCloudStorageService,
            IEntityRequestService entityRequestService,
             IReferService iOBoundService,
             IEmailService emailService,
             ICategoryService categoryService,
            IHostEnvironment hostEnvironment,
            IConfiguration configuration,
            UserManager<User> userManager,
            ILogger<EntityController> logger,
            ISettingService settingService)
        {
            this.entityService = entityService;
            this.notesService = notesService;
            BackgroundJob = backgroundJobClient;
            this.googleCloudStorageService = googleCloudStorageService;
            this.entityRequestService = entityRequestService;
            IOBoundService = iOBoundService;
            this.emailService = emailService;
            this.categoryService = categoryService;
            this.hostEnvironment = hostEnvironment;
            this.configration = configuration;
            this.userManager = userManager;
            this.logger = logger;
            this.settingService = settingService;
        }
        #endregion

        #region Entity KPI's
        [HttpGet]
        [Route("kpis/{entityType:int}")]
        public IActionResult GetKPIs([FromRoute] int entityType)
        {
            // Passes null for the last two arguments and returns whatever the service computes for
            // the caller's UserId and the route's entity type.
            var entityKPis = entityService.GetKPIs(entityType, UserId, null, null);
            return Ok(new ResponseModel(StatusCodes.Status200OK, entityKPis));
        }
        #endregion

        #region Entity Map KPI's
        [HttpGet]
        [Route("map/kpis")]
        public async Task<IActionResult> GetMapKPIs()
        {
            // The result goes inside an anonymous object, so the JSON data holds one property
            // named after the variable instead of the bare value.
            var entityKPis = await entityService.GetMapKPIs(UserId, null, null);
            return Ok(new ResponseModel(StatusCodes.Status200OK, new { entityKPis }));
        }
        #endregion

        #region DDL For Entity Staff and Organization
        [HttpGet]
        [Route("ddl/{isEntity:bool}")]
        public IActionResult GetAllForDDL([FromRoute] bool isEntity, [FromQuery] Guid? id = null)
        {
            // Defaults to the caller's own id; a Guid in the query replaces it. Example:
            // ?id=<guid> makes entityId that Guid's string form, and omitting it keeps UserId.
            string entityId = UserId;
            if (id != null)
            {
                entityId = id.ToString();
            }
            var result = entityService.GetAllForDDL(entityId, isEntity);
            return Ok(new ResponseModel
            {
                StatusCode = 200,
                Data = result
            });
        }
        #endregion

        #region DDL For Entity Staff and Organization
        [HttpGet]
        [Route("ddl/assigned/sp")]
        public IActionResult GetSPDDLForEntity()
        {
            // The dropdown is scoped by both the caller's AdminId and UserIdOrParentId, so staff
            // accounts see the list of their parent.
            var result = entityService.GetSPDDLForEntity(AdminId, UserIdOrParentId);
            return Ok(new ResponseModel
            {
                StatusCode = 200,
                Data = result
            });
        }
        #endregion

        #region Get Entity By Id
        [HttpGet]
        [Route("{entityId}")]
        public async Task<IActionResult> Get(string entityId)
        {
            // The entity is looked up together with the caller's AdminId; a null result still
            // returns 200 with null Data.
            var result = await entityService.GetAllDetailsByEntityId(entityId, AdminId);
            if (result != null && result.EntityId != null)
            {
                // Counts are filled in only when an entity with an EntityId was found, one call
                // per bound direction.
                result.TotalInBound = IOBoundService.CountIOBoundsOfEntity(result.EntityId, BoundType.InBound);
                result.TotalOutBound = IOBoundService.CountIOBoundsOfEntity(result.EntityId, BoundType.OutBound);
            }
            return Ok(new ResponseModel
            {
                StatusCode = 200,
                Data = result
            });
        }
        #endregion

        #region Table Listing
        [HttpPost]
        [Route("all/map")]
        public async Task<IActionResult> MapListing([FromBody] MapSearchPage search)
        {
            // The caller counts as an entity when either its own role or its parent's role is the
            // entity role, and that flag is passed on to the service.
            bool isEntity = ParentRoleName.Equals(RolesConstant.EntityRole) || RoleName.Equals(RolesConstant.EntityRole);
            // A null body becomes a default MapSearchPage, so the service never receives null.
            var result = await entityService
                .MapListing(UserId, isEntity, UserIdOrParentId, search ?? new());

            return Ok(new ResponseModel
            {
                StatusCode = 200,
                Data = result
            });
        }
        #endregion

        #region Table Listing
        [HttpGet]
        [Route("all/table")]
        public async Task<IActionResult> TableListing([FromQuery] SearchPage<EntitySPSearchFilter> searchPage, int entityType, int status = 0)
        {
            // Same entity-role test as MapListing: own role or parent's role.
            bool isEntity = ParentRoleName.Equals(RolesConstant.EntityRole) || RoleName.Equals(RolesConstant.EntityRole);
            // entityType 1 selects ServiceProvider and any other value, including 0 when omitted,
            // selects OrgnizationSP; status 0, the default, passes null so no status filter
            // applies. Example: entityType=2&status=0 lists organization SPs of every status.
            var result = await entityService
                .TableListing(AdminId, Timezone, isEntity, UserIdOrParentId, searchPage, entityType == 1 ? EntityTypes.ServiceProvider : EntityTypes.OrgnizationSP, status != 0 ? (UserStatus)status : null);

            return Ok(new ResponseModel
            {
                StatusCode = 200,
                Data = result
            });
        }
        #endregion

        #region Add User Entity
        [HttpPost]
        [Route("")]
        public async Task<IActionResult> Add([FromForm] EntityVM vm, [FromForm] string entityAddresses, [FromQuery] long? requestId = null)
        {
            // Set only after the entity record is saved, then captured by the queued email job.
            long newUserEntityId;
            // Holds the new user's id for the Hangfire job expression.
            string xUserId;

            // Model validation runs first, so invalid input causes no lookups, uploads or writes.
            if (!ModelState.IsValid)
            {
                return BadRequest(new ResponseModel
                {
                    StatusCode = 400,
                    Title = ExceptionErrors.InvalidInputData,
                    Data = ModelState
                });
            }

            // Org SP, Entity Address is mandatory
            if (vm.EntityType == 2)
            {
                if (string.IsNullOrEmpty(entityAddresses))
                {
                    return BadRequest(new ResponseModel
                    {
                        StatusCode = 400,
                        Title = ExceptionErrors.InvalidInputData,
                        Data = "Entity Address is mandatory!"
                    });
                }
                // entityAddresses arrives as a JSON array string in the form; a literal null or []
                // gives a null or empty array and reaches the else branch below.
                var addressList = JsonConvert.DeserializeObject<UserAddressVM[]>(entityAddresses);
                if (addressList != null && addressList.Any())
                {
                    // One entry with an empty AddressLine1 rejects the whole request; other
                    // address fields are not checked here.
                    foreach (var item in addressList)
                    {
                        // Added AddressLine1 check beacuse it is the only required field in case of org staff.
                        if (string.IsNullOrEmpty(item.AddressLine1))
                        {
                            return BadRequest(new ResponseModel
                            {
                                StatusCode = 400,
                                Title = ExceptionErrors.InvalidInputData,
                                Data = "Entity Address is mandatory!"
                            });
                        }

                    }
                }
                else
                {
                    return BadRequest(new ResponseModel
                    {
                        StatusCode = 400,
                        Title = ExceptionErrors.InvalidInputData,
                        Data = "Entity Address is mandatory!"
                    });
                }
            }

            // Email uniqueness is checked before any upload or write, so a duplicate email leaves
            // no file or record behind.
            var newUser = await userManager.FindByEmailAsync(vm.Email);
            if (newUser != null)
            {
                return BadRequest(new ResponseModel { StatusCode = 400, Title = "Email already exist" });
            }
            //Check categoryId exist or not
            CategoryDto category = await categoryService.Get(vm.CategoryId, TenantId);
            // Get receives TenantId along with the category id; a null result stops the request
            // before anything is stored.
            if (category == null)
            {
                return BadRequest(new ResponseModel { StatusCode = 400, Title = ExceptionErrors.CategoryNotFound, Errors = ExceptionErrors.CategoryNotFound });
            }

            if (vm.Photo != null)
            {
                // The extension keeps its leading dot and is lowercased before comparison, so
                // Photo.JPG is tested as .jpg; a file name with no extension gives an empty
                // string.
                string fileExtension = Path.GetExtension(vm.Photo.FileName).ToLower();
                if (!AllowedFileExtensions.ImageExtensions.Any(x => x.Equals(fileExtension)))
                {
                    return BadRequest(new ResponseModel { StatusCode = 400, Title = "Only image file extension is allowed " + string.Join(",", AllowedFileExtensions.ImageExtensions) });
                }
            }

            // Check user Entity type
            if (!Enum.IsDefined(typeof(EntityTypes), vm.EntityType))
            {
                // Values outside EntityTypes are rejected here; a value of 2 has already had its
                // addresses checked above.
                return BadRequest(new ResponseModel
                {
                    StatusCode = 400,
                    Title = ExceptionErrors.InvalidEntityType,
                    Errors = ExceptionErrors.InvalidEntityType
                });
            }

            // Each invited user is created with this one configured password; when the setting is
            // absent an empty string is passed to CreateAsync.
            string demoPassword = configration["InviteUserPassword"] ?? "";
            string googleFilePath = string.Empty;
            string googleFileUrl = string.Empty;

            if (vm.Photo != null)
            {
                // The object name is a hyphen-free Guid plus the original extension under
                // user_profile/, so two uploads of the same file name get different names.
                googleFilePath = $"user_profile/{Guid.NewGuid():N}{Path.GetExtension(vm.Photo.FileName)}";
                // The upload result is dynamic, so Status and Url are resolved at runtime; a
                // status other than 200 leaves the URL empty and creation continues.
                dynamic googleFileUploadResult = await googleCloudStorageService.UploadPublicFileAsync(vm.Photo, googleFilePath);
                if (googleFileUploadResult.Status == 200)
                    googleFileUrl = googleFileUploadResult.Url;
            }
            var adminRequest = new RequestDto();
            string adminId = AdminId;
            // With a requestId, the id returned for that request's user entity becomes the new
            // user's AdminId; a missing request keeps the caller's AdminId.
            if (requestId != null)
            {
                adminRequest = await entityRequestService.Get(requestId.Value);
                if (adminRequest != null)
                {
                    adminId = entityService.GetUserEntityIdById(adminRequest.UserEntityId);
                }
            }

            // The new user starts as Invited and NotApproved, with EmailConfirmed already true;
            // both enum values are stored as their integer hash codes.
            var user = new User
            {
                UserName = vm.Email,
                Email = vm.Email,
                EmailConfirmed = true,
                Status = UserStatus.Invited.GetHashCode(),
                FirstName = vm.FirstName,
                LastName = vm.LastName,
                AdminId = adminId,
                SuperAdminApprovalStatus = SuperAdminApprovalStatus.NotApproved.GetHashCode(),
                ProfileImage = googleFileUrl,
                ProfileImagePath = googleFilePath,
                TenantId = TenantId,
            };
            // Everything after this depends on res.Succeeded; a failure goes straight to the final
            // BadRequest with the Identity errors.
            IdentityResult res = await userManager.CreateAsync(user, demoPassword);

            if (res.Succeeded)
            {
                // Default timezone, date and time formats are saved for the new user before the
                // role is added.
                await settingService.Add(new()
                {
                    Timezone = "(UTC-12:00) International Date Line West",
                    DateFormat = "MMM dd, yyyy",
                    TimeFormat = "hh:mm tt"
                },
                userId: user.Id);
                // The user is read back by email to get the stored record used for the role and
                // entity rows.
                var newEntityUser = await userManager.FindByEmailAsync(vm.Email);

                if (newEntityUser == null)
                {
                    return BadRequest(new ResponseModel
                    {
                        StatusCode = 400,
                        Title = ExceptionErrors.EntityIsNotAdded,
                        Errors = ExceptionErrors.EntityIsNotAdded
                    });
                }


                // Role assignment must succeed before the entity record, notes and email are
                // created.
                var resRole = await userManager.AddToRoleAsync(newEntityUser, RolesConstant.EntityRole);

                if (resRole.Succeeded)
                {
                    var request = new RequestDto();
                    // The request is loaded again here; its user entity's id becomes the owner
                    // passed to entityService.Add, otherwise UserIdOrParentId is used.
                    string userId = UserIdOrParentId;
                    if (requestId != null)
                    {
                        request = await entityRequestService.Get(requestId.Value);
                        if (request != null)
                        {
                            userId = entityService.GetUserEntityIdById(request.UserEntityId);
                        }
                    }
                    // Saves the entity with the raw address JSON and returns its numeric id, which
                    // links the notes below and the email's address lookup.
                    newUserEntityId = await entityService.Add(vm: vm, entityAddresses: entityAddresses, userId: userId, newEntityUser.Id, UserId);
                    if (requestId != null)
                    {
                        // Notes and rejection notes on the source request are each copied as a
                        // separate Entity note, so a request with both gives the new entity two
                        // notes.
                        if (request?.Notes != null)
                        {
                            await notesService.AddNotes(new NotesEntityVM
                            {
                                EntityId = newEntityUser.Id,
                                Note = request.Notes.Note,
                                NoteType = (int)NoteTypeEnum.Entity
                            }, UserIdOrParentId, newUserEntityId, UserId);
                        }
                        if (request?.RejectionNotes != null)
                        {
                            await notesService.AddNotes(new NotesEntityVM
                            {
                                EntityId = newEntityUser.Id,
                                Note = request.RejectionNotes.Note,
                                NoteType = (int)NoteTypeEnum.Entity
                            }, UserIdOrParentId, newUserEntityId, UserId);
                        }

                    }

                    // Only 1 maps to the text Service Provider; any other type uses the enum name
                    // OrgnizationSP as written.
                    var entityType = vm.EntityType == 1 ? "Service Provider" : EntityTypes.OrgnizationSP.ToString();

                    // The email is queued, not sent inline, so send failures happen inside the
                    // Hangfire job; only errors from the lookup or enqueue are logged here.
                    try
                    {
                        var loginUser = await userManager.FindByEmailAsync(vm.Email);
                        xUserId = loginUser != null ? loginUser.Id : string.Empty;
                        // Hangfire stores the method and the argument values evaluated now,
                        // including UserName, and later runs SendInviteEmail on an instance it
                        // activates, not this request's controller.
                        BackgroundJob.Enqueue(() => SendInviteEmail(vm.Email, UserName, xUserId, newUserEntityId));
                    }
                    catch (Exception ex)
                    {
                        logger.LogInformation(ex.InnerException?.Message ?? ex.Message);
                    }

                    // The success data carries only the new Identity user id.
                    return !res.Succeeded
                    ? BadRequest(new ResponseModel { StatusCode = 400, Title = ExceptionErrors.InvalidRole })
                    : Ok(new ResponseModel
                    {
                        StatusCode = 200,
                        Title = $"New {entityType} {vm.FirstName} {vm.LastName ?? string.Empty} successfully added",
                        Data = new
                        {
                            userId = newEntityUser.Id

                        }
                    });
                }
            }
            // Reached when CreateAsync fails or the role cannot be added; the error list is built
            // from the CreateAsync result.
            return BadRequest(new ResponseModel
            {
                StatusCode = 400,
                Title = ExceptionErrors.EntityIsNotAdded,
                Errors = CustomValidationModelBinding.IdentityValidationModelBinding(res)
            });
        }
        #endregion

        #region Update User Entity
        [HttpPut]
        [Route("{userId}")]
        public async Task<IActionResult> Update([FromForm] EntityVM vm, [FromForm] string entityAddresses, [FromRoute] string userId)
        {
            // Invalid form input is rejected before the category, user or file storage are
            // touched.
            if (!ModelState.IsValid)
            {
                return BadRequest(new ResponseModel
                {
                    StatusCode = 400,
                    Title = ExceptionErrors.InvalidInputData,
                    Data = ModelState
                });
            }

            //Check categoryId exist or not
            CategoryDto category = await categoryService.Get(vm.CategoryId, TenantId);
            // Same category check as Add, against the caller's TenantId.
            if (category == null)
            {
                return BadRequest(new ResponseModel { StatusCode = 400, Title = ExceptionErrors.CategoryNotFound });
            }

            var user = await userManager.FindByIdAsync(userId);

            // The user must exist in Identity and the entity service must confirm it under the
            // caller's AdminId; either failure returns the same UserNotFound answer.
            if (user == null || !entityService.IsExistEntity(userId, AdminId))
            {
                return BadRequest(new ResponseModel
                {
                    StatusCode = 400,
                    Title = ExceptionErrors.UserNotFound
                });
            }

            bool deleteExistingFile = false;

            // An empty, "undefined" or "null" ProfileImage value is treated as a cleared image,
            // but only when a stored path exists. Example: ProfileImagePath set and ProfileImage
            // "null" gives deleteExistingFile true.
            if (!string.IsNullOrEmpty(user.ProfileImagePath))
            {
                if (string.IsNullOrEmpty(vm.ProfileImage) || vm.ProfileImage.Equals("undefined") || vm.ProfileImage.Equals("null"))
                {
                    deleteExistingFile = true;
                }
            }

            string googleFilePath = null;
            string googleFileUrl = null;

            if (deleteExistingFile && !string.IsNullOrEmpty(user.ProfileImagePath))
            {
                // Removes the stored object from cloud storage when the image was cleared.
                await googleCloudStorageService.DeleteFileAsync(user.ProfileImagePath);
            }

            if (vm.Photo != null)
            {
                string fileExtension = Path.GetExtension(vm.Photo.FileName).ToLower();
                if (!AllowedFileExtensions.ImageExtensions.Any(x => x.Equals(fileExtension)))
                {
                    return BadRequest(new ResponseModel { StatusCode = 400, Title = "Only image file extension is allowed " + string.Join(",", AllowedFileExtensions.ImageExtensions) });
                }

                // Uses the same Guid-based naming as Add, and the Url is read from the dynamic
                // upload result.
                googleFilePath = $"user_profile/{Guid.NewGuid():N}{Path.GetExtension(vm.Photo.FileName)}";
                dynamic googleFileUploadResult = await googleCloudStorageService.UploadPublicFileAsync(vm.Photo, googleFilePath);
                googleFileUrl = googleFileUploadResult.Url;
            }

            user.Email = vm.Email;
            user.FirstName = vm.FirstName;
            user.LastName = vm.LastName;
            // Image fields change only when a photo came in or the old one was cleared; a clear
            // without a new photo sets both to null, otherwise the existing image stays.
            if (vm.Photo != null || deleteExistingFile)
            {
                user.ProfileImagePath = googleFilePath;
                user.ProfileImage = googleFileUrl;
            }

            // Only status values 1 and 2 from the form are applied; any other value leaves the
            // user's status unchanged.
            switch (vm.Status)
            {
                case 1:
                case 2:
                    user.Status = vm.Status;
                    break;
            }

            // The Identity user is saved before the entity record, so the entity update only runs
            // after this succeeds.
            var updateUser = await userManager.UpdateAsync(user);
            if (!updateUser.Succeeded)
            {
                return BadRequest(new ResponseModel { StatusCode = 400, Title = ExceptionErrors.UpdatingDataHasBeenFailed, Errors = CustomValidationModelBinding.IdentityValidationModelBinding(updateUser) });
            }

            (bool IsEntityUpdated, long EntityId) = await entityService.Update(vm: vm, entityAddresses: entityAddresses, userId: AdminId, entityId: user.Id);

            var entityType = vm.EntityType == 1 ? "Service Provider" : EntityTypes.OrgnizationSP.ToString();

            return Ok(new ResponseModel
            {
                StatusCode = 200,
                Title = $"New {entityType} {vm.FirstName} {vm.LastName ?? string.Empty} successfully updated"
            });
        }
        #endregion

        #region Delete User Entity
        [HttpDelete]
        [Route("{entityId}")]
        public async Task<IActionResult> Delete([FromRoute] string entityId)
        {
            try
            {
                // Delete is scoped by AdminId and its return value is used as the name in the
                // message; any exception's message is returned to the client.
                var status = await entityService.Delete(entityId, AdminId);
                return Ok(new ResponseModel
                {
                    StatusCode = 200,
                    Title = $"{status} has been deleted successfully"
                });
            }
            catch (Exception ex)
            {
                return BadRequest(new ResponseModel
                {
                    StatusCode = 200,
                    Title = ex.Message
                });
            }
        }
        #endregion

        #region Status Change
        [HttpPatch]
        [Route("{entityId}/{status:int}")]
        public async Task<IActionResult> ChangeStatus([FromRoute] string entityId, [FromRoute] int status)
        {
            try
            {
                // The route status is cast to UserStatus only for the message, so a value with no
                // enum name appears as its number.
                var entity = await entityService.ChangeStatus(entityId, AdminId, status);
                return Ok(new ResponseModel
                {
                    StatusCode = 200,
                    Title = $"{entity} has been {(UserStatus)status} successfully"
                });
            }
            catch (Exception ex)
            {
                return BadRequest(new ResponseModel
                {
                    StatusCode = 200,
                    Title = ex.Message
                });
            }
        }
        #endregion

        #region Resend Invite
        // A Service Provider should have option to get access to the portal via resending an invite to login and get an access.
        [HttpPost]
        [Route("resend-invite")]
        public async Task<IActionResult> ResendInvite(string Email)
        {
            // Empty or whitespace-only emails are rejected before any lookup.
            if (string.IsNullOrEmpty(Email) || string.IsNullOrWhiteSpace(Email))
            {
                return BadRequest(new ResponseModel { StatusCode = 400, Title = ExceptionErrors.InvalidInputData, Errors = ExceptionErrors.InvalidInputData });
            }

            User? user = null;

            try
            {
                // A lookup exception is logged and then handled like a missing user.
                user = await userManager.FindByEmailAsync(Email);
            }
            catch (Exception ex)
            {
                logger.LogInformation(ex.InnerException?.Message ?? ex.Message);
            }

            if (user == null)
            {
                return BadRequest(new ResponseModel { StatusCode = 400, Title = ExceptionErrors.UserNotFound, Errors = ExceptionErrors.UserNotFound });
            }

            // A user whose ParentId differs from the caller's UserIdOrParentId is reported as not
            // found; users with no ParentId pass this check.
            if (user.ParentId != null && !user.ParentId.Equals(UserIdOrParentId))
            {
                return BadRequest(new ResponseModel { StatusCode = 400, Title = ExceptionErrors.UserNotFound, Errors = ExceptionErrors.UserNotFound });
            }

            // Only Invited or InvitationExpired users get a new email; any other status returns
            // 200 with a message naming that status, and nothing is changed.
            if (user.Status == UserStatus.Invited.GetHashCode()
                || user.Status == UserStatus.InvitationExpired.GetHashCode())
            {

                // Status is set to 4 and saved before the email is sent; a failure in either is
                // only logged, and the client still gets the success message.
                user.Status = 4;
                try
                {
                    await userManager.UpdateAsync(user);
                    // Sent inline rather than queued, and newUserEntityId keeps its default 0, so
                    // the address lookup in SendInviteEmail is skipped.
                    await SendInviteEmail(Email, UserName, user.Id);
                }
                catch (Exception ex)
                {
                    logger.LogInformation(ex.InnerException?.Message ?? ex.Message);

                }
                return Ok(new ResponseModel { StatusCode = 200, Title = "Your invitation email has been successfully resent" });

            }
            return Ok(new ResponseModel { StatusCode = 200, Title = $"This account has been {(UserStatus)user.Status}" });

        }
        #endregion

        #region Send Invite Email

        /// <summary>
        /// NonAction keeps this public method from being routed as an endpoint; Add enqueues it and
        /// ResendInvite awaits it directly.
        /// </summary>
        [NonAction]
        public async Task SendInviteEmail(string email, string adminName, string entityId, long newUserEntityId = 0)
        {
            // The outer catch logs every failure, so no exception leaves this method to its
            // callers or to Hangfire.
            try
            {
                // These throws only jump to the outer catch, which logs the message a second time.
                if (string.IsNullOrEmpty(entityId))
                {
                    logger.LogInformation("User Entity Id missing in SendInviteEmail params!");
                    throw new Exception("User Entity Id missing in SendInviteEmail params!");
                }

                // Entity Type - Used to Email Title and BOdy
                var userEntity = await entityService.GetEntityBasicDetailsById(entityId);
                // Without basic entity details no email is built.
                if (userEntity == null)
                {
                    logger.LogInformation("User Entity Basic Details not found!");
                    throw new Exception("User Entity Basic Details not found!");
                }

                // The user is read again by email; later fields use null-conditional fallbacks to
                // empty strings.
                User? user = await userManager.FindByEmailAsync(email);

                // Org SP, Get Entity Addresses
                if (userEntity.EntityType == 2 && newUserEntityId != 0)
                {
                    try
                    {
                        // A failed address lookup is logged and the email still goes out without
                        // addresses.
                        userEntity.EntityAddresses = await entityService.GetEntityAddressesNSpecialities(newUserEntityId);
                    }
                    catch (Exception ex)
                    {
                        logger.LogInformation(ex.InnerException?.Message ?? ex.Message);
                    }
                }

                // Identity generates a password reset token for the user; a null user is replaced
                // by a new empty User so the call receives an object.
                var token = await userManager.GeneratePasswordResetTokenAsync(user ?? new User());

                // Email and token are serialized to JSON and encrypted together, so the link
                // carries one opaque value instead of the raw token.
                var encryptedToken = Data.Utility.Helpers.EncryptionHelper.Encrypt(JsonConvert.SerializeObject(new ForgotPasswordTokenVM()
                {
                    Email = user?.Email ?? string.Empty,
                    Token = token
                }));

                // The link points at the invitation-accepted path under AppBaseUrl.
                string resetPasswordBaseUrl = configration["AppBaseUrl"] + "/auth/invitation-accepted";

                // Each query value goes through Uri.EscapeDataString, so names or emails
                // containing &, + or spaces and any + or / in the token survive in the URL.
                string redirectUrl = $"{resetPasswordBaseUrl}?firstName={Uri.EscapeDataString(user?.FirstName ?? string.Empty)}&lastName={Uri.EscapeDataString(user?.LastName ?? string.Empty)}&email={Uri.EscapeDataString(user?.Email ?? string.Empty)}&referredBy={Uri.EscapeDataString(adminName ?? string.Empty)}&token={Uri.EscapeDataString(encryptedToken)}";
                string entityTitle = userEntity.EntityType == 1 ? "Service Provider" : EntityTypes.OrgnizationSP.ToString();

                // Keys are the values handed to the setup-profile.html template; apiUrl gives it
                // the EmailTemplates path under ApiBaseUrl.
                var emailTemplateVariables = new Dictionary<string, string>
                {
                    {"apiUrl", configration["ApiBaseUrl"] + "/EmailTemplates" },
                    { "userName" , $"{user.FirstName} {user.LastName}" },
                    { "href" ,  redirectUrl}
                };

                try
                {
                    // Send failures are caught and logged here, so they never reach the outer
                    // catch; the template is read from wwwroot/EmailTemplates under the content
                    // root.
                    await emailService.Send(
                    new(
                        subject: $"New {entityTitle} invitation",
                        to: user?.Email ?? string.Empty,
                        rootPath: Path.Combine(hostEnvironment.ContentRootPath, "wwwroot", "EmailTemplates"),
                        templateName: "setup-profile.html",
                        payload: emailTemplateVariables
                     ),
                    language: null
                    );
                }
                catch (Exception ex)
                {
                    logger.LogInformation(ex.InnerException?.Message ?? ex.Message);
                }
            }
            catch (Exception ex)
            {
                logger.LogInformation(ex.InnerException?.Message ?? ex.Message);
            }
        }


        /// <summary>
        /// Builds the delete-entity OTP email from delete-entity-otp.html; null names and email
        /// become empty strings, and with no catch of its own a failed send propagates to its
        /// caller.
        /// </summary>
        private async Task SendEmailDeleteEntityOTP(string otp, string entityName, string? adminEmail, string? adminName)
        {
            var emailTemplateVariables = new Dictionary<string, string>
            {
                {"apiUrl", configration["ApiBaseUrl"] + "/EmailTemplates" },
                { "entityName" , entityName ?? ""},
                { "adminName", adminName ?? ""},
                { "otp" ,  otp},
            };

            await emailService.Send(
                    new(
                        subject: $"Request to Delete Entity Verification OTP",
                        to: adminEmail ?? string.Empty,
                        rootPath: Path.Combine(hostEnvironment.ContentRootPath, "wwwroot", "EmailTemplates"),
                        templateName: "delete-entity-otp.html",
                        payload: emailTemplateVariables
                     ),
                    language: null
                    );

        }

        #endregion

    }
}
