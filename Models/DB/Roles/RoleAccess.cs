/*
 * Grants one role view, create, update and delete flags for one access id. RoleId is a string to
 * match the Identity role's key.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.DB.Roles
{
    public class RoleAccess: BaseModel<int>
    {
        [ForeignKey("Role")]
        public required string RoleId { get; set; }
        public Role? Role { get; set; }
        public required int AccessId { get; set; }
        public bool IsView { get; set; }
        public bool IsCreate { get; set; }
        public bool IsUpdate { get; set; }
        public bool IsDelete { get; set; }
    }
}
