/*
 * Defines three role shapes of decreasing detail: RoleDto with creation text and access entries,
 * RoleNameOnlyDto with an id and a required name, and RolesWithDisplayNameDto, where every member
 * is optional and a display name is added.
 */
namespace Models.Dto.Roles
{
    public class RoleDto
    {
        public string? Id { get; set; }
        public required string Name { get; set; }
        public string? Created_at { get; set; }
        public RoleAccessDto[]? RoleAccesses { get; set; }
    }

    public class RoleNameOnlyDto
    {
        public string? Id { get; set; }
        public required string Name { get; set; }
    }

    public class RolesWithDisplayNameDto 
    {
        public string? Id { get; set; }
        public string? Name { get; set; }
        public string? DisplayName { get; set; }
    }
}
