/*
 * Manages one tenant's categories and their specialties through the base service's UnitOfWork and
 * Mapper. It also builds a paged, searchable category table that uses the caller's table
 * configuration and the timezone and date and time formats read from the JWT. GetKPIs derives two
 * top-category figures from referral records and user entities. The guard methods throw exceptions
 * when a name is taken or when a category or specialty is still linked to entities. Most queries
 * filter by tenantId, but the color lookups, the association checks and the KPI queries do not.
 */
using Models.Utility.Constants;
using AutoMapper;
using Data.Services.Contract;
using static Data.Utility.Constants;
using Data.Utility.Helpers;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using Models.Dto;
using Models.Dto.CategoriesSpecialty;
using Models.Dto.CustomFields;
using Models.VM;
using System.Text;
using CategorySearchFilter = Models.CategorySearchFilter;
namespace Data.Services.Implementation
{
    public class CategoryService : BaseServices.BaseService, ICategoryService
    {
        private readonly ITableConfigurationService _tableConfigurationService;
        private readonly IJwtService _jwtService;
        public CategoryService(ITableConfigurationService tableConfigurationService, IJwtService jwtService) 
        {
            _tableConfigurationService = tableConfigurationService;
            _jwtService = jwtService;
        }

        /// <summary>
        /// Finds the most-referred target among InOutBound rows where UserIdOrParentId is the
        /// referrer and returns that target's category name. For example, referrals to A, A, B give
        /// A. It also returns the most common category among adminId's own user entities.
        /// </summary>
        public async Task<CategoryKPIsDto> GetKPIs(string adminId , string UserIdOrParentId , DateTime? fromDate , DateTime? toDate)
        {
         
            // A null fromDate or toDate leaves that side of the window open; both bounds are
            // inclusive.
            var referToIds = UnitOfWork.InOutBound.GetQueryable(x => UserIdOrParentId.Equals(x.ReferById) && (fromDate == null || x.Created_at >= fromDate) && (toDate == null || x.Created_at <= toDate))
                .Select(y=>y.ReferToId).Select(x=>x)
                .GroupBy(x => x)
                .OrderByDescending(x => x.Count()).Select(o=>new {Id=o.Key}).FirstOrDefault();
            // Stays "" when there are no referrals. It can become null if no UserEntity matches
            // the chosen ReferToId.
            var categoryReferral = "";
            if (referToIds != null)
            {
                var referToCategory = UnitOfWork.UserEntity.GetQueryable(x => x.EntityId.Equals(referToIds.Id)).Include(x => x.Category);

                categoryReferral = referToCategory.Select(y => y.Category.Name).ToArray().FirstOrDefault();
            }
            // The network KPI uses the same date window, applied to user entities owned by
            // adminId.
            var userEntities = UnitOfWork.UserEntity.GetQueryable(x => x.UserId == adminId && (fromDate == null || x.Created_at >= fromDate) && (toDate == null || x.Created_at <= toDate));

            var categoryNetWork = await GetTopCategoryAsync(userEntities);


            var response = new CategoryKPIsDto()
            {
                TopCategoryByReferral = categoryReferral,
                TopCategoryInNetwork = categoryNetWork,
            };

            return response;
        }
        /// <summary>
        /// Groups the given entities by category name and returns the most frequent name, or ""
        /// when the query yields nothing.
        /// </summary>
        private async Task<string> GetTopCategoryAsync(IQueryable<Models.DB.Users.UserEntity> userEntities)
        {
            var result = await userEntities
                .Include(x => x.Category)
                .GroupBy(x => x.Category.Name)
                .Select(g => new { Name = g.Key, Count = g.Count() })
                .OrderByDescending(g => g.Count)
                .Select(g => g.Name)
                .FirstOrDefaultAsync();

            return result ?? "";
        }

        /// <summary>
        /// Stamps the tenant and creator on the mapped entity and returns Id after saving, so a
        /// database-generated key is already set.
        /// </summary>
        public async Task<int> Add(CategoryDto dto, Guid tenantId , string createdById)
        {
            var model = Mapper.Map<Models.DB.CategoriesSpecialty.Category>(dto);
            model.TenantId = tenantId;
            model.CreatedById = createdById;
            UnitOfWork.Category.Add(model);
            await UnitOfWork.SaveChangesAsync();
            return model.Id;
        }

        public async Task<bool> Delete(int id, Guid tenantId)
        {
            // Specialties are included so they can be removed together with the category.
            var category = await UnitOfWork.Category.GetQueryable(x => x.Id == id && x.TenantId.Equals(tenantId)).Include(x => x.Specialties).FirstOrDefaultAsync();
            if (category != null)
            {
                // Specialties and the category are marked for deletion before a single
                // SaveChangesAsync, so both removals are saved in one call. Returns false when the
                // id is not found in this tenant.
                UnitOfWork.Specialty.DeleteRange(category.Specialties.ToArray());
                UnitOfWork.Category.Delete(category);
                return await UnitOfWork.SaveChangesAsync();
            }
            return false;
        }

