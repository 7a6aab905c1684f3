/*
 * Stores and reads the links between an owning user and the entities or service providers they
 * hold (UserEntity rows), along with each link's addresses and specialties. The KPI methods build
 * filtered UnitOfWork queries and run one COUNT per figure; GetMapKPIs first walks a recursive SQL
 * chain of linked entities to collect the rows to count. Add and Update save a UserEntity and then
 * its child rows in stages, saving between stages because later rows need the database-generated
 * Ids of earlier ones. Entity addresses arrive as one JSON array string, while service-provider
 * links arrive as a list of JSON object strings, each naming an entity address and its specialty
 * ids. GetEntityNServiceProviderForMap turns one UserEntity, whose navigation properties the
 * caller must already have loaded, into a map details DTO.
 */
using Data.Services.BaseServices;
using Data.Services.Contract;
using Data.Utility;
using Database;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using MimeKit;
using MimeKit.Utils;
using Models;
using Models.Dto.User;
using Models.Dto.CategoriesSpecialty;
using Models.DB.Users;
using Models.Dto;
using Models.VM;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Http;
using static Data.Utility.Constants;
using CsvHelper;
using Microsoft.Data.SqlClient;
using Models.DB.CategoriesSpecialty;

namespace Data.Services.Implementation
{
    public partial class EntityService : BaseService, IEntityService
    {
        #region Properties
        private readonly ITableConfigurationService _tableConfigurationService;
        private readonly Microsoft.AspNetCore.Hosting.IHostingEnvironment _env;
        /// <summary>
        /// Used directly, beside UnitOfWork, for the raw recursive SQL in GetMapKPIs and the bulk
        /// address delete in Update.
        /// </summary>
        private readonly ApplicationDbContext _context;
        private readonly IJwtService _jwtService;
        #endregion

        #region Constructor
        public EntityService(ITableConfigurationService tableConfigurationService,
                     Microsoft.AspNetCore.Hosting.IHostingEnvironment _env,
                     ApplicationDbContext _context,
                     IJwtService jwtService)
        {
            _tableConfigurationService = tableConfigurationService;
            // The constructor parameters share the field names, so "this." is required; without it
            // each assignment would write the parameter to itself and leave the field null.
            this._env = _env;
            this._context = _context;
            _jwtService = jwtService;
        }

        #endregion

        #region GetKPIs
        /// <summary>
        /// kpis for Entity list
        /// </summary>
        /// <param name="entityType"></param>
        /// <param name="adminId"></param>
        /// <param name="fromDate"></param>
        /// <param name="toDate"></param>
        /// <returns></returns>
        public EntityKPIsDto GetKPIs(int entityType, string adminId, DateTime? fromDate, DateTime? toDate)
        {
            // The query is deferred and matches rows owned by adminId with the given entity type.
            // A null bound leaves that side open: with fromDate set and toDate null, every row
            // created on or after fromDate matches.
            var userEntityQry = UnitOfWork.UserEntity.GetQueryable(x => x.UserId.Equals(adminId) && x.EntityType == entityType
            && (fromDate == null || x.Created_at >= fromDate) && (toDate == null || x.Created_at <= toDate)).Include(x => x.Entity);

            // Each Count sends its own query over the same filter, so this makes three round
            // trips. Rows whose entity has any other status are counted in none of the three.
            var pendingCount = userEntityQry.Count(x => x.Entity.Status == (int)Constants.UserStatus.Pending);
            var activeCount = userEntityQry.Count(x => x.Entity.Status == (int)Constants.UserStatus.Active);
            var inActiveCount = userEntityQry.Count(x => x.Entity.Status == (int)Constants.UserStatus.InActive);

            return new EntityKPIsDto
            {
                ActiveCount = activeCount,
                InActiveCount = inActiveCount,
                PendingCount = pendingCount
            };
        }
        #endregion

