/*
 * Holds one value for a custom field, referenced by CustomFieldsId, with the definition optionally
 * embedded and a Value that must be set.
 */
namespace Models.Dto.CustomFields
{
    public class CustomFieldsValueDto
    {
        public long CustomFieldsId { get; set; }
        public CustomFieldsDto? CustomFields { get; set; }
        public required string Value { get; set; }

    }
}
