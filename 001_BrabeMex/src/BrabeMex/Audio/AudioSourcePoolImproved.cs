using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrabeMex.Audio
{
    /// <summary>
    /// Plays short one-off sounds (collisions, clip assets) on a shared set of AudioSources, so
    /// callers need no source of their own. When every source is busy, the one that started
    /// first is taken over.
    /// </summary>
    public class AudioSourcePoolImproved : MonoBehaviour
    {
        /// <summary>
        /// What to play and how; the defaults are an AudioSource's own.
        /// </summary>
        [Serializable]
        public class AudioData
        {
            public AudioClip clip;
            public float volume = 1;
            public float pitch = 1;
            public Vector3 position;
            public float spatialBlend;
            public float minDistance = 1;
            public float maxDistance = 500;
        }

        static AudioSourcePoolImproved instance;

        /// <summary>
        /// The pool in the scene; one is made when the scene has none.
        /// </summary>
        public static AudioSourcePoolImproved Instance
        {
            get
            {
                if (!instance) instance = new GameObject(nameof(AudioSourcePoolImproved)).AddComponent<AudioSourcePoolImproved>();
                return instance;
            }
        }

        [SerializeField] int poolSize = 16;

        readonly List<AudioSource> sources = new List<AudioSource>();
        readonly Dictionary<AudioSource, float> startTimes = new Dictionary<AudioSource, float>();

        void Awake()
        {
            if (instance && instance != this)
            {
                Destroy(this);
                return;
            }
            instance = this;
        }

        public void RequestPlaySound(AudioData data)
        {
            if (data == null || !data.clip) return;
            AudioSource source = TakeSource();
            source.transform.position = data.position;
            source.clip = data.clip;
            source.volume = data.volume;
            source.pitch = data.pitch;
            source.spatialBlend = data.spatialBlend;
            source.minDistance = data.minDistance;
            source.maxDistance = data.maxDistance;
            source.Play();
            startTimes[source] = Time.time;
        }

        AudioSource TakeSource()
        {
            sources.RemoveAll(s => !s);
            foreach (var source in sources)
                if (!source.isPlaying) return source;
            if (sources.Count < poolSize)
            {
                var go = new GameObject("Pooled AudioSource " + sources.Count);
                go.transform.SetParent(transform, false);
                var added = go.AddComponent<AudioSource>();
                added.playOnAwake = false;
                sources.Add(added);
                return added;
            }
            AudioSource oldest = sources[0];
            foreach (var source in sources)
                if (startTimes[source] < startTimes[oldest]) oldest = source;
            oldest.Stop();
            return oldest;
        }
    }
}
