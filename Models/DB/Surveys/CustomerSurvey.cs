/*
 * Records a survey for a Customer, tied to an InboundOutboundId, a UserEntity and a Tenant,
 * together with its question rows. The question collection starts as an empty list.
 */
using Models.DB.Clients;
using Models.DB.Users;
using System.ComponentModel.DataAnnotations;

namespace Models.DB.Surveys
{
    public class CustomerSurvey : BaseModel<long>
    {
        public Guid CustomerId { get; set; }
        /// <summary>
        /// This id has no navigation, so this model does not tie it to an InOutBound row.
        /// </summary>
        public long InboundOutboundId { get; set; }
        
        public Customer? Customer { get; set; }

        public long UserEntityId { get; set; }
        public UserEntity? UserEntity { get; set; }

        public Guid TenantId { get; set; }
        public Tenant? Tenant { get; set; }
        
        public ICollection<CustomerSurveyQuestion> CustomerSurveyQuestions { get; set; } = new List<CustomerSurveyQuestion>();
    }

    /// <summary>
    /// Holds a list of question texts, a feedback string and a review number under one
    /// CustomerSurvey. The list and the feedback start empty rather than null.
    /// </summary>
    public class CustomerSurveyQuestion : BaseModel<long>
    {
        public int SurveyType { get; set; }
        public List<string> SurveyQuestions { get; set; } = new List<string>();
        public string Feedback { get; set; } = string.Empty; 
        public int Reviews { get; set; } 
        
        public long CustomerSurveyId { get; set; }
        public CustomerSurvey? CustomerSurvey { get; set; }
    }
}
