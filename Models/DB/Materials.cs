/*
 * Describes an uploaded material file by path, extension, name and description. It can be linked
 * to a UserEntity, a User and a Customer, each link optional. CreatedBy is a required plain
 * string, not a foreign key, unlike those three nullable links.
 */
using Models.DB.Clients;
using Models.DB.Users;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.DB
{
    public class Materials : BaseModel<long>
    {
        public required string Path { get; set; }
        public required string CreatedBy { get; set; }
        public required string FileExtension { get; set; }
        public required string Name { get; set; }
        public string? Description { get; set; }
        [ForeignKey("UserEntity")]
        public long? UserEntityId { get; set; }
        public UserEntity? UserEntity { get; set; }

        [ForeignKey("User")]
        public string? UserId { get; set; }
        public User? User { get; set; }

        [ForeignKey("Customer")]
        public Guid? CustomerId { get; set; }
        public Customer? Customer { get; set; }
    }
}
