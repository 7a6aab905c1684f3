/*
 * Stores a named map location with optional decimal coordinates. It is owned by a required User
 * and optionally created by another User. Status starts at 1 on new instances.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Reflection.Emit;

namespace Models.DB.Users
{
 public class Location : BaseModel<int>
    {
        public required string Title { get; set; }
        public required string MapLocation { get; set; }
        public decimal? Latitude { get; set; }
        public decimal? Longitude { get; set; }
        [ForeignKey("User")]
        public required string UserId { get; set; }
        public User? User { get; set; }
        [ForeignKey("CreatedBy")]
        public string? CreatedById { get; set; }
        public User? CreatedBy { get; set; }
        public int Status { get; set; } = 1;
    }
}
