/*
 * Stores one address of a UserEntity: int city, state and county values, an index, address lines
 * and optional decimal coordinates. UserEntityId is non-nullable, so every address needs an owning
 * UserEntity. Specialties attach to the address through EntityAddressSpecialty rows.
 */
using Models.DB.CategoriesSpecialty;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.DB.Users
{
    public class EntityAddress : BaseModel<long>
    {
        public int City { get; set; }
        public int State { get; set; }
        public int County { get; set; }
        public int Index { get; set; }
        public required string AddressLine1 { get; set; }
        public string? AddressLine2 { get; set; }
        public decimal? Latitude { get; set; }
        public decimal? Longitude { get; set; }

        /// <summary>
        /// Service Provider's user entity navigational property
        /// </summary>
        public long UserEntityId { get; set; }
        public UserEntity UserEntity { get; set; }
        
        /// <summary>
        /// List of Specialties associated with this address
        /// </summary>
        public ICollection<EntityAddressSpecialty> EntityAddressSpecialties { get; set; }
    }
}
