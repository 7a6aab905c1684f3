/*
 * Links one specialty to a user entity, a customer, or both, since both keys are nullable, and
 * flags whether the link is tied to an address.
 */
using Models.DB.Clients;
using Models.DB.Users;

namespace Models.DB.CategoriesSpecialty;

public class EntitySpecialty : BaseModel<long>
{
    public int SpecialtyId { get; set; }
    public Specialty? Specialty { get; set; }
    public long? UserEntityId { get; set; }
    public UserEntity? UserEntity { get; set; }
    public bool IsLinkedToAddress { get; set; }
    public Guid? CustomerId { get; set; }
    public Customer? Customer { get; set; }
}
