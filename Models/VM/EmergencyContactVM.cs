/*
 * Emergency contact input; Id is nullable, and the name, phone and relationship are required
 * members.
 */
using System.ComponentModel.DataAnnotations;

namespace Models.VM;
public class EmergencyContactVM
{ 
    public int? Id { get; set; }
    public required string FullName { get; set; }
    public required string PhoneNo { get; set; }
    public required int RelationshipWithInsured { get; set; }

}
