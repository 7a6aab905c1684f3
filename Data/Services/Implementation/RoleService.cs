/*
 * Manages each user's roles, where every role carries a set of RoleAccess rows holding create,
 * delete, update and view flags for one access id. A role keeps two names: DisplayName is what the
 * user typed and what is shown, while Name gets a random suffix and is checked against RoleManager
 * until it is free, so different users can show the same role name. Listing reads the timezone and
 * date and time formats from the JWT service, loads the table column setup, filters by the search
 * term, and pages the result. Add, update and delete stage changes on UnitOfWork and report the
 * result of SaveChangesAsync.
 */
using Data.Services.BaseServices;
using Data.Services.Contract;
using static Data.Utility.Constants;
using Data.Utility.Helpers;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Models;
using Models.DB.Roles;
using Models.Dto;
using Models.Dto.CustomFields;
using Models.Dto.Roles;
using Models.Utility.Constants;
using Models.VM;

namespace Data.Services.Implementation
{
    public class RoleService : BaseService, IRoleService
    {
        /// <summary>
        /// Used only to test whether a generated Name is already taken before it is assigned.
        /// </summary>
        private readonly RoleManager<Role> _roleManager;
        private readonly ITableConfigurationService _tableConfigurationService;
        private readonly IJwtService _jwtService;
        public RoleService(RoleManager<Role> roleManager, 
            ITableConfigurationService tableConfigurationService,
            IJwtService jwtService)
        {
            _roleManager = roleManager;
            _tableConfigurationService = tableConfigurationService;
            _jwtService = jwtService;
        }
        /// <summary>
        /// Matches on the suffixed internal Name, not DisplayName, with no user filter, and returns
        /// DisplayName as the DTO's Name; returns null when nothing matches.
        /// </summary>
        public async Task<RoleDto?> GetByName(string name)
        {
            var roleByName = await UnitOfWork.Role
               .GetQueryable(x => x.Name.Equals(name)).Include(x => x.RoleAccesses)
               .FirstOrDefaultAsync();
            if (roleByName == null)
                return null;
            return new RoleDto
            {
                Id = roleByName.Id,
                Name = roleByName.DisplayName,
                RoleAccesses = Mapper.Map<RoleAccessDto[]>(roleByName.RoleAccesses)
            };
        }

