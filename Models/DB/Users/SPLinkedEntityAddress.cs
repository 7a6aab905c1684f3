using Models.DB.Users;

namespace Models.DB.Users
{
    // Service Provider Linked Entity Address
    public class SPLinkedEntityAddress : BaseModel<long>
    {
        /// <summary>
        /// Key of the UserEntity this address link belongs to.
        /// </summary>
        public required long ServiceProviderId { get; set; }
        public UserEntity ServiceProvider { get; set; }
        /// <summary>
        /// Both required and nullable: an initializer must set it, but may set it to null.
        /// </summary>
        public required long? EntityAddressId { get; set; }
        public EntityAddress EntityAddress { get; set; }

        /// <summary>
        /// List of Specialties associated with this address for the entity
        /// </summary>
        public ICollection<SPLinkedEntityAddressSpecialty> SPLinkedEntityAddressSpecialties { get; set; }
    }
}
