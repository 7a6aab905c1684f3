/*
 * Saves, per owning User and target type, which column a custom-field table shows, where it sits
 * in the order and whether it is active.
 */
using Models.DB.Users;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.DB.CustomFields
{
    public class CustomFieldTableDisplayFields : BaseModel<long>
    {
        [ForeignKey("Parent")]
        public required string ParentId { get; set; }

        public User Parent { get; set; }
        public long ColumnId { get; set; }
        public int OrderNo { get; set; }
        public bool IsActive { get; set; }
        public int TargetType { get; set; } //0-Customer, 1-Entity, 2-Tenant
    }
}