        #region GetMapKPIs
        /// <summary>
        /// kpis for active Entities for map
        /// </summary>
        /// <param name="adminId"></param>
        /// <param name="fromDate"></param>
        /// <param name="toDate"></param>
        /// <returns></returns>
        public async Task<EntityMapKPIsVM> GetMapKPIs(string adminId, DateTime? fromDate, DateTime? toDate)
        {
            // The anchor part takes every row owned directly by adminId, whatever its status. The
            // recursive part treats each found EntityId as the next owner and follows only rows
            // whose entity has status @p1. Example: for admin → A → B, B's links are included only
            // if the entity of each row in the chain past the anchor is active. @p0 and @p1 are
            // bound to the FromSqlRaw arguments in order, so adminId is sent as a parameter.
            var recursiveQuery = @"
                    WITH RecursiveEntities AS (
                        SELECT ue.*
                        FROM UserEntities ue 
                        WHERE ue.UserId = @p0
        
                        UNION ALL
        
                        SELECT ue.*
                        FROM UserEntities ue
                        INNER JOIN RecursiveEntities re ON ue.UserId = re.EntityId
                        INNER JOIN AspNetUsers e ON ue.EntityId = e.Id
                        WHERE e.Status = @p1
                    )
                    SELECT * FROM RecursiveEntities";

            // AsEnumerable ends query composition over the CTE, so the projection to Ids runs in
            // memory over the full rows returned.
            var eIds = _context.UserEntities
                .FromSqlRaw(recursiveQuery, adminId, (int)Constants.UserStatus.Active)
                .AsEnumerable().Select(x => x.Id).ToList();

            // The Id list becomes an IN filter. The date condition is skipped only when both
            // bounds are null; otherwise a row must lie between fromDate and toDate inclusive.
            var query = UnitOfWork.UserEntity.GetQueryable(x => eIds.Contains(x.Id)
            && (fromDate == null && toDate == null || x.Created_at >= fromDate && x.Created_at <= toDate)).Include(x => x.Entity).Include(x => x.EntityLocations);

            // The matching Ids are materialized so the location query below can filter on them.
            var userEntitiesId = await query.Select(x => x.Id).ToListAsync();

            // Projects each row's EntityLocations navigation and keeps those whose UserEntityId is
            // in the matched set; this stays deferred until the distinct counts below.
            var locations = query.Select(x => x.EntityLocations).Where(x => userEntitiesId.Contains(x.UserEntityId));
            // The status test matters here because the anchor rows of the recursive query were not
            // filtered by status. Each CountAsync is a separate query.
            var activeEntities = await query.CountAsync(x => x.Entity.Status == (int)Constants.UserStatus.Active && x.EntityType == (int)EntityType.Entity);
            var activeProviders = await query.CountAsync(x => x.Entity.Status == (int)Constants.UserStatus.Active && x.EntityType == (int)EntityType.ServiceProvider);
            // Counts distinct State, County and City values across the matched locations, one
            // query each; equal values on different rows are counted once.
            var totalStates = await locations.Select(x => x.State).Distinct().CountAsync();
            var totalCounties = await locations.Select(x => x.County).Distinct().CountAsync();
            var totalCities = await locations.Select(x => x.City).Distinct().CountAsync();
            return new EntityMapKPIsVM
            {
                ActiveEntities = activeEntities,
                ActiveProviders = activeProviders,
                TotalStates = totalStates,
                TotalCities = totalCities,
                TotalCounties = totalCounties
            };

        }
        #endregion


        /// <summary>
        /// Get Entities on Map Listing
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="search"></param>
        /// <returns></returns>
        public Task<MapSearchPage> MapListing(string userId, bool isEntity, string entityId, MapSearchPage search)
        {
            // GetUserEntity takes entityId before isEntity, which is the reverse of this method's
            // own parameter order.
            return GetUserEntity(userId, entityId, isEntity, search);
        }

