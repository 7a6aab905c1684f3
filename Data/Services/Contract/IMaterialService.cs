/*
 * Declares material operations in two parallel forms, one scoped to an entity by string id and one
 * to a customer by Guid: adding with a server path, deleting, paged listing, and fetching a stored
 * path by material id.
 */
using Models;
using Models.VM;

namespace Data.Services.Contract
{
    public interface IMaterialService
    {
        Task<bool> Add(MaterialVM vm, string entityId, string serverPath, string userId, string userName);
        Task<bool> Add(MaterialVM vm, Guid customerId, string serverPath, string userId,string userName);
        /// <summary>
        /// Both Delete overloads return a string rather than a bool.
        /// </summary>
        Task<string> Delete(long id, string entityId, string userId);
        Task<string> Delete(long id, Guid customerId, string userId);
        Task<SearchPage<int>> GetCustomerMaterials(Guid customerId, string userId, string apiUrl, string timezone, bool isAdmin, SearchPage<int> search);
        Task<SearchPage<int>> GetEntityMaterials(string entityId, string userId, string apiUrl, string timezone, SearchPage<int> search);
        Task<string> GetEntityMaterialPathById(long materialId, string entityId, string userId);
        Task<string> GetCustomerMaterialPathById(long materialId, Guid customerId, string userId);
    }
}
