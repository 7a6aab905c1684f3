/*
 * Reports whether a given security token is on a block list.
 */
using Microsoft.IdentityModel.Tokens;

namespace Data.Services.Contract
{
    public interface ITokenValidationService
    {
        bool IsTokenBlacklisted(SecurityToken jwtToken);
    }
}