        #region GetEntityNServiceProviderForMap
        /// <summary>
        /// Entity or ServiceProvider Details for map
        /// </summary>
        /// <param name="item"></param>
        /// <param name="userId"></param>
        /// <param name="entitySpecailties"></param>
        /// <param name="spLinkedAddresses"></param>
        /// <param name="states"></param>
        /// <returns></returns>
        private Models.Dto.User.EntityMapDetails GetEntityNServiceProviderForMap(UserEntity item, string userId, List<EntitySpecialty> entitySpecailties,
                                                                                SPLinkedEntityAddress[] spLinkedAddresses = null, List<Models.VM.State> states = null)
        {
            // The caller must have loaded item.Entity, Category, CustomerSurvey with its
            // questions, and for entities EntityAddresses with their specialty chain; any of these
            // left unloaded gives a null reference below.
            var entityDetail = new Models.Dto.User.EntityMapDetails()
            {
                Id = item.EntityId,
                UserEntityId = item.Id,
                FirstName = item.Entity.FirstName,
                LastName = item.Entity.LastName,
                Email = item.Entity.Email,
                CountryCode = item.CountryCode,
                Phone = item.Phone,
            };

            var profileImage = item.Entity.ProfileImage;

            // A stored image is used as is; otherwise an avatar URL is built from the name.
            // Example: a service provider named "Mary Ann" "Lee" gives name=Mary+Ann+Lee; for
            // other types spaces in the first name are left in place. With no first name, the part
            // of the email before "@" is used and the last name is not appended.
            if (profileImage != null && !string.IsNullOrEmpty(profileImage))
            {
                entityDetail.ProfileImage = profileImage;
            }
            else if (string.IsNullOrEmpty(profileImage))
            {
                var firstName = item.EntityType == (int)EntityType.ServiceProvider ? entityDetail?.FirstName?.Replace(" ", "+") : entityDetail.FirstName;
                var lastName = entityDetail?.LastName != null ? "+" + entityDetail?.LastName : string.Empty;
                var name = entityDetail.FirstName != null ? firstName + lastName : entityDetail?.Email?.Split("@")[0];
                entityDetail.ProfileImage = $"https://ui-avatars.com/api/?name={name}&size=330";
            }

            // Deferred filter over the shared specialty list, evaluated when Categories is built;
            // it keeps every specialty of this link, whether or not it is tied to an address.
            var specialties = entitySpecailties.Where(x => x.UserEntityId == item.Id);

            if (item.EntityType == (int)EntityType.Entity)
            {
                // Entities show their own addresses. Specialty names are attached per address by
                // matching EntityAddressSpecialty.EntityAddressId to the mapped DTO Id, which
                // relies on the mapper copying Id.
                entityDetail.EntityAddresses = Mapper.Map<EntityAddressDto[]>(item.EntityAddresses);
                foreach (var address in entityDetail.EntityAddresses)
                {
                    address.Specialties = item.EntityAddresses.SelectMany(x => x.EntityAddressSpecialties).Where(x => x.EntityAddressId == address.Id).Select(s => s.EntitySpecialty.Specialty.Name).ToArray();
                }

                foreach (var address in entityDetail.EntityAddresses)
                {
                    // Resolves the state, county and city ids to names through the nested lookup
                    // list. A missing level leaves that name and every name below it empty, and
                    // with states null all three are empty.
                    var state = states?.FirstOrDefault(x => x.Id == address.State);
                    address.StateName = state?.Name ?? string.Empty;

                    var county = state?.Counties.FirstOrDefault(x => x.Id == address.County);
                    address.CountyName = county?.Name ?? string.Empty;

                    var city = county?.Cities.FirstOrDefault(x => x.Id == address.City);
                    address.CityName = city?.Name ?? string.Empty;
                }
            }
            else if (item.EntityType == (int)EntityType.ServiceProvider)
            {
                // Service providers show the entity addresses they are linked to, taken from
                // spLinkedAddresses by matching the provider's EntityId. Calling this for a
                // provider without passing spLinkedAddresses makes Where throw
                // ArgumentNullException. Other entity types get no addresses set.
                var spLinkedEntityAdress = spLinkedAddresses.Where(a => a.ServiceProvider.EntityId == item.EntityId).Select(x => x.EntityAddress).ToArray();
                var removeUserEntityAddress = Mapper.Map<EntityAddressDto[]>(spLinkedEntityAdress);
                entityDetail.EntityAddresses = removeUserEntityAddress;

            }

            // Requires item.Category to be loaded; the specialty names come from the deferred
            // filter above.
            entityDetail.Categories = new EntityCategoryDto
            {
                Name = item.Category.Name,
                Color = item.Category.Color,
                EntitySpecialty = specialties.Select(x => x.Specialty.Name).ToArray()
            };


            // For each survey, takes the first Feedback question and keeps its Reviews value,
            // dropping surveys that have no such question or no review. Example: reviews 4, 5 and
            // none give Rating 4.5 and TotalRating 2.
            var rating = item.CustomerSurvey.Select(x => x.CustomerSurveyQuestions.FirstOrDefault(z => z.SurveyType == (int)SurveyTypes.Feedback)).ToList().Select(x => x?.Reviews).Where(r => r.HasValue).Select(r => r.Value).ToList();

            // The average is capped at 5, and no reviews gives 0 for both figures.
            var averageRating = rating != null && rating.Any() ? Math.Min(rating.Average(), 5) : 0;
            var totalRating = rating != null && rating.Any() ? rating.Count() : 0;

            entityDetail.Rating = averageRating;
            entityDetail.TotalRating = totalRating;

            return entityDetail;
        }

