/*
 * Reads and saves the caller's settings under api/settings, keyed by UserIdOrParentId. Saving is
 * an upsert: it loads the current settings and adds them when none exist, otherwise it updates
 * them. After a successful save it gets a fresh JWT for the current user, puts the bearer token
 * from the request on the JWT service's block list, and returns the new token. An invalid model, a
 * failed save or a null token each end in a 400 response.
 */
using Data.Utility;
using Data.Services.Contract;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.SignalR;
using Models;
using Models.DB.Users;
using Models.Dto;

namespace TallaNo.Controllers
{
    [Route("api/settings")]
    [Authorize]
    public class SettingController : BaseController
    {
        private ISettingService _settingService;
        private IJwtService _jwtService;
        /// <summary>
        /// Unlike the other controllers here, this one passes a UserManager to the base
        /// constructor.
        /// </summary>
        public SettingController(ISettingService settingService, UserManager<User> userManager, IJwtService jwtService) : base(userManager)
        {
            _settingService = settingService;
            _jwtService = jwtService;
        }

        [HttpGet]
        [Route("")]
        public async Task<IActionResult> Get()
        {
            var settings = await _settingService.Get(UserIdOrParentId);
            return Ok(new ResponseModel
            {
                StatusCode = 200,
                Data = settings
            });
        }

        [HttpPost]
        [Route("")]
        public async Task<IActionResult> Add(SettingsDto settingsDto)
        {
            // Model validation result for the bound SettingsDto. An invalid model skips all
            // service calls.
            if (ModelState.IsValid)
            {
                var update = false;
                // The existing settings decide the path: null means add, anything else means
                // update. Both return a bool stored in update.
                var settings = await _settingService.Get(UserIdOrParentId);
                if (settings == null)
                {
                    var res = await _settingService.Add(settingsDto, UserIdOrParentId);
                    update = res;
                }
                else
                {
                    var res = await _settingService.Update(settingsDto, UserIdOrParentId);
                    update = res;
                }
                if (update)
                {
                    // The token is issued for UserId, while the settings are stored under
                    // UserIdOrParentId.
                    var jwtToken = await _jwtService.GetJwt(UserId);
                    if (jwtToken != null)
                    {
                        // Strips the "Bearer " prefix, so a header "Bearer abc" blocks "abc". This
                        // runs only after a new token exists, so a null token leaves the old one
                        // usable.
                        await _jwtService.AddBlockList(
                           Request.Headers["Authorization"].ToString().Replace("Bearer ", ""));
                        return Ok(new ResponseModel
                        {
                            StatusCode = 200,
                            Title = Constants.ResponseText.UpdatedSuccessfully,
                            Data = jwtToken
                        });
                    }
                }
            }
            else
            {
                return BadRequest(new ResponseModel
                {
                    StatusCode = 400,
                    Errors = Constants.ExceptionErrors.InvalidInputData
                });
            }
            // Reached when the save returned false or no new token was issued.
            return BadRequest(new ResponseModel
            {
                StatusCode = 400,
                Errors = "Setting update failed"
            });
        }
    }
}
