/*
 * Survey submission keyed by a token, holding a list of surveys. Each survey has a review score, a
 * type, groups of question and answer pairs, and free-text feedback.
 */
using System.ComponentModel.DataAnnotations;

namespace Models.VM
{
    public class CustomerSurveyVM
    {
        [Required]
        public string Token { get; set; } = string.Empty;
        /// <summary>
        /// Lists and strings start empty rather than null, so an omitted property leaves an empty
        /// value.
        /// </summary>
        public List<CustomerSurveysVM> Surveys { get; set; } = new List<CustomerSurveysVM>();
    }
    public class CustomerSurveysVM
    {
        public int Reviews { get; set; }
        public int SurveyType { get; set; }
        public List<CustomerSurveyQuestionsVM> Questions { get; set; } = new List<CustomerSurveyQuestionsVM>();
        public string Feedback { get; set; } = string.Empty;
    }
    public class CustomerSurveyQuestionsVM
    {
        public string Title { get; set; } = string.Empty;
        public List<CustomerSurveyAnswerVM> QuesAns { get; set; } = new List<CustomerSurveyAnswerVM>();
    }

    public class CustomerSurveyAnswerVM
    {
        public string Question { get; set; } = string.Empty;
        public string Answer { get; set; } = string.Empty;
    }
}
