/*
 * Stores a location for a UserEntity with int city, state and county values and a text
 * description. It also holds an optional creating User and a Tenant.
 */
namespace Models.DB.Users
{
    public class EntityLocation : BaseModel<long>
    {
        public int City { get; set; }
        public int State { get; set; }
        public int County { get; set; }
        public string? Location { get; set; }

        public long UserEntityId { get; set; }
        public UserEntity UserEntity { get; set; }
        public string? CreatedById { get; set; }
        public User? CreatedBy { get; set; }
        public Guid TenantId { get; set; }
        public Tenant? Tenant { get; set; }
    }
}
