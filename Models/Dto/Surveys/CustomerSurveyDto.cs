/*
 * Nests survey results three levels deep. CustomerSurveyDto holds a customer's email and name, a
 * provider, creation text and a list of answered surveys; each CustomerSurveyAnswersDto carries a
 * type code, a review value, feedback and titled question groups; each CustomerSurveyWithTitleDto
 * lists question-and-answer items under one title. All strings and lists here start empty, so they
 * can be read without null checks unless null is assigned.
 */
using System.Collections.Generic;

namespace Models.Dto.Surveys
{
    public class CustomerSurveyDto
    {
        public long Id { get; set; }
        public string CustomerEmail { get; set; } = string.Empty;
        public string CustomerName { get; set; } = string.Empty;
        public string Provider {  get; set; } = string.Empty;
        public string Created_at { get; set; } = string.Empty;
        public List<CustomerSurveyAnswersDto> Surveys { get; set; } = new List<CustomerSurveyAnswersDto>();
    }

    public class CustomerSurveyAnswersDto
    {
        public long Id { get; set; }
        public int SurveyType { get; set; }
        public int Reviews { get; set; } 
        /// <summary>
        /// Each entry here is a titled group that holds its own Questions list, not a single
        /// question.
        /// </summary>
        public List<CustomerSurveyWithTitleDto> Questions { get; set; } = new List<CustomerSurveyWithTitleDto>();
        public string Feedback { get; set; } = string.Empty;
    }
    public class CustomerSurveyWithTitleDto
    {
        public string Title { get; set; } = string.Empty;
        public List<CustomerSurveyWithQuesAnsDto> Questions { get; set; } = new List<CustomerSurveyWithQuesAnsDto>();
    }
}
