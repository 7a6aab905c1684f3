using Data.Services.BaseServices;
using Data.Services.Contract;
using Data.Utility;
using Data.Utility.Helpers;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Models;
using Models.DB.Users;
using Models.Dto;
using Models.Dto.CustomFields;
using Models.Dto.User;
using Models.Utility;
using Models.VM;
using Newtonsoft.Json;
using System.Linq.Expressions;
using static Data.Utility.Constants;
using BaseService = Data.Services.BaseServices.BaseService;
using CustomFieldsTypes = Models.Utility.Constants.CustomFieldsTypes;

namespace Data.Services.Implementation
{
    /// <summary>
    /// Reads and writes the locations tied to user entities through the unit of work. Searches by
    /// city or state name resolve names to ids using a JSON file under the web root.
    /// </summary>
    public class EntityLocationService : BaseService, IEntityLocationService
    {
        private readonly ITableConfigurationService tableConfigurationService;
        private readonly IHostingEnvironment _env;
        private readonly IJwtService _jwtService;

        public EntityLocationService(ITableConfigurationService tableConfigurationService, IHostingEnvironment _env,
            IJwtService jwtService)
        {
            this.tableConfigurationService = tableConfigurationService;
            this._env = _env;
            _jwtService = jwtService;
        }

        /// <summary>
        /// Creates a new <see cref="EntityLocation"/> record with the specified tenant, city, state, county, location, entity ID, and creator ID,
        /// adds it to the database, saves the changes asynchronously, and returns the newly generated unique identifier.
        /// </summary>
        /// <returns>The unique identifier (ID) of the newly created <see cref="EntityLocation"/> record.</returns>
        /// <remarks>
        /// This method initializes a new <see cref="EntityLocation"/> with the provided parameters, adds it to the database context,
        /// commits the changes, and returns the generated ID. The <paramref name="city"/>, <paramref name="state"/>, and
        /// <paramref name="county"/> parameters are expected to be integer identifiers representing the respective geographical entities.
        /// The <paramref name="location"/> parameter specifies the textual location description, while the <paramref name="entityId"/>
        /// and <paramref name="createdById"/> parameters represent the associated entity and the ID of the user creating the record.
        /// </remarks>
        public async Task<long> Add(Guid tenantId, int city, int state, int county, string location, long entityId, string createdById)
        {
            var entityLocation = new EntityLocation()
            {
                TenantId = tenantId,
                City = city,
                State = state,
                County = county,
                Location = location,
                UserEntityId = entityId,
                CreatedById = createdById,
            };
            UnitOfWork.EntityLocation.Add(entityLocation);
            await UnitOfWork.SaveChangesAsync();
            // Id is read only after SaveChangesAsync, because that is when EF Core fills a
            // store-generated key.
            return entityLocation.Id;
        }
        /// <summary>
        /// Updates an existing location entity in the database by retrieving the entity with the specified ID,
        /// setting its city, state, county, and location properties to the provided values, and then saving the changes asynchronously.
        /// </summary>
        /// <returns>A task representing the asynchronous operation, with a boolean result indicating success (true) or failure (false).</returns>
        /// <remarks>
        /// This method first checks if an entity with the given ID exists. If not, it returns false immediately.
        /// On success, it updates the entity's properties and commits the change to the database.
        /// </remarks>
        public async Task<bool> Update(int city, int state, int county, string location, long entityId)
        {
            // The row is matched on UserEntityId, not on its own Id, so entityId here identifies
            // the owning user entity.
            var EntityLocation = await UnitOfWork.EntityLocation.Get(x => x.UserEntityId.Equals(entityId));
            if (EntityLocation == null)
                return false;
            EntityLocation.City = city;
            EntityLocation.State = state;
            EntityLocation.County = county;
            EntityLocation.Location = location;
            UnitOfWork.EntityLocation.Update(EntityLocation);
            // False comes back early when no row matches. Otherwise the unit of work's save result
            // is passed through.
            return await UnitOfWork.SaveChangesAsync();
        }

