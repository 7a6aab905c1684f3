/*
 * Declares the referral workflow: inbound and outbound KPIs, counts and paged lists, creating a
 * referral for a customer, changing its status, assigning a service provider, proceeding with or
 * reinitiating a referral group, timed follow-up and expiry calls, survey reminder tracking, and
 * completion emails.
 */
using Models;
using Models.DB;
using Models.DB.CategoriesSpecialty;
using Models.DB.Roles;
using Models.DB.Surveys;
using Models.DB.Users;
using Models.Dto;
using Models.Dto.Clients;
using Models.Dto.Roles;
using Models.Dto.User;
using Models.VM;

namespace Data.Services.Contract
{
    public interface IReferService
    {
        ReferralInboundKPIsDto GetInboundKPIs(string userId, DateTime? from = null, DateTime? to = null);
        ReferralOutboundKPIsDto GetOutboundKPIs(string userId, DateTime? from = null, DateTime? to = null);
        Task<InOutBoundDto> Get(long id);
        /// <summary>
        /// Add returns an unnamed four-part tuple of a bool, a Guid, a bool and a long, so the
        /// signature gives no names for its elements.
        /// </summary>
        Task<(bool,Guid,bool, long)> Add(CustomerReferVM vm, string userId, string createdBy, Guid tenantId);
        Task<SearchPage<OutboundReferralSearchFilter>> GetAllOutBound(string userId, string adminId, SearchPage<OutboundReferralSearchFilter> searchPage, string timezone, Guid? customerId);
        Task<SearchPage<InboundReferralSearchFilter>> GetAllInBound(string userId, string adminId, SearchPage<InboundReferralSearchFilter> searchPage, string timezone);
        Task<(bool,Guid)> ChangeStatus(IOBoundStatusVM vm, string userId);
        int CountOutBound(string userId);
        int CountInBound(string userId);
        int CountIOBoundsOfEntity(string entityId, Utility.Constants.BoundType boundType);
        Task<CustomerReferralDto> GetCustomerReferralsDetails(Guid groupId, string adminId);
        Task<CustomerReferralCompletedDto> GetCustomerReferralsCompleted(long Id);
        /// <summary>
        /// This call and the ones below it, up to MarkDoneReinitiated, take a Guid group id, except
        /// the expiry call, which takes a single referral id.
        /// </summary>
        Task<List<ReferralEntityDetails>> GetReferByGroupIdForProceeding(Guid groupId);
        Task<bool> ReferralProceed(Guid groupId, string referToId);
        /// <summary>
        /// The 24-hour and 72-hour figures appear only in the method names; no parameter carries a
        /// time span.
        /// </summary>
        Task SendFirstReferralRequestExceed24Hours(Guid groupId);
        Task ExpiredReferralRequestExceed72Hours(long referralId);
        Task<CustomerReferVM> Reinitiate(Guid groupId, string adminId);
        Task MarkDoneReinitiated(Guid groupId);
        Task<bool> SetAssignServiceProvider(IOBoundAssignServiceProviderVM vm,string userId, string adminId, string username);
        /// <summary>
        /// frequencyDays and ReminderSendTimeHours are passed as plain ints together with a survey
        /// channel.
        /// </summary>
        Task CreateSurveyReminderTracker(long inOutBoundId, Guid customerId, Guid tenantId, int frequencyDays, SurveyChannel channel, int ReminderSendTimeHours);
        Task SendReferCompleteEmail(long Id,Guid tenantId,bool isReminder);
        Task CheckAndSendReminders();
    }
}
