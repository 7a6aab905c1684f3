/*
 * Declares per-user customer operations: details, paged listings with or without custom fields,
 * create, update, emergency contacts, counts, existence checks, KPIs, deletion, and creating a
 * customer from an accepted inbound model.
 */
using Microsoft.AspNetCore.Identity;
using Models.DB;
using Models.DB.Users;
using Models.Dto;
using Models.Dto.Clients;
using Models;
using Models.VM;

namespace Data.Services.Contract
{
    public interface ICustomerService
    {
        Task<CustomerDto> Details(Guid id);
        Task<CustomerDto> Get(Guid id);
        Task<CustomerDto> Get(Guid id, string userId);
        Task<SearchPage<CustomerProfileSearchFilter>> GetAllWithCustomField(string userId, SearchPage<CustomerProfileSearchFilter> search, string timezone);
        Task<SearchPage<int>> GetAll(string userId, SearchPage<int> search, string timezone);
        Task<Guid> Add(CustomerVM vm, string userId, string createdById);
        /// <summary>
        /// Returns a nullable Guid, so an update can report no id at all instead of the customer's
        /// id.
        /// </summary>
        Task<Guid?> Update(Guid id, CustomerVM vm, string userId);
        Task<int> AddEmergencyContact(EmergencyContactDto vm);
        Task<bool> UpdateEmergencyContact(EmergencyContactDto vm, Guid clientId);
        int Count(string userId);
        bool IsExist(Guid customerId, string userId);
        Task<bool> CreateCustomerOnAcceptInBound(InOutBound model, string currentUserOrParentId);
        Task<CustomerKPIsDto> GetCustomerKPIs(string userId, DateTime? from = null, DateTime? to = null);
        /// <summary>
        /// DeleteNew returns a string rather than a bool.
        /// </summary>
        Task<string> DeleteNew(Guid id, string userId);
    }
}
