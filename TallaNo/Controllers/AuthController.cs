/*
 * Provides the api/auth HTTP endpoints for registration, login, email confirmation, invitation
 * acceptance, password reset, two-factor OTPs, notification preferences and the signed-in user's
 * profile. Most actions find the user through ASP.NET Core Identity's UserManager, check status
 * flags in a fixed order and return a ResponseModel wrapped in Ok or BadRequest. Links sent by
 * email carry a JSON pair of email and Identity token, encrypted with EncryptionHelper and
 * URL-escaped; the verify, invitation and reset endpoints unescape, decrypt and deserialize the
 * pair the same way. Work such as confirmation emails, default survey questions, OTP saving and
 * login notices is queued on Hangfire and runs through the public NonAction methods, which reload
 * the user by id. Login tokens come from IJwtService, and Logout puts the bearer token on that
 * service's block list.
 */
using AutoMapper;
using Data.Services.Contract;
using static Data.Utility.Constants;
using Data.Utility.EnumModels;
using Data.Utility.Helpers;
using Hangfire;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using Models;
using Models.DB.Users;
using Models.Dto;
using Models.Dto.Roles;
using Models.Dto.User;
using Models.VM;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Mime;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;
using System.Linq.Expressions;
using UAParser;
using System.IdentityModel.Tokens.Jwt;

namespace TallaNo.Controllers
{
    /// <summary>
    /// Every action needs an authenticated caller unless it carries AllowAnonymous. JSON is the
    /// default request body, and Register overrides this with multipart form data so it can receive
    /// a logo file.
    /// </summary>
    [Authorize]
    [Route("api/auth")]
    [Consumes(MediaTypeNames.Application.Json)]
    public class AuthController : BaseController
    {
        /// <summary>
        /// Hangfire client. The expressions queued through it capture only ids, strings and the
        /// two-factor record, so each job reloads what it needs instead of using request state.
        /// </summary>
        private readonly IBackgroundJobClient _backgroundJobClient;
        private readonly IMapper _mapper;
        private readonly ITenantService _tenantService;
        /// <summary>
        /// Used only to seed the default survey questions for a newly created tenant.
        /// </summary>
        private readonly ISurveyService _questionService;
        private readonly IRoleService _roleService;
        private readonly IEntityService _entityService;
        private readonly IGoogleCloudStorageService _googleCloudStorageService;
        private readonly IMessageHubService _messageHubService;
        /// <summary>
        /// Read only to take the User-Agent header for the new-login email, while the request is
        /// still live.
        /// </summary>
        private readonly IHttpContextAccessor _httpContextAccessor;
        /// <summary>
        /// Issues the JWT returned by the login paths and keeps the block list that Logout adds to.
        /// </summary>
        private readonly IJwtService _jwtService;
        private readonly IHostEnvironment _hostEnvironment;
        private readonly IEntityRequestService _entityRequestService;
        private readonly IReferService _referService;
        private readonly UserManager<User> _userManager;
        private readonly IEmailService _emailService;
        private readonly IAuthService _authService;
        /// <summary>
        /// Supplies Jwt:Key, Jwt:ExpireDays, Jwt:Issuer, Jwt:Audience, ApiBaseUrl and AppBaseUrl.
        /// </summary>
        private readonly IConfiguration _config;
        private readonly ISettingService _settingService;

        /// <summary>
        /// The same UserManager goes to the base class and is also kept here for the Identity calls
        /// below.
        /// </summary>
        public AuthController(IBackgroundJobClient backgroundJobClient, IMapper mapper, ITenantService tenantService,
            ISurveyService questionService, IRoleService roleService, IEntityService entityService,
            IGoogleCloudStorageService googleCloudStorageService, IMessageHubService messageHubService,
            IHttpContextAccessor httpContextAccessor, IJwtService jwtService, IHostEnvironment hostEnvironment,
            IEntityRequestService entityRequestService, IReferService referService, UserManager<User> userManager,
            IEmailService emailService, IAuthService authService, IConfiguration config, ISettingService settingService)
            : base(userManager)
        {
            _backgroundJobClient = backgroundJobClient;
            _mapper = mapper;
            _tenantService = tenantService;
            _questionService = questionService;
            _roleService = roleService;
            _entityService = entityService;
            _googleCloudStorageService = googleCloudStorageService;
            _messageHubService = messageHubService;
            _httpContextAccessor = httpContextAccessor;
            _jwtService = jwtService;
            _hostEnvironment = hostEnvironment;
            _entityRequestService = entityRequestService;
            _referService = referService;
            _userManager = userManager;
            _emailService = emailService;
            _authService = authService;
            _config = config;
            _settingService = settingService;
        }

        /// <summary>
        /// Register new user
        /// </summary>
        /// <param name="vm">Register model</param>
        /// <returns>Return status</returns>
        /// <response code="400">Registration failed</response>
        /// <response code="200">Return status of registration</response>
        [HttpPost]
        [Route("register")]
        [AllowAnonymous]
        [Consumes(MediaTypeNames.Multipart.FormData)]
        public async Task<object> Register([FromForm] RegisterVM vm)
        {
            // Invalid form data returns the raw ModelState, not a ResponseModel, so clients see
            // two error shapes from this endpoint.
            if (!ModelState.IsValid)
                return BadRequest(ModelState);

            // The duplicate-email check runs before anything is written, so a taken email creates
            // no tenant and uploads no logo.
            var existsUser = await _userManager.FindByEmailAsync(vm.Email);

            if (existsUser != null)
                return BadRequest(new ResponseModel { StatusCode = 400, Title = "Email already exist" });

            // The TryParse results are ignored, so a missing or unreadable coordinate is stored as
            // 0. For example, "abc" gives latitude 0m.
            decimal.TryParse(vm.Latitude, out var latitude);
            decimal.TryParse(vm.Longitude, out var longitude);

            // Both branches below assign the tenant; the null-forgiving value only satisfies the
            // nullable checker.
            Tenant organization = null!;


            // Organization accounts build their tenant from the organization fields of the form.
            // Every other account type gets a one-person tenant named after the user.
            if (vm.AccountType == Models.Utility.Constants.AccountType.Organization)
            {
                string googleFilePath = string.Empty;
                string googleFileUrl = string.Empty;
                // The logo is optional. The upload result is dynamic, and its URL is kept only
                // when Status is 200; otherwise LogoImage stays empty while LogoImagePath still
                // holds the generated path.
                if (vm.OrganizationLogo != null)
                {
                    // The file name becomes a fresh GUID in N format (32 hex digits, no hyphens)
                    // plus the original extension. For example, "logo.PNG" becomes
                    // user_profile/<guid>.PNG.
                    googleFilePath = $"user_profile/{Guid.NewGuid():N}{Path.GetExtension(vm.OrganizationLogo.FileName)}";
                    dynamic fileUpload = await _googleCloudStorageService.UploadPublicFileAsync(vm.OrganizationLogo, googleFilePath);

                    if (fileUpload.Status == 200)
                    {
                        googleFileUrl = fileUpload.Url;
                    }
                }

                // Organization text fields that arrive null are stored as empty strings. Industry
                // and the size ranges are passed through as given.
                organization = new Tenant
                {
                    Name = vm.OrganizationName ?? "",
                    Industry = vm.OrganizationIndustry,
                    CustomOrganizationIndustry = vm.CustomOrganizationIndustry,
                    NumberOfEmployees = vm.NumberOfEmployees,
                    NumberOfUsers = vm.NumberOfUsers,
                    CountryCode = vm.OrganizationCountryCode ?? "",
                    Phone = vm.OrganizationPhone ?? "",
                    Address = vm.OrganizationAddress ?? "",
                    City = vm.OrganizationCity ?? "",
                    State = vm.OrganizationState ?? "",
                    ZipCode = vm.OrganizationZipCode ?? "",
                    Country = vm.OrganizationCountry ?? "",
                    CompanyWebsite = vm.CompanyWebsite ?? "",
                    LogoImage = googleFileUrl,
                    LogoImagePath = googleFilePath,
                    Latitude = latitude,
                    Longitude = longitude,
                };
            }
            else
            {
                // The one-person tenant takes the user's own phone and country code and fills the
                // address and website with "N/A". Industry is Other with a custom label, and the
                // size ranges are both OnlyMe.
                organization = new Tenant
                {
                    Name = vm.FirstName + " " + vm.LastName,
                    Industry = Models.Utility.Constants.OrganizationIndustry.Other,
                    CustomOrganizationIndustry = "Solo Professional",
                    NumberOfEmployees = Models.Utility.Constants.EmployeeRange.OnlyMe,
                    NumberOfUsers = Models.Utility.Constants.ExpectedUserRange.OnlyMe,
                    CountryCode = vm.CountryCode,
                    Phone = vm.Phone,
                    Address = "N/A",
                    City = "N/A",
                    State = "N/A",
                    ZipCode = "N/A",
                    Country = "N/A",
                    CompanyWebsite = "N/A",
                    Latitude = latitude,
                    Longitude = longitude,
                };
            }

            // The tenant is saved first because the id it returns must be set on the new user.
            var newTenantId = await _tenantService.Add(organization);

            // EmailConfirmed starts false, so Login refuses this account until verify-account
            // succeeds. Status Active and approval Approved are set so that Login's later checks
            // pass once the email is confirmed.
            var user = new User
            {
                AccountType = vm.AccountType,
                UserName = vm.Email,
                Email = vm.Email,
                FirstName = vm.FirstName,
                LastName = vm.LastName,
                CountryCode = vm.CountryCode,
                PhoneNumber = vm.Phone,
                JobTitle = vm.JobTitle,
                TenantId = newTenantId,
                EmailConfirmed = false,
                Status = (int)UserStatus.Active,
                SuperAdminApprovalStatus = (int)SuperAdminApprovalStatus.Approved,

            };

            // CreateAsync hashes the password and runs Identity's user and password validators.
            // Their errors are returned below through IdentityValidationModelBinding.
            var result = await _userManager.CreateAsync(user, vm.Password);

            if (result.Succeeded)
            {

                // Default settings are saved before the response. SendLoginEmail later reads
                // Timezone, DateFormat and TimeFormat from them to format the login time.
                await _settingService.Add(new SettingsDto { Timezone = "(UTC-12:00) International Date Line West", DateFormat = "MMM dd, yyyy", TimeFormat = "hh:mm tt" }, user.Id);

                // Every self-registered user gets the Admin role. Me and GenerateJwtToken both
                // look only at the first role.
                await _userManager.AddToRoleAsync(user, RolesConstant.AdminRole);

                // Survey seeding and the confirmation email run in the background, so the response
                // does not wait on them and does not report their failures.
                _backgroundJobClient.Enqueue(() => SetDefaultSettingsOnRegister(user.Id, newTenantId));

                return Ok(new ResponseModel { StatusCode = 200, Title = "Please verify your email to activate your account." });
            }

            // CreateAsync failed. Its Identity errors are reshaped into the validation model the
            // client expects.
            return BadRequest(new ResponseModel
            {
                StatusCode = 400,
                Title = Data.Utility.Constants.ResponseText.RegisterFailed,
                Data = new
                {
                    result = Data.Utility.Constants.CustomValidationModelBinding.IdentityValidationModelBinding(result)
                }
            });

        }


