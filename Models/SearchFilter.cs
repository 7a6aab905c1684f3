namespace Models;

/// <summary>
/// All is 0, so it is the value when none is set.
/// </summary>
public enum SearchFilter
{
    All,
    Name
}
