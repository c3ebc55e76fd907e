using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaTro.Common.Caching
{
    /// <summary>
    /// Identifies a cached value by the parts of its context (for example a user and a company).
    /// </summary>
    public class CacheKey : IEquatable<CacheKey>
    {
        public CacheKey(params object[] parts)
        {
            Key = string.Join("|", parts.Select(x => x?.ToString() ?? ""));
        }

        public string Key { get; }

        public bool Equals(CacheKey other) => other != null && other.Key == Key;
        public override bool Equals(object obj) => Equals(obj as CacheKey);
        public override int GetHashCode() => Key.GetHashCode();
        public override string ToString() => Key;
    }

    public interface ICacheService
    {
        Task<T> TryCache<T>(CacheKey key, Func<Task<T>> retriever, bool force = false);
        void Remove(CacheKey key);
    }

    /// <summary>
    /// Keeps each retrieved value under its key until it is older than the lifetime (never, when the lifetime is null) or forced.
    /// </summary>
    public class CacheService : ICacheService
    {
        private readonly TimeSpan? _lifetime;
        private readonly ConcurrentDictionary<CacheKey, Tuple<DateTime, object>> _items = new ConcurrentDictionary<CacheKey, Tuple<DateTime, object>>();

        public CacheService(TimeSpan? lifetime)
        {
            _lifetime = lifetime;
        }

        public async Task<T> TryCache<T>(CacheKey key, Func<Task<T>> retriever, bool force = false)
        {
            if (!force && _items.TryGetValue(key, out var item) && item.Item2 is T value
                && (_lifetime == null || DateTime.UtcNow - item.Item1 < _lifetime))
            {
                return value;
            }

            var result = await retriever();
            _items[key] = Tuple.Create(DateTime.UtcNow, (object)result);
            return result;
        }

        public void Remove(CacheKey key) => _items.TryRemove(key, out _);
    }
}
