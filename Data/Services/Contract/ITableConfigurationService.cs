/*
 * Declares one generic call that takes a custom-field target type and a user and returns a tuple
 * of customer custom fields, field definitions and updated table columns.
 */
using Models.DB.CustomFields;
using Models.Dto.CustomFields;
using Models.Utility.Constants;
using System.Linq;

namespace Data.Services.Contract
{
    public interface ITableConfigurationService
    {
        /// <summary>
        /// Both type parameters must be classes; query and includeCustomFields are optional and
        /// default to null and false.
        /// </summary>
        Task<(List<CustomerCustomFields> customerCustomFields, List<CustomFields> customFields,
            List<TableDisplayFieldsColumnDto> updatedColumns)> Get<TDynamic, TEntity>(
            CustomFieldsTypes targetType, string userId,
            TableDisplayFieldsDto<TDynamic> table, IQueryable<TEntity> query = null,
            bool includeCustomFields = false) where TDynamic : class where TEntity : class;
    }
}
