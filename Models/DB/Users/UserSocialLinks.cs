/*
 * Stores a user's web, Facebook, LinkedIn and Twitter links. The required UserId ties each row to
 * one User, which exposes it as a single navigation.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.DB.Users
{
    public class UserSocialLinks : BaseModel<int>
    {
        public string? WebLink { get; set; }
        public string? FacebookLink { get; set; }
        public string? LinkedInLink { get; set; }
        public string? TwitterLink { get; set; }
        [ForeignKey("User")]
        public required string UserId { get; set; }
        public User? User { get; set; }
    }
}
