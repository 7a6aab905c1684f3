/*
 * Declares JWT handling: issuing a token, block-listing one, fetching one by user id, and reading
 * timezone, date and time format values.
 */
using Models.Dto;
using Models.Dto.User;

namespace Data.Services.Contract
{
    public interface IJwtService
    {
        string GenerateJwtToken(JwtToken jwtToken);
        Task AddBlockList(string token);
        Task<string> GetJwt(string userId);
        string ExtractTimezone();
        string ExtractDateFormat();
        string ExtractTimeFormat();
    }
}
