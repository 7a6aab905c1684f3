/*
 * Declares tenant-scoped category operations: create, read, update, delete, lookup by name, paged
 * search, KPI figures, the color palette, and checks for associated entities.
 */
using Models.DB.CategoriesSpecialty;
using Models.Dto;
using Models.Dto.CategoriesSpecialty;
using Models;
using Models.VM;

namespace Data.Services.Contract
{
    public interface ICategoryService
    {
        Task<int> Add(CategoryDto dto, Guid tenantId, string createdById);
        Task<bool> Delete(int id, Guid tenantId);
        Task<CategoryDto> Get(int id, Guid tenantId);
        /// <summary>
        /// KPIs are selected by an admin id and a user-or-parent id; from and to are optional and
        /// default to null.
        /// </summary>
        Task<CategoryKPIsDto> GetKPIs(string adminId, string UserIdOrParentId, DateTime? from = null, DateTime? to = null);
        Task<List<CategoryDto>> GetAll(Guid tenantId);
        Task<List<CategoriesVM>> GetAllVM(Guid tenantId);
        Task<List<CategoryColor>> GetAllColors();
        Task<CategoryColor> GetColorById(int id);
        /// <summary>
        /// This GetAll overload takes and returns the same SearchPage type, so paging and filter
        /// state travel in one object, along with the caller's timezone string.
        /// </summary>
        Task<SearchPage<CategorySearchFilter>> GetAll(string userId, Guid tenantId, SearchPage<CategorySearchFilter> searchPage, string timezone);
        Task<bool> Update(CategoryDto dto, Guid tenantId);
        Task<CategoryDto> GetByName(Guid tenantId, string categoryName);
        Task<string> GetCategoryToAllAssociatedEntities(int id);
        Task GetSpecialtiesToAllAssociatedEntities(int[] ids);
        /// <summary>
        /// Returns void, so callers get no result value from the check; the optional id defaults to
        /// null.
        /// </summary>
        void CheckDuplicate(Guid tenantId, string name, int? id = null);
    }
}
