/*
 * Lists blacklisted tokens with the time each was added. The database generates the long Id as an
 * identity column.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
namespace Models.DB
{
    public class TokenBlacklist
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        public string? Token { get; set; }

        public DateTime BlacklistedAt { get; set; }
    }
}
