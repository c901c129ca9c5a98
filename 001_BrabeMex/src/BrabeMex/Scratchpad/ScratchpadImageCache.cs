/*
 * Caches downloaded sprites in one process-wide table keyed by URL and shares a single pending
 * task between callers asking for the same URL. Load checks the finished cache first, then the
 * in-flight table, and only then starts Download. Clear destroys the cached sprites and bumps a
 * generation counter. Downloads started before a Clear then throw away their result and leave the
 * in-flight table untouched.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace BrabeMex.Scratchpad {
    public static class ScratchpadImageCache {
        private static readonly Dictionary<string, Sprite> _sprites = new Dictionary<string, Sprite>();
        private static readonly Dictionary<string, Task<Sprite>> _inflight = new Dictionary<string, Task<Sprite>>();
        /// <summary>
        /// This counter goes up on each Clear; a download compares it with the value it captured at
        /// start to tell whether a Clear happened meanwhile.
        /// </summary>
        private static int _generation;

        public static bool TryGet(string url, out Sprite sprite) {
            sprite = null;
            if (string.IsNullOrEmpty(url)) return false;
            // A Unity object that has been destroyed tests as false, so a sprite destroyed
            // elsewhere counts as a miss.
            if (!_sprites.TryGetValue(url, out sprite) || !sprite) {
                // The entry is removed here so the next Load downloads again instead of finding
                // the destroyed sprite each time.
                if (sprite == null && _sprites.ContainsKey(url)) _sprites.Remove(url);
                sprite = null;
                return false;
            }
            return true;
        }

        public static Task<Sprite> Load(string url) {
            if (string.IsNullOrEmpty(url)) return Task.FromResult<Sprite>(null);
            if (TryGet(url, out Sprite cached)) return Task.FromResult(cached);
            if (_inflight.TryGetValue(url, out Task<Sprite> pending)) return pending;
            // The generation is captured before starting, so Download can detect a Clear that runs
            // while it awaits.
            int generation = _generation;
            Task<Sprite> task = Download(url, generation);
            _inflight[url] = task;
            return task;
        }

        public static void Clear() {
            _generation++;
            // The cache owns these sprites and their textures; after a Clear, views still holding
            // one hold a destroyed object.
            foreach (KeyValuePair<string, Sprite> pair in _sprites) DestroySprite(pair.Value);
            _sprites.Clear();
            _inflight.Clear();
        }

        private static async Task<Sprite> Download(string url, int generation) {
            Sprite sprite = null;
            try {
                sprite = await VXRLMenuAssetRetriever.LoadSprite(url, "spawnable");
                // A Clear since the start, or a failed load, destroys whatever came back and
                // returns null, so nothing from before the Clear is cached.
                if (generation != _generation || !sprite) {
                    DestroySprite(sprite);
                    return null;
                }
                _sprites[url] = sprite;
                return sprite;
            }
            finally {
                // After a Clear, a newer Load may have put a fresh task under the same URL; the
                // generation check stops this older task from removing it.
                if (generation == _generation) _inflight.Remove(url);
            }
        }

        private static void DestroySprite(Sprite sprite) {
            if (!sprite) return;
            // The texture is destroyed along with the sprite, since each sprite here comes from
            // its own download.
            if (sprite.texture) Object.Destroy(sprite.texture);
            Object.Destroy(sprite);
        }
    }
}
