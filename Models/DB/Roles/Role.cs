/*
 * Extends the Identity role with a display name, a creation time and an optional owning User.
 * RoleAccesses lists the per-access permission rows.
 */
using Microsoft.AspNetCore.Identity;
using Models.DB.Users;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.DB.Roles
{
    public class Role : IdentityRole
    {
        [ForeignKey("User")]
        public string? UserId { get; set; }
        public User? User { get; set; }
        public required string DisplayName { get; set; }
        public DateTime Created_at { get; set; }
        public ICollection<RoleAccess> RoleAccesses { get; set; }
    }
}
