/*
 * Builds one page of map listing data: the entities a user can reach, each paired with its linked
 * service providers. A recursive SQL query collects the UserEntities rows the user can reach
 * through active entities. A query over those rows with eager-loaded navigations is then narrowed
 * by location, category, specialty and name filters and paged to entity-type rows.
 * Service-provider rows linked to the paged entities are then attached to them. Specialties for
 * both sets are loaded in one query, and the caller's search object is filled in and returned.
 */
using AutoMapper;
using Data.Services.BaseServices;
using Data.Services.Contract;
using Microsoft.EntityFrameworkCore;
using Models;
using Models.DB.CategoriesSpecialty;
using Models.DB.Users;
using Models.Dto.User;
using Models.VM;
using Newtonsoft.Json;


namespace Data.Services.Implementation
{
    public partial class EntityService : BaseService, IEntityService
    {
        public async  Task<MapSearchPage> GetUserEntity(string userId, string entityId, bool isEntity, MapSearchPage search)
        {
            try
            {
                // Fetch entity IDs related to the user
                const string sql = @"
                    WITH RecursiveEntities AS (
                        SELECT ue.*
                        FROM UserEntities ue 
                        INNER JOIN AspNetUsers e ON ue.EntityId = e.Id
                        WHERE ue.UserId = @p0 and e.Status = @p1
        
                        UNION ALL
        
                        SELECT ue.*
                        FROM UserEntities ue
                        INNER JOIN RecursiveEntities re ON ue.UserId = re.EntityId
                        INNER JOIN AspNetUsers e ON ue.EntityId = e.Id
                        WHERE e.Status = @p1
                    )
                    SELECT * FROM RecursiveEntities";

                // The CTE starts from rows whose UserId is the user (@p0) and follows each row's
                // EntityId as the next UserId, keeping only targets whose AspNetUsers Status
                // equals @p1 (passed as 1); rows are pulled into memory and only their Ids are
                // kept.
                var eIds = _context.UserEntities.FromSqlRaw(sql,
                    userId, 1).AsEnumerable()
                    .Select(x => x.Id)
                    .ToList();

                // Base query for user entities with related navigation properties
                var entitesForUser = UnitOfWork.UserEntity
                    .GetQueryable(x => eIds.Contains(x.Id))
                    .Include(x => x.Entity)
                    .Include(x => x.EntityAddresses)
                    .ThenInclude(x => x.EntityAddressSpecialties)
                    .ThenInclude(x => x.EntitySpecialty)
                    .Include(x => x.Category)
                    .Include(x => x.EntitySpecialties)
                    .Include(x => x.EntityLocations)
                    .Include(x => x.CustomerSurvey!)
                    .ThenInclude(x => x.CustomerSurveyQuestions)
                    .Include(x => x.SPLinkedEntityAddresses).ThenInclude(x => x.EntityAddress)
                    .Include(x => x.EntityAddresses).Include(x => x.SPLinkedEntityAddresses)
                    .ThenInclude(x => x.SPLinkedEntityAddressSpecialties)
                    .ThenInclude(x => x.ServiceProviderSpecialty)
                    .ThenInclude(x => x.Specialty);

                // AsSplitQuery makes EF Core load the many included collections with separate SQL
                // queries instead of one wide join.
                IQueryable<UserEntity>? result = entitesForUser.AsSplitQuery();

                if (result == null)
                {
                    return null;
                }

                if (isEntity)
                {
                    // With isEntity set, rows whose EntityId equals the given entityId are
                    // excluded from the results.
                    result = result.Where(x => x.EntityId != entityId);
                }

                // Apply filters based on search criteria
                if (search.CityId is not null and not 0)
                {
                    // City, state and county filters each apply only when the id is neither null
                    // nor 0, and they combine with AND; a row passes if any one of its addresses
                    // matches.
                    result = result.Where(x => x.EntityAddresses != null &&
                        x.EntityAddresses.Any(e => e.City == search.CityId));
                }

                if (search.StateId is not null and not 0)
                {
                    result = result.Where(x => x.EntityAddresses != null && x.EntityAddresses.Any(e => e.State == search.StateId));
                }

                if (search.CountyId is not null and not 0)
                {
                    result = result.Where(x => x.EntityAddresses != null && x.EntityAddresses.Any(e => e.County == search.CountyId));
                }

                if (search.CategoryId is not null and not 0)
                {
                    result = result.Where(x => x.CategoryId == search.CategoryId);
                }

                // The list pattern applies this filter only when SpecialtyId is non-null and
                // non-empty.
                if (search.SpecialtyId is not null and not [])
                {
                    // Running the query here fixes the ids of the rows that are left after the
                    // filters above. Example: rows 10, 11 and 12 with SpecialtyId [3, 7], where
                    // only row 11 has specialty 7, leaves just row 11.
                    var userEntitesIds = result.Select(x => x.Id).ToList();

                    if (userEntitesIds != null && userEntitesIds.Any())
                    {
                        var entitiesSpecilaty = await UnitOfWork.EntitySpecialty.GetAll(x => x.UserEntityId != null &&
                            userEntitesIds.Contains((long)x.UserEntityId) &&
                            search.SpecialtyId.Contains((long)x.SpecialtyId));
                        userEntitesIds = entitiesSpecilaty.Select(x => (long)x.UserEntityId).ToList();
                        result = result.Where(x => userEntitesIds.Contains(x.Id));
                    }
                }

                if (!string.IsNullOrEmpty(search.SearchTerm))
                {
                    if (search.FilterBy == 1)
                    {
                        var terms = search.SearchTerm.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                        // Every space-separated term must appear, ignoring case, in either the
                        // first or last name; "ann lee" matches FirstName "Anna" with LastName
                        // "Leeds".
                        result = result.Where(x => x.Entity != null && terms.All(term => (x.Entity.FirstName != null && x.Entity.FirstName.ToLower().Contains(term.ToLower()))
                                                                                   || (x.Entity.LastName != null && x.Entity.LastName.ToLower().Contains(term.ToLower()))));
                    }
                }

                // Only Entity-type rows are paged, newest Created_at first; CurrentPage 3 with
                // PageSize 10 skips 20 and takes 10.
                var listofdata = await result.Where(e => e.EntityType == (int)Data.Utility.Constants.EntityType.Entity).OrderByDescending(x => x.Created_at)
                    .Skip((search.CurrentPage - 1) * search.PageSize)
                    .Take(search.PageSize).ToListAsync();

                var entityIds = listofdata.Select(x => x.EntityId);
                var userEntityIds = listofdata.Select(x => x.Id).ToList();
                // Service providers come from the same filtered query, so every filter above also
                // applies to them; they are linked when their EntityLinkId equals a paged row's
                // EntityId.
                var spUserEntities = result.Where(e => e.EntityType == (int)Data.Utility.Constants.EntityType.ServiceProvider && entityIds.Contains(e.EntityLinkId)).ToArray();
                var spUserEntityId = spUserEntities.Select(x => x.Id).ToArray();

                // This query is not run here; it runs each time ToArray is called in the provider
                // loop below.
                var spLinkedEntityAddress = UnitOfWork.SPLinkedEntityAddress
                    .GetQueryable(x => spUserEntityId.Contains(x.ServiceProviderId))
                    .Include(x => x.EntityAddress);

                // Combine user IDs and entity IDs into a single list
                List<long> bothEntities_SP = [.. spUserEntityId, .. userEntityIds];
                // One query loads specialties with their Specialty for both the paged entities and
                // their providers, and the result is shared by every mapping call.
                var entityWithSP = await UnitOfWork.EntitySpecialty.GetQueryable(x => x.UserEntityId != null &&
                        bothEntities_SP.Contains((long)x.UserEntityId))
                    .Include(x => x.Specialty).ToListAsync();

                // Build the final result
                var results = new List<Entity_SPMapDetails>();
                // The states list is read from a JSON file under the web root on each call and is
                // passed only when mapping entity rows.
                var states = JsonConvert.DeserializeObject<List<State>>(File.ReadAllText(Path.Combine(_env.WebRootPath, "us countries.json")));
                foreach (var item in listofdata)
                {
                    // Entity rows are mapped with states and no linked addresses, while provider
                    // rows get the linked addresses and no states and are nested under their
                    // entity.
                    var map = Mapper.Map<Entity_SPMapDetails>(GetEntityNServiceProviderForMap(item, userId, entityWithSP,
                        null,
                        states));
                    foreach (var itemsp in spUserEntities.Where(e => e.EntityLinkId == item.EntityId))
                    {
                        var mapDetails = GetEntityNServiceProviderForMap(itemsp, userId, entityWithSP,
                            spLinkedEntityAddress.ToArray(),
                            null
                            );
                        map.ServicesProviders.Add(mapDetails);
                    }

                    results.Add(map);
                }

                search.Data = results;
                // TotalCount counts all filtered Entity-type rows regardless of paging; for
                // example, 23 rows with PageSize 10 give 3 pages, so page 3 has HasNext false and
                // HasPrevious true.
                search.TotalCount = result.Where(e => e.EntityType == (int)Data.Utility.Constants.EntityType.Entity).Count();
                search.TotalPages = (int)Math.Ceiling((double)(search.TotalCount) / search.PageSize);
                search.HasNext = (search.CurrentPage) < search.TotalPages;
                search.HasPrevious = (search.CurrentPage) > 1;

                return search;
            }
            catch (Exception)
            {
                // Any exception yields a new, empty MapSearchPage, so the caller's criteria and
                // paging values are not returned.
                return new MapSearchPage();
            }
        }
    }
}
