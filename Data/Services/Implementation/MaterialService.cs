/*
 * Manages file material records that belong either to a customer (Client) or to a user's entity
 * link (UserEntity), with an Add and a Delete overload for each kind of owner. Each method first
 * checks that the customer or UserEntity belongs to the given userId, and only then reads or
 * changes Materials rows. No file on disk is handled here: Add records a path the caller supplies,
 * and Delete returns the stored path after removing the row. The paged list methods format each
 * creation time with the timezone, date format and time format taken from the request's token
 * claims through IJwtService.
 */
using Data.Services.Contract;
using Data.Services.BaseServices;
using static Data.Utility.Constants;
using Data.Utility.Helpers;
using Microsoft.EntityFrameworkCore;
using Models;
using Models.Dto;
using Models.VM;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Data.Services.Implementation
{
    public class MaterialService : BaseService, IMaterialService
    {
        private readonly IJwtService _jwtService;

        public MaterialService(IJwtService jwtService)
        {
            _jwtService = jwtService;
        }
        /// <summary>
        /// Throws UserNotFound when the customer does not belong to this user. Returns null when
        /// the material does not exist or belongs to another customer.
        /// </summary>
        public async Task<string> GetCustomerMaterialPathById(long materialId, Guid customerId, string userId)
        {
            var customer = UnitOfWork.Client.GetQueryable(x => x.UserId.Equals(userId) && x.Id.Equals(customerId));
            if (!customer.Any())
            {
                throw new Exception(ExceptionErrors.UserNotFound);
            }

            var material = await UnitOfWork.Materials.Get(x => x.Id == materialId && x.CustomerId.Equals(customerId));
            if (material is null)
            {
                return null;
            }

            return material.Path;
        }

        /// <summary>
        /// Follows the same rules as the customer version, matching materials through the
        /// UserEntity that links entityId and userId.
        /// </summary>
        public async Task<string> GetEntityMaterialPathById(long materialId, string entityId, string userId)
        {
            var userEntity = await UnitOfWork.UserEntity.Get(x => x.EntityId.Equals(entityId) && x.UserId.Equals(userId));

            if (userEntity == null)
            {
                throw new Exception(ExceptionErrors.UserNotFound);
            }

            var material = await UnitOfWork.Materials.Get(x => x.Id == materialId && x.UserEntityId == userEntity.Id);
            if (material is null)
            {
                return null;
            }

            return material.Path;
        }

        /// <summary>
        /// The timezone argument is replaced by the urn:Timezone claim of the request, so all
        /// display settings come from the token. If the customer has no materials, search is
        /// returned as passed, with its counts unchanged.
        /// </summary>
        public async Task<SearchPage<int>> GetCustomerMaterials(Guid customerId, string userId, string apiUrl, string timezone, bool isAdmin, SearchPage<int> search)
        {
            timezone = _jwtService.ExtractTimezone();
            var dateFormat = _jwtService.ExtractDateFormat();
            var timeFormat = _jwtService.ExtractTimeFormat();

            var customer = UnitOfWork.Client.GetQueryable(x => x.UserId.Equals(userId) && x.Id.Equals(customerId));
            if (!customer.Any())
            {
                throw new Exception(ExceptionErrors.UserNotFound);
            }

            var searchResults = UnitOfWork.Materials.GetQueryable(x => x.CustomerId.Equals(customerId));

            if (!searchResults.Any())
            {
                return search;
            }

            var materials = await searchResults
                .Skip((search.CurrentPage - 1) * search.PageSize)
                .Take(search.PageSize)
                .ToListAsync();


            var result = new List<MaterialDto>();

            // Each stored creation time is converted to the claim timezone and formatted with
            // dateFormat and timeFormat joined by a space. For example, MM/dd/yyyy and HH:mm give
            // the pattern "MM/dd/yyyy HH:mm".
            foreach (var material in materials)
            {
                result.Add(new MaterialDto
                {
                    Id = material.Id,
                    Name = material.Name,
                    FileExtension = material.FileExtension,
                    CreateBy = material.CreatedBy,
                    Created_At = TimeZoneConverter.ConvertToTimezone(material.Created_at, timezone).ToString(dateFormat + " " + timeFormat),
                    Description = material.Description
                });
            }

            // TotalCount runs a separate count over all of this customer's materials. For example,
            // 7 materials with PageSize 5 give TotalPages 2, with HasNext true on page 1.
            search.TotalCount = searchResults.Count();
            search.TotalPages = (int)Math.Ceiling((double)search.TotalCount / search.PageSize);
            search.HasNext = search.CurrentPage < search.TotalPages ? true : false;
            search.HasPrevious = search.CurrentPage > 1 ? true : false;

            search.Data = result;

            return search;
        }

        /// <summary>
        /// Works like GetCustomerMaterials, but scopes materials to the UserEntity that links
        /// entityId and userId. Throws UserNotFound when no such link exists.
        /// </summary>
        public async Task<SearchPage<int>> GetEntityMaterials(string entityId, string userId, string apiUrl, string timezone, SearchPage<int> search)
        {
            timezone = _jwtService.ExtractTimezone();
            var dateFormat = _jwtService.ExtractDateFormat();
            var timeFormat = _jwtService.ExtractTimeFormat();

            var userEntity = await UnitOfWork.UserEntity.Get(x => x.EntityId.Equals(entityId) && x.UserId.Equals(userId));

            if (userEntity == null)
            {
                throw new Exception(ExceptionErrors.UserNotFound);
            }

            var searchResults = UnitOfWork.Materials.GetQueryable(x => x.UserEntityId == userEntity.Id);

            if (!searchResults.Any())
            {
                return search;
            }

            var materials = await searchResults
                .Skip((search.CurrentPage - 1) * search.PageSize)
                .Take(search.PageSize)
                .ToListAsync();

            var result = new List<MaterialDto>();

            foreach (var material in materials)
            {
                result.Add(new MaterialDto
                {
                    Id = material.Id,
                    Name = material.Name,
                    FileExtension = material.FileExtension,
                    CreateBy = material.CreatedBy,
                    Created_At = TimeZoneConverter.ConvertToTimezone(material.Created_at, timezone).ToString(dateFormat + " " + timeFormat),
                    Description = material.Description
                });
            }

            search.TotalCount = searchResults.Count();
            search.TotalPages = (int)Math.Ceiling((double)search.TotalCount / search.PageSize);
            search.HasNext = search.CurrentPage < search.TotalPages ? true : false;
            search.HasPrevious = search.CurrentPage > 1 ? true : false;

            search.Data = result;

            return search;
        }

        /// <summary>
        /// Returns false instead of throwing when the entity link is missing. Name keeps the
        /// uploaded file name, and FileExtension is its extension with the leading dot, so
        /// report.pdf gives .pdf.
        /// </summary>
        public async Task<bool> Add(MaterialVM vm, string entityId, string serverPath, string userId, string userName)
        {
            var userEntity = await UnitOfWork.UserEntity.Get(x => x.UserId.Equals(userId) && x.EntityId.Equals(entityId));
            if (userEntity is null)
            {
                return false;
            }

            UnitOfWork.Materials.Add(new Models.DB.Materials
            {
                Path = serverPath,
                UserEntityId = userEntity.Id,
                CreatedBy = userName,
                Name = vm.Material.FileName,
                FileExtension = Path.GetExtension(vm.Material.FileName),
                Description = vm.Description
            });

            return await UnitOfWork.SaveChangesAsync();
        }
        /// <summary>
        /// This is the customer counterpart: the record is tied to the customer by CustomerId
        /// rather than by UserEntityId.
        /// </summary>
        public async Task<bool> Add(MaterialVM vm, Guid customerId, string serverPath, string userId, string userName)
        {
            var customer = await UnitOfWork.Client.Get(x => x.UserId.Equals(userId) && x.Id.Equals(customerId));
            if (customer is null)
            {
                return false;
            }

            UnitOfWork.Materials.Add(new Models.DB.Materials
            {
                Path = serverPath,
                CustomerId = customer.Id,
                CreatedBy = userName,
                Name = vm.Material.FileName,
                FileExtension = Path.GetExtension(vm.Material.FileName),
                Description = vm.Description
            });

            return await UnitOfWork.SaveChangesAsync();
        }

        /// <summary>
        /// Throws UserNotFound when the link is missing, and FileNotFound when the material is not
        /// under that link. The path is read from the entity after its row is deleted, and the file
        /// at that path is not touched here.
        /// </summary>
        public async Task<string> Delete(long id, string entityId, string userId)
        {
            var userEntity = await UnitOfWork.UserEntity.Get(x => x.UserId.Equals(userId) && x.EntityId.Equals(entityId));
            if (userEntity == null)
            {
                throw new Exception(ExceptionErrors.UserNotFound);
            }

            var file = await UnitOfWork.Materials.Get(x => x.Id == id && x.UserEntityId == userEntity.Id);
            if (file == null)
            {
                throw new Exception(ExceptionErrors.FileNotFound);
            }

            UnitOfWork.Materials.Delete(file);

            await UnitOfWork.SaveChangesAsync();
            return file.Path;
        }
        /// <summary>
        /// This is the customer counterpart of the entity Delete, with the same exceptions and the
        /// same return value.
        /// </summary>
        public async Task<string> Delete(long id, Guid customerId, string userId)
        {
            var cust = await UnitOfWork.Client.Get(x => x.UserId.Equals(userId) && x.Id.Equals(customerId));
            if (cust == null)
            {
                throw new Exception(ExceptionErrors.UserNotFound);
            }

            var file = await UnitOfWork.Materials.Get(x => x.Id == id && x.CustomerId == cust.Id);
            if (file == null)
            {
                throw new Exception(ExceptionErrors.FileNotFound);
            }

            UnitOfWork.Materials.Delete(file);

            await UnitOfWork.SaveChangesAsync();
            return file.Path;
        }
    }
}
