namespace Models.VM;

/// <summary>A request to add an entity or a service provider, kept as JSON in EntityRequest.JsonObj.</summary>
public class RequestEntityVM
{
    /// <summary>
    /// Only FirstName is required when the object is built; every other field may be absent.
    /// </summary>
    public required string FirstName { get; set; }
    public string? LastName { get; set; }
    public string? Email { get; set; }
    public string? Phone { get; set; }
    public string? CountryCode { get; set; }
    public int EntityType { get; set; }
    public int CategoryId { get; set; }
    /// <summary>
    /// Defaults to an empty array so callers can enumerate it without a null check.
    /// </summary>
    public int[] SpecialtyIds { get; set; } = [];
    public string? AddressLine1 { get; set; }
    public string? AddressLine2 { get; set; }
    public UserAddressVM[]? UserAddress { get; set; }
}

public class EntityRequestNotesVM
{
    public string? Notes { get; set; }
    public string? RejectionNotes { get; set; }
}