        /// <summary>
        /// Retrieves a paginated list of service locations associated with a specified admin, applying search filters and formatting results with timezone, date, and time preferences.
        /// </summary>
        /// <param name="adminId">The identifier of the admin whose user entities are used to filter service locations.</param>
        /// <param name="userId">The identifier of the user for whom custom display configuration is retrieved.</param>
        /// <param name="search">The search parameters, including search term, filter type, and pagination details.</param>
        /// <param name="timezone">The timezone to be used for converting location creation dates; this may be overridden by the JWT token.</param>
        /// <returns>
        /// A <see cref="SearchPage{ServiceLocationSearchFilter}"/> containing paginated, filtered, and formatted service location data, including display configuration.
        /// </returns>
        /// <remarks>
        /// Filtering supports search by city, state, address, creator, or date as specified in the <see cref="SearchPage{ServiceLocationSearchFilter}"/> object.
        /// The method ensures uniqueness based on <c>EntityAddress.AddressLine1</c> and returns locations visible through the admin's associated user entities.
        /// Timezone, date format, and time format are extracted from the JWT token, which overrides the provided timezone.
        /// </remarks>
        public async Task<SearchPage<ServiceLocationSearchFilter>> GetAll(string adminId, string userId, SearchPage<ServiceLocationSearchFilter> search, string timezone)
        {
            timezone = _jwtService.ExtractTimezone();//Timezone from Token overrides the timezone from the parameter

            // The two formats are joined with a space below. For example, "dd/MM/yyyy" and "HH:mm"
            // give "dd/MM/yyyy HH:mm".
            string dateFormat = _jwtService.ExtractDateFormat();
            string timeFormat = _jwtService.ExtractTimeFormat();

            TableDisplayFieldsDto<UserEntityLocationDto> table = new TableDisplayFieldsDto<UserEntityLocationDto>();

            // The admin's user-entity ids are loaded first, so the address query can filter on
            // them as an IN list.
            var userEntitiesIds = UnitOfWork.UserEntity.GetQueryable(x => x.UserId.Equals(adminId)).Select(x => x.Id).ToArray();
            var query = UnitOfWork.EntityAddress.GetQueryable(x => userEntitiesIds.Contains(x.UserEntityId)).Include(x => x.UserEntity).ThenInclude(x => x.CreatedBy).AsQueryable();

            // Column configuration is loaded before the empty check, so even an empty result
            // carries the table settings.
            await tableConfigurationService.Get<UserEntityLocationDto, EntityAddress>(CustomFieldsTypes.Location, userId, table);

            // With no addresses, only the configured table is returned. TotalCount and the paging
            // flags keep whatever values the caller passed in.
            if (!query.Any())
            {
                search.Data = table;
                return search;
            }
            if (!string.IsNullOrEmpty(search.SearchTerm))
                switch (search.FilterBy)
                {
                    case ServiceLocationSearchFilter.CityState:
                        // The term is resolved to city ids and state ids from the JSON file. An
                        // address matches if either list holds its City or State. Each lookup
                        // reads the file again.
                        var Cities = Search(search.SearchTerm.ToLower(), SearchStates.City);
                        var States = Search(search.SearchTerm.ToLower(), SearchStates.State);
                        query = query.Where(x => Cities.Contains(x.City) || States.Contains(x.State));
                        break;
                    case ServiceLocationSearchFilter.Location:
                        // Lowercasing both sides makes this a case-insensitive substring match
                        // inside the query.
                        query = query.Where(x => x.AddressLine1.ToLower().Contains(search.SearchTerm.ToLower()));
                        break;
                    case ServiceLocationSearchFilter.CreatedBy:
                        // First and last name are matched separately, so a term such as "Ann Lee"
                        // that spans both names matches neither.
                        query = query.Where(x => x.UserEntity != null && x.UserEntity.CreatedBy != null && (x.UserEntity.CreatedBy.FirstName.ToLower().Contains(search.SearchTerm.ToLower()) || x.UserEntity.CreatedBy.LastName.ToLower().Contains(search.SearchTerm.ToLower())));
                        break;
                    case ServiceLocationSearchFilter.CreatedDate:
                        // A term that does not parse leaves the query unfiltered rather than
                        // empty. Parsing follows the current culture.
                        if (DateTime.TryParse(search.SearchTerm, out DateTime parsedDate))
                        {
                            var startDate = parsedDate.Date;
                            // The range runs from midnight to one tick before the next midnight,
                            // so the whole day is included. Created_at is compared as stored, not
                            // in the caller's timezone.
                            var endDate = parsedDate.Date.AddDays(1).AddTicks(-1);

                            query = query.Where(x => x.Created_at >= startDate && x.Created_at <= endDate);
                        }

                        break;
                    default:
                        break;
                }


            // Rows are sorted newest first and then grouped in memory by AddressLine1. GroupBy
            // keeps source order inside each group, so each address line yields its newest row.
            // AsEnumerable means every matching row is loaded before grouping.
            var Results = query.OrderByDescending(x => x.Created_at).AsEnumerable().GroupBy(x => x.AddressLine1).Select(g => g.FirstOrDefault()).Where(x => x != null);
            // Results is deferred, so this Count and the page selection below each enumerate it
            // again.
            search.TotalCount = Results.Count();
            // For example, 23 rows with PageSize 10 give 3 pages.
            search.TotalPages = (int)Math.Ceiling((double)search.TotalCount / search.PageSize);
            // CurrentPage is 1-based: page 1 skips 0 rows and page 3 skips 20. A page past
            // TotalPages gives an empty list.
            var TableData = Results.Skip((search.CurrentPage - 1) * search.PageSize).Take(search.PageSize).Select(x => new UserEntityLocationDto
            {
                City = x.City,
                County = x.County,
                Created_at = x.Created_at.ConvertToTimezone(timezone).ToString($"{dateFormat} {timeFormat}"),
                Created_by = x?.UserEntity?.CreatedBy == null ? "" : string.IsNullOrEmpty(x.UserEntity.CreatedBy.LastName) ? x.UserEntity.CreatedBy.FirstName ?? "" : x.UserEntity.CreatedBy.FirstName + " " + x.UserEntity.CreatedBy.LastName,
                Location = x.AddressLine1,
                State = x.State,
            }).ToList();
            // For page 3 of 3, HasNext is false and HasPrevious is true.
            search.HasNext = search.CurrentPage < search.TotalPages;
            search.HasPrevious = search.CurrentPage > 1;
            table.Data = TableData;
            search.Data = table;
            return search;
        }

