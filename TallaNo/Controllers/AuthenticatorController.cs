/*
 * Exposes three authenticated POST endpoints that read, set and remove a user's authenticator key.
 * Each action first checks that the userId in the request body equals the caller's NameIdentifier
 * claim. It then passes the request to the injected service and returns the service's status code
 * with the service response as the body.
 */
using Data.Services.Contract;
using Models.VM;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using System.Security.Claims;
using System.Threading.Tasks;

namespace TallaNo.Controllers
{
    [Authorize]
    [Route("api/authenticator")]
    [ApiController]
    public class AuthenticatorController : ControllerBase
    {
        private readonly IAuthenticatorInterface _service;
        public AuthenticatorController(IAuthenticatorInterface service)
        {
            _service = service;
        }


        [HttpPost("auth-token")]
        public async Task<object> GetCodeAsync(ProfileUserIdRequest request)
        {
            // If the body names a different user, the action returns Forbid before the service is
            // called, so the service only runs when the two ids are equal.
            if (request.userId != User.FindFirstValue(ClaimTypes.NameIdentifier))
                return Forbid();
            var response = await _service.GetAuthenticatorKeyAsync(request);
            return StatusCode(response.StatusCode, response);
        }
        [HttpPost("set-auth-token")]
        public async Task<object> CreateCodeAsync(CreateAuthTokenRequest request)
        {
            if (request.userId != User.FindFirstValue(ClaimTypes.NameIdentifier))
                return Forbid();
            var response = await _service.AddAuthenticatorAsync(request);
            return StatusCode(response.StatusCode, response);
        }
        [HttpPost("remove-auth-token")]
        public async Task<object> RemoveAuthenticatorAsync(ProfileUserIdRequest request)
        {
            if (request.userId != User.FindFirstValue(ClaimTypes.NameIdentifier))
                return Forbid();
            var response = await _service.RemoveAuthenticatorAsync(request);
            return StatusCode(response.StatusCode, response);
        }
    }
}
