/*
 * Gives GameObjects tag queries and updates through their Tags component. Lookups go through a
 * static cache keyed by instance id, so each object's GetComponent search happens only on first
 * use.
 */
using System.Collections.Generic;
using BrabeMex.Misc.Tags;
using UnityEngine;

namespace BrabeMex.Misc
{
    public static class GameObjectTagExtension
    {
        /// <summary>
        /// Only objects that actually have a Tags component get cached. Objects without one repeat
        /// the component lookup on every call.
        /// </summary>
        public static readonly Dictionary<int, Tags.Tags> TagCache = new();

        public static bool IsTaggedAs(this GameObject gameObject, string tag)
        {
            var objId = gameObject.GetInstanceID();
            if (TagCache.TryGetValue(objId, out var tags))
                return tags.IsTaggedAs(tag);

            if (!gameObject.TryGetComponent<Tags.Tags>(out var objTags))
                return false;

            TagCache.Add(gameObject.GetInstanceID(), objTags);
            return TagCache[objId].IsTaggedAs(tag);
        }

        public static bool IsTaggedAs(this GameObject gameObject, SpecialTags tag)
        {
            return IsTaggedAs(gameObject, tag.GetString());
        }

        public static IEnumerable<string> GetTags(this GameObject gameObject)
        {
            var objId = gameObject.GetInstanceID();
            if (TagCache.TryGetValue(objId, out var tags))
                return tags.GetTags();

            if (!gameObject.TryGetComponent<Tags.Tags>(out var objTags))
            {
                Debug.LogWarning("Object " + gameObject.name + " has no tags!");
                // Callers must handle null here, unlike IsTaggedAs, which just returns false.
                return null;
            }

            TagCache.Add(gameObject.GetInstanceID(), objTags);
            return objTags.GetTags();
        }

        public static void UpdateTags(this GameObject gameObject, IEnumerable<string> updateList)
        {
            // An existing Tags component that is not yet cached is cached here; otherwise a new
            // one is added and cached.
            if (!TagCache.ContainsKey(gameObject.GetInstanceID()))
            {
                if (!gameObject.TryGetComponent<Tags.Tags>(out var newTags))
                    newTags = gameObject.AddComponent<Tags.Tags>();
                TagCache.Add(gameObject.GetInstanceID(), newTags);
            }
            TagCache[gameObject.GetInstanceID()].UpdateTags(updateList);
        }
    }
}
