/*
 * Manages an authenticator app on a user profile; each call takes one request object and reports
 * its outcome as a ResponseType.
 */
using Models.VM;
using Data.Utility;
using System.Threading.Tasks;

namespace Data.Services.Contract
{
    public interface IAuthenticatorInterface
    {
        Task<ResponseType> GetAuthenticatorKeyAsync(ProfileUserIdRequest request);
        Task<ResponseType> AddAuthenticatorAsync(CreateAuthTokenRequest request);
        Task<ResponseType> RemoveAuthenticatorAsync(ProfileUserIdRequest request);
    }
}
