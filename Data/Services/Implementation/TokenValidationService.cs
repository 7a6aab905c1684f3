using Data.Services.BaseServices;
using Data.Services.Contract;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;

namespace Data.Services.Implementation
{
    /// <summary>
    /// Finds tokens that logout or a settings change put in TokenBlacklist; JwtService stores them as "header.payload".
    /// </summary>
    public class TokenValidationService : BaseService, ITokenValidationService
    {
        public bool IsTokenBlacklisted(SecurityToken jwtToken)
        {
            // Both token classes are handled because either may reach validation. The signature is
            // left out to match the stored "header.payload" form.
            var token = jwtToken switch
            {
                JsonWebToken jwt => $"{jwt.EncodedHeader}.{jwt.EncodedPayload}",
                JwtSecurityToken jwt => $"{jwt.RawHeader}.{jwt.RawPayload}",
                _ => null
            };
            // Any other token type yields null and is treated as not blacklisted.
            return token != null && UnitOfWork.TokenBlacklist.GetQueryable(x => x.Token == token).Any();
        }
    }
}
