/*
 * Stores a custom-field value for any kind of target. TargetId is a free string with no
 * navigation, so the database does not check it against any table.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.DB.CustomFields
{
    public class GenericCustomField:BaseModel<long>
    {
        public int TargetType { get; set; } //0-Customer, 1-Entity, 2-Tenant
        public string? TargetId { get; set; }
        [ForeignKey("CustomFields")]
        public long CustomFieldsId { get; set; }
        public CustomFields? CustomFields { get; set; }
        public string? Value { get; set; }
    }
}
