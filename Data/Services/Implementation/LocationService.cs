/*
 * Stores and queries locations that belong to one user, through the inherited UnitOfWork and
 * Mapper. Every read and change filters on UserId. Latitude and longitude are set only when both
 * strings parse as decimals. Delete marks a row with the Deleted state instead of removing it.
 * GetLocationToAllAssociatedEntities works as a guard that throws while the location's owner still
 * has active entities.
 */
using Data.Services.Contract;
using Data.Services.BaseServices;
using Microsoft.EntityFrameworkCore;
using Models;
using Models.DB.Users;
using Models.Dto.User;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Models.VM;

namespace Data.Services.Implementation
{
    public class LocationService : BaseService, ILocationService
    {
        public async Task<int> Add(LocationVM dto, string userId, string createdById)
        {
            var model = Mapper.Map<Location>(dto);
            model.UserId = userId;
            model.CreatedById = createdById;

            // If either coordinate fails to parse, neither is assigned. For example, "51.5" paired
            // with "abc" leaves both unset, so a half-valid pair never reaches the row.
            if (decimal.TryParse(dto.Latitude, out var latitude) && decimal.TryParse(dto.Longitude, out var longitude))
            {
                model.Latitude = latitude;
                model.Longitude = longitude;
            }

            UnitOfWork.Location.Add(model);
            await UnitOfWork.SaveChangesAsync();
            // The generated Id is read only after SaveChangesAsync, because the save is what fills
            // it in.
            return model.Id;
        }

        public async Task<bool> Delete(int id, string userId)
        {
            var location = await UnitOfWork.Location.Get(x => x.UserId.Equals(userId) && x.Id == id);

            if (location is not null)
            {
                // This is a soft delete: the row stays but its Status becomes Deleted. Returns
                // false when no row matches this id for this user.
                location.Status = Constants.State.Deleted;
                return await UnitOfWork.SaveChangesAsync();
            }

            return false;
        }

        public async Task<string> GetByName(string loc, string userId)
        {
            var location = await UnitOfWork.Location.Get(x => x.UserId.Equals(userId) && x.Title.ToLower().Equals(loc.ToLower()));
            return location?.Title;
        }

        /// <summary>
        /// Returns true when the title is free, meaning no other location of this user, apart from
        /// id, has it, ignoring case. Pass the row's own id on update so the row does not clash
        /// with itself.
        /// </summary>
        public async Task<bool> IsExist(string newTitle, int id, string userId)
        {
            var location = await UnitOfWork.Location.Get(x => x.UserId.Equals(userId) && x.Id != id && x.Title.ToLower().Equals(newTitle.ToLower()));
            return location is null;
        }

        public async Task<LocationDto> Get(int id, string userId)
        {
            var location = await UnitOfWork.Location.Get(x => x.UserId.Equals(userId) && x.Id == id);
            return Mapper.Map<LocationDto>(location);
        }

        public async Task<List<LocationDto>> GetAll(string userId)
        {
            var locations = await UnitOfWork.Location.GetAll(x => x.UserId.Equals(userId));
            return Mapper.Map<List<LocationDto>>(locations);
        }

        /// <summary>
        /// Results are sorted newest first by Created_at. For example, PageSize 10, CurrentPage 2
        /// and 25 matches skip 10 rows, give TotalPages 3, and set both HasNext and HasPrevious.
        /// The name filter applies only when FilterBy is Name and the term is non-empty.
        /// </summary>
        public async Task<SearchPage<int>> GetAll(string userId, SearchPage<int> search)
        {
            var searchResults = UnitOfWork.Location.GetQueryable(x => x.UserId.Equals(userId));
            if (searchResults == null)
            {
                return search;
            }

            if (!string.IsNullOrEmpty(search.SearchTerm) && search.FilterBy == (int)SearchFilter.Name)
            {
                searchResults = searchResults.Where(x => x.Title.ToLower().Contains(search.SearchTerm.ToLower()));
            }

            var locations = await searchResults
                .OrderByDescending(x => x.Created_at)
                .Skip((search.CurrentPage - 1) * search.PageSize)
                .Take(search.PageSize)
                .ToListAsync();

            search.TotalCount = searchResults.Count();
            search.TotalPages = (int)Math.Ceiling((double)search.TotalCount / search.PageSize);
            search.HasNext = search.CurrentPage < search.TotalPages ? true : false;
            search.HasPrevious = search.CurrentPage > 1 ? true : false;
            var result = Mapper.Map<List<LocationDto>>(locations);

            search.Data = result;

            return search;
        }

        public async Task<bool> Update(long Id, LocationVM vm, string userId)
        {
            var location = await UnitOfWork.Location.Get(x => x.UserId.Equals(userId) && x.Id == Id);

            if (location is not null)
            {
                if (decimal.TryParse(vm.Latitude, out var latitude) && decimal.TryParse(vm.Longitude, out var longitude))
                {
                    location.Latitude = latitude;
                    location.Longitude = longitude;
                }
                location.Title = vm.Title;
                location.MapLocation = vm.MapLocation;
                location.Updated_at = DateTime.UtcNow;
                UnitOfWork.Location.Update(location);
            }

            // When no row matches, nothing is modified, but SaveChangesAsync still runs and its
            // result is returned.
            return await UnitOfWork.SaveChangesAsync();
        }

        /// <summary>
        /// Returns normally when the location is missing or its owner has no links to non-deleted
        /// entities, and otherwise throws with the count of such links. Associations are found
        /// through the location's UserId, not through the location id.
        /// </summary>
        public async Task GetLocationToAllAssociatedEntities(int id)
        {
            var location = await UnitOfWork.Location.Get(x => x.Id == id);
            var activeAssociatedEntities = await UnitOfWork.UserEntity.GetAll(x => x.Entity != null && location != null && x.UserId == location.UserId
                                                                              && x.Entity.Status != Constants.State.Deleted);
            if (activeAssociatedEntities == null || (activeAssociatedEntities != null
                && !activeAssociatedEntities.Any()))
            {
                return;
            }

            throw new Exception($"Cannot delete location. It is associated with {activeAssociatedEntities?.Count} entities.");
        }
    }
}
