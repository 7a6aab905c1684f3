/*
 * Sets survey reminders: the channel and repeat frequency as enums, and send times for the first
 * message and for reminders, each in hours and defaulting to 5.
 */
using Models.DB.Surveys;

namespace Models.Dto.Surveys
{
    public class SurveySettingsDto
    {
        public long Id { get; set; }
        public SurveyChannel ReminderChannel { get; set; }
        public ReminderFrequency RepeatFrequency { get; set; }
        public int InitialSendTimeHours { get; set; } = 5;
        public int ReminderSendTimeHours { get; set; } = 5;

    }
}
