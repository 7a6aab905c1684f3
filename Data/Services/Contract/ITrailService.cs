/*
 * Contract for the customer trail: adding entries, checking a customer against a user, and paging
 * entries filtered by trail type.
 */
using Models;
using Models.DB.Customers;
using static Data.Utility.Constants;

namespace Data.Services.Contract
{
    public interface ITrailService
    {
        Task<bool> Add(Trail model);
        bool CheckCustomer(Guid customerId, string userId);
        Task<SearchPage<int>> Get(Guid customerId, TrailTypes[] types, bool isAdmin, SearchPage<int> search, string userId, string timezone);
    }
}
