/*
 * Mixes async members for user lookup, user id and token generation with synchronous ones for
 * refresh tokens, verification and reading expiry. GetTokenExpiry's nullable result allows it to
 * report no expiry.
 */
using Solvono.DataObject.Entities;
using System.IdentityModel.Tokens.Jwt;

namespace Solvono.Business.Abstract.JwtToken
{
    public interface IJwtToken
    {
        Task<string> UserExistsAsync(CancellationToken cancellationToken = default);
        Task<string> ExtractUserId(CancellationToken cancellationToken = default);
        Task<string> GenerateToken(User user, CancellationToken cancellationToken = default);
        string GenerateRefreshToken();
        bool VerifyJwtToken(string token);
        DateTimeOffset? GetTokenExpiry(string token);
    }
}
