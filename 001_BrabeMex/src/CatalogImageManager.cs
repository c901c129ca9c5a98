/*
 * Downloads textures by URL from a coroutine and keeps them in a cache ordered by most recent use,
 * destroying textures that are evicted. LoadTexture returns a cached texture at once. Otherwise it
 * waits until fewer than MaxConcurrentDownloads requests are running, then either starts a GET
 * request or reuses one already pending for the same URL, and polls until it completes. The cache
 * dictionary and the _lru list hold the same keys: AddToCache and Touch move a key to the front,
 * and TrimCache evicts from the back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using AIPlayer;
using UnityEngine;

public static class CatalogImageManager
{
    // ───────── Static-only fields (no MonoBehaviour fields) ─────────

    private static readonly Dictionary<string, Texture2D> _cache =
        new Dictionary<string, Texture2D>(128);

    // LRU order: most recent at front
    private static readonly LinkedList<string> _lru = new LinkedList<string>();

    // In-flight de-duplication & concurrency
    private static readonly Dictionary<string, Task<object>> _inFlight =
        new Dictionary<string, Task<object>>();

    /// <summary>
    /// Whenever an insert pushes the count above this limit, the least recently used textures are
    /// destroyed. Lowering it only takes effect on the next insert.
    /// </summary>
    public static int MaxCacheEntries = 64;
    public static int MaxConcurrentDownloads = 4;
    private static int _currentDownloads = 0;

    public static void ClearAll()
    {
        foreach (var kv in _cache)
            if (kv.Value != null) UnityEngine.Object.Destroy(kv.Value);
        _cache.Clear();
        _lru.Clear();
        _inFlight.Clear();
    }

    public static IEnumerator LoadTexture(string url, Action<Texture2D> onReady)
    {
        if (string.IsNullOrEmpty(url))
        {
            onReady?.Invoke(null);
            yield break;
        }

        // Cache hit?
        if (_cache.TryGetValue(url, out var existing))
        {
            Touch(url);
            onReady?.Invoke(existing);
            yield break;
        }

        // Concurrency throttle
        while (_currentDownloads >= MaxConcurrentDownloads)
            yield return null;

        // started records whether this call issued the request, so only the issuing call
        // decrements _currentDownloads.
        Task<object> task;
        bool started = false;
        lock (_inFlight)
        {
            if (!_inFlight.TryGetValue(url, out task))
            {
                _currentDownloads++;
                started = true;
                task = RestUtility.DispatchRequest(
                    method: "GET",
                    url: url,
                    custom_headers: null,
                    return_texture: true
                );
                _inFlight[url] = task;
            }
        }

        // Wait safely on main thread
        yield return new WaitUntil(() => task.IsCompleted);

        Texture2D tex = null;
        try
        {
            // Reading Result on a failed task rethrows its exception. The catch turns that, or a
            // non-texture result, into null, which is what onReady then receives.
            tex = task.Result as Texture2D;
        }
        catch
        {
            tex = null; // failed -> leave placeholder
        }
        finally
        {
            lock (_inFlight)
            {
                _inFlight.Remove(url);
                if (started)
                    _currentDownloads = Mathf.Max(0, _currentDownloads - 1);
            }
        }

        if (tex != null)
        {
            AddToCache(url, tex);
        }

        onReady?.Invoke(tex);
    }

    private static void AddToCache(string url, Texture2D tex)
    {
        // Store
        if (_cache.ContainsKey(url)) _lru.Remove(url);
        _cache[url] = tex;
        _lru.AddFirst(url);

        TrimCache();
    }

    private static void Touch(string url)
    {
        var node = _lru.Find(url);
        if (node != null)
        {
            _lru.Remove(node);
            _lru.AddFirst(node);
        }
    }

    private static void TrimCache()
    {
        // With MaxCacheEntries at 64, adding a 65th URL removes the tail of _lru and destroys that
        // texture.
        while (_cache.Count > MaxCacheEntries && _lru.Last != null)
        {
            var lastUrl = _lru.Last.Value;
            _lru.RemoveLast();
            if (_cache.TryGetValue(lastUrl, out var tex))
            {
                _cache.Remove(lastUrl);
                if (tex != null) UnityEngine.Object.Destroy(tex);
            }
        }
    }
}
