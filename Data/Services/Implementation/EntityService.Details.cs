/*
 * Lookups filter the UserEntity table by entity id and, where given, by owner id. They then either
 * project a single column, or pass the query through WithDetails so addresses, locations, category
 * and specialties load together before the mapper turns rows into DTOs. Every status change goes
 * through SetStatus, which edits the linked user record and saves at once. UpdateProfile copies
 * organization phone data onto every link of one entity.
 */
using Microsoft.EntityFrameworkCore;
using Models.DB.Users;
using Models.Dto.User;
using static Data.Utility.Constants;

namespace Data.Services.Implementation
{
    /// <summary>
    /// Entity lookups by id and owner, drop-down lists, status changes and profile updates.
    /// A UserEntity links an owner (UserId) to an entity or service provider user (EntityId).
    /// </summary>
    public partial class EntityService
    {
        /// <summary>
        /// Casting to long? makes FirstOrDefault give null, not 0, when the owner has no link to
        /// the entity.
        /// </summary>
        public long? GetUserEntityId(string entityId, string userId)
        {
            return UnitOfWork.UserEntity.GetQueryable(x => x.EntityId == entityId && x.UserId == userId).Select(x => (long?)x.Id).FirstOrDefault();
        }

        /// <summary>
        /// Without an owner, any link of the entity may match; with no ordering, the row returned
        /// is whichever the database yields first.
        /// </summary>
        public long? GetUserEntityId(string entityId)
        {
            return UnitOfWork.UserEntity.GetQueryable(x => x.EntityId == entityId).Select(x => (long?)x.Id).FirstOrDefault();
        }

        public string GetUserEntityIdById(long entityId)
        {
            return UnitOfWork.UserEntity.GetQueryable(x => x.Id == entityId).Select(x => x.EntityId).FirstOrDefault();
        }

        /// <summary>
        /// The int parameter is compared with the long key. The e-mail is read through the Entity
        /// navigation inside the query, and null comes back when no row matches.
        /// </summary>
        public string GetUserEntityEmailById(int entityId)
        {
            return UnitOfWork.UserEntity.GetQueryable(x => x.Id == entityId).Select(x => x.Entity.Email).FirstOrDefault();
        }

        /// <summary>
        /// AsSplitQuery loads each included collection in its own query, so several collection
        /// includes do not multiply into one large joined result.
        /// </summary>
        private IQueryable<UserEntity> WithDetails(IQueryable<UserEntity> query)
        {
            return query.Include(x => x.Entity).Include(x => x.Category)
                .Include(x => x.EntityAddresses).Include(x => x.EntityLocations)
                .Include(x => x.EntitySpecialties).ThenInclude(x => x.Specialty)
                .AsSplitQuery();
        }

        public async Task<UserEntityBasicDetails> GetEntityBasicDetailsById(string entityId)
        {
            var userEntity = await WithDetails(UnitOfWork.UserEntity.GetQueryable(x => x.EntityId == entityId)).FirstOrDefaultAsync();
            return Mapper.Map<UserEntityBasicDetails>(userEntity);
        }

        public async Task<UserEntityBasicDetails> GetEntityBasicDetailsById(string entityId, string adminId)
        {
            var userEntity = await WithDetails(UnitOfWork.UserEntity.GetQueryable(x => x.EntityId == entityId && x.UserId == adminId)).FirstOrDefaultAsync();
            return Mapper.Map<UserEntityBasicDetails>(userEntity);
        }

        public async Task<UserEntityFullDetailsDto> GetAllDetailsByEntityId(string entityId, string userId)
        {
            var userEntity = await WithDetails(UnitOfWork.UserEntity.GetQueryable(x => x.EntityId == entityId && x.UserId == userId)).FirstOrDefaultAsync();
            return Mapper.Map<UserEntityFullDetailsDto>(userEntity);
        }

        /// <summary>
        /// Contains on the array becomes an IN filter in the query; an empty array matches no rows
        /// and gives an empty array.
        /// </summary>
        public async Task<UserEntityBasicDetails[]> GetEntitiesByIds(string[] entitiesIds)
        {
            var userEntities = await WithDetails(UnitOfWork.UserEntity.GetQueryable(x => entitiesIds.Contains(x.EntityId))).ToListAsync();
            return Mapper.Map<UserEntityBasicDetails[]>(userEntities);
        }

        public async Task<UserEntityBasicDetails[]> GetEntitiesByOwnerIds(string ownerId)
        {
            var userEntities = await WithDetails(UnitOfWork.UserEntity.GetQueryable(x => x.UserId == ownerId)).ToListAsync();
            return Mapper.Map<UserEntityBasicDetails[]>(userEntities);
        }

        public Task<List<string>> GetEntitiesIdsByOwnerIds(string ownerId)
        {
            return UnitOfWork.UserEntity.GetQueryable(x => x.UserId == ownerId).Select(x => x.EntityId).ToListAsync();
        }

        public async Task<EntityAddressDto[]> GetAllUserAddresses(long userEntityId)
        {
            var addresses = await UnitOfWork.EntityAddress.GetQueryable(x => x.UserEntityId == userEntityId).OrderBy(x => x.Index).ToListAsync();
            return Mapper.Map<EntityAddressDto[]>(addresses);
        }

