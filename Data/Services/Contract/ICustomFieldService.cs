/*
 * Declares the lifecycle of user-defined custom fields: creating, renaming, activating and
 * deleting field definitions per user and target type, storing and updating field values for a
 * customer by Guid or an entity by string id, and choosing which fields appear as table columns.
 */
using Microsoft.AspNetCore.Http;
using Models.Dto;
using Models.Dto.CustomFields;
using Models.VM;

namespace Data.Services.Contract
{
    public interface ICustomFieldService
    {
        /// <summary>
        /// The duplicate check is keyed by name, type and user; id is optional and defaults to
        /// null.
        /// </summary>
        void CheckDuplicate(string name, int type, string userId, long? id = null);
        Task<bool> Update(string name, bool isRequired, long id, string userId);
        Task<CustomFieldsDto[]> GetAll(string userId, int targetType);
        Task<CustomFieldsDto[]> GetAllForListing(string userId, int targetType);
        Task<bool> Add(CustomFieldVM vm, string userId);
        Task<bool> MakeActive(CustomFieldActiveVM vm, string userId);
        /// <summary>
        /// forcefully is a flag that the caller passes to choose the kind of delete.
        /// </summary>
        Task<bool> Delete(long id, string userId, bool forcefully);
        Task<bool> AddCustomFieldInputsForCustomer(CustomFieldInputVM[] vm, Guid customerId);
        Task<bool> AddCustomFieldInputsForEntity(CustomFieldInputVM[] vm, string entityId);
        Task<bool> UpdateCustomFieldInputsForCustomer(CustomFieldInputVM[] vm, Guid customerId);
        Task<bool> UpdateCustomFieldInputsForEntity(CustomFieldInputVM[] vm, string entityId);
        Task<CustomFieldsValueDto[]> GetAllCustomerFieldWithValues(Guid clientId);
        Task<CustomFieldsValueDto[]> GetAllEntityFieldWithValues(string entityId);
        Task<List<CustomFieldTableDisplayFieldsDto>> GetCustomFieldForTableDisplayField(string userId, int targetType);
        Task<bool> AddDisplayFieldsCustomFields(string userId, int targetType, CustomFieldTableDisplayFieldsDto[] dto);
    }
}
