using Data.Helpers;
using Data.Services.BaseServices;
using Data.Services.Contract;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Models;
using Models.DB.AppInstall;
using Models.DB.CategoriesSpecialty;
using Models.DB.CustomFields;
using Models.DB.MachineInstall;
using Models.DB.Users;
using Models.Dto.Catalogues;
using Models.Dto.Customer;
using Models.Dto.Dashboard;
using Models.Dto.WCFBookings.Machines;
using Models.Services.FileCompression;
using Models.Dto.CustomFields;
using Models.Dto.User;
using Models.EntityModal;
using Models.FormIOHelperModels;
using Models.Utility.Composite;
using System;
using System.Linq;
using System.Threading.Tasks;
using static Data.Utility.Constants;
using static Models.Constants;
using Models.MapSearch;
using Models.Shared;
using Data.Services.Implementation.AppSettingsService;
using Models.Dto.AppSettings;
using Microsoft.Extensions.Options;

namespace Data.Services.Implementation
{
    public partial class EntityService : BaseService, IEntityService
    {

        public async Task<SearchPage<EntitySPSearchFilter>> SearchFiltered(string adminId, EntityTypes entityType, UserStatus? userStatus, string entityId, SearchPage<EntitySPSearchFilter> search, string timezone, bool isEntity = true)
        {
            var columnsResult = await _appCustomFieldService.GetTableDisplayFieldsColumnsLists("entity");

            // Create the result model
            var user = await base._commonService.GetCurrentUser();
            var tableDisplayFields = new TableDisplayFieldsDto<UserEntityBasicDetails>(user.UserId, search.Module, columnsResult.CustomFields, columnsResult.CustomerCustomFields, columnsResult.CustomFieldColumns, "entity", SearchType.Admin, timezone);

            #region Common Query Parameters (Filter Search)

            search.LogInUserId = user.UserId;
            var searchText = search.SearchText ?? string.Empty;
            search.SearchText = search.SearchText == null ? null : $"N'{searchText.Replace("'", "''")}'";
            var timezoneSpan = Utilities.GetTimezoneSpan(timezone);

            var registrationDate = search.FromDate?.ToString("yyyy-MM-dd");

            var registrationTimezone = search.FromDateUnspecified?.ToString() ?? timezoneSpan;
            var registrationEndDate = search.ToDate?.Date.ToString("yyyy-MM-dd");

            var registrationEndTimezone = search.ToDateUnspecified?.ToString() ?? timezoneSpan;
            var selectedProfileStatus = search.ProfileStatus;
            bool? hasApp = null;
            bool? hasPortal = null;

            if((adminId == "-" || user.UserType == UserType.Normal) && selectedProfileStatus == UserStatus.AllOnboarded)
            {
                selectedProfileStatus = UserStatus.Onboarded;
                hasPortal = true;
            }

            bool requireCount = false;

            requireCount = search.retrieveResultsOnly == false ? true : false;
            var sqlParameters = new[]
            {
                new Microsoft.Data.SqlClient.SqlParameter("@SearchText", search.SearchText ?? (object)DBNull.Value),
                new Microsoft.Data.SqlClient.SqlParameter("@LogInUserId", user.UserId),
                new Microsoft.Data.SqlClient.SqlParameter("@EntityType", entityType == default(EntityTypes) ? default(EntityTypes) : entityType),
                new Microsoft.Data.SqlClient.SqlParameter("@FromDate", registrationDate ?? (object)DBNull.Value),
                new Microsoft.Data.SqlClient.SqlParameter("@FromDateUnspecified", registrationTimezone ?? (object)DBNull.Value),
                new Microsoft.Data.SqlClient.SqlParameter("@EndDate", registrationEndDate ?? (object)DBNull.Value),
                new Microsoft.Data.SqlClient.SqlParameter("@EndDateUnspecified", registrationEndTimezone ?? (object)DBNull.Value),
                 new Microsoft.Data.SqlClient.SqlParameter("@UserStatus", selectedProfileStatus ?? (object)DBNull.Value),
                new Microsoft.Data.SqlClient.SqlParameter("@PageIndex", search.PageIndex * search.PageSize),
                new Microsoft.Data.SqlClient.SqlParameter("@PageSize", search.PageSize),
                new Microsoft.Data.SqlClient.SqlParameter("@EntityId", string.IsNullOrWhiteSpace(entityId) ? Guid.Empty : entityId.ToGuid()),
                new Microsoft.Data.SqlClient.SqlParameter("@Timezone", DateTime.UtcNow.GetTimespan(timezone)),
                new Microsoft.Data.SqlClient.SqlParameter("@MonthName", "monthname"),
                new Microsoft.Data.SqlClient.SqlParameter("@Year", "year"),
                                                new Microsoft.Data.SqlClient.SqlParameter("@HasApp",hasApp ?? (object)DBNull.Value),
                                                             new Microsoft.Data.SqlClient.SqlParameter("@HasPortal",hasPortal ?? (object)DBNull.Value),
                                                                  new Microsoft.Data.SqlClient.SqlParameter("@AdminId","-"),
                 new Microsoft.Data.SqlClient.SqlParameter("@RequireCount", requireCount),
            };

            #endregion

            var entityResults = _context.UserEntities.FromSqlRaw("EXEC [dbo].[AU_GetSearchResultBasicDetails] @SearchText, @LogInUserId, @EntityType, @FromDate, @FromDateUnspecified, @EndDate, @EndDateUnspecified, @UserStatus, @PageIndex, @PageSize,@EntityId,@Timezone,@MonthName,@Year,@HasApp,@HasPortal,@AdminId,@RequireCount", sqlParameters).AsNoTracking();

            var result = await entityResults.ToListAsync();

            var serializedList = result.Select(r => new UserEntityBasicDetails(r, tableDisplayFields, new[] { SearchType.Admin }, user.UserId)).ToList();

            #region Pagination & result
            int total = result.FirstOrDefault()?.TotalCount ?? 0;
            search.TotalCount = total;

            var details = new SearchPageResponseWithSummary<EntitySPSearchFilter, UserEntityBasicDetails>(search, serializedList);

            return details;
            #endregion
        }
    }
}
