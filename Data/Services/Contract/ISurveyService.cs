/*
 * Declares survey operations: tenant-scoped survey create, read, update and delete, customer
 * survey submissions and listings, KPIs, default survey questions, survey settings, and a
 * completion check for a customer, tenant and inbound-outbound record.
 */
using Microsoft.AspNetCore.Http;
using Models.DB.Surveys;
using Models.Dto.Surveys;
using Models;
using Models.VM;

namespace Data.Services.Contract
{
    public interface ISurveyService
    {
        Task<long> Add(SurveyDto dto, Guid tenantId);
        Task<bool> Update(long Id, SurveyDto dto, Guid tenantId);
        Task<bool> Delete(long id, Guid tenantId);
        Task<SurveyVM> Get(long id, Guid tenantId, string timezone);
        /// <summary>
        /// The token parameter is typed object, so any value compiles; surveyType and timezone are
        /// passed with it.
        /// </summary>
        Task<List<SurveyVM>> GetAll(int surveyType, object token, string timezone);
        Task<long> AddCustomerSurvey(CustomerSurveyVM dto);
        /// <summary>
        /// TenantId is nullable here, while most other calls require a tenant id.
        /// </summary>
        Task<SearchPage<int>> GetCustomerSurveys(Guid? TenantId, SearchPage<int> search, string Timezone);
        Task<SearchPage<int>> GetSurveysByCustomer(Guid customerId, int surveyType, SearchPage<int> search, string Timezone);
        Task<CustomerSurveyDto> GetCustomerSurvey(long? customerSurveyId, string Timezone, Guid tenantId);
        Task<CustomerSurveyKPIsDto> GetCustomerSurveyKPIs(Guid TenantId);
        Task AddDefaultSurveyQuestions(Guid tenantId);
        Task<SurveySettingsDto> GetSurveySettings(Guid tenantId);
        Task<bool> UpdateSurveySettings(Guid tenantId, SurveySettingsVM dto);
        bool HasCustomerCompletedSurvey(Guid customerId, Guid tenantId, long inboundOutboundId);
    }
}
