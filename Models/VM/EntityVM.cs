/*
 * Form model for creating or editing an entity, with contact details, category, an optional photo
 * upload and a link to another entity. Besides the attribute checks, Validate adds rules that
 * apply only when EntityType is 1.
 */
using Microsoft.AspNetCore.Http;
using System.ComponentModel.DataAnnotations;

namespace Models.VM;

public class EntityVM : IValidatableObject
{
    [Required(ErrorMessage = "First Name is required")]
    public required string FirstName { get; set; }
    public string? LastName { get; set; }

    [Required(ErrorMessage = "Email is required"), DataType(DataType.EmailAddress)]
    public string? Email { get; set; }
    public int EntityType { get; set; }

    [Required(ErrorMessage = "Category is required")]
    public int CategoryId { get; set; }

    [Required(ErrorMessage = "Phone is required"), DataType(DataType.PhoneNumber)]
    public required string Phone { get; set; }

    [Required(ErrorMessage = "Country code is required")]
    public required string CountryCode { get; set; }

    public string? LinkEntityId { get; set; }
    public bool IsSameAddress { get; set; }
    /// <summary>
    /// Holds string values with no parsing or format checks in this class.
    /// </summary>
    public string[]? LinkEntityAddressSpecialty { get; set; }
    public IFormFile? Photo { get; set; }

    public string? ProfileImage { get; set; }
    public int Status { get; set; }

    /// <summary>
    /// Yields one result for each missing link field, and each result names the property it
    /// concerns. For example, EntityType 1 with LinkEntityId null and an empty
    /// LinkEntityAddressSpecialty array yields two errors. Any other EntityType yields none.
    /// </summary>
    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        if (EntityType == 1)
        {
            if (string.IsNullOrEmpty(LinkEntityId))
            {
                yield return new ValidationResult("Link entity is required", new[] { nameof(LinkEntityId) });
            }
            // Null and empty arrays are both rejected.
            if (LinkEntityAddressSpecialty == null || !LinkEntityAddressSpecialty.Any())
            {
                yield return new ValidationResult("Link entity address is required", new[] { nameof(LinkEntityAddressSpecialty) });
            }
        }
    }
}



/// <summary>
/// Pairs one linked address id with the specialty ids chosen for it.
/// </summary>
public class SPEntityAddressSpecialtyVM
{
    public long LinkEntityAddressId { get; set; }
    public int[]? SpecialtyId { get; set; }
}
