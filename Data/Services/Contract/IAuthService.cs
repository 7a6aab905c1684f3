/*
 * Declares the data calls behind sign-in: storing, reading and deleting a user's refresh token,
 * saving two-factor settings, and loading a user record.
 */
using Models.DB.Auth;
using Models.DB.Users;
using Models.VM;
using System;
using System.Threading.Tasks;

namespace Data.Services.Contract
{
    public interface IAuthService
    {
        Task<long> AddRefreshToken(UserRefreshToken dto);
        Task<long> AddOrUpdateTwoFactorAuth(UserTwoFactorAuth model);
        Task<UserRefreshToken> GetRefreshToken(Guid userId);
        Task<bool> DeleteRefreshToken(UserRefreshToken model);
        Task<User> GetUser(string userId);
    }
}
