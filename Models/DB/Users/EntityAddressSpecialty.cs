/*
 * Joins one EntityAddress to one EntitySpecialty. Both ids are non-nullable, so each row needs
 * both sides.
 */
using Models.DB.CategoriesSpecialty;

namespace Models.DB.Users
{
    public class EntityAddressSpecialty : BaseModel<long>
    {
        public long EntityAddressId { get; set; }
        public EntityAddress EntityAddress { get; set; }
        public long EntitySpecialtyId { get; set; }
        public EntitySpecialty EntitySpecialty { get; set; }
    }
}
