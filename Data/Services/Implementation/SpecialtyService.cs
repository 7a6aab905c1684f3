using AutoMapper;
using Data.Services.BaseServices;
using Data.Services.Contract;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Models.DB;
using Models.DB.CategoriesSpecialty;
using Models.Dto;
using Models.Dto.CategoriesSpeciality;
using Models.VM;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Data.Services.Implementation
{
    /// <summary>
    /// Specialties belong to a category and are scoped per user, except in DeleteAll, which is
    /// scoped by tenant.
    /// </summary>
    public class SpecialtyService : BaseService, ISpecialtyService
    {
        ICategoryService _categoryService;
        
        public SpecialtyService(ICategoryService categoryService)
        {
            _categoryService = categoryService;
        }
        public async Task<bool> AddRange(SpecialtyVM[] specialties, int categoryId, string userId)
        {
            // Separate specialties into two categories: to add and to update.
            var toAdd = specialties.Where(x => !x.Id.HasValue).ToArray();
            // Id null means add, and Id > 0 means update. An entry with Id 0 or below is in
            // neither list and is ignored.
            var toUpdate = specialties.Where(x => x.Id > 0).ToArray();

            // Retrieve a list of IDs for specialties to update for easier comparison.
            var toUpdateIds = toUpdate.Select(x => x.Id).ToList();

            // Fetch existing specialties for the given category and user from the database.
            var existingSpecialties = await UnitOfWork.Specialty.GetAll(x => x.CategoryId == categoryId && x.UserId.Equals(userId));

            // Identify specialties that need to be deleted, which are the ones not included in the update list.
            var toDelete = existingSpecialties.Where(x => !toUpdateIds.Contains(x.Id)).ToList();

            // Check if there are specialties to delete
            if (toDelete?.Any() == true)
            {
                try
                {
                    // Every existing specialty of this category and user whose id is not in
                    // toUpdate is deleted. An empty input array removes them all.
                    var specialtiesIds = toDelete.Select(x => x.Id).ToList();

                    await _categoryService.GetSpecialtiesToAllAssociatedEntities(specialtiesIds.ToArray());

                    // Delete the specialties that are not in the update list.
                    UnitOfWork.Specialty.DeleteRange(toDelete.ToArray());

                    // Deletions are saved here, before any add or update is staged, so a
                    // dependency failure surfaces as the DbUpdateException below. Deletions stay
                    // saved even if the final save fails.
                    await UnitOfWork.SaveChangesAsync();
                }
                catch (DbUpdateException ex)
                {
                    // Handle exceptions related to database updates, particularly to provide a clear message about dependency issues.
                    throw new InvalidOperationException(
                        "Cannot delete existing specialties because one or more are currently in use by another entity. " +
                        "Please remove the dependency (e.g., from an entity) before changing specialties.",
                        ex
                    );
                }
            }

            // Add new specialties that haven't been given an ID yet.
            foreach (var specialty in toAdd)
            {
                // Only add if the name is not null or empty to prevent adding invalid data.
                if (!string.IsNullOrEmpty(specialty.Name))
                {
                    UnitOfWork.Specialty.Add(new Models.DB.CategoriesSpecialty.Specialty
                    {
                        Name = specialty.Name,
                        UserId = userId,
                        CategoryId = categoryId,
                    });
                }
            }

            // Update existing specialties that already have an ID.
            foreach (var specialty in toUpdate)
            {
                // Again, ensuring the name is valid before updating.
                if (!string.IsNullOrEmpty(specialty.Name))
                {
                    // Fetch the specific specialty to update.
                    var speciality = await UnitOfWork.Specialty.Get(x => x.Id == specialty.Id && x.UserId.Equals(userId) && x.CategoryId == categoryId);
                    // An id that does not match this user and category is skipped silently.
                    if (speciality != null)
                    {
                        // Apply new values to the existing entity.
                        speciality.Name = specialty.Name;

                        UnitOfWork.Specialty.Update(speciality);
                    }
                }
            }

            // Commit all changes (additions, updates, deletions) to the database.
            return await UnitOfWork.SaveChangesAsync();
        }

        /// <summary>
        /// Only renames. Nothing is added or deleted, and unmatched ids are ignored.
        /// </summary>
        public async Task<bool> UpdateRange(SpecialtyVM[] specialties, int categoryId, string userId)
        {
            foreach (var specialty in specialties)
            {
                // Again, ensuring the name is valid before updating.
                if (!string.IsNullOrEmpty(specialty.Name))
                {
                    // Fetch the specific specialty to update.
                    var speciality = await UnitOfWork.Specialty.Get(x => x.Id == specialty.Id && x.UserId.Equals(userId) && x.CategoryId == categoryId);
                    if (speciality != null)
                    {
                        // Apply new values to the existing entity.
                        speciality.Name = specialty.Name;

                        UnitOfWork.Specialty.Update(speciality);
                    }
                }
            }

            // Commit all updates to the database.
            return await UnitOfWork.SaveChangesAsync();
        }

        /// <summary>
        /// Returns false when the tenant has no such category or it has no specialties.
        /// </summary>
        public async Task<bool> DeleteAll(int categoryId, Guid tenantId)
        {
            var specialties = await UnitOfWork.Category.Get(x => x.Id == categoryId && x.TenantId.Equals(tenantId));
            if (specialties != null && specialties.Specialties?.Any() == true)
            {
                foreach (var specialty in specialties.Specialties)
                {
                    UnitOfWork.Specialty.Delete(specialty);
                }
                return await UnitOfWork.SaveChangesAsync();
            }
            return false;
        }


        /// <summary>
        /// Saves even when nothing matched, so the result then reflects a save with no pending
        /// change.
        /// </summary>
        public async Task<bool> Delete(long id, int catId, string userId)
        {
            var specialty = await UnitOfWork.Specialty.Get(x => x.Id == id && x.CategoryId == catId && x.UserId.Equals(userId));
            if (specialty != null)
            {
                UnitOfWork.Specialty.Delete(specialty);
            }
            return await UnitOfWork.SaveChangesAsync();
        }
        
        public async Task<SpecialtyDto[]> GetAllByCategoryId(int categoryId, string userId)
        {
            var specialties = await UnitOfWork.Specialty.GetAll(x => x.CategoryId == categoryId && x.UserId.Equals(userId));
            return Mapper.Map<SpecialtyDto[]>(specialties);
        }

        public async Task<SpecialtyDto> GetByName(int categoryId, string specialityName, string userId)
        {
            // Exact name match, run synchronously.
            var specialties = UnitOfWork.Specialty.GetQueryable(x => x.CategoryId == categoryId && x.UserId.Equals(userId) && x.Name == specialityName).FirstOrDefault();
            return Mapper.Map<SpecialtyDto>(specialties);
        }
    }
}