        #endregion

        #region EntityListingTable
        /// <summary>
        /// Entity Listing
        /// </summary>
        /// <param name="search"></param>
        /// <param name="adminId"></param>
        /// <returns></returns>
        public Task<SearchPage<EntitySPSearchFilter>> TableListing(string adminId, string timezone, bool isEntity, string entityId, SearchPage<EntitySPSearchFilter> search, Constants.EntityTypes entityType, UserStatus? userStatus = null)
        {
            // The status enum is passed on as a nullable int, and the arguments are reordered to
            // match SPEntitiesLists.
            return SPEntitiesLists(adminId, entityType, (int?)userStatus, entityId, isEntity, search);
        }
        #endregion

        public int Count(string userId)
        {
            // Counts every link owned by userId, of any entity type or status.
            return UnitOfWork.UserEntity.GetQueryable(x => x.UserId.Equals(userId)).Count();
        }

        #region IsExistEntity
        /// <summary>
        /// To check if Entity Already Exist or Not
        /// </summary>
        /// <param name="entityId"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public bool IsExistEntity(string entityId, string userId)
        {
            // True when a link for this exact owner and entity pair already exists.
            return UnitOfWork.UserEntity.GetQueryable(x => x.UserId.Equals(userId) && x.EntityId.Equals(entityId)).Any();
        }
        #endregion