        /// <summary>
        /// Login User to application
        /// </summary>
        /// <param name="vm">Login Model</param>
        /// <returns>User Token</returns>
        /// <response code="400">Login failed</response>
        /// <response code="200">Return token and user role</response>
        [HttpPost]
        [Route("login")]
        [AllowAnonymous]
        public async Task<object> Login([FromBody] LoginVM vm)
        {
            // Model validation fails before any lookup happens.
            if (!ModelState.IsValid)
                return BadRequest(ModelState);

            // The user is looked up by email only. Each check below ends the request at the first
            // failure.
            var user = await _userManager.FindByEmailAsync(vm.Email);
            if (user == null)
            {
                // An unknown email gets its own message, apart from the wrong-password message at
                // the end.
                return BadRequest(new ResponseModel { StatusCode = 400, Title = Data.Utility.Constants.ExceptionErrors.EmailNotExists, Errors = Data.Utility.Constants.ExceptionErrors.EmailNotExists });
            }

            // The account checks run in this order before the password is tested: email confirmed,
            // super admin approval, then status.
            if (!user.EmailConfirmed)
            {
                // Each login attempt on an unconfirmed account queues another confirmation email,
                // and each email carries a newly generated token.
                _backgroundJobClient.Enqueue(() => SendEmailConfirmation(user.Id));

                return BadRequest(new ResponseModel { StatusCode = 400, Title = "Please verify your email address to activate your account. A confirmation email has been resent to your email address.", Errors = "Please verify your email address to activate your account. A confirmation email has been resent to your email address." });
            }

            if (user.SuperAdminApprovalStatus != (int)SuperAdminApprovalStatus.Approved)
            {
                return BadRequest(new ResponseModel { StatusCode = 400, Title = "Please verify your account from super admin to activate your account", Errors = "Please verify your account from super admin to activate your account" });
            }

            // The status enum's name is put into the message, so any non-Active value reads as
            // "Your account has been <status name>".
            if (user != null && user.Status != (int)UserStatus.Active)
            {
                return BadRequest(new ResponseModel { StatusCode = 400, Title = $"Your account has been {(UserStatus)user.Status}", Errors = $"Your account has been {(UserStatus)user.Status}" });
            }

            // The password is checked only after every account check above has passed.
            var result = await _userManager.CheckPasswordAsync(user, vm.Password);
            if (result)
            {
                // Goes through the auth service rather than UserManager so that the user's
                // two-factor record is included.
                var twoFactorAuth = (await _authService.GetUser(user.Id)).UserTwoFactorAuth;

                // Only email two-factor stops the login here. A user with only phone two-factor
                // enabled gets a token straight away.
                if (twoFactorAuth != null && twoFactorAuth.EmailEnable)
                {
                    // The six-digit OTP is valid for five minutes; one issued at 10:00 UTC expires
                    // at 10:05. It is saved and emailed by the queued job, not in this request.
                    twoFactorAuth.EmailOTP = GeneralHelper.GenerateRandomNumericNumbers(6);
                    twoFactorAuth.EmailOTPExpiry = DateTime.UtcNow.AddMinutes(5);

                    _backgroundJobClient.Enqueue(() => SetTwoFactorAuth(user.Id, twoFactorAuth));
                    // No token is returned here. The client must post the email and OTP to
                    // login/verify/two-factor/{type} to get one.
                    return Ok(new ResponseModel { StatusCode = 200, Title = "Kindly verify the OTP for two-factor authentication", Data = new { TwoFactorEnable = true } });
                }

                // The new-login notice is sent only on a completed login. On the two-factor path
                // it is sent after the OTP is verified.
                if (user.NotificationByEmail)
                {
                    // The header is read now because the background job runs outside the request.
                    // When there is no HttpContext the value is an empty string.
                    var userAgent = (string?)_httpContextAccessor.HttpContext?.Request?.Headers.UserAgent.ToString() ?? string.Empty;
                    _backgroundJobClient.Enqueue(() => SendLoginEmail(user.Id, userAgent));
                }

                // The token comes from IJwtService.GetJwt; GenerateJwtToken in this controller is
                // not called on this path.
                return Ok(new ResponseModel { StatusCode = 200, Title = Data.Utility.Constants.ResponseText.LoginSuccessfully, Data = new { TwoFactorEnable = false, Token = await _jwtService.GetJwt(user.Id) } });
            }
            // Wrong password. The message goes into the Login list of the validation model, the
            // same shape Register's failures use.
            return BadRequest(new ResponseModel { StatusCode = 400, Title = Data.Utility.Constants.ExceptionErrors.EmailOrPasswordIsIncorrect, Data = new { result = new ValidationModel { Login = new List<string> { Data.Utility.Constants.ExceptionErrors.EmailOrPasswordIsIncorrect } } } });
        }

        /// <summary>
        /// Confirm email address by verifying the token
        /// </summary>
        /// <param name="token">Auth token</param>
        /// <returns></returns>
        /// <response code="404">Email not found</response>
        /// <response code="400">Email confirmation failed</response>
        /// <response code="200">Return success message</response>
        [HttpPut]
        [Route("verify-account")]
        [AllowAnonymous]
        public async Task<IActionResult> EmailConfirmation([FromBody] AuthTokenVM token)
        {

            // A missing body is rejected before any decryption.
            if (token == null)
                return BadRequest(new ResponseModel { StatusCode = 400, Title = Data.Utility.Constants.ExceptionErrors.TokenInValid, Errors = Data.Utility.Constants.ExceptionErrors.TokenInValid });

            // SendEmailConfirmation URL-escaped the encrypted payload, so it is unescaped before
            // decrypting. Any exception from decryption is treated as a bad token.
            var decryptedData = string.Empty;
            try
            {
                decryptedData = Data.Utility.Helpers.EncryptionHelper.Decrypt(Uri.UnescapeDataString(token.Token));
            }
            catch (Exception)
            {
                return BadRequest(new ResponseModel { StatusCode = 400, Errors = "Email confirmation token is invalid" });
            }
            // The payload has the same shape as the forgot-password token: the target email plus
            // the Identity token.
            var model = JsonConvert.DeserializeObject<ForgotPasswordTokenVM>(decryptedData);

            // A payload with no Identity token is rejected the same way as one that would not
            // decrypt.
            if (model == null || string.IsNullOrEmpty(model.Token))
                return BadRequest(new ResponseModel { StatusCode = 400, Title = Data.Utility.Constants.ExceptionErrors.TokenInValid, Errors = Data.Utility.Constants.ExceptionErrors.TokenInValid });

            // The user comes from the email inside the token, not from anything else in the
            // request.
            var user = await _userManager.FindByEmailAsync(model.Email);
            if (user != null)
            {
                // Identity checks that the token was generated for this user. A token made for
                // another account, or one no longer valid for this user, fails here.
                var result = await _userManager.ConfirmEmailAsync(user, model.Token);
                if (result.Succeeded)
                {
                    return Ok(new ResponseModel { StatusCode = 200, Title = "Email verified successfully" });
                }

                return BadRequest(new ResponseModel
                {
                    StatusCode = 400,
                    Title = Data.Utility.Constants.ResponseText.RegisterFailed,
                    Data = new
                    {
                        result = Data.Utility.Constants.CustomValidationModelBinding.IdentityValidationModelBinding(result)
                    }
                });
            }

            // The email inside the token matches no account.
            return BadRequest(new ResponseModel { StatusCode = 400, Title = Data.Utility.Constants.ExceptionErrors.UserNotFound, Errors = Data.Utility.Constants.ExceptionErrors.UserNotFound });
        }

