/*
 * Defines a titled survey of a given type for a Tenant, with its questions. Title and Questions
 * start empty rather than null.
 */
using Models.DB.Users;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.DB.Surveys
{
    public class Survey: BaseModel<long>
    {
        public string Title { get; set; } = string.Empty;
        
        public ICollection<SurveyQuestion> Questions { get; set; } = new List<SurveyQuestion>();
        public int SurveyType { get; set; }
        public Guid TenantId { get; set; }
        public Tenant? Tenant { get; set; } 
    }
}
