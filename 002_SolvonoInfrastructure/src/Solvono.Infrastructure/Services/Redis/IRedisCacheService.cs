/*
 * String key-value cache with an optional expiry on set, where removal reports a bool.
 */
namespace Solvono.Infrastructure.Services.Redis;

public interface IRedisCacheService
{
    Task SetAsync(string key, string value, TimeSpan? expiry = null);
    Task<string?> GetAsync(string key);
    Task<bool> RemoveAsync(string key);
}