        /// <summary>
        /// Calculates KPIs for entity locations including top location, total cities, and total states.
        /// </summary>
        /// <param name="TenantId">The tenant's unique identifier.</param>
        /// <param name="adminId">The admin's identifier for filtering user entities.</param>
        /// <param name="fromDate">Optional start date for filtering (inclusive). If null, no lower bound.</param>
        /// <param name="toDate">Optional end date for filtering (inclusive). If null, no upper bound.</param>
        /// <returns>EntityLocationsKPIsDto containing top location, total cities, and total states.</returns>
        /// <remarks>
        /// TopLocation is the location from the entity address associated with the most used refer entity, which is determined by finding entities with the highest number of in/out bound references.
        /// TotalCities counts distinct city IDs, and TotalStates counts distinct state IDs from the filtered entity locations. The method uses the unit of work pattern for data access, assuming asynchronous database operations throughout.
        /// </remarks>
        public async Task<EntityLocationsKPIsDto> GetKPIs(Guid TenantId, string adminId, DateTime? fromDate, DateTime? toDate)
        {
            // Both bounds are inclusive, and the date filter is dropped only when both are null.
            // The most-referenced ReferToId is the one with the most InOutBound rows for the
            // tenant. With no rows, the type's default comes back.
            var mostUsedReferToId = await UnitOfWork.InOutBound.GetQueryable(x => x.TenantId.Equals(TenantId) && (fromDate == null && toDate == null ? true : x.Created_at >= fromDate && x.Created_at <= toDate))
                .GroupBy(x => x.ReferToId)
                .OrderByDescending(g => g.Count())
                .Select(g => g.Key)
                .FirstOrDefaultAsync();

            // The same date window is applied to user entities, so only entities created inside it
            // contribute locations.
            var userEntityQuery = UnitOfWork.UserEntity.GetQueryable(x => x.UserId.Equals(adminId) && (fromDate == null && toDate == null ? true : x.Created_at >= fromDate && x.Created_at <= toDate));

            // The user entity whose EntityId equals the top ReferToId is looked up. No match gives
            // 0, and TopLocation is then null unless an address carries that id.
            var mostUsedReferEntityId = await userEntityQuery.Where(x => x.EntityId.Equals(mostUsedReferToId)).Select(x => x.Id).FirstOrDefaultAsync();

            // Materialised so the address query below can use it as an IN list.
            var userEntityIds = userEntityQuery.Select(x => x.Id).ToArray();

            var locations = UnitOfWork.EntityAddress.GetQueryable(x => userEntityIds.Contains(x.UserEntityId));

            var topLocation = await locations
                .Where(x => x.UserEntityId == mostUsedReferEntityId)
                .Select(x => x.AddressLine1)
                .FirstOrDefaultAsync();

            // Cities and states are counted as distinct ids across all addresses of the admin's
            // entities, each in its own query.
            var totalCities = await locations.Select(x => x.City).Distinct().CountAsync();


            var totalStates = await locations.Select(x => x.State).Distinct().CountAsync();

            return new EntityLocationsKPIsDto()
            {
                TopLocation = topLocation,
                TotalCities = totalCities,
                TotalStates = totalStates
            };
        }

