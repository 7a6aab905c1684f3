/*
 * Declares specialty operations under a category: adding or updating many at once, deleting one,
 * deleting all for a category within a tenant, listing them, and looking one up by name.
 */
using Models.DB.CategoriesSpecialty;
using Models.Dto.CategoriesSpeciality;
using Models.VM;

namespace Data.Services.Contract
{
    public interface ISpecialtyService
    {
        Task<bool> AddRange(SpecialtyVM[] specialties, int categoryId, string userId);
        Task<bool> UpdateRange(SpecialtyVM[] specialties, int categoryId, string userId);
        Task<bool> Delete(long id,int catId, string userId);
        Task<bool> DeleteAll(int categoryId, Guid tenantId);
        Task<SpecialtyDto[]> GetAllByCategoryId(int categoryId, string userId);
        Task<SpecialtyDto> GetByName(int categoryId, string specialityName, string userId);
    }
}
