/*
 * Holds a tenant's survey reminder channel, repeat frequency and send-time hours. Both enums are
 * stored as text of up to 50 characters. The hour fields are plain ints that default to 5 and have
 * no range check.
 */
using Models.DB.Users;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.DB.Surveys
{
    public class SurveySettings : BaseModel<long>
    {
        [Column(TypeName = "nvarchar(50)")]
        public SurveyChannel ReminderChannel { get; set; }

        [Column(TypeName = "nvarchar(50)")]
        public ReminderFrequency RepeatFrequency { get; set; }

        public required Guid TenantId { get; set; }

        [ForeignKey("TenantId")]
        public Tenant Tenant { get; set; }

        [Required]
        public int InitialSendTimeHours { get; set; } = 5;

        [Required]
        public int ReminderSendTimeHours { get; set; } = 5;
    }
}
