// Stands in for uLipSync's uLipSync component, Profile, LipSyncInfo and uLipSyncAudioSource: the analyser keeps its profile, its audio source and its update event; it analyses nothing.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace uLipSync
{
    public enum UpdateMethod { Update, LateUpdate }

    public struct LipSyncInfo
    {
        public string phoneme;
        public float volume;
        public float rawVolume;
        public Dictionary<string, float> phonemeRatios;
    }

    [System.Serializable]
    public class LipSyncUpdateEvent : UnityEvent<LipSyncInfo> { }

    public class Profile : ScriptableObject { }

    public class uLipSyncAudioSource : MonoBehaviour { }

    public class uLipSync : MonoBehaviour
    {
        public Profile profile;
        public uLipSyncAudioSource audioSourceProxy;
        public LipSyncUpdateEvent onLipSyncUpdate = new LipSyncUpdateEvent();
    }
}
