/*
 * Keeps a set of string tags on a GameObject at runtime, seeded from inspector strings and
 * SpecialTags values. Awake enters the component in GameObjectTagExtension.TagCache under the
 * object's instance id and seeds the set through Reset, and OnDestroy removes that entry.
 * TagMembershipChanged listeners hear about changes from adds, removes, toggles, resets and
 * received syncs. When a player joins, the master sends its whole set as "sync_tags" to the new
 * player if it differs from the seeded tags, and the receiver replaces its own set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NaughtyAttributes;
using Photon.Pun;
using TelegramSystem;
using UnityEngine;

namespace BrabeMex.Misc.Tags
{
    [DisallowMultipleComponent]
    public class Tags : MonoBehaviourPunCallbacks, ILazyTelegram
    {
        [Tooltip("The special tags to give this object at runtime. This array is only used once, at startup. Duplicate tags will be ignored.")] [SerializeField]
        private SpecialTags[] specialTags;

        [Tooltip("The tags to give this object at runtime. This array is only used once, at startup. Duplicate tags will be ignored.")] [SerializeField]
        private string[] tags;

        private readonly HashSet<string> _tags = new();

        /// <summary>
        /// Copy of the seeded tags, read only to decide whether a joining player needs a sync.
        /// </summary>
        private HashSet<string> _startingTags = new();

        public event Action TagMembershipChanged;

        private void Awake()
        {
            GameObjectTagExtension.TagCache[gameObject.GetInstanceID()] = this;
            Reset();
        }

        // Gets called when something about the tags gets modified in the inspector.
        private void OnValidate()
        {
            // Only a non-empty live set overwrites the serialized array, so an empty one never
            // wipes the inspector list.
            if (_tags != null && _tags.Count > 0)
            {
                tags = _tags.ToArray();
            }
        }

        public void Reset()
        {
            // Runtime additions and removals are discarded. Both sets are rebuilt from the arrays,
            // null arrays are skipped, and the HashSet collapses duplicates.
            _tags.Clear();
            _startingTags.Clear();
            if (tags != null)
            {
                foreach (string tag in tags)
                {
                    _tags.Add(tag);
                    _startingTags.Add(tag);
                }
            }

            if (specialTags != null)
            {
                foreach (SpecialTags tag in specialTags)
                {
                    string str = tag.GetString();
                    _tags.Add(str);
                    _startingTags.Add(str);
                }
            }

            TagMembershipChanged?.Invoke();
        }

        /// <summary>
        ///     For spawnables, the creator tool stores and sets the on-start tags manually. Special tags will always be an
        ///     empty array for this case, as the creator tool doesn't have a way to set them, so we just combine and reset here.
        /// </summary>
        /// <param name="tagsIn"></param>
        public void SetUpForCreatorToolkit(string[] tagsIn)
        {
            // Cloning keeps later edits to the caller's array out of the seed.
            tags = tagsIn != null ? (string[])tagsIn.Clone() : Array.Empty<string>();
            if (specialTags == null)
            {
                specialTags = Array.Empty<SpecialTags>();
            }

            Reset();
        }

        public bool IsTaggedAs(string tagIn)
        {
            // A leading '!' negates the check, so "!static" is true when "static" is absent; tagIn
            // needs at least one character.
            return tagIn[0] != '!' ? _tags.Contains(tagIn) : !_tags.Contains(tagIn.Substring(1));
        }

        public bool IsTaggedAs(SpecialTags tagIn)
        {
            return IsTaggedAs(tagIn.GetString());
        }

        public bool AddTag(string newTag)
        {
            // An existing tag is a no-op that returns false and raises no event.
            if (!_tags.Add(newTag))
            {
                return false;
            }

            TagMembershipChanged?.Invoke();
            return true;

        }

        public bool AddTag(SpecialTags newTag)
        {
            return AddTag(newTag.GetString());
        }

        public bool RemoveTag(string badTag)
        {
            if (!_tags.Remove(badTag))
            {
                return false;
            }

            TagMembershipChanged?.Invoke();
            return true;

        }

        public bool RemoveTag(SpecialTags badTag)
        {
            return RemoveTag(badTag.GetString());
        }

        public void UpdateTags(IEnumerable<string> updateList)
        {
            foreach (string tag in updateList)
            {
                // Each listed tag is toggled: {a, b} updated with [b, c] becomes {a, c}. The event
                // fires once, even for an empty list.
                if (!_tags.Add(tag))
                {
                    _tags.Remove(tag);
                }
            }

            TagMembershipChanged?.Invoke();
        }

        public IEnumerable<string> GetTags()
        {
            // Returns a copy, so callers may keep or iterate it while the set changes.
            return _tags.ToArray();
        }

        private void OnDestroy()
        {
            GameObjectTagExtension.TagCache.Remove(gameObject.GetInstanceID());
        }

        public void LazyRegister()
        {
            // Objects without a PhotonView take no part in tag syncing.
            if (!photonView)
            {
                return;
            }

            Telegram.Register("sync_tags", photonView, new Action<string[]>(ReceiveSync));
        }

        public override void OnPlayerEnteredRoom(Photon.Realtime.Player newPlayer)
        {
            if (!photonView)
            {
                return;
            }

            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }

            // The sets are compared by content, so tags that were added and later removed again
            // count as unchanged and nothing is sent.
            if (!_tags.SetEquals(_startingTags))
            {
                photonView.SendTelegram("sync_tags", newPlayer, new object[] { _tags.ToArray() });
            }
        }

        private void ReceiveSync(string[] tagsIn)
        {
            // The starting snapshot is left as it was.
            _tags.Clear();
            foreach (string tag in tagsIn)
            {
                _tags.Add(tag);
            }

            TagMembershipChanged?.Invoke();
        }

        [Button]
        private void DebugCurrentTags()
        {
            if (_tags == null || _tags.Count <= 0)
            {
                Debug.Log("No tags found for " + gameObject.name);
                return;
            }

            string tagsMessage = "Tags for " + gameObject.name + ":\n";
            tagsMessage = _tags.Aggregate(tagsMessage, (current, t) => current + t + ", ");

            Debug.Log(tagsMessage);
        }
    }
}
