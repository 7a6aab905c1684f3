/*
 * Selects the field a service location search matches; All, zero, is the default.
 */
namespace Models;

public enum ServiceLocationSearchFilter
{
    All,
    CityState,
    Location,
    CreatedBy,
    CreatedDate
}
