/*
 * Serves the signed-in user's own profile over HTTP. It reads the profile, edits personal and
 * organization details, changes the password, replaces the profile image and cover, and passes MFA
 * and logout-session settings on to the profile service. Personal fields go through UserManager,
 * while tenant, entity, social-link and cover data go to their own services. Image bytes go to
 * Google Cloud Storage, and only the resulting URL and object path are kept on the user. Get takes
 * the session settings from the record matched by UserIdOrParentId when the caller's role claim is
 * neither admin nor entity. Update saves in separate steps, so a later failure does not roll back
 * earlier saves.
 */
using AutoMapper;
using Database;
using Data.Services;
using Data.Services.Contract;
using Data.Utility;
using Hangfire.Common;
using static Data.Utility.Constants;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.IdentityModel.Tokens;
using Models;
using Models.Dto;
using Models.DB.Users;
using Models.Dto.User;
using Models.VM;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using System.Dynamic;
using UAParser;
using Microsoft.AspNetCore.Hosting;
using System.IO;
using Database.Migrations;
using Microsoft.Extensions.Options;

namespace TallaNo.Controllers
{
    /// <summary>
    /// Every action inherits this class-level [Authorize], so a request must be authenticated
    /// before any endpoint here runs.
    /// </summary>
    [Route("api/profile")]
    [Authorize]
    public class ProfileController : BaseController
    {
        private readonly UserManager<Models.DB.Users.User> userManager;
        private readonly IAuthService authService;
        private readonly ITenantService tenantService;
        private readonly IGoogleCloudStorageService googleCloudStorageService;
        private readonly IEntityService entityService;
        private readonly IMapper mapper;
        private readonly IProfileService profileService;
        private readonly IHostEnvironment hostEnvironment;
        /// <summary>
        /// Used directly only by Get, to load the user whose Id equals UserIdOrParentId.
        /// </summary>
        private readonly ApplicationDbContext _context;


        public ProfileController(UserManager<Models.DB.Users.User> userManager, IAuthService authService,
            ITenantService tenantService, IGoogleCloudStorageService googleCloudStorageService, IEntityService entityService,
            IMapper mapper, IProfileService profileService, IHostEnvironment hostEnvironment, ApplicationDbContext context)
        {
            this.userManager = userManager;
            this.authService = authService;
            this.tenantService = tenantService;
            this.googleCloudStorageService = googleCloudStorageService;
            this.entityService = entityService;
            this.mapper = mapper;
            this.profileService = profileService;
            this.hostEnvironment = hostEnvironment;
            this._context = context;
        }

        /// <summary>
        /// Returns whatever profileService.GetAllCoverImages yields, wrapped with status 200,
        /// without filtering by the caller.
        /// </summary>
        [HttpGet]
        [Route("cover-images")]
        public IActionResult GetProfileCovers()
        {
            var response = profileService.GetAllCoverImages();

            return Ok(new ResponseModel()
            {
                StatusCode = 200,
                Data = response,
            });
        }

