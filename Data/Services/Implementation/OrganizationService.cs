/*
 * Creates, reads and updates organizations owned by a user, along with their links to specialties.
 * Creation picks a network id that no organization uses yet, saves the organization to get its
 * key, then adds one specialty link per selected specialty. Updates find the organization by user
 * and organization entity id, copy the editable fields, optionally replace the specialty links,
 * and commit everything in one save. Reads are limited to records whose UserId matches the caller.
 */
using Data.Services.BaseServices;
using Data.Services.Contract;
using Data.Utility.Helpers;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Models.DB.Organizations;
using Models.Dto;
using Models.VM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Data.Services.Implementation
{
    public class OrganizationService : BaseService, IOrganizationService, ICrudService<Organization, OrganizationDto, int>
    {
        public async Task<int> Add(OrganizationVM vm, string userId, string organizationId)
        {
            string networkId = string.Empty;
            bool isAvailable = false;
            do
            {
                // The candidate is ERP followed by five random alphanumeric characters; the loop
                // repeats while an organization already holds it.
                networkId = "ERP" + GeneralHelper.GenerateRandomAlphanumericString(5); //Generate if not available
                var org = await UnitOfWork.Organization.Get(x => x.NetworkId.Equals(networkId));
                isAvailable = org != null;
            } while (isAvailable);
            var model = new Organization
            {
                AddressLine2 = vm.AddressLine2,
                AddressLine1 = vm.AddressLine1,
                CategoryId = vm.CategoryId,
                Rating = vm.Rating,
                OrganizationEntityId = organizationId,
                UserId = userId,
                Latitude = vm.Latitude,
                Longitude = vm.Longitude,
                AttachmentId = vm.attachmentId ?? null,
                LocationId = vm.LocationId,
                Phone = vm.Phone,
                CountryCode = vm.CountryCode,
                NetworkId = networkId
            };
            var userEntityId = UnitOfWork.Organization.Add(model);
            // Saved before the specialty links are added, so the organization's Id is set for
            // their UserEntityId.
            await UnitOfWork.SaveChangesAsync();

            if (vm.SpecialtyIds.Any())
            {
                foreach (int item in vm.SpecialtyIds)
                {
                    UnitOfWork.EntitySpecialty.Add(new Models.DB.CategoriesSpecialty.EntitySpecialty
                    {
                        UserEntityId = userEntityId.Id,
                        SpecialtyId = item,
                    });
                }
            }
            await UnitOfWork.SaveChangesAsync();
            return model.Id;
        }

        /// <summary>
        /// Matches on both id and owner, so another user's organization is not returned.
        /// </summary>
        public async Task<OrganizationDto> Get(int id, string userId)
        {
            var org = await UnitOfWork.Organization.Get(x => x.UserId.Equals(userId) && x.Id == id);
            return Mapper.Map<OrganizationDto>(org);
        }

        public async Task<List<OrganizationDto>> GetAll(string userId)
        {
            var entity = await UnitOfWork.Organization.GetAll(x => x.UserId.Equals(userId));
            return Mapper.Map<List<OrganizationDto>>(entity);
        }

        public async Task<int?> Update(OrganizationVM vm, string userId, string entityId)
        {
            // Looked up by OrganizationEntityId, not by Id; if the user owns no such organization,
            // nothing changes and null is returned.
            var entity = await UnitOfWork.Organization.Get(x => x.UserId.Equals(userId) && x.OrganizationEntityId.Equals(entityId));
            if (entity == null)
                return null;
            entity.AddressLine1 = vm.AddressLine1;
            entity.AddressLine2 = vm.AddressLine2;
            entity.CategoryId = vm.CategoryId;
            entity.Rating = vm.Rating;
            entity.Latitude = vm.Latitude;
            entity.Longitude = vm.Longitude;
            entity.AttachmentId = vm.attachmentId ?? null;
            entity.LocationId = vm.LocationId;
            entity.Phone = vm.Phone;
            entity.CountryCode = vm.CountryCode;
            UnitOfWork.Organization.Update(entity);

            // Specialty links are replaced only when the list is non-empty: all existing links are
            // deleted and one is added per id, while an empty list keeps the current links.
            if (vm.SpecialtyIds.Any())
            {
                var specialties = await UnitOfWork.EntitySpecialty.GetAll(x => x.UserEntityId == entity.Id);
                foreach (var item in specialties)
                {
                    UnitOfWork.EntitySpecialty.Delete(item);
                }
                foreach (int item in vm.SpecialtyIds)
                {
                    UnitOfWork.EntitySpecialty.Add(new Models.DB.CategoriesSpecialty.EntitySpecialty
                    {
                        UserEntityId = entity.Id,
                        SpecialtyId = item,
                    });
                }
            }

            // One save commits the field changes and the link deletions and additions together.
            await UnitOfWork.SaveChangesAsync();
            return entity.Id;
        }
    }
}
