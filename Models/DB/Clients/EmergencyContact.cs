/*
 * Maps an optional emergency contact for a customer; every field is nullable except ClientId,
 * which the ForeignKey attribute ties to the Client navigation.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.DB.Clients;

public class EmergencyContact : BaseModel<int>
{
    public string? FullName { get; set; }
    public string? Phone { get; set; }
    public string? CountryCode { get; set; }
    public int? RelationshipWithInsured { get; set; }
    [ForeignKey("Client")] public Guid ClientId { get; set; }
    public Customer? Client { get; set; }
}