        [HttpGet]
        [Route("")]
        public async Task<IActionResult> Get()
        {
            // A missing user yields HTTP 400 with the bare error constant rather than a
            // ResponseModel, unlike the other failure paths in this class.
            var user = await authService.GetUser(UserId);
            if (user == null) { return BadRequest(ExceptionErrors.UserNotFound); }


            // Only the first role claim is read. When there is none, the empty string makes both
            // role comparisons below false, so the caller is treated as a non-admin. The
            // comparisons are exact and case-sensitive.
            string roles = User.FindFirst(ClaimTypes.Role)?.Value ?? "";

            // Copies the user and its tenant into the view model and sends enum settings as
            // lowercase names. When mapping the social links gives null, an empty DTO is sent so
            // the client always receives an object.
            var profile = new ProfileVM()
            {
                FirstName = user.FirstName,
                LastName = user.LastName,
                JobTitle = user.JobTitle,
                Phone = user.PhoneNumber,
                CountryCode = user.CountryCode,
                Email = user.Email,
                NotificationByEmail = user.NotificationByEmail,
                NotificationByMobile = user.NotificationByMobile,
                IsAdmin = roles.Equals(RolesConstant.AdminRole) || roles.Equals(RolesConstant.EntityRole),
                Is2FaEnabled = user.Is2FaEnabled,
                IsAdmin2FaConfigured = user.IsAdmin2FaConfigured,
                MfaTimeoutType = user.MfaTimeoutType.ToString().ToLower(),
                MfaTimeout = user.MfaTimeout,
                LogoutTimeoutHour = user.LogoutTimeoutHour,
                LogoutTimeoutMinute = user.LogoutTimeoutMinute,
                LogoutTimeoutType = user.LogoutTimeoutType.ToString().ToLower(),
                OrganizationName = user.Tenant.Name ?? "",
                OrganizationIndustry = user.Tenant.Industry,
                CustomOrganizationIndustry = user.Tenant.CustomOrganizationIndustry ?? "",
                OrganizationNoOfEmployees = user.Tenant.NumberOfEmployees,
                OrganizationNoOfExpectedUsers = user.Tenant.NumberOfUsers,
                OrganizationPhone = user.Tenant.Phone,
                OrganizationCountryCode = user.Tenant.CountryCode,
                OrganizationAddress = user.Tenant.Address,
                OrganizationCity = user.Tenant.City,
                OrganizationState = user.Tenant.State,
                OrganizationZipCode = user.Tenant.ZipCode,
                OrganizationCountry = user.Tenant.Country,
                OrganizationWebsite = user.Tenant.CompanyWebsite,
                UserSocialLinks = mapper.Map<UserSocialLinksDto>(user.UserSocialLinks) ?? new UserSocialLinksDto()
            };

            // Repeats the same role test used for IsAdmin above.
            bool isAdminOrEntity
                = roles.Equals(RolesConstant.AdminRole) || roles.Equals(RolesConstant.EntityRole);
            if (!isAdminOrEntity)
            {
                // For other roles, the MFA and logout settings shown come from the record matched
                // by UserIdOrParentId and replace the caller's own values set above. If no record
                // matches, the caller's values stay.
                var adminUser = await _context.Users.Where(q => q.Id == UserIdOrParentId).FirstOrDefaultAsync();
                if (adminUser != null)
                {
                    profile.IsAdmin2FaConfigured = adminUser.IsAdmin2FaConfigured;
                    profile.MfaTimeoutType = adminUser.MfaTimeoutType.ToString().ToLower();
                    profile.MfaTimeout = adminUser.MfaTimeout;
                    profile.LogoutTimeoutHour = adminUser.LogoutTimeoutHour;
                    profile.LogoutTimeoutMinute = adminUser.LogoutTimeoutMinute;
                    profile.LogoutTimeoutType = adminUser.LogoutTimeoutType.ToString().ToLower();
                }
            }

            return Ok(new ResponseModel() { StatusCode = 200, Title = string.Empty, Data = profile });
        }