        public async Task<CategoryDto> Get(int id, Guid tenantId)
        {
            // Including Specialties lets the mapped CategoryDto carry them.
            var category = await UnitOfWork.Category.GetQueryable(x => x.Id == id && x.TenantId.Equals(tenantId)).Include(x => x.Specialties).FirstOrDefaultAsync();
            return Mapper.Map<CategoryDto>(category);
        }

        public async Task<List<CategoryDto>> GetAll(Guid tenantId)
        {
            var categories = await UnitOfWork.Category.GetAll(x => x.TenantId.Equals(tenantId));
            return Mapper.Map<List<CategoryDto>>(categories);
        }
        public async Task<List<CategoriesVM>> GetAllVM(Guid tenantId)
        {
            var list = UnitOfWork.Category.GetQueryable(x => x.TenantId.Equals(tenantId)).Include(x => x.Specialties);
            var categories = await list.ToListAsync();
            return Mapper.Map<List<CategoriesVM>>(categories);
        }
        /// <summary>
        /// Colors are not filtered by tenant.
        /// </summary>
        public async Task<List<Models.DB.CategoriesSpecialty.CategoryColor>> GetAllColors()
        {
            return await UnitOfWork.CategoryColor.GetAll(x => true);
        }
        public async Task<Models.DB.CategoriesSpecialty.CategoryColor> GetColorById(int id)
        {
            return await UnitOfWork.CategoryColor.Get(x => x.Id == id);
        }
        public async Task<Models.SearchPage<Models.CategorySearchFilter>> GetAll (string userId, Guid tenantId, Models.SearchPage<Models.CategorySearchFilter> search , string timezone)
        {
            // The timezone argument is replaced by the value from the JWT, so whatever the caller
            // passes is not used.
            timezone = _jwtService.ExtractTimezone();
            var _dateFormat = _jwtService.ExtractDateFormat();
            var _timeFormat = _jwtService.ExtractTimeFormat();



            var result = new TableDisplayFieldsDto<CategoryListDto>();
            // Loads the user's table configuration for the category list. The result object is
            // passed in and is what ends up in search.Data on every path.
            var fields = await _tableConfigurationService.Get<CategoryListDto, Models.DB.CategoriesSpecialty.Category>(Models.Utility.Constants.CustomFieldsTypes.Category, userId, result);
            var categories = UnitOfWork.Category.GetQueryable(x => x.TenantId.Equals(tenantId)).Include(x=>x.CreatedBy).Include(x => x.Specialties).AsQueryable();
            // When the tenant has no categories, it returns early; the paging fields keep whatever
            // values the caller sent.
            if (!categories.Any())
            {
                search.Data = result;
                return search;
            }
            // All filters are case-insensitive substring matches. A FilterBy value with no
            // matching case leaves the query unfiltered.
            if (!string.IsNullOrEmpty(search.SearchTerm))
            {
                switch (search.FilterBy)
                {
                    case CategorySearchFilter.CategoryName:
                        categories = categories.Where(x => x.Name.ToLower().Contains(search.SearchTerm.ToLower()));
                        break;
                    case CategorySearchFilter.Specialties:
                        categories = categories.Where(x => x.Specialties.Any(x => x.Name.ToLower().Contains(search.SearchTerm.ToLower())));
                        break;
                    case CategorySearchFilter.CreatedBy:
                        // Matches on the creator's first name, or on the last name when it is
                        // present. Categories without a creator never match.
                        categories = categories.Where(x => x.CreatedBy !=null && (x.CreatedBy.FirstName.ToLower().Contains(search.SearchTerm.ToLower()) || (x.CreatedBy.LastName !=null && x.CreatedBy.LastName.ToLower().Contains(search.SearchTerm.ToLower()))));
                        break;
                }
            }
            // Pages are 1-based and newest first. For example, CurrentPage 3 with PageSize 10
            // skips 20 rows and takes 10.
            var data = await categories.OrderByDescending(x => x.Created_at).Skip((search.CurrentPage - 1) * search.PageSize).Take(search.PageSize).ToListAsync();
            // Counts the filtered query rather than the current page, which means a second
            // database query.
            search.TotalCount = categories.Count();
            // For example, 25 matches with PageSize 10 give 3 pages; HasNext is true on pages 1
            // and 2, and HasPrevious is true on pages 2 and 3.
            search.TotalPages = (int)Math.Ceiling((double)search.TotalCount / search.PageSize);
            search.HasNext = search.CurrentPage < search.TotalPages;
            search.HasPrevious = search.CurrentPage > 1;
            var mapped = Mapper.Map<List<CategoryDto>>(data);
            foreach (var item in mapped)
            {
                if (item.Specialties != null && item.Specialties.Any())
                {
                    // Numbers each category's specialties 1, 2, 3… in mapped order, and these
                    // numbers become the Index shown in SpecialtyMinDto.
                    foreach (var (value, i) in item.Specialties.Select((val, index) => (val, index)))
                    {
                        value.Index = i + 1;
                    }
                }
            }
            // Sorts again by Created_at so the list stays newest first after mapping.
            mapped = mapped.OrderByDescending(x => x.Created_at).ToList();
            // Created_at is converted to the JWT timezone and formatted as date format, a space,
            // then time format. Created_by is "First Last", or just FirstName when LastName is
            // null, or "" when there is no creator. A null Color becomes "".
            result.Data = mapped.Select(x=> new CategoryListDto() { Id = x.Id.ToString(),Name = x.Name , Color = x.Color ?? "" , Specialties = x.Specialties != null && x.Specialties.Any() ? x.Specialties.Select(s=>new SpecialtyMinDto() { Index = s.Index, Name = s.Name  }).ToArray() : Array.Empty<SpecialtyMinDto>(), Created_at = Utility.Helpers.TimeZoneConverter.ConvertToTimezone(x.Created_at, timezone).ToString(_dateFormat + " " + _timeFormat) , Created_by = (x.CreatedBy != null ? (x.CreatedBy.LastName != null ? x.CreatedBy.FirstName + " "  + x.CreatedBy.LastName : x.CreatedBy.FirstName) : "") }).ToList();
            search.Data = result;
            return search;
        }

