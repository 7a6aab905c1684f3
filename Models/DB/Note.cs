/*
 * Stores note text with a type, optionally tied to a UserEntity or a Customer. UserId and
 * CreatedById are both required, so every note names two User rows, which may be the same user. An
 * object initializer that leaves either one out does not compile.
 */
using Models.DB.Clients;
using Models.DB.Users;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.DB
{
    public class Notes : BaseModel<long>
    {
        public required string Note { get; set; }
        public required int NoteType { get; set; } // 0 for manual notes

        [ForeignKey("UserEntity")]
        public long? UserEntityId { get; set; }
        public UserEntity? UserEntity { get; set; }

        [ForeignKey("Customer")]
        public Guid? CustomerId { get; set; }
        public Customer? Customer { get; set; }

        [ForeignKey("User")]
        public required string UserId { get; set; }
        public User? User { get; set; }

        [ForeignKey("CreatedBy")]
        public required string CreatedById { get; set; }
        public User? CreatedBy { get; set; }
    }
}
