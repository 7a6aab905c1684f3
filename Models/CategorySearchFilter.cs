/*
 * Selects which category field a search matches; All is zero, the default.
 */
namespace Models;

public enum CategorySearchFilter
{
    All,
    CategoryName,
    Specialties,
    CreatedBy
}