        /// <summary>
        /// Applies edits in a fixed order: user fields in memory, then social links saved, then the
        /// tenant or entity save for the role, then the user save, then an optional password
        /// change. Each save is separate, so a return after one of them leaves the earlier ones in
        /// place.
        /// </summary>
        [HttpPut]
        [Route("")]
        public async Task<IActionResult> Update(ProfileVM vm)
        {

            var user = await userManager.FindByIdAsync(UserId);
            if (user == null)
            {
                return BadRequest(new ResponseModel() { StatusCode = 400, Title = ExceptionErrors.UserNotFound, Data = false });
            }


            // First name is the only required personal field. A null, empty or whitespace value
            // returns 400 before anything is saved.
            if (!string.IsNullOrEmpty(vm.FirstName) && !string.IsNullOrWhiteSpace(vm.FirstName))
            { user.FirstName = vm.FirstName; }
            else
            {
                return BadRequest(new ResponseModel() { StatusCode = 400, Errors = "First name cannot be empty" });
            }

            // Optional fields follow blank-means-keep: a null or whitespace value leaves the
            // stored value unchanged, so these fields cannot be cleared through this endpoint.
            if (!string.IsNullOrEmpty(vm.LastName) && !string.IsNullOrWhiteSpace(vm.LastName))
            { user.LastName = vm.LastName; }

            if (!string.IsNullOrEmpty(vm.JobTitle) && !string.IsNullOrWhiteSpace(vm.JobTitle))
            { user.JobTitle = vm.JobTitle; }

            if (!string.IsNullOrEmpty(vm.Phone) && !string.IsNullOrWhiteSpace(vm.Phone))
            { user.PhoneNumber = vm.Phone; }

            if (!string.IsNullOrEmpty(vm.CountryCode) && !string.IsNullOrWhiteSpace(vm.CountryCode))
            {
                user.CountryCode = vm.CountryCode;
            }

            if (!string.IsNullOrEmpty(vm.Email) && !string.IsNullOrWhiteSpace(vm.Email))
            { user.Email = vm.Email; }

            // Social links are saved at once, before the organization checks below, so a 400 from
            // those checks does not undo them.
            if(vm.UserSocialLinks != null)
            {
                await profileService.AddNUpdateSocialLinks(vm.UserSocialLinks,UserId);
            }

            // Admin takes precedence because of the else-if: a user holding both admin and entity
            // roles gets only the tenant branch.
            var role = await userManager.GetRolesAsync(user);
            if (role.Contains(RolesConstant.AdminRole))
            {
                // Tenant edits need all three of address, name and phone. If any is missing, the
                // request returns 400 before the tenant or the user is saved.
                if (string.IsNullOrEmpty(vm.OrganizationAddress)) { return BadRequest(new ResponseModel() { StatusCode = 400, Errors = "Organization Address is required" }); }

                if (string.IsNullOrEmpty(vm.OrganizationName)) { return BadRequest(new ResponseModel() { StatusCode = 400, Errors = "Organization Name is required" }); }

                if (string.IsNullOrEmpty(vm.OrganizationPhone)) { return BadRequest(new ResponseModel() { StatusCode = 400, Errors = "Organization Phone is required" }); }


                var tenant = await tenantService.Get(user.TenantId.Value);
                if (tenant != null)
                {
                    // Coordinates change only as a pair: if either string fails to parse as a
                    // decimal, both keep their stored values. For example, "40.7" with "" leaves
                    // both untouched.
                    if (decimal.TryParse(vm.Latitude, out decimal latitude) && decimal.TryParse(vm.Longitude, out decimal longitude))
                    {
                        tenant.Latitude = latitude;
                        tenant.Longitude = longitude;
                    }

                    if (!string.IsNullOrEmpty(vm.OrganizationAddress))
                    {
                        tenant.Address = vm.OrganizationAddress;
                    }

                    if (!string.IsNullOrEmpty(vm.OrganizationName))
                    {
                        tenant.Name = vm.OrganizationName;
                    }

                    if (!string.IsNullOrEmpty(vm.OrganizationPhone))
                    {
                        tenant.Phone = vm.OrganizationPhone;
                    }

                    if (!string.IsNullOrEmpty(vm.OrganizationCountryCode))
                    {
                        tenant.CountryCode = vm.OrganizationCountryCode;
                    }

                    // Unlike the guarded fields above, these are copied as sent, so an omitted
                    // value clears the stored one. The country code assigned here replaces the
                    // result of the conditional assignment above.
                    tenant.Industry = vm.OrganizationIndustry;
                    tenant.CustomOrganizationIndustry = vm.CustomOrganizationIndustry;
                    tenant.NumberOfEmployees = vm.OrganizationNoOfEmployees;
                    tenant.NumberOfUsers = vm.OrganizationNoOfExpectedUsers;
                    tenant.City = vm.OrganizationCity;
                    tenant.State = vm.OrganizationState;
                    tenant.ZipCode = vm.OrganizationZipCode;
                    tenant.Country = vm.OrganizationCountry;
                    tenant.CountryCode = vm.OrganizationCountryCode;
                    tenant.CompanyWebsite = vm.OrganizationWebsite;

                    await tenantService.Update(tenant);
                }
            }
            else if (role.Contains(RolesConstant.EntityRole))
            {
                // Entity users without the admin role have their entity profile updated from the
                // same view model.
                await entityService.UpdateProfile(vm, user.Id);
            }


            // The personal field edits are persisted only here. Identity validation errors are
            // returned in the response body.
            var updateUser = await userManager.UpdateAsync(user);
            if (!updateUser.Succeeded)
            {
                return BadRequest(new ResponseModel() { StatusCode = 400, Title = ExceptionErrors.ProfileUpdateFailed, Errors = CustomValidationModelBinding.IdentityValidationModelBinding(updateUser) });
            }

            // A password change is attempted only when a current password is sent. The three input
            // checks below return HTTP 200 with 400 in the body, while a rejected change returns
            // HTTP 400. In both cases the profile edits above are already saved.
            if (!string.IsNullOrEmpty(vm.CurrentPassword))
            {
                if (string.IsNullOrEmpty(vm.NewPassword))
                { return Ok(new ResponseModel() { StatusCode = 400, Errors = "Please enter new password" }); }

                if (string.IsNullOrEmpty(vm.ConfirmNewPassword))
                { return Ok(new ResponseModel() { StatusCode = 400, Errors = "Please enter confirm new password" }); }

                // The match is exact and case-sensitive, so "Secret1" against "secret1" fails
                // here.
                if (!vm.ConfirmNewPassword.Equals(vm.NewPassword))
                {
                    return Ok(new ResponseModel() { StatusCode = 400, Errors = "Confirm new password is not match with new password" });
                }


                // UserManager verifies the current password and applies its configured password
                // rules.
                var changePassword = await userManager.ChangePasswordAsync(user, vm.CurrentPassword, vm.NewPassword);
                if (!changePassword.Succeeded)
                {
                    return BadRequest(new ResponseModel() { StatusCode = 400, Title = ExceptionErrors.ProfileUpdateFailed, Errors = CustomValidationModelBinding.IdentityValidationModelBinding(changePassword) });
                }
            }

            return Ok(new ResponseModel() { StatusCode = 200, Title = "Profile update successfully", Data = true });
        }

