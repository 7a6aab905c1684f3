/*
 * Exposes team management under api/teams, where team members are Identity users whose ParentId
 * equals the caller's UserIdOrParentId. KPIs and the paged listing go to the team service, and the
 * other actions edit, invite, re-invite and delete members directly through UserManager. Inviting
 * takes two steps. Invite creates a Pending user, and SendInviteEmail mails a link whose token is
 * an encrypted JSON holding the user's email and an Identity password-reset token.
 * InvitationAccept, open to anonymous callers, decrypts that token, sets the password and
 * activates the account.
 */
using Data.Services.Contract;
using static Data.Utility.Constants;
using Data.Utility.Helpers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Models;
using Models.DB.Roles;
using Models.DB.Users;
using Models.Dto;
using Models.Dto.Roles;
using Models.VM;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace TallaNo.Controllers
{
    /// <summary>
    /// Every action requires an authenticated caller except InvitationAccept, which opts out with
    /// AllowAnonymous because the invitee has no usable password yet.
    /// </summary>
    [Route("api/teams")]
    [Authorize]
    public class TeamController : BaseController
    {
        private readonly ITeamService teamService;
        private readonly IHostEnvironment hostEnvironment;
        private readonly RoleManager<Role> roleManager;
        private readonly UserManager<User> userManager;
        private readonly INotificationService notificationService;
        private readonly IEmailService emailServices;
        private readonly IRoleService roleService;
        /// <summary>
        /// Read for InviteUserPassword when creating invitees and for AppBaseUrl and ApiBaseUrl
        /// when building the invitation mail.
        /// </summary>
        private readonly IConfiguration configuration;

        public TeamController(
            ITeamService teamService,
            IHostEnvironment hostEnvironment,
            RoleManager<Role> roleManager,
            UserManager<User> userManager,
            INotificationService notificationService,
            IEmailService emailServices,
            IRoleService roleService,
            IConfiguration configuration
            )
        {
            this.teamService = teamService;
            this.hostEnvironment = hostEnvironment;
            this.roleManager = roleManager;
            this.userManager = userManager;
            this.notificationService = notificationService;
            this.emailServices = emailServices;
            this.roleService = roleService;
            this.configuration = configuration;
        }
        [HttpGet]
        [Route("kpis")]
        public async Task<IActionResult> GetKPIs()
        {
            // GetKPIs is called synchronously, and its activeTeams and totalTeams values are
            // renamed in the response to filterUserStatus and totalRecords.
            var result = teamService.GetKPIs(TenantId, UserIdOrParentId);
            return Ok(new ResponseModel(200, new { filterUserStatus = result.activeTeams, totalRecords = result.totalTeams }));
        }

        [HttpGet]
        [Route("")]
        public async Task<IActionResult> GetAll([FromQuery] SearchPage<TeamSearchFilter> searchPage)
        {
            // The Identity managers are handed to the service along with the caller's id, and the
            // filter and paging are bound from the query string.
            var result = await teamService.GetAll(UserIdOrParentId, userManager, roleManager, searchPage);

            return Ok(new ResponseModel { StatusCode = 200, Data = result });
        }

        [HttpPut]
        [Route("{id}")]
        public async Task<IActionResult> Update([FromRoute] string id, TeamUserUpdateVM vm)
        {
            if (string.IsNullOrEmpty(id))
            {
                return BadRequest(new ResponseModel { StatusCode = 400, Title = ExceptionErrors.InvalidInputData });
            }

            var user = await userManager.FindByIdAsync(id);

            // A member belongs to the caller only when its ParentId matches UserIdOrParentId, so
            // ids of users from other accounts are reported as not found.
            if (user == null || user.ParentId != UserIdOrParentId)
            {
                return BadRequest(new ResponseModel { StatusCode = 400, Title = ExceptionErrors.UserNotFound });
            }
            // A blank or whitespace-only first name stops the request before anything is saved;
            // the HTTP status is 200 and the 400 appears only in the body's StatusCode.
            if (!string.IsNullOrEmpty(vm.FirstName) && !string.IsNullOrWhiteSpace(vm.FirstName))
            {
                user.FirstName = vm.FirstName;
            }
            else
            {
                return Ok(new ResponseModel { StatusCode = 400, Errors = "First name cannot be empty" });
            }
            if (!string.IsNullOrEmpty(vm.LastName) && !string.IsNullOrWhiteSpace(vm.LastName))
            {
                user.LastName = vm.LastName;
            }
            else
            {
                return Ok(new ResponseModel { StatusCode = 400, Errors = "Last name cannot be empty" });
            }

            // The new names are saved here, and the role checks that follow run after this save
            // and do not undo it.
            var updateRes = await userManager.UpdateAsync(user);

            // The role id is resolved within the caller's scope, and a role not found there yields
            // InvalidRole.
            var role = await roleService.GetRoleNameById(vm.RoleId, UserIdOrParentId);
            if (role == null)
            {
                return BadRequest(new ResponseModel { StatusCode = 400, Title = ExceptionErrors.InvalidRole, Data = false });
            }


            var roleNames = await userManager.GetRolesAsync(user);
            // Roles are swapped when the user has none or holds any role with a different name.
            // For example, with chosen role Manager, current roles [Manager] are kept, while
            // [Manager, Staff] or [] lead to removing all current roles and adding Manager.
            if (!roleNames.Any() || roleNames.Any(x => !x.Equals(role.Name)))
            {
                var result = await userManager.RemoveFromRolesAsync(user, roleNames);
                // The chosen role is added only if removing the old roles succeeded, and the
                // response below reflects updateRes from the name update, not these role calls.
                if (result.Succeeded && !string.IsNullOrEmpty(role.Name))
                {
                    result = await userManager.AddToRoleAsync(user, role.Name);
                }
            }

            if (!updateRes.Succeeded)
            {
                return BadRequest(new ResponseModel { StatusCode = 400, Title = ExceptionErrors.InvalidRole, Data = false });
            }
            return Ok(new ResponseModel { StatusCode = 200, Title = "Team member updated successfully" });

        }

        [HttpPost]
        [Route("invite")]
        public async Task<IActionResult> Invite(InviteTeamVM vm)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(new ResponseModel { StatusCode = 400, Title = ExceptionErrors.InvalidInputData, Data = ModelState });
            }
            // The address must be unused by any user at all, since it also becomes the new
            // account's UserName.
            User? existedUser = await userManager.FindByEmailAsync(vm.Email);
            if (existedUser != null)
            {
                return BadRequest(new ResponseModel { StatusCode = 400, Title = "Email already exist" });
            }

            RolesWithDisplayNameDto? role = await roleService.GetRoleNameById(vm.RoleId, UserIdOrParentId);

            if (role == null)
            {
                return BadRequest(new ResponseModel { StatusCode = 400, Title = ExceptionErrors.InvalidRole, Errors = ExceptionErrors.InvalidRole });
            }
            // The invitee starts pre-confirmed and approved but Pending, the only status
            // InvitationAccept will activate; ParentId, AdminId and TenantId tie the account to
            // the inviter.
            var user = new User
            {
                UserName = vm.Email,
                Email = vm.Email,
                FirstName = vm.FirstName,
                LastName = vm.LastName,
                EmailConfirmed = true,
                Status = (int)UserStatus.Pending,
                SuperAdminApprovalStatus = (int)SuperAdminApprovalStatus.Approved,
                ParentId = UserIdOrParentId,
                AdminId = AdminId,
                TenantId = TenantId
            };

            // The account is created with the password from the InviteUserPassword setting, and
            // the invitee later sets their own through the reset token in the emailed link.
            var defaultPassword = configuration["InviteUserPassword"] ?? "";
            var result = await userManager.CreateAsync(user, defaultPassword);

            // Once the user exists, the email goes out even if adding the role then fails, in
            // which case the reply is InvalidRole while the created user remains.
            if (result.Succeeded && !string.IsNullOrEmpty(role.Name))
            {
                var res = await userManager.AddToRoleAsync(user, role.Name);
                // The inherited UserName of the caller is shown in the mail as the inviter.
                await SendInviteEmail(user, role.DisplayName ?? string.Empty, UserName);
                return !res.Succeeded
                    ? (IActionResult)BadRequest(new ResponseModel { StatusCode = 400, Title = ExceptionErrors.InvalidRole, Errors = ExceptionErrors.InvalidRole })
                    : (IActionResult)Ok(new ResponseModel { StatusCode = 200, Title = $"{vm.FirstName ?? string.Empty} {vm.LastName ?? string.Empty} has been successfully invited as {role.DisplayName}" });
            }

            // Reached when CreateAsync fails, for example when Identity password or user rules
            // reject the input, and its errors are mapped into Errors.
            return BadRequest(new ResponseModel { StatusCode = 400, Title = ExceptionErrors.TeamIsNotAdded, Errors = CustomValidationModelBinding.IdentityValidationModelBinding(result) });
        }

        [HttpPost]
        [Route("invitation-accept")]
        [AllowAnonymous]
        public async Task<IActionResult> InvitationAccept(InvitationAcceptedVM vm)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(new ResponseModel { StatusCode = 400, Data = ModelState });
            }
            if (string.IsNullOrEmpty(vm.Token))
            {
                return BadRequest(new ResponseModel { StatusCode = 400, Title = ExceptionErrors.TokenInValid, Errors = ExceptionErrors.TokenInValid });
            }
            var resetPasswordToken = string.Empty;
            try
            {
                // This reverses SendInviteEmail: the value is unescaped and then decrypted back
                // into JSON, and any exception while decrypting is reported as an invalid reset
                // token.
                resetPasswordToken = EncryptionHelper.Decrypt(Uri.UnescapeDataString(vm.Token));
            }
            catch (Exception)
            {
                return BadRequest(new ResponseModel { StatusCode = 400, Title = ExceptionErrors.ResetPasswordTokenInValid, Data = false });
            }

            // Deserializing can yield null, and both that case and a payload without a reset token
            // give TokenInValid.
            var decryptObj = JsonConvert.DeserializeObject<ForgotPasswordTokenVM>(resetPasswordToken);

            if (decryptObj == null || string.IsNullOrEmpty(decryptObj.Token))
            {
                return BadRequest(new ResponseModel { StatusCode = 400, Title = ExceptionErrors.TokenInValid, Errors = ExceptionErrors.TokenInValid });
            }

            // The user is looked up by the email inside the decrypted payload rather than by a
            // field the client sends in clear.
            var user = await userManager.FindByEmailAsync(decryptObj.Email);

            if (user == null)
            {
                // This branch returns the bare error text rather than a ResponseModel.
                return BadRequest(ExceptionErrors.UserNotFound);
            }
            // Only Pending accounts can accept. Active gets its own message, and any other status
            // is named by casting it back to the UserStatus enum.
            if (user.Status == (int)UserStatus.Active)
            {
                return BadRequest(new ResponseModel { StatusCode = 400, Title = "Your account already active", Errors = "Your account already active" });
            }
            else if (user.Status != (int)UserStatus.Pending)
            {
                return BadRequest(new ResponseModel { StatusCode = 400, Title = $"Your account has been {(UserStatus)user.Status}", Errors = $"Your account has been {(UserStatus)user.Status}" });
            }

            // Identity checks the reset token for this user and applies its password rules, and a
            // failure ends in InvitationIsNotAccepted.
            var result = await userManager.ResetPasswordAsync(user, decryptObj.Token, vm.Password);

            if (result.Succeeded)
            {
                // The account is activated only after the password has been set, so a failed reset
                // leaves it Pending and the accept step can be retried.
                user.Status = (int)UserStatus.Active;
                user.EmailConfirmed = true;
                await userManager.UpdateAsync(user);

                return Ok(new ResponseModel { StatusCode = 200, Title = "Password set successfully", Data = false });
            }


            return BadRequest(new ResponseModel { StatusCode = 400, Title = ExceptionErrors.InvitationIsNotAccepted, Errors = ExceptionErrors.InvitationIsNotAccepted });
        }
        [HttpPost]
        [Route("resend-invite")]
        public async Task<IActionResult> ResendInvite(string Email)
        {
            if (string.IsNullOrEmpty(Email) || string.IsNullOrWhiteSpace(Email))
            {
                return BadRequest(new ResponseModel { StatusCode = 400, Title = ExceptionErrors.InvalidInputData, Errors = ExceptionErrors.InvalidInputData });
            }
            var user = await userManager.FindByEmailAsync(Email);
            if (user == null)
            {
                return BadRequest(new ResponseModel { StatusCode = 400, Title = ExceptionErrors.UserNotFound, Errors = ExceptionErrors.UserNotFound });
            }

            // A user with no ParentId passes this check; otherwise the user must belong to the
            // caller.
            if (user.ParentId != null && !user.ParentId.Equals(UserIdOrParentId))
            {
                return BadRequest(new ResponseModel { StatusCode = 400, Title = ExceptionErrors.UserNotFound, Errors = ExceptionErrors.UserNotFound });
            }


            // The mail shows the display name of the user's first role, and the name stays empty
            // when the user has no roles or the role name is not found.
            var roleNameX = await userManager.GetRolesAsync(user);
            string roleName = string.Empty;
            if (roleNameX != null && roleNameX.Any())
            {
                var role = await roleManager.FindByNameAsync(roleNameX.FirstOrDefault());
                if (role != null)
                {
                    roleName = role.DisplayName;
                }
            }
            // Each send generates a new reset token and builds a new link from it.
            await SendInviteEmail(user, roleName, UserName);

            return Ok(new ResponseModel { StatusCode = 200, Title = "Your invitation email has been successfully resent" });
        }

        [HttpDelete]
        [Route("{id}")]
        public async Task<IActionResult> Delete([FromRoute] string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return BadRequest(new ResponseModel { StatusCode = 400, Data = false, Title = ExceptionErrors.InvalidInputData });
            }

            User? user = await userManager.FindByIdAsync(id);

            // This is the same ownership rule as Update, so only the caller's own members can be
            // deleted.
            if (user == null || user.ParentId != UserIdOrParentId)
            {
                return BadRequest(new ResponseModel { StatusCode = 400, Title = ExceptionErrors.UserNotFound, Errors = ExceptionErrors.UserNotFound });
            }

            // On failure the Identity errors are mapped and placed under Data.Errors.
            var result = await userManager.DeleteAsync(user);
            return !result.Succeeded
                ? (IActionResult)BadRequest(new ResponseModel { StatusCode = 400, Title = ExceptionErrors.DeleteFailed, Data = new { Errors = CustomValidationModelBinding.IdentityValidationModelBinding(result) } })
                : (IActionResult)Ok(new ResponseModel { StatusCode = 200, Title = "Team member has been deleted successfully" });
        }
        /// <summary>
        /// Builds and sends the invitation mail for both Invite and ResendInvite, packing
        /// everything InvitationAccept needs into one encrypted link parameter.
        /// </summary>
        private async Task SendInviteEmail(User user, string roleName, string invitedBy)
        {
            // The reset token is what later lets InvitationAccept set a password without knowing
            // the current one.
            var resetToken = await userManager.GeneratePasswordResetTokenAsync(user);
            // Email and token are serialized together and encrypted as one string, so the single
            // token query value carries both back.
            var encryptToken = EncryptionHelper.Encrypt(JsonConvert.SerializeObject(new ForgotPasswordTokenVM
            {
                Email = (user.Email ?? string.Empty),
                Token = resetToken
            }));

            var resetLink = configuration["AppBaseUrl"] + "/teams/invitation-accept";
            // A plus joins the names because a query string reads it as a space. For example,
            // first name A and last name B give name=A+B.
            var name = user.FirstName + "+" + user.LastName;
            // Only the encrypted token is URL-escaped, while name, email and role are inserted as
            // they are.
            var resetHref = $"{resetLink}?name={name}&email={user.Email}&role={roleName}&token={Uri.EscapeDataString(encryptToken)}";

            // These keys fill the placeholders of the HTML template, and apiUrl points asset
            // references at the API's EmailTemplates path.
            var templateData = new Dictionary<string, string>
            {
                { "apiUrl", configuration["ApiBaseUrl"] + "/EmailTemplates" },
                { "userName", user.FirstName + " " + user.LastName },
                { "href", resetHref },
                { "roleName", roleName },
                { "invitedBy", invitedBy }
            };

            // The template is loaded from wwwroot/EmailTemplates under the content root, using the
            // file setup-profile-teamMember.html.
            var data = new EmailTemplateData(
                    "Invitation to Join TallaNoManagement",
                    user.Email ?? string.Empty,
                    Path.Combine(hostEnvironment.ContentRootPath, "wwwroot", "EmailTemplates"),
                    "setup-profile-teamMember.html",
                    templateData);

            await emailServices.Send(data);
        }
    }
}
