/*
 * Adds, reads and updates Tenant rows through the shared UnitOfWork. Add and Update save at once
 * and return the model's Id, which is read after SaveChangesAsync, so a key set while saving is
 * returned.
 */
using Data.Services.BaseServices;
using Data.Services.Contract;
using Models.DB.Users;

namespace Data.Services.Implementation
{
    /// <summary>The organisation (tenant) an admin registers and its users share.</summary>
    public class TenantService : BaseService, ITenantService
    {
        public async Task<Guid> Add(Tenant model)
        {
            UnitOfWork.Tenant.Add(model);
            await UnitOfWork.SaveChangesAsync();
            return model.Id;
        }

        public async Task<Tenant> Get(Guid id)
        {
            return await UnitOfWork.Tenant.Get(x => x.Id == id);
        }

        public async Task<Guid> Update(Tenant model)
        {
            UnitOfWork.Tenant.Update(model);
            await UnitOfWork.SaveChangesAsync();
            return model.Id;
        }
    }
}
