/*
 * Declares per-user role operations: lookup by name, listing, an existence check, add, update,
 * delete by string id, and paged search.
 */
using Models.DB.Roles;
using Models.Dto.Roles;
using Models;
using Models.VM;

namespace Data.Services.Contract
{
    public interface IRoleService
    {
        Task<RoleDto> GetByName(string name);
        /// <summary>
        /// GetAll has two overloads: this one returns names only, and the other takes and returns a
        /// search page along with a timezone.
        /// </summary>
        Task<List<RoleNameOnlyDto>> GetAll(string userId);
        bool IsExist(string roleName, string userId);
        Task<bool> AddRole(RoleVM vm, string userId);
        Task<bool> UpdateRole(RoleVM vm,  string userId);
        Task<bool> DeleteRole(string id, string userId);
        Task<RolesWithDisplayNameDto> GetRoleNameById(string id, string userId);
        Task<SearchPage<RoleSearchFilter>> GetAll(string userId, SearchPage<RoleSearchFilter> searchPage, string timezone);
    }
}
