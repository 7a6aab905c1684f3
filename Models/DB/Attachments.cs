/*
 * Records a stored file path and, through the nullable UserId foreign key, the User who owns it if
 * there is one.
 */
using Models.DB.Users;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.DB
{
    public class Attachments: BaseModel<long>
    {
        public required string Path { get; set; }

        [ForeignKey("User")]
        public string? UserId { get; set; }
        public User? User { get; set; }
    }
}