        /// <summary>
        /// The mapped DTOs get their Specialties filled afterwards from the loaded entities,
        /// matched by address Id. Links whose specialty or name is missing are dropped. An address
        /// linked to a specialty named Cardiology and to one with no loaded specialty therefore
        /// gets an array holding only Cardiology.
        /// </summary>
        public async Task<EntityAddressDto[]> GetEntityAddressesNSpecialities(long entityId)
        {
            var addresses = await UnitOfWork.EntityAddress.GetQueryable(x => x.UserEntityId == entityId)
                .Include(x => x.EntityAddressSpecialties).ThenInclude(x => x.EntitySpecialty).ThenInclude(x => x.Specialty)
                .OrderBy(x => x.Index).ToListAsync();
            var result = Mapper.Map<EntityAddressDto[]>(addresses);
            foreach (var address in result)
            {
                address.Specialties = addresses.First(x => x.Id == address.Id).EntityAddressSpecialties
                    .Select(x => x.EntitySpecialty?.Specialty?.Name).Where(x => x != null).ToArray()!;
            }
            return result;
        }

        /// <summary>
        /// AsEnumerable moves the Select into memory after the rows and their includes load,
        /// because the mapper call inside it cannot be turned into SQL. Missing entity names become
        /// empty strings, and addresses keep their Index order.
        /// </summary>
        private List<UserNameOnly> ToNameList(IQueryable<UserEntity> query)
        {
            return query.Include(x => x.Entity).Include(x => x.EntityAddresses).AsEnumerable()
                .Select(x => new UserNameOnly
                {
                    UserEntityId = x.Id,
                    Id = x.EntityId,
                    FirstName = x.Entity?.FirstName ?? string.Empty,
                    LastName = x.Entity?.LastName ?? string.Empty,
                    EntityAddresses = Mapper.Map<List<EntityAddressDto>>(x.EntityAddresses.OrderBy(a => a.Index))
                }).ToList();
        }

        /// <summary>
        /// isEntity picks the Entity type, otherwise ServiceProvider. Only links whose user is
        /// Active are listed, so deleted or inactive ones drop out.
        /// </summary>
        public List<UserNameOnly> GetAllForDDL(string userId, bool isEntity)
        {
            var entityType = (int)(isEntity ? EntityType.Entity : EntityType.ServiceProvider);
            return ToNameList(UnitOfWork.UserEntity.GetQueryable(x => x.UserId == userId && x.EntityType == entityType
                && x.Entity.Status == (int)UserStatus.Active));
        }

        public List<UserNameOnly> GetSPDDLForEntity(string adminId, string userId)
        {
            return ToNameList(UnitOfWork.UserEntity.GetQueryable(x => x.UserId == adminId && x.EntityLinkId == userId
                && x.EntityType == (int)EntityType.ServiceProvider && x.Entity.Status == (int)UserStatus.Active));
        }

        /// <summary>
        /// The status is written to the linked user record (Entity), not to the link row, and saved
        /// immediately. A missing link for that owner throws an Exception carrying
        /// ExceptionErrors.UserNotFound. The stored EntityType is returned cast to EntityTypes.
        /// </summary>
        private async Task<EntityTypes> SetStatus(string entityId, string userId, int status)
        {
            var userEntity = await UnitOfWork.UserEntity.GetQueryable(x => x.EntityId == entityId && x.UserId == userId)
                .Include(x => x.Entity).FirstOrDefaultAsync() ?? throw new Exception(ExceptionErrors.UserNotFound);
            userEntity.Entity.Status = status;
            await UnitOfWork.SaveChangesAsync();
            return (EntityTypes)userEntity.EntityType;
        }

        /// <summary>
        /// Deleting is only a status change to Deleted; the rows stay in place.
        /// </summary>
        public Task<EntityTypes> Delete(string entityId, string userId)
        {
            return SetStatus(entityId, userId, (int)UserStatus.Deleted);
        }

        public Task<EntityTypes> ChangeStatus(string entityId, string userId, int status)
        {
            return SetStatus(entityId, userId, status);
        }

        /// <summary>
        /// Finds the service provider's link row, then the user named by its EntityLinkId. Trim
        /// drops the gap when one name part is empty, so a first name with an empty last name gives
        /// the first name alone. When no user matches, the result is an empty string.
        /// </summary>
        public async Task<string> GetLinkedEntityNameForSP(string userId)
        {
            var linkId = await UnitOfWork.UserEntity.GetQueryable(x => x.EntityId == userId).Select(x => x.EntityLinkId).FirstOrDefaultAsync();
            var linked = await UnitOfWork.User.Get(x => x.Id == linkId);
            return linked == null ? string.Empty : $"{linked.FirstName} {linked.LastName}".Trim();
        }

        public Task<string> GetColorCodeForEntity(string entityId)
        {
            return UnitOfWork.UserEntity.GetQueryable(x => x.EntityId == entityId).Select(x => x.Category.Color).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Every owner's link row for the entity gets the new organization phone and country code.
        /// An empty or null field leaves the stored value, and the result is true once the save
        /// completes.
        /// </summary>
        public async Task<bool> UpdateProfile(ProfileVM vm, string entityId)
        {
            var userEntities = await UnitOfWork.UserEntity.GetAll(x => x.EntityId == entityId);
            foreach (var userEntity in userEntities)
            {
                if (!string.IsNullOrEmpty(vm.OrganizationPhone))
                {
                    userEntity.Phone = vm.OrganizationPhone;
                }
                if (!string.IsNullOrEmpty(vm.OrganizationCountryCode))
                {
                    userEntity.CountryCode = vm.OrganizationCountryCode;
                }
            }
            return await UnitOfWork.SaveChangesAsync();
        }
    }
}
