/*
 * Carries search, filter and paging input from a request. The total, page-flag and Data fields are
 * marked JsonIgnore, so Newtonsoft.Json neither reads them from nor writes them to JSON.
 * MapSearchPage adds optional location, category and specialty filters.
 */
using Newtonsoft.Json;

namespace Models;

public class SearchPage<T>
{
    public string SearchTerm { get; set; }
    public T FilterBy { get; set; }
    public int Status { get; set; }
    /// <summary>
    /// Paging defaults to page 1 with 10 items per page.
    /// </summary>
    public int CurrentPage { get; set; } = 1;
    public int PageSize { get; set; } = 10;

    [JsonIgnore]
    public int TotalCount { get; set; }

    [JsonIgnore]
    public int TotalPages { get; set; }

    [JsonIgnore]
    public bool HasNext { get; set; }

    [JsonIgnore]
    public bool HasPrevious { get; set; }

    [JsonIgnore]
    public object Data { get; set; }
}

public class MapSearchPage : SearchPage<int>
{
    public int? CityId { get; set; }
    public int? CountyId { get; set; }
    public int? StateId { get; set; }
    public int? CategoryId { get; set; }
    public long[]? SpecialtyId { get; set; }
}
