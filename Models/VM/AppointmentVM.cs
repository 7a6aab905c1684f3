/*
 * Request body for booking an appointment for a customer, with optional notes and a numeric
 * ReferId.
 */
using System.ComponentModel.DataAnnotations;

namespace Models.VM;

public class AppointmentVM
{
    public Guid CustomerId { get; set; }
    [Required(ErrorMessage = "Appointment date time is required"), DataType(DataType.DateTime)]
    public DateTime AppointmentDateTime { get; set; }
    public string? Notes { get; set; }
    public long ReferId { get; set; }
}
