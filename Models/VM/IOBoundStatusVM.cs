/*
 * Request shapes for changing the status of an inbound or outbound record, assigning a linked
 * entity to it, and saving a location.
 */
using System.ComponentModel.DataAnnotations;

namespace Models.VM;

public class IOBoundStatusVM
{
    [Required(ErrorMessage = "Please provide id")]
    public long Id { get; set; }

    [Required(ErrorMessage = "Please provide status")]
    public int Status { get; set; }
    /// <summary>
    /// BoundType and RejectionNotes carry no validation, and RejectionNotes may be null.
    /// </summary>
    public int BoundType { get; set; }
    public string? RejectionNotes { get; set; }
}

public class IOBoundAssignServiceProviderVM
{
    [Required(ErrorMessage = "Please provide id")]
    public long Id { get; set; }

    /// <summary>
    /// LinkEntityId is an int here, unlike the string LinkEntityId in EntityVM.
    /// </summary>
    [Required(ErrorMessage = "Please select Link entity")]
    public int LinkEntityId { get; set; }
}

/// <summary>
/// A title and a map location are required; the coordinates are optional strings.
/// </summary>
public class LocationVM
{
    [Required(ErrorMessage = "Location title is required")]
    public string? Title { get; set; }
    [Required(ErrorMessage = "Location is required")]
    public string? MapLocation { get; set; }
    public string? Latitude { get; set; }
    public string? Longitude { get; set; }
}
