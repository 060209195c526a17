using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace Utilities
{
    /// <summary>
    /// JSON GETs kept by URL: a URL that answered once is answered again from memory.
    /// </summary>
    public static class JsonCacher
    {
        static readonly ConcurrentDictionary<string, object> cache = new ConcurrentDictionary<string, object>();

        /// <summary>
        /// Failures go to onFailure and return the default of T; nothing is kept for them.
        /// </summary>
        public static async Task<T> GetObj<T>(string url, Action<FailureReason> onFailure)
        {
            if (cache.TryGetValue(url, out object kept))
            {
                return (T)kept;
            }
            bool failed = false;
            T ret = await TalderoNetwork.doGetFromUrl<T>(url, null, reason => { failed = true; onFailure?.Invoke(reason); }, 10).ConfigureAwait(false);
            if (!failed && ret != null)
            {
                cache[url] = ret;
            }
            return ret;
        }
    }
}