        /// <summary>
        /// Replaces the user's profile image. It checks the extension, removes the stored image,
        /// uploads the new file under a random name, then records the new URL and path on the user.
        /// </summary>
        [HttpPut]
        [Route("update-image")]
        public async Task<IActionResult> UploadProfileImage(ProfileImgVM vm)
        {
            if (vm.Photo == null)
                return BadRequest(new ResponseModel() { StatusCode = 400, Errors = ExceptionErrors.PhotoIsRequired });


            if (vm.Photo != null)
            {
                // The extension is lowercased before it is matched exactly against the allowed
                // list, so "Me.PNG" is checked as ".png".
                string fileExtension = Path.GetExtension(vm.Photo.FileName).ToLower();
                if (!AllowedFileExtensions.ImageExtensions.Any(x => { return x.Equals(fileExtension); }))
                {
                    return BadRequest(new ResponseModel() { StatusCode = 400, Errors = "Only image file extension is allowed " + string.Join(",", AllowedFileExtensions.ImageExtensions) });
                }
            }

            var res = new IdentityResult();
            try
            {
                var user = await userManager.FindByIdAsync(UserId);
                if (user == null) { return BadRequest(new ResponseModel() { StatusCode = 400, Errors = ExceptionErrors.UserNotFound }); }

                // The old image is removed before the upload is attempted. The delete uses the
                // stored ProfileImage value with isPrivate set.
                if (!string.IsNullOrEmpty(user.ProfileImage))
                {
                    await googleCloudStorageService.DeleteFileAsync(user.ProfileImage, isPrivate: true);
                }

                string googleFileUrl = string.Empty;
                // The "N" format gives 32 hex digits without hyphens, and the original extension
                // keeps its case. So "Me.PNG" becomes user_profile/ plus those digits plus ".PNG".
                string googleFilePath = $"user_profile/{Guid.NewGuid():N}{Path.GetExtension(vm.Photo.FileName)}";


                //upload public access
                dynamic uploadResponse = await googleCloudStorageService.UploadPublicFileAsync(vm.Photo, googleFilePath);
                // The upload result is dynamic, so Status and Url are resolved at run time. Any
                // status other than 200 ends the request with 400 before the user record is
                // changed.
                if (uploadResponse.Status != 200)
                {
                    return BadRequest(new ResponseModel() { StatusCode = 400, Errors = ExceptionErrors.ProfileUpdateFailed });
                }
                googleFileUrl = uploadResponse.Url;

                // ProfileImage holds the public URL and ProfileImagePath holds the object path
                // used for the upload.
                user.ProfileImage = googleFileUrl;
                user.ProfileImagePath = googleFilePath;

                res = await userManager.UpdateAsync(user);
            }
            catch (Exception ex)
            {
                // Any exception from the lookup, delete, upload or save becomes a 400 carrying its
                // message.
                return BadRequest(new ResponseModel() { StatusCode = 400, Errors = ex.Message });
            }

            return res.Succeeded ? Ok(new ResponseModel() { StatusCode = 200, Title = "Profile image upload successfully" })
                : BadRequest(new ResponseModel() { StatusCode = 400, Errors = ExceptionErrors.ProfileUpdateFailed });

        }


