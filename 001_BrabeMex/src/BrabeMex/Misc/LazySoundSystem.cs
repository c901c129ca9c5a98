/*
 * Pools AudioSources per named sound type, instantiating each type's prefab on demand under a
 * global cap. Start fills the type table and publishes the instance, and PlaySound is the static
 * entry point. A free source of the requested type is reused, a new one is created while under the
 * cap, and at the cap the first source of that type is reused even if it is still playing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BrabeMex.Startup;
using Random = UnityEngine.Random;

namespace BrabeMex.Misc
{
    public class LazySoundSystem : MonoBehaviour
    {
        private readonly Dictionary<string, GameObject> _types = new Dictionary<string, GameObject>();
        private readonly Dictionary<string, List<AudioSource>> _sources = new Dictionary<string, List<AudioSource>>();

        [Tooltip("Limits the number of sound sources that can be created. Useful for saving on memory if needed.")]
        [SerializeField] private int sourceLimit = 100;
        [SerializeField] private SoundType[] types;

        /// <summary>
        /// Counts sources created across all types, and is checked against sourceLimit.
        /// </summary>
        private int _count;

        public static LazySoundSystem Instance { get; private set; }

        void Start()
        {
            // Dictionary.Add throws on a duplicate type name, so the ids in types must be unique.
            foreach (var type in types) _types.Add(type.type, type.prefab);

            // Instance is set only after the table is filled, so PlaySound before Start logs an
            // error instead of playing.
            Instance = this;
        }

        public void PlayOneShot(AudioClip clip, string type = "default", Vector3? position = null)
        {
            if (clip == null) return;

            if (!_sources.TryGetValue(type, out var poolByType))
            {
                poolByType = new List<AudioSource>();
                // The pool list is created before the prefab check, so an unregistered type still
                // leaves an empty list behind.
                _sources.Add(type, poolByType);
            }

            if (!_types.TryGetValue(type, out var prefabByType) || prefabByType == null)
            {
                Debug.LogWarning($"No AudioSource prefab registered for audio type '{type}'.", this);
                return;
            }

            AudioSource sourceByType = null;
            for (var i = 0; i < poolByType.Count; i++)
            {
                var candidate = poolByType[i];
                // Destroyed entries compare equal to null under Unity's rules, so they are passed
                // over instead of reused.
                if (candidate != null && !candidate.isPlaying)
                {
                    sourceByType = candidate;
                    break;
                }
            }

            if (sourceByType == null)
            {
                if (_count < sourceLimit)
                {
                    var instantiated = Instantiate(prefabByType, transform);
                    sourceByType = instantiated.GetComponent<AudioSource>();
                    if (sourceByType == null)
                    {
                        Debug.LogWarning($"Audio prefab for type '{type}' does not contain an AudioSource.", this);
                        Destroy(instantiated);
                        return;
                    }
                    poolByType.Add(sourceByType);
                    _count++;

                    // New sources are also registered with the audio manager when one exists.
                    if (VXRLAudioManager.Instance)
                        VXRLAudioManager.Instance.IncludeAudioSource(sourceByType.gameObject);
                }
                else
                {
                    if (poolByType.Count == 0)
                    {
                        Debug.LogWarning($"Source limit reached, and no AudioSource exists for type '{type}'.", this);
                        return;
                    }
                    // At the cap, PlayOneShot layers the new clip on whatever that source is
                    // already playing.
                    sourceByType = poolByType[0];
                }
            }

            if (position != null)
                sourceByType.transform.position = position.Value;

            sourceByType.PlayOneShot(clip);
        }

        public static void PlaySound(AudioClip clip, string type = "default", Vector3? position = null)
        {
            if (Instance != null)
                Instance.PlayOneShot(clip, type, position);
            else Debug.LogError("Couldn't find LazySoundSystem and couldn't play " + clip.name);
        }

        [Serializable]
        internal class SoundType
        {
            [SerializeField] internal string type;
            [SerializeField] internal GameObject prefab;
        }
    }
}
