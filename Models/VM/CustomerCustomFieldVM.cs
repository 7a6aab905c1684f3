/*
 * Wraps a nullable array of custom field values submitted for a customer.
 */
namespace Models.VM;

public class CustomerCustomFieldVM
{
    public CustomFieldInputVM[]? CustomFieldsInputs { get; set; }
}