        /// <summary>
        /// Get basic detail of login user
        /// </summary>
        /// <returns>Return login user details</returns>
        /// <response code="404">User not found</response>
        /// <response code="400">user not found</response>
        /// <response code="200">Return login user details</response>
        [HttpGet]
        [Route("me")]
        public async Task<object> Me()
        {

            // Loads the current user along with the related data used below: tenant, settings,
            // cover images and the two-factor record.
            var appUser = await _authService.GetUser(UserId);
            if (appUser == null)
                return BadRequest(new ResponseModel { StatusCode = 400, Title = ExceptionErrors.UserNotFound, Data = null });

            // AutoMapper fills the base profile. Many fields are then overwritten by role-specific
            // values below.
            var res = _mapper.Map<Me>(appUser);

            // Getting user Role
            var roleList = await _userManager.GetRolesAsync(appUser);
            // Stays empty when the user has no roles, which turns off the color, role, counts and
            // location sections below.
            var roleName = string.Empty;
            // Defaults to Admin. It becomes Entity for entity users, or the parent's first role
            // for sub-users, and later chooses how location is built and whether an access gets
            // renamed.
            var entityTypeRole = RolesConstant.AdminRole;

            // Only the first role is used, even when the user has several.
            if (roleList != null && roleList.Any())
            {
                roleName = roleList.FirstOrDefault();
                if (!string.IsNullOrEmpty(roleName))
                {
                    // Admins get the admin color and type here. The color may be replaced at the
                    // GetColorCodeForEntity step below.
                    if (roleName.Equals(RolesConstant.AdminRole))
                    {
                        // get color code
                        res.ColorCode = ColorConstant.AdminColor;

                        // get user type
                        res.UserType = new EnumStatusModel(UserTypes.Admin);
                    }
                    else if (roleName.Equals(RolesConstant.EntityRole))
                    {
                        // get user role and options
                        res.UserType = new EnumStatusModel(UserTypes.StandardEntity);
                        // Entity users switch entityTypeRole so the entity branch of the location
                        // section is used.
                        entityTypeRole = RolesConstant.EntityRole;

                        // A missing AdminId is passed as an empty string.
                        var entityDetails = await _entityService.GetEntityBasicDetailsById(appUser.Id, appUser.AdminId ?? "");

                        if (entityDetails != null)
                        {
                            res.EntityType = entityDetails.EntityType;
                        }
                        // Employee entities also get the name of the entity they are linked to,
                        // looked up by the entity's own id.
                        if (entityDetails?.EntityType == (int)EntityType.Employee)
                        {
                            res.LinkedEntityName = new[] { await _entityService.GetLinkedEntityNameForSP(entityDetails.EntityId) };

                        }
                    }
                    else if (!string.IsNullOrEmpty(appUser.ParentId))
                    {
                        // Any role other than Admin or Entity is treated as a sub-user, and its
                        // type depends on the parent account's first role.
                        var parentUser = await _userManager.FindByIdAsync(appUser.ParentId);

                        if (parentUser != null)
                        {
                            var parentRoleList = await _userManager.GetRolesAsync(parentUser);

                            if (parentRoleList != null && parentRoleList.Any())
                            {
                                // From here on entityTypeRole holds the parent's role, or null if
                                // that role is null.
                                entityTypeRole = parentRoleList.FirstOrDefault();

                                if (!string.IsNullOrEmpty(entityTypeRole))
                                {
                                    // A sub-user of an admin is an AdminUser and, below, gets its
                                    // location from the owner's organization.
                                    if (entityTypeRole.Equals(RolesConstant.AdminRole))
                                    {
                                        res.UserType = new EnumStatusModel(UserTypes.AdminUser);
                                    }
                                    else if (entityTypeRole.Equals(RolesConstant.EntityRole))
                                    {
                                        // get entity type
                                        var parentEntityDetails = await _entityService.GetEntityBasicDetailsById(appUser.ParentId, appUser.AdminId);

                                        // A sub-user of an entity takes the parent entity's type
                                        // and is typed as User.
                                        res.EntityType = parentEntityDetails.EntityType;
                                        res.UserType = new EnumStatusModel(UserTypes.User);

                                        // For an employee parent, the linked name is looked up by
                                        // the parent's user id, whereas the entity branch above
                                        // uses EntityId.
                                        if (parentEntityDetails.EntityType == (int)EntityType.Employee)
                                        {
                                            res.LinkedEntityName = new[] { await _entityService.GetLinkedEntityNameForSP(appUser.ParentId) };

                                        }

                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Only users with a role get a color, a role record and request counts.
            if (!string.IsNullOrEmpty(roleName))
            {
                // The color comes from the entity record for UserIdOrParentId. A null result falls
                // back to the admin color, which also replaces the value set in the Admin branch.
                res.ColorCode = await _entityService.GetColorCodeForEntity(UserIdOrParentId) ?? ColorConstant.AdminColor;


                // getting the user role and prepare user
                var roleDtoDetail = await _roleService.GetByName(roleName!);

                // If no role record has this name, UserRole and RoleName keep whatever the mapper
                // gave them.
                if (roleDtoDetail != null)
                {
                    // binding the role data to user response
                    res.UserRole = _mapper.Map<RoleDto>(roleDtoDetail);
                    // RoleName is taken from the mapped role record, not from the Identity role
                    // string.
                    res.RoleName = res.UserRole.Name;

                    // Only the access with AccessId 6 is relabeled, and only for admins and admin
                    // sub-users. Every other caller keeps the stored name.
                    if (res.UserRole?.RoleAccesses?.Any() == true)
                    {
                        foreach (var roleAccess in res.UserRole.RoleAccesses)
                        {
                            if (roleAccess.AccessId == 6)
                            {
                                // entityTypeRole is Admin for a plain admin by default, so this
                                // holds for admins and for sub-users whose parent is an admin.
                                if (roleName!.Equals(RolesConstant.AdminRole) || entityTypeRole.Equals(RolesConstant.AdminRole))
                                {
                                    roleAccess.Name = "Received Requests";

                                }
                            }
                        }
                    }
                }


                // if admin and enabled entity permissions
                if (roleName!.Equals(RolesConstant.AdminRole) || roleName.Equals(RolesConstant.EntityRole))
                {
                    // get inbound count
                    res.TotalInBounds = _referService.CountInBound(UserIdOrParentId);
                }

                // The pending-request count is always computed for a user with a role. The flag
                // tells the service whether the caller itself has the Entity role.
                res.TotalRequest = _entityRequestService.GetTotalPendingRequest(UserIdOrParentId, roleName.Equals(RolesConstant.EntityRole));
            }

            // get owner detail.
            var owner = new User();
            // Users with an AdminId get that owner loaded. An admin without one is its own owner.
            // Everyone else keeps a new User object, which the Tenant check below screens out.
            if (!string.IsNullOrEmpty(appUser.AdminId))
            {
                owner = await _authService.GetUser(appUser.AdminId);
            }
            else
            {
                if (roleName.Equals(RolesConstant.AdminRole))
                {
                    owner = appUser;
                }
            }

            // The Admin block is filled only when an owner with a loaded tenant was found.
            if (owner != null && owner.Tenant != null)
            {
                // get admin photo
                var adminPhoto = string.Empty;
                if (!string.IsNullOrEmpty(owner.ProfileImage))
                {
                    // A stored owner image goes through GetSignedUrlAsync instead of being
                    // returned as stored.
                    adminPhoto = await _googleCloudStorageService.GetSignedUrlAsync(owner.ProfileImage, false, 30);
                }
                else
                {
                    // Avatar name: FirstName "Ann" and LastName "Lee" give "Ann+Lee". If either
                    // name is null, the part of the email before the @ is used, so "ann@host"
                    // gives "ann".
                    var validNameRef = owner.FirstName != null && owner.LastName != null ? $"{owner.FirstName}+{owner.LastName}" : owner.Email?.Split("@")[0];
                    adminPhoto = $"https://ui-avatars.com/api/?name={validNameRef}&size=330";
                }

                // The organization name, address, phone and coordinates all come from the owner's
                // tenant.
                res.Admin = new AdminDetails
                {
                    AdminId = owner.Id,
                    AdminName = owner.FirstName + " " + (owner.LastName ?? string.Empty),
                    OrganizationAddress = owner.Tenant.Address,
                    OrganizationName = owner.Tenant.Name,
                    AdminPhoto = adminPhoto,
                    Latitude = owner.Tenant.Latitude,
                    Longitude = owner.Tenant.Longitude,
                    OrganizationPhone = owner.Tenant.Phone,
                };
            }

            // Starts empty. Users that match neither branch below get an empty location.
            var userLocation = new UserLocation();

            // Admins and admin sub-users show the owner's organization details from the Admin
            // block built above.
            if (roleName.Equals(RolesConstant.AdminRole) || entityTypeRole.Equals(RolesConstant.AdminRole))
            {
                userLocation.AddressLine = res.Admin.OrganizationAddress;
                userLocation.OrganizationPhone = res.Admin.OrganizationPhone;
                userLocation.OrganizationName = res.Admin.OrganizationName;
                userLocation.OwnerPhoto = res.Admin.AdminPhoto;
                userLocation.Latitude = res.Admin.Latitude;
                userLocation.Longitude = res.Admin.Longitude;
            }
            else if (roleName.Equals(RolesConstant.EntityRole) || entityTypeRole.Equals(RolesConstant.EntityRole))
            {
                // An entity user uses its own id. A sub-user of an entity uses its parent's id.
                var entityId = roleName.Equals(RolesConstant.EntityRole) ? appUser.Id : appUser.ParentId;
                var entityDetails = await _entityService.GetEntityBasicDetailsById(entityId);
                if (entityDetails != null)
                {
                    // The address whose Index is -1 supplies the address line and coordinates. If
                    // there is no such address, all three stay null.
                    userLocation.AddressLine = entityDetails.EntityAddresses.FirstOrDefault(x => x.Index == -1)?.AddressLine1;
                    userLocation.OrganizationPhone = entityDetails.Phone;
                    userLocation.OrganizationName = entityDetails.Entity.FirstName + " " + (entityDetails.Entity.LastName ?? string.Empty);
                    userLocation.OwnerPhoto = res.Photo;
                    userLocation.Latitude = entityDetails.EntityAddresses.FirstOrDefault(x => x.Index == -1)?.Latitude;
                    userLocation.Longitude = entityDetails.EntityAddresses.FirstOrDefault(x => x.Index == -1)?.Longitude;
                    // The full address list is loaded by the entity record's Id, not by the user
                    // id.
                    var addressesList = await _entityService.GetAllUserAddresses(entityDetails.Id);
                    userLocation.UserAddress = addressesList;
                }
            }

            res.UserLocation = userLocation;

            // Get user timezone
            if (appUser.Settings != null && appUser.Settings.Timezone != null)
            {
                // The stored timezone text may match either the Name or the Language of an entry
                // in the built-in timezone list. If nothing matches, the mapped value is kept.
                var timeZone = Data.Utility.Constants.TimezoneData.Timezones.FirstOrDefault(x => x.Name.Equals(appUser.Settings.Timezone) || x.Language.Equals(appUser.Settings.Timezone));
                if (timeZone != null)
                {
                    res.TimeZone = timeZone;
                }
            }
            // A stored cover path becomes an absolute URL under ApiBaseUrl. A color is used only
            // when there is no path, and the image type is copied in both cases.
            if (appUser?.CoverImages != null)
            {
                if (appUser.CoverImages.Path != null)
                {
                    res.CoverPhoto = _config["ApiBaseUrl"] + "/" + appUser.CoverImages.Path;
                }
                else if (appUser.CoverImages.Color != null)
                {
                    res.CoverColor = appUser.CoverImages.Color;
                }

                res.CoverType = appUser.CoverImages.ImageType;
            }
            else
            {
                // Users without a cover record get the first built-in cover image, with type
                // Texture.
                res.CoverPhoto = _config["ApiBaseUrl"] + "/CoverImages/cover-1.png";
                res.CoverType = "Texture";
            }


            // user profile photo
            if (!string.IsNullOrEmpty(appUser.ProfileImage))
            {
                // The user's own image is returned as stored. Only the owner photo above goes
                // through GetSignedUrlAsync.
                res.Photo = appUser.ProfileImage;
            }
            else
            {
                // Same fallback as the owner photo: "First+Last", or the part of the email before
                // the @ when a name is missing.
                var validName = appUser.FirstName != null && appUser.LastName != null ? $"{appUser.FirstName}+{appUser.LastName}" : appUser.Email?.Split("@")[0];
                res.Photo = $"https://ui-avatars.com/api/?name={validName}&size=330";
            }


            // User two-factor enable 
            var twoFactoAuthUser = appUser.UserTwoFactorAuth;
            // Without a two-factor record, both two-factor flags keep their mapped values.
            if (twoFactoAuthUser != null)
            {
                res.EmailTwoFactorEnable = twoFactoAuthUser.EmailEnable;
                res.PhoneTwoFactorEnable = twoFactoAuthUser.PhoneEnable;
            }


            // Everything above feeds this single response. No step that fails to find data sends
            // an error.
            return Ok(new ResponseModel { StatusCode = 200, Title = string.Empty, Data = res });
        }

        /// <summary>
        /// Access invitation
        /// </summary>
        /// <returns></returns>
        /// <response code="404">Email not found</response>
        /// <response code="400">Invitation not accepted</response>
        /// <response code="200">Return success message</response>
        [HttpPost]
        [Route("invitation-accept")]
        [AllowAnonymous]
        public async Task<IActionResult> InvitationAccept(InvitationAcceptedVM vm)
        {
            // Unlike Register, the invalid ModelState is wrapped in a ResponseModel here.
            if (!ModelState.IsValid)
                return BadRequest(new ResponseModel { StatusCode = 400, Data = ModelState });

            // An empty token is rejected before decryption is tried.
            if (string.IsNullOrEmpty(vm.Token))
                return BadRequest(new ResponseModel { StatusCode = 400, Title = Data.Utility.Constants.ExceptionErrors.TokenInValid, Errors = Data.Utility.Constants.ExceptionErrors.TokenInValid });

            string decryptedData;
            try
            {
                // Same encrypted, URL-escaped payload as the other email links. Its inner token is
                // used by ResetPasswordAsync, so it has to be an Identity password-reset token for
                // this email.
                decryptedData = Data.Utility.Helpers.EncryptionHelper.Decrypt(Uri.UnescapeDataString(vm.Token));
            }
            catch (Exception)
            {
                // A token that will not decrypt reuses the reset-password error text.
                return BadRequest(new ResponseModel { StatusCode = 400, Title = Data.Utility.Constants.ExceptionErrors.ResetPasswordTokenInValid, Data = false });
            }

            var model = JsonConvert.DeserializeObject<ForgotPasswordTokenVM>(decryptedData);

            if (model == null || string.IsNullOrEmpty(model.Token))
                return BadRequest(new ResponseModel { StatusCode = 400, Title = Data.Utility.Constants.ExceptionErrors.TokenInValid, Errors = Data.Utility.Constants.ExceptionErrors.TokenInValid });

            var user = await _userManager.FindByEmailAsync(model.Email);

            // Returns a bare string, not a ResponseModel.
            if (user == null)
                return BadRequest(Data.Utility.Constants.ExceptionErrors.UserNotFound);

            // Only accounts still in Invited status can accept. Once activated, the same link gets
            // the status message.
            if (user.Status != (int)UserStatus.Invited)
                return BadRequest(new ResponseModel { StatusCode = 400, Title = $"Your account has been {(UserStatus)user.Status}", Errors = $"Your account has been {(UserStatus)user.Status}" });

            // Setting the password consumes the invitation's reset token.
            var result = await _userManager.ResetPasswordAsync(user, model.Token, vm.Password);
            if (result.Succeeded)
            {
                // Activation and email confirmation happen in one update, so Login's confirmation
                // and status checks both pass straight after.
                user.Status = (int)UserStatus.Active;
                user.EmailConfirmed = true;

                result = await _userManager.UpdateAsync(user);

                if (result.Succeeded)
                {

                    // For users under an owner, a notice goes out through the message hub to the
                    // ids of the owner's entities plus the owner itself.
                    if (!string.IsNullOrEmpty(user.AdminId))
                    {
                        var entityIds = await _entityService.GetEntitiesIdsByOwnerIds(user.AdminId);
                        entityIds.Add(user.AdminId);
                        await _messageHubService.EntityAcceptInvitation(entityIds.ToArray());
                    }

                    return Ok(new ResponseModel { StatusCode = 200, Title = "Password set successfully", Data = true });
                }
            }

            // Reached when either the password reset or the later update failed.
            return BadRequest(new ResponseModel { StatusCode = 400, Title = Data.Utility.Constants.ExceptionErrors.InvitationIsNotAccepted, Errors = Data.Utility.Constants.ExceptionErrors.InvitationIsNotAccepted });
        }


        [HttpPost]
        [Route("logout")]
        public async Task<object> Logout()
        {
            // Takes the header value, removes the "Bearer " prefix and puts the raw token on the
            // IJwtService block list.
            await _jwtService.AddBlockList(Request.Headers["Authorization"].ToString().Replace("Bearer ", ""));

            return Ok(new ResponseModel { StatusCode = 200, Title = Data.Utility.Constants.ResponseText.LogoutSuccessfully, Data = true });
        }

        /// <summary>
        /// Forgot password
        /// </summary>
        /// <param name="model">Forgot password model</param>
        /// <returns>Return status, whether a reset email has been sent or not</returns>
        /// <response code="404">Email not found</response>
        /// <response code="400">Forgot password failed</response>
        /// <response code="200">Return success message</response>
        [HttpPost]
        [HttpPost]
        [AllowAnonymous]
        [Route("forgot-password")]
        public async Task<object> ForgotPassword(ForgotPasswordVM model)
        {
            // Invalid input returns the raw ModelState.
            if (!ModelState.IsValid)
                return BadRequest(ModelState);

            // An unknown email still answers 200, with the UserNotFound text as title and error.
            var user = await _userManager.FindByEmailAsync(model.Email);
            if (user == null)
            {
                return Ok(new ResponseModel { StatusCode = 200, Title = Data.Utility.Constants.ExceptionErrors.UserNotFound, Errors = Data.Utility.Constants.ExceptionErrors.UserNotFound });
            }

            // The reset email is awaited, so it has been handed to the email service before the
            // response.
            await SendForgotPasswordEmail(user);
            return Ok(new ResponseModel { StatusCode = 200, Title = string.Empty, Data = true });
        }

        /// <summary>
        /// Reset password
        /// </summary>
        /// <param name="model">Reset password payload</param>
        /// <returns>Return status and reset success message</returns>
        /// <response code="400">Reset password is not success</response>
        /// <response code="200">Return success message</response>
        [HttpPost]
        [AllowAnonymous]
        [Route("reset-password")]
        public async Task<object> ResetPassword(ResetPasswordVM model)
        {
            // Invalid input returns the raw ModelState.
            if (!ModelState.IsValid)
                return BadRequest(ModelState);

            // A missing token is rejected before decryption.
            if (string.IsNullOrEmpty(model.Token))
                return BadRequest(new ResponseModel { StatusCode = 400, Title = Data.Utility.Constants.ExceptionErrors.ResetPasswordTokenInValid, Data = false });

            string decryptedData;
            try
            {
                // The link's token was URL-escaped by SendForgotPasswordEmail, so it is unescaped
                // before decrypting. Any exception counts as an invalid token.
                decryptedData = Data.Utility.Helpers.EncryptionHelper.Decrypt(Uri.UnescapeDataString(model.Token));
            }
            catch (Exception)
            {
                return BadRequest(new ResponseModel { StatusCode = 400, Title = Data.Utility.Constants.ExceptionErrors.ResetPasswordTokenInValid, Data = false });
            }

            // Yields the email and Identity reset token that SendForgotPasswordEmail packed.
            var decryptedModel = JsonConvert.DeserializeObject<ForgotPasswordTokenVM>(decryptedData);

            if (decryptedModel == null)
                return BadRequest(new ResponseModel { StatusCode = 400, Title = Data.Utility.Constants.ExceptionErrors.ResetPasswordTokenInValid, Data = false });

            var user = await _userManager.FindByEmailAsync(decryptedModel.Email);

            // An email that matches no account gets the same 200 success shape as a real reset.
            if (user == null)
                return Ok(new ResponseModel { StatusCode = 200, Title = string.Empty, Data = true });

            // The Identity reset token must belong to this user and still be valid for the
            // password to change.
            var result = await _userManager.ResetPasswordAsync(user, decryptedModel.Token, model.Password);
            if (result.Succeeded)
            {
                // An unconfirmed account is confirmed by making a confirmation token and using it
                // at once. It is made after the reset, which changes the security stamp, so it is
                // checked against the current stamp.
                if (!user.EmailConfirmed)
                {
                    var token = await _userManager.GenerateEmailConfirmationTokenAsync(user);
                    await _userManager.ConfirmEmailAsync(user, token);
                }

                // Sends the password-changed notice before the success response.
                await SendResetPasswordEmail(user);
                return Ok(new ResponseModel { StatusCode = 200, Title = "Your password has been updated successfully", Data = true });
            }

            // The token was rejected or the new password failed Identity's rules.
            return BadRequest(new ResponseModel { StatusCode = 400, Title = Data.Utility.Constants.ExceptionErrors.ResetPasswordFailed, Data = false });
        }


        /// <summary>
        /// Generate two factor authentication OTP
        /// </summary>
        /// <param name="type">Enum parameter 1- Email, 2- Phone</param>
        /// <returns>Return status message</returns>
        /// <response code="400">OTP generation failed</response>
        /// <response code="200">Return success message</response>
        [HttpGet]
        [Route("generate/two-factor/{type:int}")]
        public async Task<IActionResult> GenerateTwoFactorOTP([FromRoute] int type)
        {
            // Type must be a defined value of TwoFactorAuthenticationTypes; the docs give 1 for
            // email and 2 for phone.
            if (!Enum.IsDefined(typeof(TwoFactorAuthenticationTypes), type))
                return BadRequest(new ResponseModel { StatusCode = 400, Title = Data.Utility.Constants.ExceptionErrors.InvalidInputData, Errors = Data.Utility.Constants.ExceptionErrors.InvalidInputData });

            // The Include loads the two-factor record with the user, so an existing record is
            // updated in place.
            var user = await _userManager.Users.Include(u => u.UserTwoFactorAuth).FirstOrDefaultAsync(u => u.Id == UserId);

            if (user != null)
            {
                // A user with no record gets a new one, which is saved by
                // AddOrUpdateTwoFactorAuth.
                var twoFactor = user.UserTwoFactorAuth ?? new UserTwoFactorAuth();

                // Type 1 replaces the email OTP. Any other valid type replaces the phone OTP. No
                // expiry is set here.
                if (type == 1)
                {
                    twoFactor.EmailOTP = GeneralHelper.GenerateRandomNumericNumbers(6);
                }
                else
                {
                    twoFactor.PhoneOTP = GeneralHelper.GenerateRandomNumericNumbers(6);
                }

                // A positive id is taken to mean the record was saved. The user is then linked to
                // it.
                var twoFactorId = await _authService.AddOrUpdateTwoFactorAuth(twoFactor);
                if (twoFactorId > 0)
                {
                    user.UserTwoFactorAuthId = twoFactorId;
                    var result = await _userManager.UpdateAsync(user);
                    if (result.Succeeded)
                    {
                        // The email is sent only when the user's two-factor record holds an
                        // EmailOTP. Nothing in this method sends PhoneOTP.
                        await SendEmailTwoFactorAuthentication(user);
                        return Ok(new ResponseModel { StatusCode = 200, Title = "Kindly verify the OTP for two-factor authentication", Data = true });
                    }
                }
            }

            // Every failure path, including a failed save or update, reports UserNotFound.
            return BadRequest(new ResponseModel { StatusCode = 400, Title = Data.Utility.Constants.ExceptionErrors.UserNotFound, Errors = Data.Utility.Constants.ExceptionErrors.UserNotFound });
        }


        /// <summary>
        /// Verify Two factor authentication OTP
        /// </summary>
        /// <param name="type">Enum parameter 1- Email, 2- Phone</param>
        /// <param name="isEnable">Enable or disable two-factor authentication</param>
        /// <returns>Return status message</returns>
        /// <response code="400">Two-factor verification failed</response>
        /// <response code="200">Return success message</response>
        [HttpGet]
        [Route("profile/verify/two-factor/{type:int}/{isEnable:bool}")]
        public async Task<IActionResult> VerifyTwoFactor([FromRoute] bool isEnable, [FromRoute] int type, [FromQuery] string otp)
        {
            // Accepts the same type values as GenerateTwoFactorOTP.
            if (!Enum.IsDefined(typeof(TwoFactorAuthenticationTypes), type))
                return BadRequest(new ResponseModel { StatusCode = 400, Title = Data.Utility.Constants.ExceptionErrors.InvalidInputData, Errors = Data.Utility.Constants.ExceptionErrors.InvalidInputData });

            // Loads the two-factor record with the user so the OTP can be compared and cleared.
            var user = await _userManager.Users.Include(u => u.UserTwoFactorAuth).FirstOrDefaultAsync(u => u.Id == UserId);

            if (user != null)
            {
                // With no record, no OTP was ever generated, and the request falls through to "Two
                // Factor is not active".
                if (user.UserTwoFactorAuth is var twoFactorAuth && twoFactorAuth != null)
                {
                    if (type == 1)
                    {
                        // The stored OTP must equal the query value exactly. A null or mismatched
                        // OTP returns the invalid-OTP message.
                        if (twoFactorAuth.EmailOTP != null && twoFactorAuth.EmailOTP.Equals(otp))
                        {
                            // On a match, the email flag is set to isEnable and the OTP is cleared
                            // so it cannot be used again.
                            twoFactorAuth.EmailEnable = isEnable;
                            twoFactorAuth.EmailOTP = null;
                        }
                        else
                        {
                            return BadRequest(new ResponseModel { StatusCode = 400, Title = "The OTP provided is invalid. Please try again", Data = true });
                        }
                    }
                    else
                    {
                        // The same rule applies to the phone OTP and the PhoneEnable flag.
                        if (twoFactorAuth.PhoneOTP != null && twoFactorAuth.PhoneOTP.Equals(otp))
                        {
                            twoFactorAuth.PhoneEnable = isEnable;
                            twoFactorAuth.PhoneOTP = null;
                        }
                        else
                        {
                            return BadRequest(new ResponseModel { StatusCode = 400, Title = "The OTP provided is invalid. Please try again", Data = true });
                        }
                    }

                    // The record is saved first, then the user is linked to its id.
                    var twoFactorId = await _authService.AddOrUpdateTwoFactorAuth(twoFactorAuth);
                    user.UserTwoFactorAuthId = twoFactorId;
                    var result = await _userManager.UpdateAsync(user);
                    var status = isEnable ? "enabled" : "disabled";
                    TwoFactorAuthenticationTypes TFtype = (TwoFactorAuthenticationTypes)type;
                    if (result.Succeeded)
                    {
                        // For type 1 the email OTP was just cleared, so no email goes out. For
                        // type 2 an email is sent only if an email OTP is still pending.
                        await SendEmailTwoFactorAuthentication(user);
                        return Ok(new ResponseModel { StatusCode = 200, Title = $"{TFtype} two factor authentication is {status} successfully", Data = true });
                    }
                }

                // Reached when the user has no two-factor record or the user update failed.
                return BadRequest(new ResponseModel { StatusCode = 400, Title = "Two Factor is not active", Errors = "Two Factor is not active" });
            }

            return BadRequest(new ResponseModel { StatusCode = 400, Title = Data.Utility.Constants.ExceptionErrors.UserNotFound, Errors = Data.Utility.Constants.ExceptionErrors.UserNotFound });
        }


        /// <summary>
        /// Login Verify Two factor authentication OTP
        /// </summary>
        /// <param name="vm">token and otp</param>
        /// <param name="type">Enum parameter 1- Email, 2- Phone</param>
        /// <returns>Return status and token</returns>
        /// <response code="400">Two-factor verification failed</response>
        /// <response code="200">Return success message</response>
        [HttpPost]
        [Route("login/verify/two-factor/{type:int}")]
        [AllowAnonymous]
        public async Task<IActionResult> VerifyTwoFactor([FromRoute] int type, TwoFactorAuthVM vm)
        {
            // Anonymous: the caller is known only by the email in the body, after Login returned
            // TwoFactorEnable true.
            if (!Enum.IsDefined(typeof(TwoFactorAuthenticationTypes), type))
                return BadRequest(new ResponseModel { StatusCode = 400, Title = Data.Utility.Constants.ExceptionErrors.InvalidInputData, Errors = Data.Utility.Constants.ExceptionErrors.InvalidInputData });

            var user = await _userManager.FindByEmailAsync(vm.Email);

            if (user == null)
                return BadRequest(new ResponseModel { StatusCode = 400, Title = Data.Utility.Constants.ExceptionErrors.UserNotFound, Errors = Data.Utility.Constants.ExceptionErrors.UserNotFound });

            // The auth service load includes the two-factor record that Login's background job
            // filled.
            var twoFactorAuth = (await _authService.GetUser(user.Id)).UserTwoFactorAuth;
            if (twoFactorAuth != null)
            {
                // Email path: an expired OTP is cleared and saved, so a retry with the same code
                // falls to the final else and again reads "OTP has been expired".
                if (type == 1 && !string.IsNullOrEmpty(twoFactorAuth.EmailOTP))
                {
                    if (twoFactorAuth.EmailOTPExpiry.HasValue)
                    {
                        if (twoFactorAuth.EmailOTPExpiry.Value < DateTime.UtcNow)
                        {
                            twoFactorAuth.EmailOTP = null;
                            await _authService.AddOrUpdateTwoFactorAuth(twoFactorAuth);
                            return BadRequest(new ResponseModel { StatusCode = 400, Title = "OTP has been expired", Errors = "OTP has been expired" });
                        }
                    }

                    // Exact, case-sensitive match against the submitted OTP.
                    if (!twoFactorAuth.EmailOTP.Equals(vm.OTP))
                    {
                        return BadRequest(new ResponseModel { StatusCode = 400, Title = Data.Utility.Constants.ExceptionErrors.InvalidOTP, Errors = Data.Utility.Constants.ExceptionErrors.InvalidOTP });
                    }
                }
                else if (type == 2 && !string.IsNullOrEmpty(twoFactorAuth.PhoneOTP))
                {
                    // Phone path: an expired OTP returns the expired message but is left stored.
                    if (twoFactorAuth.PhoneOTPExpiry.HasValue)
                    {
                        if (twoFactorAuth.PhoneOTPExpiry.Value < DateTime.UtcNow)
                        {
                            return BadRequest(new ResponseModel { StatusCode = 400, Title = "OTP has been expired", Errors = "OTP has been expired" });
                        }
                    }

                    if (!twoFactorAuth.PhoneOTP.Equals(vm.OTP))
                    {
                        return BadRequest(new ResponseModel { StatusCode = 400, Title = Data.Utility.Constants.ExceptionErrors.InvalidOTP, Errors = Data.Utility.Constants.ExceptionErrors.InvalidOTP });
                    }
                }
                else
                {
                    // Reached when the requested type has no pending OTP. For example, type 1 with
                    // EmailOTP already cleared.
                    return BadRequest(new ResponseModel { StatusCode = 400, Title = "OTP has been expired", Errors = "OTP has been expired" });
                }

                // The used OTP is cleared so the same code cannot log in twice.
                if (type == 1)
                {
                    twoFactorAuth.EmailOTP = null;
                }

                if (type == 2)
                {
                    twoFactorAuth.PhoneOTP = null;
                }

                // Saves the cleared record and links it to the user before the token is issued.
                var twoFactorId = await _authService.AddOrUpdateTwoFactorAuth(twoFactorAuth);
                user.UserTwoFactorAuthId = twoFactorId;
                await _userManager.UpdateAsync(user);

                // The new-login notice is sent only once the OTP check has passed, with the
                // User-Agent captured now for the job.
                if (user.NotificationByEmail)
                {
                    var userAgent = (string)_httpContextAccessor.HttpContext.Request.Headers["User-Agent"];
                    _backgroundJobClient.Enqueue(() => SendLoginEmail(user.Id, userAgent));
                }


                // The JWT is returned directly as Data. Login instead wraps it in an object with
                // TwoFactorEnable.
                var token = await _jwtService.GetJwt(user.Id);
                return Ok(new ResponseModel { StatusCode = 200, Title = $"{(TwoFactorAuthenticationTypes)type} two factor authentication is verified successfully", Data = token });
            }
            return BadRequest(new ResponseModel { StatusCode = 400, Title = "Two Factor is not enabled", Errors = "Two Factor is not enabled" });
        }

        /// <summary>
        /// Enable or disable notifications by email or mobile
        /// </summary>
        /// <param name="type">1. Email, 2. Mobile</param>
        /// <param name="isEnable"></param>
        /// <returns>Return Status Message</returns>
        /// <response code="400">Notification update failed</response>
        /// <response code="200">Notification updated successfully</response>
        [HttpGet]
        [Route("notificationBy/{type:int}/{isEnable:bool}")]
        public async Task<IActionResult> EnableNotificationBy([FromRoute] bool isEnable, [FromRoute] int type)
        {
            // Type is checked against the two-factor enum: 1 sets email notifications, any other
            // valid value sets mobile.
            if (!Enum.IsDefined(typeof(TwoFactorAuthenticationTypes), type))
                return BadRequest(new ResponseModel { StatusCode = 400, Title = Data.Utility.Constants.ExceptionErrors.InvalidInputData, Errors = Data.Utility.Constants.ExceptionErrors.InvalidInputData });

            var user = await _userManager.FindByIdAsync(UserId);

            if (user != null)
            {
                if (type == 1)
                {
                    user.NotificationByEmail = isEnable;
                }
                else
                {
                    user.NotificationByMobile = isEnable;
                }

                // Only the chosen preference changes. The other flag is saved unchanged.
                var result = await _userManager.UpdateAsync(user);
                var status = isEnable ? "enabled" : "disabled";

                // The enum name fills the message, e.g. "Notification by <type name> is enabled
                // successfully".
                TwoFactorAuthenticationTypes TFtype = (TwoFactorAuthenticationTypes)type;

                if (result.Succeeded)
                {
                    return Ok(new ResponseModel { StatusCode = 200, Title = $"Notification by {TFtype} is {status} successfully", Data = result.Succeeded });
                }

                // A failed update reports the same UserNotFound text as a missing user.
                return BadRequest(new ResponseModel { StatusCode = 400, Title = Data.Utility.Constants.ExceptionErrors.UserNotFound, Errors = Data.Utility.Constants.ExceptionErrors.UserNotFound });
            }

            return BadRequest(new ResponseModel { StatusCode = 400, Title = Data.Utility.Constants.ExceptionErrors.UserNotFound, Errors = Data.Utility.Constants.ExceptionErrors.UserNotFound });
        }



        /// <summary>
        /// Check whether the email address of a user is confirmed
        /// </summary>
        /// <param name="email">Email address</param>
        /// <returns>Return confirmation status</returns>
        /// <response code="400">Email missing or user not found</response>
        /// <response code="200">Return confirmation status</response>
        [HttpGet]
        [Route("isEmailConfirmed")]
        [AllowAnonymous]
        public async Task<IActionResult> IsEmailConfirmed([FromQuery] string email)
        {
            // An empty or missing email is rejected before any lookup.
            if (string.IsNullOrEmpty(email))
                return BadRequest(new ResponseModel { StatusCode = 400, Errors = "Please provide email" });

            var user = await _userManager.FindByEmailAsync(email);
            if (user == null)
                return BadRequest(new ResponseModel { StatusCode = 400, Errors = "User not found" });

            // Identity's stored EmailConfirmed flag.
            var isEmailConfirmed = await _userManager.IsEmailConfirmedAsync(user);

            // Invited users are always reported as unconfirmed, whatever the flag says, until
            // InvitationAccept makes them Active.
            isEmailConfirmed = user?.Status != (int)UserStatus.Invited ? isEmailConfirmed : false;

            return Ok(new ResponseModel { StatusCode = 200, Data = isEmailConfirmed });
        }

        #region Private Methods

        /// <summary>
        /// Job queued by Login: saves the OTP record passed in through the job, updates the user,
        /// then emails the OTP. A user deleted before the job runs ends it quietly.
        /// </summary>
        [NonAction]
        public async Task SetTwoFactorAuth(string userId, UserTwoFactorAuth userTwoFactorAuth)
        {
            var user = await _userManager.FindByIdAsync(userId);

            if (user == null)
                return;

            await _authService.AddOrUpdateTwoFactorAuth(userTwoFactorAuth);

            await _userManager.UpdateAsync(user);
            await SendEmailTwoFactorAuthentication(user);

        }

        /// <summary>
        /// Job queued by Register: seeds the default survey questions for the new tenant, then
        /// sends the confirmation email. A missing user ends the job before either step.
        /// </summary>
        [NonAction]
        public async Task SetDefaultSettingsOnRegister(string userId, Guid newTenantId)
        {
            var user = await _userManager.FindByIdAsync(userId);

            if (user == null)
                return;
            await _questionService.AddDefaultSurveyQuestions(newTenantId);

            await SendEmailConfirmation(user);
        }

        /// <summary>
        /// Builds a JWT signed with HMAC-SHA256 from configuration. The claims are id, email, full
        /// name, first role, parent id, owner id, parent's first role and timezone. A missing
        /// ExpireDays converts to 0, so such a token expires at once.
        /// </summary>
        [NonAction]
        public async Task<string> GenerateJwtToken(User user)
        {
            // A missing key becomes an empty string, and its ASCII bytes become the signing key.
            var key = _config["Jwt:Key"] ?? "";
            var expiryDays = Convert.ToDouble(_config["Jwt:ExpireDays"]);
            var issuer = _config["Jwt:Issuer"];
            var audience = _config["Jwt:Audience"];

            var tokenHandler = new JwtSecurityTokenHandler();
            var keyBytes = Encoding.ASCII.GetBytes(key);

            var rolesOfUser = await _userManager.GetRolesAsync(user);
            // Only the first role goes into the Role claim. A user with no roles gets an empty
            // one.
            var roleName = rolesOfUser.Any() ? rolesOfUser.FirstOrDefault() : "";

            var parentRoleName = string.Empty;
            // Users without settings get "UTC".
            var timezone = user.Settings != null ? user.Settings.Timezone : "UTC";

            // For sub-users, the parent's first role is added so the role can be told apart
            // without another lookup.
            if (user.ParentId != null)
            {
                var parentUser = await _userManager.FindByIdAsync(user.ParentId);

                if (parentUser != null)
                {
                    var parentRoleList = await _userManager.GetRolesAsync(parentUser);

                    if (parentRoleList.Any())
                    {
                        parentRoleName = parentRoleList.FirstOrDefault();
                    }
                }
            }


            // The custom urn claims are always present. Missing values are sent as empty strings.
            var tokenDescriptor = new SecurityTokenDescriptor
            {
                Subject = new ClaimsIdentity(new[]
                {
                    new Claim(ClaimTypes.NameIdentifier, user.Id),
                    new Claim(ClaimTypes.Email, user.Email ?? string.Empty),
                    new Claim(ClaimTypes.Name, user.FirstName + " " + (user.LastName ?? string.Empty)),
                    new Claim(ClaimTypes.Role, roleName ?? string.Empty),
                    new Claim("urn:User-ParentId", user.ParentId ?? string.Empty),
                    new Claim("urn:OwnerId", user.AdminId ?? string.Empty),
                    new Claim("urn:ParentRoleName", parentRoleName ?? string.Empty),
                    new Claim("urn:Timezone", timezone),
                }),
                Expires = DateTime.UtcNow.AddDays(expiryDays),
                SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(keyBytes), SecurityAlgorithms.HmacSha256Signature),
                Issuer = issuer,
                Audience = audience
            };

            // Serializes the signed token to its compact string form.
            var token = tokenHandler.CreateToken(tokenDescriptor);
            return tokenHandler.WriteToken(token);
        }

        /// <summary>
        /// Checks a token against the same key and issuer as GenerateJwtToken, with lifetime
        /// enforced and no clock skew. After a valid signature, the header algorithm must also be
        /// HMAC-SHA256 or the token is refused.
        /// </summary>
        private ClaimsPrincipal ValidateToken(string token)
        {
            var key = _config["Jwt:Key"] ?? "";
            // Read for symmetry with GenerateJwtToken. Lifetime is checked from the token's own
            // expiry.
            var expiryDays = Convert.ToDouble(_config["Jwt:ExpireDays"]);
            var issuer = _config["Jwt:Issuer"];
            var audience = _config["Jwt:Audience"];

            var tokenHandler = new JwtSecurityTokenHandler();
            var keyBytes = Encoding.ASCII.GetBytes(key);

            var tokenValidationParameters = new TokenValidationParameters
            {
                ValidateIssuer = true,
                ValidateIssuerSigningKey = true,
                ValidateLifetime = true,
                ValidIssuer = issuer,
                IssuerSigningKey = new SymmetricSecurityKey(keyBytes),
                ClockSkew = TimeSpan.Zero
            };

            try
            {
                // Throws on a bad signature, wrong issuer or expired lifetime, and the catch below
                // rethrows.
                var principal = tokenHandler.ValidateToken(token, tokenValidationParameters, out var validatedToken);

                // A token of another kind, or one signed with another algorithm, is turned down
                // even though its signature was accepted.
                if (!(validatedToken is JwtSecurityToken jwtSecurityToken) || !jwtSecurityToken.Header.Alg.Equals(SecurityAlgorithms.HmacSha256, StringComparison.InvariantCultureIgnoreCase))
                {
                    throw new SecurityTokenException("Invalid token");
                }

                return principal;
            }
            catch (Exception ex)
            {
                // Logs the reason to the console, then rethrows the original exception to the
                // caller.
                Console.WriteLine("Token validation failed: " + ex.Message);
                // Handle token validation failure
                throw;
            }
        }

        /// <summary>
        /// Each call makes a new Identity confirmation token, packs it with the email as JSON,
        /// encrypts it, and emails a verify-account link under AppBaseUrl.
        /// </summary>
        [NonAction]
        public async Task SendEmailConfirmation(User user)
        {
            var token = await _userManager.GenerateEmailConfirmationTokenAsync(user);

            // Same JSON shape that EmailConfirmation deserializes.
            var tokenModel = JsonConvert.SerializeObject(new ForgotPasswordTokenVM
            {
                Email = user?.Email ?? string.Empty,
                Token = token
            });

            // EmailConfirmation reverses this with EncryptionHelper.Decrypt after unescaping.
            var encryptedData = Data.Utility.Helpers.EncryptionHelper.Encrypt(tokenModel);

            var resetTokenUrl = $"{_config["AppBaseUrl"]}" + "/auth/verify-account";
            // Escaping keeps characters of the encrypted text from breaking the query string.
            var confirmationUrl = resetTokenUrl + "?token=" + Uri.EscapeDataString(encryptedData);

            // The template gets the asset base URL, the user's full name and the link.
            var payload = new Dictionary<string, string>() {
                { "apiUrl", $"{_config["ApiBaseUrl"]}" + "/EmailTemplates"},
                { "userName", (user?.FirstName ?? string.Empty) +" "+ (user?.LastName ?? string.Empty) },
                { "href", confirmationUrl}
            };

            // The template is loaded from wwwroot/EmailTemplates under the content root.
            await _emailService.Send(new Models.Dto.EmailTemplateData(
                    subject: "Email Confirmation",
                    to: user?.Email ?? string.Empty,
                    rootPath: Path.Combine(_hostEnvironment.ContentRootPath, "wwwroot", "EmailTemplates"),
                    templateName: "verifyaccount.html",
                    payload: payload
                ), null);
        }

        /// <summary>
        /// Id-based overload for Hangfire jobs, which pass only the user id. A missing user sends
        /// nothing.
        /// </summary>
        [NonAction]
        public async Task SendEmailConfirmation(string userId)
        {
            var user = await _userManager.FindByIdAsync(userId);

            if (user == null)
                return;

            await SendEmailConfirmation(user);
        }

        /// <summary>
        /// Same packing as the confirmation email but with a password-reset token. ResetPassword
        /// decrypts it, and the link points to /auth/reset-password under AppBaseUrl.
        /// </summary>
        private async Task SendForgotPasswordEmail(User user)
        {
            var token = await _userManager.GeneratePasswordResetTokenAsync(user);

            var tokenModel = JsonConvert.SerializeObject(new ForgotPasswordTokenVM
            {
                Email = user.Email ?? string.Empty,
                Token = token
            });

            var encryptedData = Data.Utility.Helpers.EncryptionHelper.Encrypt(tokenModel);

            var resetTokenUrl = $"{_config["AppBaseUrl"]}" + "/auth/reset-password";
            var confirmationUrl = resetTokenUrl + "?token=" + Uri.EscapeDataString(encryptedData);

            var payload = new Dictionary<string, string>() {
                { "apiUrl", $"{_config["ApiBaseUrl"]}" + "/EmailTemplates"},
                { "userName", user.FirstName +" "+user.LastName },
                { "href", confirmationUrl}
            };

            await _emailService.Send(new Models.Dto.EmailTemplateData(
                    subject: "Reset Password",
                    to: user.Email ?? string.Empty,
                    rootPath: Path.Combine(_hostEnvironment.ContentRootPath, "wwwroot", "EmailTemplates"),
                    templateName: "reset-password.html",
                    payload: payload
                ), null);
        }

        /// <summary>
        /// Sent after a successful reset, with a link to the app's login page.
        /// </summary>
        private async Task SendResetPasswordEmail(User user)
        {

            var myProfilePath = $"{_config["AppBaseUrl"]}" + "/auth/login";
            var myProfile = myProfilePath ?? "";

            var payload = new Dictionary<string, string>
            {
                { "apiUrl", $"{_config["ApiBaseUrl"]}" + "/EmailTemplates"},
                { "userName",  user.FirstName +" "+user.LastName },
                { "href", myProfile}
            };

            await _emailService.Send(new Models.Dto.EmailTemplateData(
                    subject: "Password reset",
                    to: user.Email ?? string.Empty,
                    rootPath: Path.Combine(_hostEnvironment.ContentRootPath, "wwwroot", "EmailTemplates"),
                    templateName: "password-reset.html",
                    payload: payload
                ), null);
        }

        /// <summary>
        /// Emails the pending email OTP from the user's loaded two-factor record. A missing record
        /// or an empty OTP sends nothing.
        /// </summary>
        private async Task SendEmailTwoFactorAuthentication(User user)
        {
            var twoFactor = user.UserTwoFactorAuth;

            if (twoFactor == null || string.IsNullOrEmpty(twoFactor.EmailOTP))
                return;

            var payload = new Dictionary<string, string>
            {
                { "apiUrl", $"{_config["ApiBaseUrl"]}" + "/EmailTemplates"},
                { "userName",  user.FirstName +" "+user.LastName },
                { "otp", twoFactor.EmailOTP}
            };

            await _emailService.Send(new Models.Dto.EmailTemplateData(
                    subject: "Email Two Factor Authentication OTP",
                    to: user.Email ?? string.Empty,
                    rootPath: Path.Combine(_hostEnvironment.ContentRootPath, "wwwroot", "EmailTemplates"),
                    templateName: "twoFactor-auth.html",
                    payload: payload
                ), null);
        }

        /// <summary>
        /// Job queued on successful login. Parses the User-Agent for browser and OS families,
        /// guesses the device type, and formats the login time in the user's own timezone and
        /// formats.
        /// </summary>
        [NonAction]
        public async Task SendLoginEmail(string userId, string userAgent)
        {
            var user = await _userManager.FindByIdAsync(userId);

            if (user == null)
                return;

            // Parses with UAParser's default rules, so unknown agents still yield family names.
            var parser = Parser.GetDefault();
            ClientInfo info = parser.Parse(userAgent);

            var os = info.OS.Family;
            var browser = info.UA.Family;
            var device = string.Empty;

            // The tests run in order and the first match wins. An agent containing both "Android"
            // and "Tablet" is called Mobile, and anything unmatched is Desktop.
            if (userAgent.Contains("Mobile") || userAgent.Contains("Android") || userAgent.Contains("iPhone"))
            {
                device = "Mobile";
            }
            else if (userAgent.Contains("Tablet") || userAgent.Contains("iPad"))
            {
                device = "Tablet";
            }
            else if (userAgent.Contains("SmartTV") || userAgent.Contains("AppleTV") || userAgent.Contains("Nintendo"))
            {
                device = "TV/Gaming Console";
            }
            else
            {
                device = "Desktop";
            }

            //get loggin time as local timezone
            var userSetting = await _settingService.Get(user.Id);

            // loginTime is the current UTC time converted to the saved timezone, formatted with
            // DateFormat, a space, then TimeFormat. browser is the browser family, a slash, then
            // the OS family.
            var payload = new Dictionary<string, string>
            {
                { "apiUrl", $"{_config["ApiBaseUrl"]}" + "/EmailTemplates"},
                { "appUrl", $"{_config["AppBaseUrl"]}" ?? ""},
                { "userName",  user.FirstName +" "+user.LastName },
                { "loginTime", TimeZoneConverter.ConvertToTimezone(DateTime.UtcNow, userSetting.Timezone).ToString($"{userSetting.DateFormat} {userSetting.TimeFormat}") ?? ""},
                { "device", device ?? ""},
                { "browser", browser + "/"+os},
                { "ResetPasswordURL", $"{_config["AppBaseUrl"]}" + "/profile"},

            };

            // Sent with the new-login template to the user's email address.
            await _emailService.Send(new Models.Dto.EmailTemplateData(
                    subject: "New Login Detected",
                    to: user.Email ?? string.Empty,
                    rootPath: Path.Combine(_hostEnvironment.ContentRootPath, "wwwroot", "EmailTemplates"),
                    templateName: "new-login.html",
                    payload: payload
                ), null);
        }
        #endregion

    }
}
