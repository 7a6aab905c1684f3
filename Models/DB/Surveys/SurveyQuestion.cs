/*
 * Stores one question of a Survey with its type code and its answers as a JSON string. Both
 * strings start empty rather than null.
 */
using Models.DB.Users;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.DB.Surveys
{
    public class SurveyQuestion : BaseModel<long>
    {
        public string Question { get; set; } = string.Empty;
        [Column("QuestionType")]
        public int QuestionType { get; set; }
        
        public string AnswersJSON { get; set; } = string.Empty;
        
        public long SurveyId { get; set; }
        public Survey? Survey { get; set; }
    }
}
