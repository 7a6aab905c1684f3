/*
 * Gets, adds and updates a user's settings, which pass in both directions as SettingsDto.
 */
using Models.DB;
using Models.Dto;
using Models.VM;

namespace Data.Services.Contract
{
    public interface ISettingService
    {
        Task<SettingsDto> Get(string userId);
        Task<bool> Add(SettingsDto settingsDto, string userId);
        Task<bool> Update(SettingsDto settingsDto, string userId);
    }
}
