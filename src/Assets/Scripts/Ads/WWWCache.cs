/*
 * Keeps finished, error-free requests in a static map by URL. A URL not in the map gets a new
 * request, which is stored only when passed to AddToCache after finishing; a later request for the
 * same URL replaces the earlier entry.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Rebar.Util
{
    public static class WWWCache
    {
        private static readonly Dictionary<string, WWW> cache = new Dictionary<string, WWW>();

        public static WWW LoadFromCacheOrDownload(string url)
        {
            WWW cached;
            if (url != null && cache.TryGetValue(url, out cached))
            {
                return cached;
            }
            return new WWW(url);
        }

        public static void AddToCache(WWW www)
        {
            if (www != null && www.isDone && string.IsNullOrEmpty(www.error))
            {
                cache[www.url] = www;
            }
        }
    }
}