        /// <summary>
        /// Sets the cover by a numeric identifier. A value of 0 counts as no selection and is
        /// rejected with 400.
        /// </summary>
        [HttpPut]
        [Route("update-cover")]
        public async Task<IActionResult> UpdateCoverImage(ProfileCoverVM vm)
        {
            if (vm.CoverPhoto == 0)
                return BadRequest(new ResponseModel() { StatusCode = 400, Errors = ExceptionErrors.PhotoIsRequired });

            bool res = false;
            try
            {
                // The service reports success as a bool. False maps to 400 with the update-failed
                // message, and an exception maps to 400 with its message.
                res = await profileService.UpdateProfileCover(vm, UserId);
            }
            catch (Exception ex)
            {
                return BadRequest(new ResponseModel() { StatusCode = 400, Errors = ex.Message });
            }

            return res ? Ok(new ResponseModel() { StatusCode = 200, Title = "Cover image has been update successfully" })
                : BadRequest(new ResponseModel() { StatusCode = 400, Errors = ExceptionErrors.ProfileUpdateFailed });

        }


        /// <summary>
        /// This and the MFA and session endpoints below pass the request straight to
        /// profileService. Each uses the status code set on the service's response as the HTTP
        /// status, so the body code and the HTTP code match. None of them passes UserId.
        /// </summary>
        [HttpPost("toggle-enforced-mfa")]
        public async Task<object> ToggleEnforcedMfaAsync(ToggleMfaRequest request)
        {
            var response = await profileService.ToggleEnforcedMfa(request);
            return StatusCode(response.StatusCode, response);
        }

        [HttpPost("enable-mfa")]
        public async Task<object> EnableMfa(EnableDisableMfaRequest request)
        {
            var response = await profileService.EnableMfa(request);
            return StatusCode(response.StatusCode, response);
        }

        [HttpPost("disable-mfa")]
        public async Task<object> DisableMfa(EnableDisableMfaRequest request)
        {
            var response = await profileService.DisableMfa(request);
            return StatusCode(response.StatusCode, response);
        }

        [HttpPost("configure-mfa-session")]
        public async Task<object> ConfigureMfaSessionAsync([FromBody] ConfigureMfaSessionRequest request)
        {
            var response = await profileService.ConfigureMfaSessionAsync(request);
            return StatusCode(response.StatusCode, response);
        }

        [HttpPost("configure-logout-session")]
        public async Task<object> ConfigureLogoutSessionAsync(ConfigureLogoutSessionRequest request)
        {
            var response = await profileService.ConfigureLogoutSessionAsync(request);
            return StatusCode(response.StatusCode, response);
        }





    }
}