        public async Task<SearchPage<RoleSearchFilter>> GetAll(string userId, SearchPage<RoleSearchFilter> search, string timezone)
        {
            // The timezone used for Created_at comes from the token, replacing the argument's
            // value.
            timezone = _jwtService.ExtractTimezone();
            var dateFormat = _jwtService.ExtractDateFormat();
            var timeFormat = _jwtService.ExtractTimeFormat();
            var table = new TableDisplayFieldsDto<RoleDto>();

            var query = UnitOfWork.Role
                .GetQueryable(x => x.UserId != null && x.UserId.Equals(userId))
                .Include(x => x.RoleAccesses)
                .AsQueryable();

            // Column configuration is loaded into the table before any data, so even an empty
            // result returns the table setup.
            await _tableConfigurationService.Get<RoleDto, Role>(CustomFieldsTypes.Role, userId, table);

            // With no roles for the user, the table goes back without data and without TotalCount,
            // TotalPages or the paging flags being set.
            if (!query.Any())
            {
                search.Data = table;
                return search;
            }

            if (!string.IsNullOrEmpty(search.SearchTerm))
            {
                // Turns the search term into access ids by matching, case-insensitively, the names
                // in the constant access list; a term of "rep" picks every access whose name
                // contains "rep".
                var rolesAccess = Utility.Constants.RoleAccesses.RoleAccessList.Where(x => x.Name.ToLower()
            .Contains(search.SearchTerm.ToLower())).Select(x => x.Id).ToList();

                switch (search.FilterBy)
                {
                    // The RoleName filter matches on DisplayName, the name users see.
                    case RoleSearchFilter.RoleName:
                        query = query.Where(x => x.Name != null && x.DisplayName.ToLower().Contains(search.SearchTerm.ToLower()));
                        break;
                    case RoleSearchFilter.Access:
                        if (rolesAccess.Any())
                        {
                            query = query.Where(x => x.RoleAccesses != null && x.RoleAccesses.Any(z => rolesAccess.Contains(z.AccessId)));
                            break;
                        }
                        // If the term matches no access name, the query is forced empty so the
                        // Access filter never falls back to returning every role.
                        query = query.Where(x => false);
                        break;
                    default:
                        // The default filter searches the internal Name, which includes the random
                        // suffix.
                        query = query.Where(x => x.Name != null && x.Name.ToLower().Contains(search.SearchTerm.ToLower()));
                        break;
                }
            }

            // CurrentPage is 1-based: page 3 with PageSize 10 skips 20 rows and takes 10.
            var data = await query
                .Skip((search.CurrentPage - 1) * search.PageSize)
                .Take(search.PageSize)
                .Select(x => x)
                .ToListAsync();


            // Counts the filtered query, not just the page; 25 matches with PageSize 10 give
            // TotalPages 3, so page 3 has HasNext false and HasPrevious true.
            search.TotalCount = query.Count();
            search.TotalPages = (int)Math.Ceiling((double)search.TotalCount / search.PageSize);
            search.HasNext = search.CurrentPage < search.TotalPages;
            search.HasPrevious = search.CurrentPage > 1;

            var roleDtos = new List<RoleDto>();
            foreach (var role in data)
            {
                // Created_at is shown in the token's timezone, formatted with the date format and
                // time format joined by a space.
                roleDtos.Add(new RoleDto
                {
                    Name = role.DisplayName,
                    Id = role.Id,
                    RoleAccesses = Mapper.Map<RoleAccessDto[]>(role.RoleAccesses),
                    Created_at = TimeZoneConverter.ConvertToTimezone(role.Created_at, timezone).ToString(dateFormat + " " + timeFormat)
                });
            }
            table.Data = roleDtos;

            search.Data = table;
            return search;
        }

        /// <summary>
        /// Returns null rather than an empty list when the user has no roles; the name falls back
        /// to Name, then to an empty string.
        /// </summary>
        public async Task<List<RoleNameOnlyDto>?> GetAll(string userId)
        {
            var query = await UnitOfWork.Role.GetAll(x => x.UserId != null && x.UserId.Equals(userId));

            if (!query.Any())
            {
                return null;
            }
            var roleDtos = new List<RoleNameOnlyDto>();
            foreach (var role in query)
            {
                roleDtos.Add(new RoleNameOnlyDto
                {
                    Name = role.DisplayName ?? role.Name ?? string.Empty,
                    Id = role.Id
                });
            }
            return roleDtos;
        }

        /// <summary>
        /// Checks the user's own roles only, comparing DisplayName case-insensitively, so "Admin"
        /// and "admin" count as the same.
        /// </summary>
        public bool IsExist(string roleName, string userId)
        {
            return UnitOfWork.Role.GetQueryable(
              x => x.UserId != null && x.UserId.Equals(userId)
              && (x.DisplayName != null && x.DisplayName.ToLower().Equals(roleName.ToLower()))).Any();
        }

        public async Task<bool> AddRole(RoleVM vm, string userId)
        {
            string roleName;
            // Appends five random alphanumeric characters directly to the typed name, with no
            // separator, and retries until RoleManager finds no role with that Name.
            while (true)
            {
                roleName = string.Concat(vm.Name, GeneralHelper.GenerateRandomAlphanumericString(5));
                var role = await _roleManager.FindByNameAsync(roleName);
                if (role is null)
                {
                    break;
                }
            }

            var newRole = new Role()
            {
                Name = roleName,
                NormalizedName = roleName.ToUpper(),
                UserId = userId,
                Created_at = DateTime.UtcNow,
                DisplayName = vm.Name
            };
            UnitOfWork.Role.Add(newRole);
            // The role is saved first, then its access rows are staged with newRole.Id as their
            // RoleId.
            await UnitOfWork.SaveChangesAsync();

            if (vm?.RoleAccess is not null && vm.RoleAccess.Any())
            {
                foreach (var item in vm.RoleAccess)
                {
                    UnitOfWork.RoleAccess.Add(new RoleAccess()
                    {
                        AccessId = item.Id,
                        RoleId = newRole.Id,
                        IsCreate = item.IsCreate,
                        IsDelete = item.IsDelete,
                        IsUpdate = item.IsUpdate,
                        IsView = item.IsView,
                    });
                }
            }
            // The result of this second save decides the return value.
            return await UnitOfWork.SaveChangesAsync();
        }

