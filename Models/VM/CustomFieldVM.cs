/*
 * Request shapes for custom fields: creating one, updating its name, target and required flag,
 * ordering the active fields, and submitting a value. The validation messages tie TargetType to
 * customer versus entity fields.
 */
using System.ComponentModel.DataAnnotations;

namespace Models.VM;

public class CustomFieldVM
{
    [Required(ErrorMessage = "Field Name is required")]
    public string? Name { get; set; }
    [Required(ErrorMessage = "Please select field type")]
    public string? Type { get; set; }
    public bool IsRequired { get; set; }
    [Required(ErrorMessage = "Please specify whether this is for a customer or an entity")]
    public int TargetType { get; set; }
}

/// <summary>
/// The update model has no Type, so a field's type cannot be changed through it.
/// </summary>
public class CustomFieldUpdateVM
{
    [Required(ErrorMessage = "Field Name is required")]
    public string? Name { get; set; }
    [Required(ErrorMessage = "Please specify whether this is for a customer or an entity")]
    public int TargetType { get; set; }
    public bool IsRequired { get; set; }
}

public class CustomFieldActiveVM
{
    /// <summary>
    /// Each entry pairs a field Id with its OrderNo position.
    /// </summary>
    public CustomFieldActiveSorted[]? CustomFields{ get; set; }
    [Required(ErrorMessage = "Please specify whether this is for a customer or an entity")]
    public int TargetType { get; set; }
}
public class CustomFieldActiveSorted
{
    public long Id { get; set; }
    public int OrderNo { get; set; }
}

public class CustomFieldInputVM
{
    /// <summary>
    /// Value is held as a string whatever the field's Type is.
    /// </summary>
    public long CustomFieldsId { get; set; }
    public string Value { get; set; }
}