        /// <summary>
        /// To add the Service Provider / Entity
        /// </summary>
        /// <param name="vm"></param>
        /// <param name="entityAddresses"></param>
        /// <param name="userId"></param>
        /// <param name="entityId"></param>
        /// <param name="createdById"></param>
        /// <returns></returns>
        public async Task<long> Add(EntityVM vm, string entityAddresses, string userId, string entityId, string createdById)
        {

            // EntityLinkId is kept only for service providers and is null for every other type.
            var entityNServiceProvider = new UserEntity
            {
                CategoryId = vm.CategoryId,
                EntityId = entityId,
                UserId = userId,
                Phone = vm.Phone,
                CountryCode = vm.CountryCode,
                EntityType = vm.EntityType,
                CreatedById = createdById,
                EntityLinkId = vm.EntityType == (int)Constants.EntityType.ServiceProvider ? vm.LinkEntityId : null
            };

            // Saved at once so userEntity.Id is generated; every child row below references it.
            var userEntity = UnitOfWork.UserEntity.Add(entityNServiceProvider);
            await UnitOfWork.SaveChangesAsync();

            List<EntitySpecialty> entitySPlist;
            // The literal strings "null" and "undefined" are treated the same as no addresses.
            // This branch runs only for the Entity type.
            if (vm.EntityType == (int)EntityType.Entity && !string.IsNullOrEmpty(entityAddresses) && !entityAddresses.Equals("null") && !entityAddresses.Equals("undefined"))
            {
                var entityAddressSpecialtyList = new List<EntityAddressSpecialty>();
                var listUserAddressDetails = JsonConvert.DeserializeObject<List<UserAddressVM>>(entityAddresses);
                if (listUserAddressDetails != null && listUserAddressDetails.Any())
                {

                    // Index records each address's position in the input. Addresses with an empty
                    // AddressLine1 are skipped but still use up a position, so the stored indexes
                    // can have gaps, such as 0 and 2.
                    foreach (var (val, i) in listUserAddressDetails.Select((val, i) => (val, i)))
                    {
                        if (!string.IsNullOrEmpty(val.AddressLine1))
                        {
                            var addressmodel = new EntityAddress
                            {
                                Index = i,
                                UserEntityId = userEntity.Id,
                                AddressLine1 = val.AddressLine1.Equals("null") || val.AddressLine1.Equals("undefined") ? string.Empty : val.AddressLine1,
                                AddressLine2 = string.IsNullOrEmpty(val.AddressLine2) || val.AddressLine2.Equals("null") || val.AddressLine2.Equals("undefined") ? null : val.AddressLine2,
                                City = val.City,
                                State = val.State,
                                County = val.County,
                            };
                            // Coordinates are set only when both parse, using the current culture;
                            // otherwise both keep their defaults.
                            if (decimal.TryParse(val.Latitude, out decimal lat) && decimal.TryParse(val.Longitude, out decimal lon))
                            {
                                addressmodel.Latitude = lat;
                                addressmodel.Longitude = lon;
                            }

                            // The address is only tracked here; the save after the specialties are
                            // added inserts both, filling addressmodel.Id and each en.Id that the
                            // join rows below need.
                            UnitOfWork.EntityAddress.Add(addressmodel);
                            entitySPlist = new List<EntitySpecialty>();
                            // SpecialtyIds must not be null. Each id gets its own EntitySpecialty
                            // row marked as linked to an address, so an id listed under two
                            // addresses produces two rows.
                            foreach (var specId in val.SpecialtyIds)
                            {
                                entitySPlist.Add(new EntitySpecialty
                                {
                                    UserEntityId = userEntity.Id,
                                    SpecialtyId = specId,
                                    IsLinkedToAddress = true
                                });
                            }

                            UnitOfWork.EntitySpecialty.AddRange(entitySPlist.ToArray());
                            await UnitOfWork.SaveChangesAsync();

                            foreach (var en in entitySPlist)
                            {
                                var entityAddressSpecialtyModel = new EntityAddressSpecialty
                                {
                                    EntityAddressId = addressmodel.Id,
                                    EntitySpecialtyId = en.Id,
                                };
                                entityAddressSpecialtyList.Add(entityAddressSpecialtyModel);
                            }
                        }

                    }
                }

                // The join rows are only tracked here; the final save of the method inserts them.
                if (entityAddressSpecialtyList.Any())
                {
                    UnitOfWork.EntityAddressSpecialty.AddRange(entityAddressSpecialtyList.ToArray());
                }
            }

            var spLinkedEntityAddressSpecialtyList = new List<SPLinkedEntityAddressSpecialty>();
            // Each string is one JSON object naming an entity address and its specialty ids;
            // strings that deserialize to null, such as "null", are skipped.
            if (vm.EntityType == (int)EntityType.ServiceProvider && vm.LinkEntityAddressSpecialty?.Any() == true)
            {
                var lstAddrspec = new List<SPEntityAddressSpecialtyVM>();
                foreach (var item in vm.LinkEntityAddressSpecialty)
                {
                    var pl = JsonConvert.DeserializeObject<SPEntityAddressSpecialtyVM>(item);
                    if (pl != null)
                    {
                        lstAddrspec.Add(pl);
                    }
                }

                var spLinkEntityAddressesList = new List<SPLinkedEntityAddress>();

                foreach (var addressSpecialty in lstAddrspec)
                {
                    // One link row is built per parsed item and saved together so each gets its Id
                    // before the specialty joins are built.
                    spLinkEntityAddressesList.Add(new SPLinkedEntityAddress
                    {
                        ServiceProviderId = userEntity.Id,
                        EntityAddressId = addressSpecialty.LinkEntityAddressId
                    });
                }
                UnitOfWork.SPLinkedEntityAddress.AddRange(spLinkEntityAddressesList.ToArray());
                await UnitOfWork.SaveChangesAsync();

                foreach (var item in lstAddrspec)
                {
                    // Matching is by entity address id, so if two items name the same address,
                    // both attach their specialties to the first link row for it.
                    var linkEntityAddress = spLinkEntityAddressesList.FirstOrDefault(x => x.EntityAddressId == item.LinkEntityAddressId);

                    if (linkEntityAddress != null)
                    {
                        entitySPlist = new List<EntitySpecialty>();
                        foreach (var specId in item.SpecialtyId)
                        {
                            entitySPlist.Add(new EntitySpecialty
                            {
                                UserEntityId = userEntity.Id,
                                SpecialtyId = specId,
                                IsLinkedToAddress = true
                            });
                        }

                        // Saved per link so the new EntitySpecialty Ids exist before the join rows
                        // reference them.
                        UnitOfWork.EntitySpecialty.AddRange(entitySPlist.ToArray());
                        await UnitOfWork.SaveChangesAsync();

                        foreach (var en in entitySPlist)
                        {
                            spLinkedEntityAddressSpecialtyList.Add(new SPLinkedEntityAddressSpecialty()
                            {
                                ServiceProviderSpecialtyId = en.Id,
                                SPLinkedEntityAddressId = linkEntityAddress.Id
                            });
                        }
                    }
                }
            }
            // The final save also inserts the address-specialty joins still tracked from the
            // entity branch.
            if (spLinkedEntityAddressSpecialtyList.Any())
            {
                UnitOfWork.SPLinkedEntityAddressSpecialty.AddRange(spLinkedEntityAddressSpecialtyList.ToArray());
            }
            await UnitOfWork.SaveChangesAsync();

            // Returns the Id of the new link row.
            return userEntity.Id;
        }



