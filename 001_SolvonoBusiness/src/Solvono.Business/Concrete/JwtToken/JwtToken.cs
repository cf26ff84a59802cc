using Solvono.Business.Abstract.JwtToken;
using Solvono.DataObject.Entities;
using Solvono.Infrastructure.Repositories.Abstract;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Tokens;

namespace Solvono.Business.Concrete.JwtToken
{
    public class JwtToken : IJwtToken
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IConfiguration _config;
        private readonly IUserRepository _userRepository;
        public JwtToken(IHttpContextAccessor httpContextAccessor, IConfiguration config, IUserRepository userRepository)
        {
            _httpContextAccessor = httpContextAccessor;
            _config = config;
            _userRepository = userRepository;
        }
        /// <summary>
        /// An empty string means there is no usable user. That covers no identity, a missing or
        /// non-Guid NameIdentifier claim, or a user the repository reports as unavailable.
        /// </summary>
        public async Task<string> ExtractUserId(CancellationToken cancellationToken)
        {
            // Access the claims from HttpContext
            var claimsIdentity = _httpContextAccessor.HttpContext?.User?.Identity as ClaimsIdentity;

            if (claimsIdentity == null)
            {
                return string.Empty;  // Return empty if no claims identity is found
            }

            // Attempt to retrieve the user id claim value from the JWT
            var userIdClaim = claimsIdentity.FindFirst(ClaimTypes.NameIdentifier)?.Value;

            if (Guid.TryParse(userIdClaim, out Guid userId)
                && await _userRepository.IsUserAvailableAsync(userId, cancellationToken)
            )
            {
                return userIdClaim;  // Return the user id claim value if the user is available
            }

            // Otherwise, return an empty string
            return string.Empty;
        }

        /// <summary>
        /// Same contract as ExtractUserId, but it only checks that the user exists, not that it is
        /// available.
        /// </summary>
        public async Task<string> UserExistsAsync(CancellationToken cancellationToken)
        {
            // Access the claims from HttpContext
            var claimsIdentity = _httpContextAccessor.HttpContext?.User?.Identity as ClaimsIdentity;

            if (claimsIdentity == null)
            {
                return string.Empty;  // Return empty if no claims identity is found
            }

            // Attempt to retrieve the user id claim value from the JWT
            var userIdClaim = claimsIdentity.FindFirst(ClaimTypes.NameIdentifier)?.Value;

            if (Guid.TryParse(userIdClaim, out Guid userId)
                && await _userRepository.UserExistsAsync(userId, cancellationToken)
            )
            {
                return userIdClaim;  // Return the user id claim value if the user exists
            }

            // Otherwise, return an empty string
            return string.Empty;
        }


        public async Task<string> GenerateToken(User user, CancellationToken cancellationToken)
        {
            // The role is resolved first, so a user without a role gets ArgumentException before
            // any key is read or token built.
            var roleName = await _userRepository.GetRoleNameById(user.RoleId, cancellationToken);
            if (string.IsNullOrEmpty(roleName))
            {
                throw new ArgumentException("User role is not clear!");
            }

            string jwtTokenKey = _config["JwtToken:Token"];
            var creds = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(jwtTokenKey)), SecurityAlgorithms.HmacSha256);

            // NameIdentifier carries the Guid text that ExtractUserId and UserExistsAsync parse
            // back.
            var claims = new List<Claim>
            {
                new Claim(ClaimTypes.NameIdentifier, user.Id.ToString()),
                new Claim(ClaimTypes.Email, user.Email),
                new Claim(ClaimTypes.Name, user.Name),
                new Claim(ClaimTypes.Role, roleName)
            };

            // Tokens expire one calendar month after issue, measured in UTC.
            var jwtSecurityToken = new JwtSecurityToken(
                _config["JwtToken:Issuer"],
                _config["JwtToken:Audience"],
                claims,
                expires: DateTime.UtcNow.AddMonths(1),
                signingCredentials: creds
            );
            return new JwtSecurityTokenHandler().WriteToken(jwtSecurityToken);
        }

        /// <summary>
        /// Any failure returns false rather than throwing. Issuer and audience are not checked,
        /// only the signature and the expiry.
        /// </summary>
        public bool VerifyJwtToken(string token)
        {
            string jwtTokenKey = _config["JwtToken:Token"];

            var tokenHandler = new JwtSecurityTokenHandler();
            var key = Encoding.ASCII.GetBytes(jwtTokenKey);

            var validationParameters = new TokenValidationParameters
            {
                ValidateIssuer = false,  // No validation for the token issuer
                ValidateAudience = false,  // No validation for the token audience
                IssuerSigningKey = new SymmetricSecurityKey(key),  // Use the same key used to sign the token
                ValidateIssuerSigningKey = true
            };

            try
            {
                var principal = tokenHandler.ValidateToken(token, validationParameters, out SecurityToken validatedToken);

                // Check that the token hasn't expired
                var expiryDate = validatedToken.ValidTo;
                // ValidateToken already checks lifetime but allows the default five-minute clock
                // skew. This comparison drops that grace, so a token two minutes past expiry is
                // rejected here.
                return expiryDate > DateTime.UtcNow;  // If the expiry date is in the future, the token is valid
            }
            catch (Exception)
            {
                // If any exception is thrown, the token is invalid
                return false;
            }
        }

        /// <summary>
        /// Reads the token without checking its signature. Malformed input throws, and a token
        /// without an exp claim yields DateTime.MinValue.
        /// </summary>
        public DateTimeOffset? GetTokenExpiry(string token)
        {
            var handler = new JwtSecurityTokenHandler();
            var jwtToken = handler.ReadToken(token) as JwtSecurityToken;
            return jwtToken?.ValidTo;
        }

        public string GenerateRefreshToken()
        {
            // 32 random bytes encode to 44 Base64 characters, including one padding '='.
            var randomNumber = new byte[32];
            using var rng = RandomNumberGenerator.Create();
            rng.GetBytes(randomNumber);
            return Convert.ToBase64String(randomNumber);
        }


    }
}
