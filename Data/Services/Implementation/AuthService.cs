/*
 * Reads and writes a user's authentication data through the shared unit of work: the user with its
 * related records, two-factor settings and refresh tokens. Each write method saves straight away,
 * so callers need no separate commit step.
 */
using Data.Services.BaseServices;
using Data.Services.Contract;
using Microsoft.EntityFrameworkCore;
using Models.DB.Auth;
using Models.DB.Users;

namespace Data.Services.Implementation
{
    public class AuthService : BaseService, IAuthService
    {
        public async Task<User> GetUser(string userId)
        {
            // Loads the tenant, settings, two-factor, cover image and social link data in the same
            // query; the result is null when no user has this id.
            return await UnitOfWork.User
                 .GetQueryable(x => x.Id.Equals(userId))
                 .Include(x => x.Tenant)
                 .Include(x => x.Settings)
                 .Include(x => x.UserTwoFactorAuth)
                 .Include(x => x.CoverImages)
                 .Include(x => x.UserSocialLinks)
                 .FirstOrDefaultAsync();
        }
        public async Task<long> AddOrUpdateTwoFactorAuth(UserTwoFactorAuth model)
        {
            // A positive Id marks an existing row to update, while zero or less inserts a new one;
            // in both branches Id is read after the save.
            if (model.Id > 0)
            {
                UnitOfWork.UserTwoFactorAuth.Update(model);
                await UnitOfWork.SaveChangesAsync();
                return model.Id;
            }
            else
            {
                UnitOfWork.UserTwoFactorAuth.Add(model);
                await UnitOfWork.SaveChangesAsync();
                return model.Id;
            }
        }
        public async Task<long> AddRefreshToken(UserRefreshToken model)
        {
            UnitOfWork.UserRefreshToken.Add(model);
            await UnitOfWork.SaveChangesAsync();
            return model.Id;
        }
        public async Task<UserRefreshToken?> GetRefreshToken(Guid userId)
        {
            return await UnitOfWork.UserRefreshToken.Get(x => x.UserId.Equals(userId));
        }

        public async Task<bool> DeleteRefreshToken(UserRefreshToken model)
        {
            UnitOfWork.UserRefreshToken.Delete(model);
            return await UnitOfWork.SaveChangesAsync();
        }
    }
}
