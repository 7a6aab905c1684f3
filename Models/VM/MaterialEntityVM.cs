/*
 * Multipart upload forms that attach a file to an entity, to a customer, or on its own, each with
 * an optional description.
 */
using Microsoft.AspNetCore.Http;
using System.ComponentModel.DataAnnotations;

namespace Models.VM;
public class MaterialEntityVM
{
    [Required(ErrorMessage = "Entity id is Required")]
    public string? EntityId { get; set; }
    [Required(ErrorMessage = "Material is Required")]
    public required IFormFile Material { get; set; }
    public string? Description { get; set; }
}

public class MaterialCustomerVM
{
    /// <summary>
    /// The customer id is a Guid, while the entity id above is a string.
    /// </summary>
    [Required(ErrorMessage = "Customer id is Required")]
    public Guid CustomerId { get; set; }
    [Required(ErrorMessage = "Attachment is Required")]
    public required IFormFile Attachment { get; set; }
    public string? Description { get; set; }
}

public class MaterialVM
{
    /// <summary>
    /// The same as the entity form but with no owner id.
    /// </summary>
    [Required(ErrorMessage = "Material is Required")]
    public required IFormFile Material { get; set; }
    public string? Description { get; set; }
}
