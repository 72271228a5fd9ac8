/*
 * Issues and renews HS256 JWTs from the Jwt:Key, Jwt:Issuer and Jwt:Audience settings, and reads
 * the user back out of a token's claims. GenerateToken and RegenerateToken both go through Sign,
 * so their tokens get the same issuer and audience and a lifetime of Jwt:LifetimeDays, 30 by
 * default. RegenerateToken accepts an expired token if it is otherwise valid, and carries its
 * custom claims into a new one.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Text;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using MinoTo;

namespace BaseServices
{
    /// <summary>
    /// Signed JWTs with the Jwt:* settings that Program.cs validates with. Claims: PersonnelId, SessionId,
    /// LanlafenUserId (the user's ugId), LogonName and ServiceAccessType.
    /// </summary>
    public class SPPCTokenService : ISPPCTokenService
    {
        private readonly IConfiguration _configService;

        public SPPCTokenService(IConfiguration configuration)
        {
            _configService = configuration;
        }

        /// <summary>
        /// A new key is built from the configured string on each use. A missing Jwt:Key makes
        /// GetBytes throw.
        /// </summary>
        private SymmetricSecurityKey Key => new SymmetricSecurityKey(Encoding.UTF8.GetBytes(_configService["Jwt:Key"]));

        private string Sign(Claim[] claims)
        {
            // Not-before is now and expiry is now plus the lifetime, e.g. now + 30 days when
            // Jwt:LifetimeDays is unset. Issuer and audience come from these arguments, not from
            // the claims.
            var token = new JwtSecurityToken(_configService["Jwt:Issuer"], _configService["Jwt:Audience"], claims, DateTime.UtcNow,
                DateTime.UtcNow.AddDays(_configService.GetValue("Jwt:LifetimeDays", 30)), new SigningCredentials(Key, SecurityAlgorithms.HmacSha256));
            return new JwtSecurityTokenHandler().WriteToken(token);
        }

        public string GenerateToken(int personnelId, UserServiceLogin userInfo, Guid sessionId, int serviceAccessType)
        {
            return Sign(new[]
            {
                new Claim("PersonnelId", personnelId.ToString()),
                new Claim("SessionId", sessionId.ToString()),
                new Claim("LanlafenUserId", userInfo.ugId.ToString()),
                new Claim("LogonName", userInfo.LogonName ?? ""),
                new Claim("ServiceAccessType", serviceAccessType.ToString())
            });
        }

        public string RegenerateToken(string token, out string exceptionStr)
        {
            exceptionStr = "";
            try
            {
                // The signature, issuer and audience must hold; the lifetime may have run out.
                var parameters = new TokenValidationParameters
                {
                    IssuerSigningKey = Key,
                    ValidIssuer = _configService["Jwt:Issuer"],
                    ValidAudience = _configService["Jwt:Audience"],
                    ValidateLifetime = false
                };
                // ValidateToken throws on a bad signature, issuer or audience, and the catch turns
                // that into null with the message. With MapInboundClaims off, the copied claims
                // keep their names, such as PersonnelId.
                new JwtSecurityTokenHandler { MapInboundClaims = false }.ValidateToken(token, parameters, out SecurityToken validated);
                // Sign sets issuer, audience and lifetime itself, so the old values are dropped
                // and only the custom claims carry over.
                string[] registered = { "iss", "aud", "exp", "nbf", "iat" };
                return Sign(((JwtSecurityToken)validated).Claims.Where(c => !registered.Contains(c.Type)).ToArray());
            }
            catch (Exception ex)
            {
                exceptionStr = ex.Message;
                return null;
            }
        }

        public UserServiceLogin GetUserServiceLoginFromToken(string token)
        {
            // ReadJwtToken only parses the token and checks neither its signature nor its
            // lifetime.
            var jwt = new JwtSecurityTokenHandler().ReadJwtToken(token);
            string Value(string type) => jwt.Claims.FirstOrDefault(c => c.Type == type)?.Value;
            // int.Parse throws when LanlafenUserId or ServiceAccessType is missing or not a
            // number. The single ServiceAccessType claim becomes a one-element array.
            return new UserServiceLogin()
            {
                ugId = int.Parse(Value("LanlafenUserId")),
                LogonName = Value("LogonName"),
                ServiceAccessTypes = new[] { (LanlafenServiceAccesType)int.Parse(Value("ServiceAccessType")) }
            };
        }
    }
}
