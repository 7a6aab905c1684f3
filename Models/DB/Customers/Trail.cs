/*
 * Maps one trail entry in a customer's history, with a title, comments, notes, an optional date
 * and links to the users involved.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Models.DB.Clients;
using Models.DB.Users;

namespace Models.DB.Customers;

public class Trail : BaseModel<long>
{
    [ForeignKey("Customer")] public required Guid CustomerId { get; set; }
    public Customer? Customer { get; set; }
    public string? Title { get; set; }
    /// <summary>
    /// Type and Status are plain ints with no enum bound to them here.
    /// </summary>
    public int Type { get; set; }
    public int Status { get; set; }
    public string? Comments { get; set; }
    public string? Notes { get; set; }
    public DateTime? Date { get; set; }
    /// <summary>
    /// ReferTo, ReferBy and ChangedBy are three optional User links, each matched by name to its
    /// string key; any of them may be null.
    /// </summary>
    public string? ReferToId { get; set; }
    public User? ReferTo { get; set; }
    public string? ReferById { get; set; }
    public User? ReferBy { get; set; }
    public string? ChangedById { get; set; }
    public User? ChangedBy { get; set; }
}
