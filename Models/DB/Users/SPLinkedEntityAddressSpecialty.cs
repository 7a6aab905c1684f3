/*
 * Joins an SPLinkedEntityAddress to one EntitySpecialty. ServiceProviderSpecialtyId pairs with the
 * ServiceProviderSpecialty navigation by EF Core's naming convention.
 */
using Models.DB.CategoriesSpecialty;

namespace Models.DB.Users
{
    public class SPLinkedEntityAddressSpecialty : BaseModel<long>
    {
        public long ServiceProviderSpecialtyId { get; set; }
        public EntitySpecialty ServiceProviderSpecialty { get; set; }
        public long SPLinkedEntityAddressId { get; set; }
        public SPLinkedEntityAddress SPLinkedEntityAddress { get; set; }
    }
}
