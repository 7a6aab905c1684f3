/*
 * Form model for creating or editing an organization, with contact details, address, rating,
 * location, category, specialties, coordinates and an optional photo upload.
 */
using Microsoft.AspNetCore.Http;
using System.ComponentModel.DataAnnotations;

namespace Models.VM;

public class OrganizationVM
{
    [Required(ErrorMessage = "Organization Name is required")]
    public string? Name { get; set; }
    
    [Required(ErrorMessage = "Email is required")]
    public string? Email { get; set; }

    [Required(ErrorMessage = "Address Line 1 is required")]
    public string? AddressLine1 { get; set; }
    public string? AddressLine2 { get; set; }

    /// <summary>
    /// Range rejects any rating below 1 or above 5, so a value of 0 left by an omitted field fails
    /// validation.
    /// </summary>
    [Required(ErrorMessage = "Rating is required"), Range(1, 5, ErrorMessage = "Ranting must be 1 to 5 range")]
    public int Rating { get; set; }

    [Required(ErrorMessage = "Location Id is required")]
    public int LocationId { get; set; }

    [Required(ErrorMessage = "Category is required")]
    public int CategoryId { get; set; }

    /// <summary>
    /// Required checks only that the array is not null, so an empty array still passes.
    /// </summary>
    [Required(ErrorMessage = "Specialty at least one is required")]
    public int[]? SpecialtyIds { get; set; }

    [Required(ErrorMessage = "Phone is required"), DataType(DataType.PhoneNumber)]
    public required string Phone { get; set; }

    [Required(ErrorMessage = "Country code is required")]
    public required string CountryCode { get; set; }
    /// <summary>
    /// Coordinates are floats here, unlike the string coordinates in the other view models.
    /// </summary>
    public float? Latitude { get; set; }
    public float? Longitude { get; set; }
    public long? attachmentId { get; set; }
    public IFormFile? Photo { get; set; }
}
