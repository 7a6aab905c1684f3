using System.ComponentModel.DataAnnotations;

namespace Models.VM;

/// <summary>
/// AutoMapperInit maps this both ways with Visits, so property names must match.
/// </summary>
public class VisitVM
{
    public Guid CustomerId { get; set; }
    [Required(ErrorMessage = "Visit date time is required"), DataType(DataType.DateTime)]
    public DateTime VisitDateTime { get; set; }
    public string? Notes { get; set; }
    public long ReferId { get; set; }
}
