/*
 * Keeps a user's timezone, date format and time format. The required keyword makes object
 * initializers set all three strings. The Required attributes make validation reject null, empty
 * or whitespace-only values with the given messages.
 */
using Models.DB.Users;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace Models.DB
{
    public class Settings : BaseModel<int>
    {
        [Required(ErrorMessage = "Timezone is required")]
        public required string Timezone { get; set; }

        [Required(ErrorMessage = "DateFormat is required")]
        public required string DateFormat { get; set; }

        [Required(ErrorMessage = "TimeFormat is required")]
        public required string TimeFormat { get; set; }
        [ForeignKey("User")]
        public string? UserId { get; set; }
        public User? User { get; set; }
    }
}
