/*
 * Defines one custom field with a long key from BaseModel: its name, a type given as text, a
 * target type code, display order, and active and required flags.
 */
namespace Models.Dto.CustomFields
{
    public class CustomFieldsDto : BaseModel<long>
    {
        public required string Name { get; set; }
        public required string Type { get; set; }
        public bool Active { get; set; }
        public int TargetType { get; set; }
        public int OrderNo { get; set; }
        public bool IsRequired { get; set; }
    }
}
