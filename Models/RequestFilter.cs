/*
 * Selects whether a request list filters by name, status or all.
 */
namespace Models;

public enum RequestFilter
{
    All,
    Name,
    Status
}
