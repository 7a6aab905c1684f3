/*
 * Defines one survey question with an optional id, a type code, the question text and a list of
 * answer options that starts empty.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Models.Dto.Surveys
{
    public class SurveyQuestionDto
    {
        public long? Id { get; set; }
        [Required]
        public int QuestionType { get; set; }

        /// <summary>
        /// Required rejects null, empty and whitespace strings by default, so a question left at
        /// its empty default fails validation.
        /// </summary>
        [Required]
        public string Question { get; set; } = string.Empty;

        public List<string> AnswerOptions { get; set; } = new List<string>();

    }
}
