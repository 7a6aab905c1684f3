/*
 * Builds signed HMAC-SHA256 JSON Web Tokens for a user and reads display-preference claims back
 * from the current request. GetJwt loads the user, their first role, their parent's first role and
 * the applicable setting record, fills a JwtToken, and hands it to GenerateJwtToken, which turns
 * each field into a claim. AddBlockList stores the header and payload of a token in the blacklist
 * table through the inherited UnitOfWork. The Extract methods read the urn:Timezone,
 * urn:DateFormat and urn:TimeFormat claims that GenerateJwtToken writes, so they find values only
 * on requests authenticated with such a token.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using Data.Services.Contract;
using Data.Services.BaseServices;
using Data.Utility.Helpers;
using Models.Dto;
using Models.DB.Users;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;
using System.Security.Cryptography;
using Models.DB;

namespace Data.Services.Implementation
{
    public class JwtService : BaseService, IJwtService
    {
        private readonly IConfiguration _configuration;
        private readonly ISettingService _settingService;
        private readonly UserManager<User> _userManager;
        /// <summary>
        /// Gives the Extract methods the principal of the request being handled, so they only work
        /// while an HttpContext is present.
        /// </summary>
        private readonly IHttpContextAccessor _httpContextAccessor;

        public JwtService(IConfiguration configuration,
            ISettingService settingService,
            UserManager<User> userManager,
            IHttpContextAccessor httpContextAccessor)
        {
            _configuration = configuration;
            _settingService = settingService;
            _userManager = userManager;
            _httpContextAccessor = httpContextAccessor;
        }

        /// <summary>
        /// Expects userId to name an existing user, because the user record feeds roles, settings
        /// and claims with no not-found branch. Jwt:Key, Jwt:Issuer and Jwt:Audience fall back to
        /// empty strings when absent.
        /// </summary>
        public async Task<string> GetJwt(string userId)
        {
            var user = await _userManager.FindByIdAsync(userId);
            var jwtKey = _configuration["Jwt:Key"] ?? string.Empty;
            // Convert.ToInt32 turns a missing Jwt:ExpireDays into 0, so such a token expires at
            // the moment it is issued. A non-numeric value throws FormatException.
            var expiryDays = Convert.ToInt32(_configuration["Jwt:ExpireDays"]);
            var issuer = _configuration["Jwt:Issuer"] ?? string.Empty;
            var audience = _configuration["Jwt:Audience"] ?? string.Empty;

            var roles = await _userManager.GetRolesAsync(user);
            // Only the first role goes into the token, and a user with no roles gets an empty role
            // claim.
            string roleName = roles is not null && roles.Any() ? roles.FirstOrDefault() : string.Empty;
            // Settings are kept for UserIdOrParentId: the user's own for admins and entities, the parent's for team members.
            var userSetting = await _settingService.Get(roleName == Utility.Constants.RolesConstant.AdminRole || roleName == Utility.Constants.RolesConstant.EntityRole ? userId : user.ParentId ?? userId);

            string parentRoleName = string.Empty;
            // Each preference falls back on its own when the setting record or that field is null.
            // For example, a record with only Timezone set still yields the HH:mm and MM/dd/yyyy
            // defaults.
            var timezone = userSetting?.Timezone ?? "(UTC-12:00) International Date Line West";
            var timeFormat = userSetting?.TimeFormat ?? "HH:mm";
            var dateFormat = userSetting?.DateFormat ?? "MM/dd/yyyy";
            var tenantId = user?.TenantId ?? Guid.Empty;

            // ParentRoleName stays empty unless the parent exists and has at least one role, in
            // which case it takes the parent's first role.
            if (user.ParentId != null)
            {
                var parentUser = await _userManager.FindByIdAsync(user.ParentId);
                if (parentUser != null)
                {
                    var parentRoles = await _userManager.GetRolesAsync(parentUser);
                    if (parentRoles.Any())
                    {
                        var role = parentRoles.FirstOrDefault();
                        if (role != null)
                        {
                            parentRoleName = role;
                        }
                    }
                }
            }

            // OwnerId comes from the user's AdminId. Optional strings become empty strings because
            // each one becomes a Claim value, and Claim rejects null.
            var jwtToken = new JwtToken
            {
                Audience = audience,
                ExpiryDays = expiryDays,
                Issuer = issuer,
                JwtKey = jwtKey,
                RoleName = roleName,
                ParentRoleName = parentRoleName,
                Timezone = timezone,
                TimeFormat = timeFormat,
                DateFormat = dateFormat,
                OwnerId = user!.AdminId ?? string.Empty,
                ParentId = user.ParentId ?? string.Empty,
                UserEmail = user.Email ?? string.Empty,
                UserId = user.Id ?? string.Empty,
                UserName = $"{user.FirstName} {user.LastName}",
                NotificationByEmail = user.NotificationByEmail,
                NotificationByPhone = user.NotificationByMobile,
                TenantId = tenantId
            };

            return GenerateJwtToken(jwtToken);
        }

        /// <summary>
        /// Every string field of jwtToken must be non-null, since each becomes a claim value.
        /// </summary>
        public string GenerateJwtToken(JwtToken jwtToken)
        {
            var tokenHandler = new JwtSecurityTokenHandler();
            // Custom data is stored in urn: claims, which readers such as the Extract methods find
            // by the exact type string. urn:AlwaysUniqueId adds 15 random alphanumeric characters,
            // so two tokens with identical fields still differ. The ASCII bytes of the key sign
            // the token, and Expires counts ExpiryDays from the current UTC time.
            var tokenDescriptor = new SecurityTokenDescriptor
            {
                Subject = new ClaimsIdentity(new[]
                {
                    new Claim(ClaimTypes.NameIdentifier, jwtToken.UserId),
                    new Claim(ClaimTypes.Email, jwtToken.UserEmail),
                    new Claim(ClaimTypes.Name, jwtToken.UserName),
                    new Claim(ClaimTypes.Role, jwtToken.RoleName),
                    new Claim("urn:User-ParentId", jwtToken.ParentId),
                    new Claim("urn:OwnerId", jwtToken.OwnerId),
                    new Claim("urn:ParentRoleName", jwtToken.ParentRoleName),
                    new Claim("urn:Timezone", jwtToken.Timezone),
                    new Claim("urn:TimeFormat", jwtToken.TimeFormat),
                    new Claim("urn:DateFormat", jwtToken.DateFormat),
                    new Claim("urn:TenantId", jwtToken.TenantId.ToString()),
                    new Claim("urn:NotificationByEmail", jwtToken.NotificationByEmail.ToString(), ClaimValueTypes.Boolean),
                    new Claim("urn:NotificationByPhone", jwtToken.NotificationByPhone.ToString(), ClaimValueTypes.Boolean),
                    new Claim("urn:AlwaysUniqueId", GeneralHelper.GenerateRandomAlphanumericString(15))
                }),
                Expires = System.DateTime.UtcNow.AddDays(jwtToken.ExpiryDays),
                SigningCredentials = new SigningCredentials(
                    new SymmetricSecurityKey(Encoding.ASCII.GetBytes(jwtToken.JwtKey)),
                    SecurityAlgorithms.HmacSha256Signature),
                Issuer = jwtToken.Issuer,
                Audience = jwtToken.Audience
            };

            var token = tokenHandler.CreateToken(tokenDescriptor);
            return tokenHandler.WriteToken(token);
        }

        public async Task AddBlockList(string token)
        {
            // Only the first two dot-separated segments, the header and payload, are kept and the
            // signature is dropped, so any blacklist check has to strip the signature the same
            // way. A token with no dot throws IndexOutOfRangeException before anything is saved.
            var tokenParts = token.Split('.');
            var cleanToken = tokenParts[0] + "." + tokenParts[1];

            UnitOfWork.TokenBlacklist.Add(new TokenBlacklist
            {
                BlacklistedAt = DateTime.UtcNow,
                Token = cleanToken,
            });

            await UnitOfWork.SaveChangesAsync();
        }

        /// <summary>
        /// Returns null when the identity is not a ClaimsIdentity or has no urn:Timezone claim.
        /// ExtractDateFormat and ExtractTimeFormat follow the same pattern for their own claim
        /// types.
        /// </summary>
        public string ExtractTimezone()
        {
            var claimsIdentity = _httpContextAccessor.HttpContext.User.Identity as ClaimsIdentity;

            if (claimsIdentity == null)
            {
                return null;
            }

            return claimsIdentity.Claims
                .Where(c => c.Type == "urn:Timezone")
                .Select(x => x.Value)
                .FirstOrDefault();
        }

        public string ExtractDateFormat()
        {
            var claimsIdentity = _httpContextAccessor.HttpContext.User.Identity as ClaimsIdentity;

            if (claimsIdentity == null)
            {
                return null;
            }

            return claimsIdentity.Claims
                .Where(c => c.Type == "urn:DateFormat")
                .Select(x => x.Value)
                .FirstOrDefault();
        }

        public string ExtractTimeFormat()
        {
            var claimsIdentity = _httpContextAccessor.HttpContext.User.Identity as ClaimsIdentity;

            if (claimsIdentity == null)
            {
                return null;
            }

            return claimsIdentity.Claims
                .Where(c => c.Type == "urn:TimeFormat")
                .Select(x => x.Value)
                .FirstOrDefault();
        }
    }
}
