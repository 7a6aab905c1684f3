/*
 * Selects the field a role search matches; All, zero, is the default.
 */
namespace Models;

public enum RoleSearchFilter
{
    All,
    RoleName,
    Access
}
