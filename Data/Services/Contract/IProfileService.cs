/*
 * Declares profile settings: social links, profile and cover images, the catalogue of cover
 * images, multi-factor toggles, and MFA session and logout session settings.
 */
using Microsoft.AspNetCore.Http;
using Models.Dto;
using Models.VM;
using Data.Utility;
using System.Threading.Tasks;

namespace Data.Services.Contract
{
    public interface IProfileService
    {
        Task<bool> AddNUpdateSocialLinks(UserSocialLinksDto dto, string userId);
        Task<bool> UpdateProfileImg(ProfileImgVM vm, string serverPath,string userId);

        /// <summary>
        /// The only synchronous member of this contract, and it takes no arguments.
        /// </summary>
        IEnumerable<CoverImagesWithType> GetAllCoverImages();

        Task<bool> UpdateProfileCover(ProfileCoverVM vm, string userId);
        /// <summary>
        /// Each MFA and session call takes a single request object and returns a ResponseType.
        /// </summary>
        Task<ResponseType> ToggleEnforcedMfa(ToggleMfaRequest request);
        Task<ResponseType> EnableMfa(EnableDisableMfaRequest request);
        Task<ResponseType> DisableMfa(EnableDisableMfaRequest request);
        Task<ResponseType> ConfigureMfaSessionAsync(ConfigureMfaSessionRequest request);
        Task<ResponseType> ConfigureLogoutSessionAsync(ConfigureLogoutSessionRequest request);
    }
}
