/*
 * Serves role management for authenticated callers under api/roles, with the role service storing
 * and reading roles per owner through the base controller's UserIdOrParentId. Every action returns
 * a ResponseModel whose StatusCode matches the HTTP result, either 200 or 400. Add and update
 * reject a blank name and an empty access list before reaching the service, and add also refuses a
 * name the service reports as already existing for that owner. Delete first loads the role through
 * the Identity role manager, so that an unknown id stops early and the role's display name can be
 * echoed on success.
 */
using Data.Services.Contract;
using Data.Utility;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Models;
using Models.DB.Roles;
using Models.DB.Users;
using Models.Dto;
using Models.Dto.Roles;
using Models.VM;

namespace TallaNo.Controllers
{
    [Route("api/roles")]
    [Authorize]
    public class RoleController : BaseController
    {
        /// <summary>
        /// Role service that does the listing, paging, duplicate check, add, update and delete,
        /// always scoped by the caller's UserIdOrParentId.
        /// </summary>
        private readonly IRoleService roleService;
        /// <summary>
        /// Identity role manager, used here only to load a role by id before deleting it.
        /// </summary>
        private readonly RoleManager<Role> roleManager;

        public RoleController(IRoleService roleService, RoleManager<Role> roleManager)
        {
            this.roleService = roleService;
            this.roleManager = roleManager;
        }
        [HttpGet]
        [Route("access")]
        public IActionResult GetRoleAccesses()
        {
            // For non-admins the loop below renames the entries with Id 3 and 4. It assigns Name
            // directly on the objects that RoleAccessList returns.
            var res = Constants.RoleAccesses.RoleAccessList;
            if (!IsAdmin)
            {
                foreach (var roleAccess in res)
                {
                    if (roleAccess.Id == 3)
                    {
                        roleAccess.Name = "My Referrals";
                    }
                    if (roleAccess.Id == 4)
                    {
                        roleAccess.Name = "Network Directory";
                    }
                }
            }
            return Ok(new ResponseModel
            {
                StatusCode = 200,
                Data = res
            });
        }

        [HttpGet]
        [Route("ddl")]
        public async Task<IActionResult> GetAllRoleList()
        {
            // Dropdown variant that passes only the owner id, with no paging or timezone, unlike
            // GetAll below.
            var result = await roleService.GetAll(UserIdOrParentId);
            return Ok(new ResponseModel
            {
                StatusCode = 200,
                Data = result
            });
        }

        [HttpGet]
        [Route("")]
        public async Task<IActionResult> GetAll([FromQuery] SearchPage<RoleSearchFilter> searchPage)
        {
            // Paged, filtered listing. The timezone is passed along with the owner id and the
            // query-bound search page.
            var result = await roleService.GetAll(UserIdOrParentId, searchPage, Timezone);
            return Ok(new ResponseModel
            {
                StatusCode = 200,
                Data = result
            });
        }

        [HttpPost]
        [Route("")]
        public async Task<IActionResult> AddRole([FromBody] RoleVM role)
        {
            // Rejects a null, empty or whitespace-only name, so a body with Name "   " gets
            // InvalidInputData.
            if (string.IsNullOrEmpty(role.Name) || string.IsNullOrWhiteSpace(role.Name))
                return BadRequest(
                    new ResponseModel
                    {
                        StatusCode = 400,
                        Title = Constants.ExceptionErrors.InvalidInputData
                    });

            // A null RoleAccess passes this check and only an empty collection is rejected:
            // RoleAccess = [] gives 400, while an omitted RoleAccess reaches the service.
            if (role.RoleAccess != null && !role.RoleAccess.Any())
                return BadRequest(
                    new ResponseModel
                    {
                        StatusCode = 400,
                        Title = "PLease select access for role"
                    });

            // Duplicate check by name within the same UserIdOrParentId. It runs synchronously and
            // before the insert.
            var duplicate = roleService.IsExist(role.Name, UserIdOrParentId);

            if (duplicate)
            {
                return BadRequest(
                    new ResponseModel
                    {
                        StatusCode = 400,
                        Title = Constants.ExceptionErrors.RoleAlreadyExist
                    });
            }

            // The service reports success as a bool. False becomes a 400 with
            // AddingDataHasBeenFailed.
            var result = await roleService.AddRole(role, UserIdOrParentId);
            return !result ?
                BadRequest(
                    new ResponseModel
                    {
                        StatusCode = 400,
                        Title = Constants.ExceptionErrors.AddingDataHasBeenFailed
                    })
                :
                Ok(new ResponseModel
                {
                    StatusCode = 200,
                    Title = $"Role {role.Name} successfully added"
                });
        }

        [HttpPut]
        [Route("{id}")]
        public async Task<IActionResult> UpdateRole([FromBody] RoleVM role, [FromRoute] string id)
        {
            // Same name and access checks as AddRole, with no duplicate-name check. Only the body
            // and the owner id are forwarded to the service below; the route id is not.
            if (string.IsNullOrEmpty(role.Name) || string.IsNullOrWhiteSpace(role.Name))
                return BadRequest(
                    new ResponseModel
                    {
                        StatusCode = 400,
                        Title = Constants.ExceptionErrors.InvalidInputData,
                        Errors = Constants.ExceptionErrors.InvalidInputData
                    });

            if (role.RoleAccess != null && !role.RoleAccess.Any())
                return BadRequest(
                    new ResponseModel
                    {
                        StatusCode = 400,
                        Title = "PLease select access for role"
                    });

            var result = await roleService.UpdateRole(role, UserIdOrParentId);
            return !result ?
                BadRequest(
                    new ResponseModel
                    {
                        StatusCode = 400,
                        Title = Constants.ExceptionErrors.UpdatingDataHasBeenFailed,
                        Errors = Constants.ExceptionErrors.UpdatingDataHasBeenFailed
                    })
                :
                Ok(new ResponseModel
                {
                    StatusCode = 200,
                    Title = $"Role {role.Name} successfully updated"
                });
        }

        [HttpDelete]
        [Route("{id}")]
        public async Task<IActionResult> DeleteRole(string id)
        {
            // Rejects a null, empty or whitespace-only route id before any lookup.
            if (string.IsNullOrEmpty(id) || string.IsNullOrWhiteSpace(id))
                return BadRequest(
                    new ResponseModel
                    {
                        StatusCode = 400,
                        Title = Constants.ExceptionErrors.InvalidInputData
                    });

            // A missing role yields 400 "Role not found" rather than 404. The loaded role is kept
            // so its DisplayName can be used in the success message.
            var role = await roleManager.FindByIdAsync(id);
            if (role is null)
                return BadRequest(
                    new ResponseModel
                    {
                        StatusCode = 400,
                        Title = "Role not found"
                    });


            // Deletion goes through the role service with the id and owner id. A false result
            // becomes a 400 with DeletingDataHasBeenFailed.
            var result = await roleService.DeleteRole(id, UserIdOrParentId);
            return !result ?
                BadRequest(
                    new ResponseModel
                    {
                        StatusCode = 400,
                        Title = Constants.ExceptionErrors.DeletingDataHasBeenFailed,
                        Errors = Constants.ExceptionErrors.DeletingDataHasBeenFailed
                    })
                :
                Ok(new ResponseModel
                {
                    StatusCode = 200,
                    Title = $"Role {role.DisplayName} successfully deleted"
                });
        }
    }
}