        /// <summary>
        /// Only Name and Color change, and a null Color is saved as an empty string. Returns false
        /// when the category is not in this tenant.
        /// </summary>
        public async Task<bool> Update(CategoryDto dto, Guid tenantId)
        {
            var category = await UnitOfWork.Category.Get(x => x.Id == dto.Id && x.TenantId.Equals(tenantId));
            if (category != null)
            {
                category.Name = dto.Name;
                category.Color = dto.Color ?? string.Empty;
                UnitOfWork.Category.Update(category);
                return await UnitOfWork.SaveChangesAsync();
            }
            return false;
        }

        public async Task<CategoryDto> GetByName(Guid tenantId , string categoryName)
        {
            // The name match is exact but ignores case.
            var model = await UnitOfWork.Category.Get(x => x.TenantId.Equals(tenantId) && x.Name.ToLower().Equals(categoryName.ToLower()));
            return Mapper.Map<CategoryDto>(model);
        }
        /// <summary>
        /// Acts as a pre-delete check: it throws if the category does not exist or if any
        /// UserEntity has this CategoryId; otherwise it returns the category name. It does not
        /// filter by tenant.
        /// </summary>
        public async Task<string> GetCategoryToAllAssociatedEntities(int id)
        {
            var cat = await UnitOfWork.Category.Get(x => x.Id == id);
            if (cat == null)
            {
                throw new Exception("Category not found");
            }

            var entities = await UnitOfWork.UserEntity.GetAll(x => x.CategoryId == id);
            if (entities !=null && entities.Any())
            {
                throw new Exception($"Cannot delete category. It is associated with {entities.Count()} entities.");
            }
            return cat.Name;
        }

        public async Task GetSpecialtiesToAllAssociatedEntities(int[] ids)
        {
            // Only links whose entity is present and whose Status is not Deleted are counted.
            var specialties = await UnitOfWork.EntitySpecialty.GetAll(x => ids.Contains(x.SpecialtyId) && x.UserEntity !=null && x.UserEntity.Entity != null && x.UserEntity.Entity.Status != (int)UserStatus.Deleted);
            // Returns without error when none of the given specialties has a live link.
            if (specialties != null && !specialties.Any())
            {
                return;
            }
            var list = specialties.GroupBy(x => x.SpecialtyId).ToList();
            var sb = new StringBuilder();
            foreach (var l in list) 
            {
                // Each specialty adds one clause with its name and its number of linked entities,
                // and the combined text is thrown as a single exception.
                sb.Append($"{l.Select(x => x.Specialty.Name).FirstOrDefault()} is associated  with {l.Count()} entities,");
            }
            throw new Exception($"Cannot delete Specialties. This {sb}.");
        }
        /// <summary>
        /// Throws when another category in the tenant has the same name, ignoring case. Pass id
        /// when updating so the category being edited is not counted as its own duplicate.
        /// </summary>
        public void CheckDuplicate(Guid tenantId, string name, int? id = null)
        {
            var exist = UnitOfWork.Category.GetQueryable(x => x.TenantId.Equals(tenantId) && x.Name.ToLower().Equals(name.ToLower()));
            if (id.HasValue)
            {
                exist = exist.Where(x => x.Id != id);
            }
            if (exist.Any())
            {
                throw new Exception("Category name already exist");
            }
        }
    }
}
