/*
 * Stores, reads and deletes string values in one Redis database, prefixing every caller key with a
 * configured instance name so that instances sharing the database keep separate entries.
 */
using StackExchange.Redis;
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using System.Collections.Concurrent;


namespace Solvono.Infrastructure.Services.Redis
{
    public class RedisCacheService : IRedisCacheService
    {
        private readonly IDatabase _database;
        private readonly string _instanceName;

        public RedisCacheService(IConnectionMultiplexer redis, IConfiguration configuration)
        {
            // The database number comes from Redis:DefaultDatabase and falls back to 0 when that
            // setting is absent; a non-numeric value makes int.Parse throw during construction.
            _database = redis.GetDatabase(int.Parse(configuration["Redis:DefaultDatabase"] ?? "0"));
            _instanceName = configuration["Redis:InstanceName"] ?? string.Empty;
        }

        public async Task SetAsync(string key, string value, TimeSpan? expiry = null)
        {
            await _database.StringSetAsync(_instanceName + key, value, expiry);
        }

        public async Task<string?> GetAsync(string key)
        {
            var value = await _database.StringGetAsync(_instanceName + key);
            // A missing key gives null, not an empty string.
            return value.HasValue ? value.ToString() : null;
        }

        public async Task<bool> RemoveAsync(string key)
        {
            return await _database.KeyDeleteAsync(_instanceName + key);
        }
    }
}