        public async Task<bool> UpdateRole(RoleVM vm, string userId)
        {
            // The role is found only if it belongs to userId; otherwise nothing changes and false
            // is returned.
            var fromDb = await UnitOfWork.Role.GetQueryable(
               x => x.UserId != null && x.Id.Equals(vm.Id)
                      && x.UserId.Equals(userId))
               .Include(x => x.RoleAccesses)
               .FirstOrDefaultAsync();
            if (fromDb is null)
            {
                return false;
            }

            // A new Name is generated only when the display name changed; here the suffix is
            // joined with an underscore.
            if (fromDb.DisplayName is null || !fromDb.DisplayName.Equals(vm.Name))
            {
                string roleName;
                while (true)
                {
                    roleName = string.Concat(vm.Name, "_" + GeneralHelper.GenerateRandomAlphanumericString(5));
                    var role = await _roleManager.FindByNameAsync(roleName);
                    if (role is null)
                    {
                        fromDb.Name = roleName;
                        fromDb.NormalizedName = roleName.ToUpper();
                        fromDb.DisplayName = vm.Name;
                        UnitOfWork.Role.Update(fromDb);
                        break;
                    }
                }
            }

            // Access rows are replaced wholesale: all existing rows are deleted and the submitted
            // ones added. A null or empty list leaves the current access untouched.
            if (vm.RoleAccess is not null && vm.RoleAccess.Any())
            {
                if (fromDb.RoleAccesses is not null && fromDb.RoleAccesses.Any())
                {
                    foreach (var item in fromDb.RoleAccesses)
                    {
                        UnitOfWork.RoleAccess.Delete(item);
                    }
                }
                foreach (var item in vm.RoleAccess)
                {
                    UnitOfWork.RoleAccess.Add(new RoleAccess()
                    {
                        AccessId = item.Id,
                        RoleId = fromDb.Id,
                        IsCreate = item.IsCreate,
                        IsDelete = item.IsDelete,
                        IsUpdate = item.IsUpdate,
                        IsView = item.IsView,
                    });
                }
            }

            // One save commits the rename and the access replacement together.
            return await UnitOfWork.SaveChangesAsync();
        }


        public async Task<bool> DeleteRole(string id, string userId)
        {
            // The first lookup checks only that the role belongs to userId.
            var fromDb = await UnitOfWork.Role.Get(x => x.UserId != null && x.Id.Equals(id)
            && x.UserId.Equals(userId));

            if (fromDb is null)
            {
                return false;
            }

            // The role is fetched again by id alone. This second instance is the one deleted, with
            // its access rows staged for deletion before the role itself.
            var roleAccesses = await UnitOfWork.Role.Get(x => x.Id.Equals(id));
            if (roleAccesses is null)
            {
                return false;
            }

            if (roleAccesses is not null && roleAccesses.RoleAccesses is not null && roleAccesses.RoleAccesses.Any())
            {
                foreach (var item in roleAccesses.RoleAccesses)
                {
                    UnitOfWork.RoleAccess.Delete(item);
                }
            }

            if (roleAccesses is not null)
                UnitOfWork.Role.Delete(roleAccesses);

            return await UnitOfWork.SaveChangesAsync();
        }
        public async Task<RolesWithDisplayNameDto?> GetRoleNameById(string id, string userId)
        {
            // The lookup is limited to the user's own roles before the result is mapped.
            var query = await UnitOfWork.Role.Get(x => x.UserId != null && x.Id.Equals(id)
                        && x.UserId.Equals(userId));

            return Mapper.Map<RolesWithDisplayNameDto>(query);
        }
    }
}
