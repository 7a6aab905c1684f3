namespace Models.Dto.Surveys
{
    public class SurveyQuestionVM
    {
        public long? Id { get; set; }
        public int QuestionType { get; set; }
        public string Question { get; set; } = string.Empty;
        /// <summary>
        /// Starts as an empty list, so options can be added without a null check.
        /// </summary>
        public List<string> AnswerOptions { get; set; } = new List<string>();
    }

    public class CustomerSurveyWithQuesAnsDto
    {
        public string Question { get; set; } = string.Empty;
        public string Answer { get; set; } = string.Empty;
    }
}
