/*
 * Pages a user's teams through identity user and role managers that the caller supplies, and
 * returns active and total team counts.
 */
using Microsoft.AspNetCore.Identity;
using Models.DB.Roles;
using Models.DB.Users;
using Models.Dto;
using Models;

namespace Data.Services.Contract
{
    public interface ITeamService
    {
        Task<SearchPage<TeamSearchFilter>> GetAll(string userId, UserManager<User> userManager, RoleManager<Role> roleManager, SearchPage<TeamSearchFilter> searchPage);
        (int activeTeams, int totalTeams) GetKPIs(Guid tenantId, string parentId);
    }
}
