/*
 * Stores one value for a custom field under a long key; unlike CustomFieldsValueDto, its Value may
 * be null.
 */
namespace Models.Dto.CustomFields
{
    public class CustomerCustomFieldsDto : BaseModel<long>
    {
        public long CustomFieldsId { get; set; }
        public CustomFieldsDto? CustomFields { get; set; }
        public string? Value { get; set; }
    }
}
