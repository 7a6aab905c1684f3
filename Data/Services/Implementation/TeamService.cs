/*
 * Lists and counts the users whose ParentId equals a given user id, which the code treats as that
 * user's team. GetAll first loads the table column configuration into the output DTO. It then
 * narrows a deferred user query by status and by one search field, pages it, maps the users to
 * TeamDto and attaches role data looked up through the Identity managers. GetKPIs counts the
 * members under a tenant and parent, and counts the InOutBound records that refer to them. Both
 * methods read through UnitOfWork and Mapper from BaseService.
 */
using AutoMapper;
using Data.Services.BaseServices;
using Data.Services.Contract;
using Data.Utility;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Models;
using Models.DB.Roles;
using Models.DB.Users;
using Models.Dto.Roles;
using Models.Utility.Constants;
using Models.Dto;

namespace Data.Services.Implementation
{
    public class TeamService : BaseService, ITeamService
    {
        /// <summary>
        /// Set once by the constructor and used by GetAll to fill the output with the configured
        /// columns for the Team field type.
        /// </summary>
        ITableConfigurationService _tableConfigurationService;
        public TeamService(ITableConfigurationService tableConfigurationService)
        {
            _tableConfigurationService = tableConfigurationService;
        }
        public async Task<SearchPage<TeamSearchFilter>> GetAll(string userId, UserManager<User> userManager, RoleManager<Models.DB.Roles.Role> roleManager, SearchPage<TeamSearchFilter> search)
        {
            var output = new Models.Dto.CustomFields.TableDisplayFieldsDto<TeamDto>();
            // The query stays deferred, so each filter below composes onto it and nothing runs
            // until Any, ToListAsync or Count.
            IQueryable<User> queryable = UnitOfWork.User.GetQueryable(x => x.ParentId != null && x.ParentId.Equals(userId));
            //Configurations
            var allColumns = await _tableConfigurationService.Get<TeamDto, User>(Models.Utility.Constants.CustomFieldsTypes.Team, userId, output);
            // Any runs a query. With no team members, search gets only the configured output, and
            // its paging fields keep the values the caller passed.
            if (queryable.Any())
            {
                // Zero means all statuses. Any other value keeps only users with exactly that
                // status.
                if (search.Status != 0)//all
                {
                    queryable = queryable.Where(x => x.Status == search.Status);
                }
                if (!string.IsNullOrEmpty(search.SearchTerm))
                {
                    switch (search.FilterBy)
                    {
                        case TeamSearchFilter.User:
                            // Because && binds tighter than ||, this matches on first name or last
                            // name, each checked for null separately. Lowercasing both sides makes
                            // the match case-insensitive.
                            queryable = queryable.Where(x => x.FirstName != null && x.FirstName.ToLower().Contains(search.SearchTerm.ToLower()) || x.LastName != null && x.LastName.ToLower().Contains(search.SearchTerm.ToLower()));
                            break;
                        case TeamSearchFilter.Email:
                            queryable = queryable.Where(x => x.Email != null && x.Email.ToLower().Contains(search.SearchTerm.ToLower()));
                            break;
                        case TeamSearchFilter.Role:
                            // Finds roles whose display name contains the term and gathers their
                            // members by Identity role name. Distinct drops users found in several
                            // roles. When no role or no member matches, Where(false) forces an
                            // empty page.
                            var roles = UnitOfWork.Role.GetQueryable(x => x.DisplayName.ToLower().Contains(search.SearchTerm.ToLower())).ToList();
                            List<string> personas = new List<string>();
                            if (roles.Any())
                            {
                                foreach (var role in roles)
                                {
                                    var roleMembers = await userManager.GetUsersInRoleAsync(role.Name);
                                    personas.AddRange(roleMembers.Select(u => u.Id));
                                }
                                var distinctUserIds = personas.Distinct().ToArray();
                                if (distinctUserIds.Length > 0)
                                {
                                    queryable = queryable.Where(x => distinctUserIds.Contains(x.Id));
                                }
                                else
                                {
                                    queryable = queryable.Where(x => false);
                                }
                            }
                            else
                            {
                                queryable = queryable.Where(x => false);
                            }
                            break;
                        case TeamSearchFilter.Access:
                            // Matches the term against the names in RoleAccessList to get access
                            // ids, then takes the roles owned by userId that grant any of those
                            // ids. When no access name or no member matches, the query is left
                            // unfiltered here.
                            var rolesAccess = Utility.Constants.RoleAccesses.RoleAccessList.Where(x => x.Name.ToLower().Contains(search.SearchTerm.ToLower())).Select(x => x.Id).ToList();
                            if (rolesAccess.Any())
                            {
                                List<Role> roleAccesses = await UnitOfWork.Role.GetAll(x => x.RoleAccesses != null && x.UserId != null && x.UserId.Equals(userId) && x.RoleAccesses.Any(x => rolesAccess.Contains(x.AccessId)));
                                // Only roles with a DisplayName contribute, and empty role names
                                // are skipped before the lookup.
                                string[] roleNames = roleAccesses.Where(x => x.DisplayName != null).Select(x => x.Name).ToArray();
                                List<User> usersInRolesQuery = new List<User>();
                                foreach (var roleName in roleNames)
                                {
                                    if (!string.IsNullOrEmpty(roleName))
                                    {
                                        var res = await userManager.GetUsersInRoleAsync(roleName);
                                        usersInRolesQuery.AddRange(res);
                                    }
                                }
                                if (usersInRolesQuery.Any())
                                {
                                    var userIds = usersInRolesQuery.Select(x => x.Id).ToArray();
                                    queryable = queryable.Where(x => userIds.Contains(x.Id));
                                }
                            }
                            break;
                        case TeamSearchFilter.Status:
                            // The term must parse as an integer. A non-numeric term leaves the
                            // query unchanged.
                            if (Int32.TryParse(search.SearchTerm, out int status))
                            {
                                queryable = queryable.Where(x => x.Status == status);
                            }
                            break;
                    }
                }

                // CurrentPage is 1-based, so page 3 with PageSize 10 skips 20 rows and takes 10.
                var users = await queryable.Skip((search.CurrentPage - 1) * search.PageSize).Take(search.PageSize).ToListAsync();
                // Count runs the filtered query without Skip/Take, so the total spans all pages.
                // For example, 45 matches with size 10 give TotalPages 5, and page 3 has both next
                // and previous.
                search.TotalCount = queryable.Count();
                search.TotalPages = (int)Math.Ceiling((double)search.TotalCount / search.PageSize);
                search.HasNext = search.CurrentPage < search.TotalPages;
                search.HasPrevious = search.CurrentPage > 1;
                // Users are mapped first, and each DTO is then enriched by matching its Id.
                var teamList = Mapper.Map<List<TeamDto>>(users);
                foreach (var item in users)
                {
                    // Each role name that resolves through FindByNameAsync overwrites team.Roles,
                    // so the DTO ends up holding the last resolvable role in the list.
                    var roleList = await userManager.GetRolesAsync(item as User);
                    foreach (var role in roleList)
                    {
                        var vm = await roleManager.FindByNameAsync(role);
                        if (vm != null)
                        {
                            var team = teamList.FirstOrDefault(x => x.Id.Equals(item.Id));
                            if (team != null)
                            {
                                team.Roles = new RoleDto
                                {
                                    Name = vm.DisplayName,
                                    Id = vm.Id,
                                    RoleAccesses = Mapper.Map<RoleAccessDto[]>(vm.RoleAccesses),
                                };
                            }
                        }
                    }
                }
                output.Data = teamList;
                search.Data = output;
                return search;
            }
            else
            {
                search.Data = output;//Empty
                return search;
            }
        }
        /// <summary>
        /// The first value returned is the number of status-1 members for the tenant and parent.
        /// The second is the number of InOutBound rows whose ReferById is any member's id.
        /// </summary>
        public (int activeTeams, int totalTeams) GetKPIs(Guid tenantId, string parentId)
        {
            var users = UnitOfWork.User.GetQueryable(x => x.TenantId.Equals(tenantId) && x.ParentId != null && x.ParentId.Equals(parentId));
            int totalUsers = users.Count(x => x.Status == 1);
            string[] teamIds = users.Select(x => x.Id).ToArray();
            int activeUsers = UnitOfWork.InOutBound.Count(x => teamIds.Contains(x.ReferById));
            return (totalUsers, activeUsers);
        }
    }
}