        /// <summary>
        /// Searches for state dataBy Name.
        /// </summary>
        /// <param name="searchTerm">The search term to match against state data name</param>
        /// <param name="searchState">Whether to the Name mathces city, state or country</param>
        /// <returns>Data.</returns>
        /// <exception cref="Exception">Thrown when data reading or deserialization fails.</exception>
        private int[] Search(string searchTerm, SearchStates searchState)
        {
            // Read and deserialize data.
            var jsonData = File.ReadAllText(Path.Combine(_env.WebRootPath, "us countries.json"));
            // The whole file is read and deserialised on every call. Names match as
            // case-insensitive substrings, and null states, counties or names are skipped.
            var states = JsonConvert.DeserializeObject<List<Models.VM.State>>(jsonData);
            switch (searchState)
            {
                case SearchStates.State://Search only States
                    return states
                        .Where(state => state != null && (state.Name?.Contains(searchTerm, StringComparison.OrdinalIgnoreCase) ?? false))
                        .Select(x => x.Id)
                        .ToArray();
                case SearchStates.County://Search only counties
                    return states
                        .Where(state => state != null)
                        .SelectMany(state => state.Counties ?? Enumerable.Empty<County>())
                        .Where(county => county != null && (county.Name?.Contains(searchTerm, StringComparison.OrdinalIgnoreCase) ?? false))
                        .Select(x => x.Id)
                        .ToArray();
                case SearchStates.City://Search only cities
                    return states
                        ?.Where(state => state != null)
                        .SelectMany(state => state.Counties ?? Enumerable.Empty<County>())
                        .Where(county => county != null)
                        .SelectMany(county => county.Cities ?? Enumerable.Empty<City>())
                        .Where(city => city != null && (city.Name?.Contains(searchTerm, StringComparison.OrdinalIgnoreCase) ?? false))
                        .Select(x => x.Id)
                        .ToArray();
                default:
                    break;
            }
            // Any other SearchStates value gives an empty array, so a filter built from it matches
            // nothing.
            return [];

        }

    }
}
