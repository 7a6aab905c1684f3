/*
 * Holds a message from one optional User to another, with a seen flag, an optional route and two
 * separate nullable type codes. IsSeen stays false until it is set.
 */
using Models.DB.Users;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.DB
{
    public class Notification:BaseModel<long>
    {
        public required string Message { get; set; }

        //Navigational properties
        [ForeignKey("NotifyBy")]
        public string? NotifyById { get; set; }
        public User? NotifyBy { get; set; }
        [ForeignKey("NotifyTo")]
        public string? NotifyToId { get; set; }
        public User? NotifyTo { get; set; }
        public bool IsSeen { get; set; }
        public int? NotificationType { get; set; }
        public string? Route { get; set; }
        public int? Type { get; set; }
    }
}
