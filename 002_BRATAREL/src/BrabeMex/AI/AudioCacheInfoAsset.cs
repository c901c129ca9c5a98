/*
 * Stores a list of serialized records in a ScriptableObject asset. Each record keys a piece of
 * text, with its agent, voice settings and modification stamp, to a TextAsset of audio data; the
 * asset looks records up by that key.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrabeMex.AI
{
    
    [CreateAssetMenu(fileName = "AudioCacheInfo", menuName = "VALVIVEL/Audio Cache Info")]
    public class AudioCacheInfoAsset : ScriptableObject
    {
        [Serializable]
        public class SerializedAudioCacheInfo
        {
            public string jsonKey;
            public string text;
            public string agentName;
            public string voice;
            public string voiceInstructions;
            public string lastModified;
            public TextAsset audioData;
        }
        
        public List<SerializedAudioCacheInfo> cacheInfoList = new();
        
        public SerializedAudioCacheInfo GetCacheInfoByKey(string key)
        {
            // List.Find returns the first record whose jsonKey matches, so a duplicate key is
            // shadowed, and it returns null when no record matches.
            return cacheInfoList.Find(info => info.jsonKey == key);
        }
    }
}
