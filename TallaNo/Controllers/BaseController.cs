/*
 * Base API controller that reads the caller's claims into properties such as user id, role,
 * tenant, owner and time zone, and lets subclasses replace one of the caller's stored claims. The
 * getters read the current request's principal each time they are used, and return "" or
 * Guid.Empty when a claim is absent. Only UpdateClaim writes to storage, through the user manager
 * passed to the constructor.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Hangfire;
using Data.Utility;
using Models.DB.Users;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Data.Services.Contract;




namespace TallaNo.Controllers
{
    [EnableCors("AllowAllOrigin")]
    [ApiController]
    public class BaseController : ControllerBase
    {
        /// <summary>
        /// This is null when the parameterless constructor is used. UpdateClaim depends on it, so a
        /// subclass that updates claims must call the second constructor.
        /// </summary>
        private readonly UserManager<User> userManager;

        public BaseController()
        {

        }
        public BaseController(UserManager<User> userManager)
        {
            this.userManager = userManager;
        }


        protected string UserIdOrParentId
        {
            get
            {
                // Entity and admin accounts get their own id. Every other role gets the
                // urn:User-ParentId claim, so their requests resolve to the parent account's id.
                if (User.FindFirst(ClaimTypes.Role)?.Value == Constants.RolesConstant.EntityRole
                    || User.FindFirst(ClaimTypes.Role)?.Value == Constants.RolesConstant.AdminRole)
                    return User.FindFirst(ClaimTypes.NameIdentifier)?.Value ?? "";
                else
                    return User.FindFirst("urn:User-ParentId")?.Value ?? "";

            }
        }
        protected string RoleName
        {
            get
            {
                return User.FindFirst(ClaimTypes.Role)?.Value ?? "";
            }
        }

        protected string ParentRoleName
        {
            get
            {
                return User.FindFirst("urn:ParentRoleName")?.Value ?? "";
            }
        }
        protected string CurrentRole
        {
            get
            {
                // Admin is the fallback whenever neither the user's own role nor the parent role
                // is the entity role. For example, RoleName "x" with no parent role gives admin,
                // and RoleName "x" with parent role entity gives entity.
                if (!RoleName.Equals(Constants.RolesConstant.EntityRole) &&
                  !ParentRoleName.Equals(Constants.RolesConstant.EntityRole))
                {
                    return Constants.RolesConstant.AdminRole;
                }
                return Constants.RolesConstant.EntityRole;
            }
        }

        protected bool IsAdmin
        {
            get
            {
                return RoleName.Equals(Constants.RolesConstant.AdminRole) ||
                    ParentRoleName.Equals(Constants.RolesConstant.AdminRole);
            }
        }

        protected string UserId
        {
            get
            {
                return User.FindFirst(ClaimTypes.NameIdentifier)?.Value ?? "";
            }
        }

        protected string UserName
        {
            get
            {
                return User.FindFirst(ClaimTypes.Name)?.Value ?? "";
            }
        }

        protected Guid TenantId
        {
            get
            {
                // A missing claim gives Guid.Empty. A present value must be a valid GUID string,
                // or Guid.Parse throws FormatException.
                if (User.FindFirst("urn:TenantId")?.Value == null)
                {
                    return Guid.Empty;
                }
                return Guid.Parse(User.FindFirst("urn:TenantId").Value);
            }
        }

        protected string AdminId
        {
            get
            {
                if (User.FindFirst(ClaimTypes.Role)?.Value == Constants.RolesConstant.AdminRole)
                {
                    return User.FindFirst(ClaimTypes.NameIdentifier)?.Value ?? "";
                }
                else
                {
                    return User.FindFirst("urn:OwnerId")?.Value ?? "";
                }
            }
        }
        protected string Timezone
        {
            get
            {
                return User.FindFirst("urn:Timezone")?.Value ?? "";
            }
        }

        protected async Task<bool> UpdateClaim(string key, string value, string valueType = null)
        {
            var user = await userManager.FindByIdAsync(UserId);
            // The old claim is matched by type on the request's principal, not reloaded from
            // storage. If one is found, it is removed from the user before the new claim is added.
            var userClaim = User.Claims.FirstOrDefault(c => c.Type == key);
            if (userClaim != null)
            {
                var result = await userManager.RemoveClaimAsync(user, userClaim);

            }

            var claims = new Claim(key, value);
            if (!string.IsNullOrEmpty(valueType))
            {
                claims = new Claim(key, value, valueType);
            }
            var result2 = await userManager.AddClaimAsync(user, claims);
            // The results of the remove and add calls are not checked, and the method returns true
            // once both have completed.
            return true;
        }
    }
}
