using Models.DB.Surveys;

namespace Models.Dto.Surveys
{
    public class SurveyDto
    {
        public string Title { get; set; } = string.Empty;
        public int SurveyType { get; set; }
        /// <summary>
        /// Starts as an empty list, not null.
        /// </summary>
        public List<SurveyQuestionDto> Questions { get; set; } = new List<SurveyQuestionDto>();
    }

    public class SurveySettingsVM
    {
        public SurveyChannel ReminderChannel { get; set; }
        public ReminderFrequency RepeatFrequency { get; set; }
        /// <summary>
        /// Both send times default to 5 hours when the caller gives none.
        /// </summary>
        public int InitialSendTimeHours { get; set; } = 5;
        public int ReminderSendTimeHours { get; set; } = 5;
    }

    public class CustomerSurveyKPIsDto
    {
        public int TotalReviews { get; set; }
        public int PositiveRMTReviews { get; set; }
        public int NegativeRMTReviews { get; set; }
        public int PositiveESPReviews { get; set; }
        public int NegativeESPReviews { get; set; }
        public int OneStarReviews { get; set; }
        public int TwoStarReviews { get; set; }
        public int ThreeStarReviews { get; set; }
        public int FourStarReviews { get; set; }
        public int FiveStarReviews { get; set; }
    }
}
