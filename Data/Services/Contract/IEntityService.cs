/*
 * Declares entity and service-provider operations keyed by string entity ids and user or admin
 * ids: KPIs, dropdown lists, create, update, delete and status change, map and table listings,
 * full and basic detail lookups, lookups by owner, profile updates and address retrieval.
 */
using Microsoft.AspNetCore.Http;
using Models;
using Models.Dto;
using Models.Dto.Roles;
using Models.Dto.User;
using Models.Utility;
using Models.VM;
using static Data.Utility.Constants;

namespace Data.Services.Contract
{
    public interface IEntityService
    {
        /// <summary>
        /// Synchronous, unlike most members; fromDate and toDate default to null.
        /// </summary>
        EntityKPIsDto GetKPIs(int entityType, string adminId, DateTime? fromDate = null, DateTime? toDate = null);
        Task<EntityMapKPIsVM> GetMapKPIs(string adminId, DateTime? from = null, DateTime? to = null);
        List<UserNameOnly> GetAllForDDL(string userId, bool isEntity);
        List<UserNameOnly> GetSPDDLForEntity(string adminId, string userId);
        Task<long> Add(EntityVM vm, string entityAddresses, string userId, string entityId, string createdById);
        /// <summary>
        /// Returns a named tuple giving both whether the email changed and the entity's numeric id.
        /// </summary>
        Task<(bool isEmailUpdated, long userEntityId)> Update(EntityVM vm, string entityAddresses, string userId, string entityId);
        Task<MapSearchPage> MapListing(string userId, bool isEntity, string entityId, MapSearchPage search);
        Task<UserEntityFullDetailsDto> GetAllDetailsByEntityId(string entityId, string userId);
        /// <summary>
        /// GetUserEntityId has two overloads, with and without a userId, and both map a string
        /// entity id to a nullable long.
        /// </summary>
        long? GetUserEntityId(string entityId, string userId);
        bool IsExistEntity(string entityId, string userId);
        int Count(string userId);
        Task<string> GetColorCodeForEntity(string entityId);
        long? GetUserEntityId(string entityId);
        /// <summary>
        /// Reverse lookups from a numeric id; the id lookup takes a long while the email lookup
        /// takes an int.
        /// </summary>
        string GetUserEntityIdById(long entityId);
        string GetUserEntityEmailById(int entityId);
        Task<UserEntityBasicDetails> GetEntityBasicDetailsById(string entityId);
        Task<UserEntityBasicDetails[]> GetEntitiesByIds(string[] entitiesIds);
        Task<List<string>> GetEntitiesIdsByOwnerIds(string ownerId);
        Task<UserEntityBasicDetails[]> GetEntitiesByOwnerIds(string ownerId);
        /// <summary>
        /// Delete returns an EntityTypes value rather than a success flag, and ChangeStatus does
        /// the same.
        /// </summary>
        Task<EntityTypes> Delete(string entityId, string userId);
        /// <summary>
        /// entityType and the optional userStatus, which defaults to null, are passed together with
        /// the search page.
        /// </summary>
        Task<SearchPage<EntitySPSearchFilter>> TableListing(string userId, string timezone, bool isEntity, string entityId, SearchPage<EntitySPSearchFilter> searchPage, EntityTypes entityType, UserStatus? userStatus = null);
        Task<EntityTypes> ChangeStatus(string entityId, string userId, int status);
        Task<UserEntityBasicDetails> GetEntityBasicDetailsById(string entityId, string adminId);
        Task<bool> UpdateProfile(ProfileVM vm, string entityId);
        Task<EntityAddressDto[]> GetAllUserAddresses(long userEntityId);
        Task<string> GetLinkedEntityNameForSP(string userId);
        Task<EntityAddressDto[]> GetEntityAddressesNSpecialities(long entityId);
    }
}
