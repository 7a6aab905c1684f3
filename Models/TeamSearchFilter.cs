/*
 * Selects the field a team search matches; All, zero, is the default.
 */
namespace Models;

public enum TeamSearchFilter
{
    All,
    User,
    Email,
    Role,
    Access,
    Status
}
