/*
 * Manages a user's authenticator-app two-factor setup by changing fields on the user row, and each
 * method wraps its outcome in a ResponseType instead of throwing. Every method loads the user by
 * request.userId and turns a missing user into an exception. A single catch block then converts
 * any failure into a 500 response. Adding stores the supplied token as the key and turns
 * two-factor on; removing clears the key and turns it off.
 */
using Data.Services.BaseServices;
using Data.Services.Contract;
using Data.Utility;
using Microsoft.AspNetCore.Http;
using Models.DB.Users;
using Models.VM;
using static Data.Utility.Constants;
using Data.Utility.Helpers;

namespace Data.Services.Implementation
{
    public class AuthenticatorService : BaseService, IAuthenticatorInterface
    {
        /// <summary>
        /// Returns 200 whether or not an authenticator is set up; callers tell the cases apart by
        /// IsTwoFactorEnabled in the data, since AuthenticatorKey is filled only when two-factor is
        /// on.
        /// </summary>
        public async Task<ResponseType> GetAuthenticatorKeyAsync(ProfileUserIdRequest request)
        {
            ResponseType response = new ResponseType();
            try
            {
                var userData = await UnitOfWork.User.Get(x => x.Id.Equals(request.userId));
                if (userData == null)
                {
                    // Thrown so that the catch block below reports it, which means a missing user
                    // comes back as a 500 rather than a 404.
                    throw new Exception(ExceptionErrors.UserNotFound);
                }

                AuthenticatorTokenResponse authenticatorResponse = new AuthenticatorTokenResponse();
                authenticatorResponse.Id = userData.Id;
                authenticatorResponse.IsTwoFactorEnabled = userData.IsTwoFactorEnabled;

                if (!userData.IsTwoFactorEnabled)
                {
                    response.StatusCode = StatusCodes.Status200OK;
                    response.Message = "No authenticator is currently set up for your account. Please add one to continue.";
                    response.Data = authenticatorResponse;
                    return response;
                }

                authenticatorResponse.AuthenticatorKey = userData.AuthenticatorKey;
                response.StatusCode = StatusCodes.Status200OK;
                response.Message = "Authenticator details fetched successfully";
                response.Data = authenticatorResponse;
                return response;
            }
            catch (Exception ex)
            {
                response.StatusCode = StatusCodes.Status500InternalServerError;
                // Only one level is unwrapped: the inner exception's message is used when present,
                // and any deeper inner exception is ignored.
                response.Message = ex.InnerException == null ? ex.Message : ex.InnerException.Message;
                return response;
            }
        }

        public async Task<ResponseType> AddAuthenticatorAsync(CreateAuthTokenRequest request)
        {
            ResponseType response = new ResponseType();
            try
            {
                var userDta = await UnitOfWork.User.Get(x => x.Id.Equals(request.userId));
                if (userDta == null)
                {
                    throw new Exception(ExceptionErrors.UserNotFound);
                }
                // The request token is stored as the key unchanged; this method does no check on
                // it.
                userDta.AuthenticatorKey = request.Token;
                userDta.AuthenticatorType = AuthenticatorTypeEnum.Authenticator;
                userDta.IsTwoFactorEnabled = true;
                // No Update call is made, so this save relies on the loaded user being tracked for
                // these three field changes to persist.
                await UnitOfWork.SaveChangesAsync();
                response.StatusCode = StatusCodes.Status200OK;
                response.Message = "Congrats! You have successfully added the authenticator.";
                return response;
            }
            catch (Exception ex)
            {
                response.StatusCode = StatusCodes.Status500InternalServerError;
                response.Message = ex.InnerException == null ? ex.Message : ex.InnerException.Message;
                return response;
            }
        }

        public async Task<ResponseType> RemoveAuthenticatorAsync(ProfileUserIdRequest request)
        {
            ResponseType response = new ResponseType();
            try
            {
                var userDta = await UnitOfWork.User.Get(x => x.Id.Equals(request.userId));
                if (userDta == null)
                {
                    throw new Exception(ExceptionErrors.UserNotFound);
                }
                // Clearing the key together with IsTwoFactorEnabled makes GetAuthenticatorKeyAsync
                // report that no authenticator is set up for this user.
                userDta.AuthenticatorKey = null;
                userDta.AuthenticatorType = AuthenticatorTypeEnum.Authenticator;
                userDta.IsTwoFactorEnabled = false;
                await UnitOfWork.SaveChangesAsync();
                response.StatusCode = StatusCodes.Status200OK;
                response.Message = "Congrats! You have successfully removed the authenticator.";
                return response;
            }
            catch (Exception ex)
            {
                response.StatusCode = StatusCodes.Status500InternalServerError;
                response.Message = ex.InnerException == null ? ex.Message : ex.InnerException.Message;
                return response;
            }
        }
    }
}
