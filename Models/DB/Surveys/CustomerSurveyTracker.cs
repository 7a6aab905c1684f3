/*
 * Tracks survey reminders per customer, InOutBound id and tenant. It holds an active flag that
 * starts true, a repeat interval in days, a channel and the next due time. The channel is stored
 * as text of up to 50 characters.
 */
using Models.DB.Clients;
using Models.DB.Users;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.DB.Surveys
{
    public class CustomerSurveyTracker : BaseModel<Guid>
    {
        public bool IsActive { get; set; } = true;

        public Guid CustomerId { get; set; }
        public long InOutBoundId { get; set; }
        public Guid TenantId { get; set; }
        
        public int ReminderFrequencyDays { get; set; }
        
        [Column(TypeName = "nvarchar(50)")]
        public SurveyChannel ReminderChannel { get; set; }

        public DateTimeOffset NextReminderDueAt { get; set; }
    }
}
