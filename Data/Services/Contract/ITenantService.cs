/*
 * Gets, adds and updates tenant records; add and update each return a Guid.
 */
using Models.DB.Users;

namespace Data.Services.Contract
{
    public interface ITenantService
    {
        Task<Guid> Update(Tenant model);
        Task<Guid> Add(Tenant model);
        Task<Tenant> Get(Guid id);
    }
}