        #region Update
        /// <summary>
        /// To Update the Service Provider / Entity 
        /// </summary>
        /// <param name="vm"></param>
        /// <param name="entityAddresses"></param>
        /// <param name="userId"></param>
        /// <param name="entityId"></param>
        /// <returns></returns>
        public async Task<(bool, long)> Update(EntityVM vm, string entityAddresses, string userId, string entityId)
        {
            // Finds the link for this owner and entity pair; when none exists nothing is changed
            // and (false, 0) is returned.
            var result = UnitOfWork.UserEntity.GetQueryable(x => x.UserId.Equals(userId) && x.EntityId.Equals(entityId)).FirstOrDefault();
            bool isUpdatedPhoneNo = false;

            if (result != null)
            {
                // Compared before the overwrite so the caller learns whether the phone number
                // changed; a change to the country code alone does not set the flag.
                if (result.Phone != vm.Phone)
                {
                    isUpdatedPhoneNo = true;
                }

                result.CategoryId = vm.CategoryId;
                result.Phone = vm.Phone;
                result.CountryCode = vm.CountryCode;
                // Unlike Add, Update also writes IsSameAddress.
                result.IsSameAddress = vm.IsSameAddress;
                result.EntityType = vm.EntityType;
                result.EntityLinkId = vm.EntityType == (int)Constants.EntityType.ServiceProvider ? vm.LinkEntityId : null;

                UnitOfWork.UserEntity.Update(result);
                UnitOfWork.SaveChanges();

                // Addresses are replaced only when the literal address string is present and is
                // neither "null" nor "undefined"; otherwise the existing addresses stay as they
                // are.
                if (vm.EntityType == (int)EntityType.Entity && !string.IsNullOrEmpty(entityAddresses) && !entityAddresses.Equals("null") && !entityAddresses.Equals("undefined"))
                {
                    //Remove all the Entity Address
                    await _context.EntityAddress.Where(ea => ea.UserEntityId == result.Id).ExecuteDeleteAsync();

                    var entityAddressSpecialtyList = new List<EntityAddressSpecialty>();
                    List<EntitySpecialty> spList;
                    var listUserAddressDetails = JsonConvert.DeserializeObject<List<UserAddressVM>>(entityAddresses);
                    // Every address-linked specialty of this link is marked for removal; the
                    // removal is written by the first save in the loop, or by the save after it
                    // when the list is empty.
                    var isExist = await UnitOfWork.EntitySpecialty.GetQueryable(x => x.UserEntityId == result.Id && x.IsLinkedToAddress == true).ToListAsync();
                    UnitOfWork.EntitySpecialty.RemoveRange(isExist);
                    foreach (var (val, i) in listUserAddressDetails.Select((val, i) => (val, i)))
                    {
                        // Unlike Add, no address is skipped and AddressLine1 is stored as given,
                        // including empty values.
                        var entityAddressModel = new EntityAddress
                        {
                            Index = i,
                            UserEntityId = result.Id,
                            AddressLine1 = val.AddressLine1,
                            AddressLine2 = string.IsNullOrEmpty(val.AddressLine2) || val.AddressLine2.Equals("null") || val.AddressLine2.Equals("undefined") ? null : val.AddressLine2,
                            City = val.City,
                            State = val.State,
                            County = val.County,
                        };
                        if (decimal.TryParse(val.Latitude, out decimal lat) && decimal.TryParse(val.Longitude, out decimal lon))
                        {
                            entityAddressModel.Latitude = lat;
                            entityAddressModel.Longitude = lon;
                        }
                        // objAdr is the tracked address, whose Id is filled by the save below so
                        // the join rows can use it.
                        var objAdr = UnitOfWork.EntityAddress.Add(entityAddressModel);

                        spList = new List<EntitySpecialty>();

                        foreach (var specId in val.SpecialtyIds)
                        {
                            spList.Add(new EntitySpecialty
                            {
                                UserEntityId = result.Id,
                                SpecialtyId = specId,
                                IsLinkedToAddress = true
                            });
                        }

                        UnitOfWork.EntitySpecialty.AddRange(spList.ToArray());
                        // Inserts this address and its specialties, and on the first pass also
                        // writes the removals queued above.
                        await UnitOfWork.SaveChangesAsync();

                        foreach (var en in spList)
                        {
                            var entityAddressSpecialtyModel = new EntityAddressSpecialty
                            {
                                EntityAddressId = objAdr.Id,
                                EntitySpecialtyId = en.Id,
                            };
                            entityAddressSpecialtyList.Add(entityAddressSpecialtyModel);
                        }
                    }
                    if (entityAddressSpecialtyList.Any())
                    {
                        UnitOfWork.EntityAddressSpecialty.AddRange(entityAddressSpecialtyList.ToArray());
                    }

                    await UnitOfWork.SaveChangesAsync();
                }

                var spLinkedEntityAddressSpecialtyList = new List<SPLinkedEntityAddressSpecialty>();
                // Replaces all of the provider's address links: parses the new items, builds the
                // link rows in memory, then loads the old links together with their specialty
                // joins and specialties.
                if (vm.EntityType == (int)EntityType.ServiceProvider && vm.LinkEntityAddressSpecialty?.Any() == true)
                {
                    var lstAddrspec = new List<SPEntityAddressSpecialtyVM>();

                    foreach (var item in vm.LinkEntityAddressSpecialty)
                    {
                        var pl = JsonConvert.DeserializeObject<SPEntityAddressSpecialtyVM>(item);
                        if (pl != null)
                        {
                            lstAddrspec.Add(pl);
                        }
                    }

                    var spLinkEntityAddressesList = lstAddrspec.Select(val => new SPLinkedEntityAddress
                    {
                        ServiceProviderId = result.Id,
                        EntityAddressId = val.LinkEntityAddressId
                    }).ToList();

                    var spLinkedAddresses = await UnitOfWork.SPLinkedEntityAddress.GetQueryable(u => u.ServiceProviderId == result.Id).Include(l => l.SPLinkedEntityAddressSpecialties).ThenInclude(s => s.ServiceProviderSpecialty).ToListAsync();
                    // The old specialties, the old joins and the old links are removed and the new
                    // links added, all in one save, so EF Core can order the deletes and inserts
                    // by their dependencies.
                    UnitOfWork.EntitySpecialty.RemoveRange(spLinkedAddresses.SelectMany(x => x.SPLinkedEntityAddressSpecialties).Select(s => s.ServiceProviderSpecialty));
                    UnitOfWork.SPLinkedEntityAddressSpecialty.RemoveRange(spLinkedAddresses.SelectMany(x => x.SPLinkedEntityAddressSpecialties));
                    UnitOfWork.SPLinkedEntityAddress.RemoveRange(spLinkedAddresses);
                    UnitOfWork.SPLinkedEntityAddress.AddRange(spLinkEntityAddressesList.ToArray());
                    await UnitOfWork.SaveChangesAsync();

                    foreach (var item in lstAddrspec)
                    {
                        // As in Add, items that name the same entity address all attach to the
                        // first matching link row.
                        var linkEntityAddress = spLinkEntityAddressesList.FirstOrDefault(x => x.EntityAddressId == item.LinkEntityAddressId);

                        if (linkEntityAddress != null)
                        {
                            var spEntitySPlist = new List<EntitySpecialty>();
                            foreach (var specId in item.SpecialtyId)
                            {
                                spEntitySPlist.Add(new EntitySpecialty
                                {
                                    UserEntityId = result.Id,
                                    SpecialtyId = specId,
                                    IsLinkedToAddress = true
                                });
                            }

                            UnitOfWork.EntitySpecialty.AddRange(spEntitySPlist.ToArray());
                            // Saved per link so the new specialty Ids exist before the join rows
                            // reference them.
                            await UnitOfWork.SaveChangesAsync();

                            foreach (var en in spEntitySPlist)
                            {
                                spLinkedEntityAddressSpecialtyList.Add(new SPLinkedEntityAddressSpecialty()
                                {
                                    ServiceProviderSpecialtyId = en.Id,
                                    SPLinkedEntityAddressId = linkEntityAddress.Id
                                });
                            }
                        }
                    }
                }
                if (spLinkedEntityAddressSpecialtyList.Any())
                {
                    UnitOfWork.SPLinkedEntityAddressSpecialty.AddRange(spLinkedEntityAddressSpecialtyList.ToArray());
                }
                // Inserts any pending join rows; this save also runs when neither branch applied.
                await UnitOfWork.SaveChangesAsync();
                // Returns the phone-change flag together with the link Id.
                return (isUpdatedPhoneNo, result.Id);
            }
            return (isUpdatedPhoneNo, 0);
        }
        #endregion
    }
}
