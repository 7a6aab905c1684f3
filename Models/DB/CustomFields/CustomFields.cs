/*
 * Defines a custom field: its name, type, required and active flags, its order, the kind of target
 * it applies to, and an optional owning User.
 */
using Models.DB.Users;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.DB.CustomFields
{
    public class CustomFields : BaseModel<long>
    {
        public string? Name { get; set; }
        public string? Type { get; set; }
        public bool IsRequired { get; set; }
        /// <summary>
        /// New instances start at -1 unless the caller sets an order.
        /// </summary>
        public int OrderNo { get; set; } = -1;
        public bool Active { get; set; }
        public int TargetType { get; set; } //0-Customer, 1-Entity, 2-Tenant
        [ForeignKey("User")]
        public string? UserId { get; set; }
        public User? User { get; set; }
    }
}
