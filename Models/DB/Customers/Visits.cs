/*
 * Maps one visit for a customer with a required date and time and optional notes; CustomerId is a
 * non-null Guid, so every visit needs a customer.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Models.DB.Clients;
using Models.DB.Users;
using Models.Utility.Constants;

namespace Models.DB.Customers;

public class Visits : BaseModel<long>
{
    [ForeignKey("Customer")]
    public Guid CustomerId { get; set; }
    public Customer? Customer { get; set; }
    public required DateTime VisitDateTime { get; set; }
    public string? Notes { get; set; }
}
