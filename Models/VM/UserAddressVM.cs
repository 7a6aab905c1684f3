namespace Models.VM;

public class UserAddressVM
{
    public long Id { get; set; }
    public int City { get; set; }
    public int State { get; set; }
    public int County { get; set; }
    public string? AddressLine1 { get; set; }
    public string? AddressLine2 { get; set; }
    public string? Latitude { get; set; }
    public string? Longitude { get; set; }
    /// <summary>
    /// Defaults to an empty array so callers can enumerate it without a null check.
    /// </summary>
    public int[] SpecialtyIds { get; set; } = [];
}
