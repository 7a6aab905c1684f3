/*
 * Stores one value for one custom field against an entity. The entity is a User row, named by the
 * required EntityId string.
 */
using Models.DB.Users;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.DB.CustomFields
{
    public class EntityCustomFields: BaseModel<long>
    {
        [ForeignKey("CustomFields")]
        public long CustomFieldsId { get; set; }
        public CustomFields? CustomFields { get; set; }
        public string? Value { get; set; }

        [ForeignKey("Entity")]
        public required string EntityId { get; set; }
        public User? Entity { get; set; }
    }
}
