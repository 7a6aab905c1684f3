/*
 * Selects the field an entity search matches: all, name or category.
 */
namespace Models;

public enum EntitySPSearchFilter
{
    All,
    Name,
    Category
}
