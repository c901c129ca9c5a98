/*
 * Holds the toolkit's prefab and mixer references in one ScriptableObject, loaded from a Resources
 * asset named CreatorToolkitLinks and cached in a static field after the first successful load.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Serialization;

namespace BrabeMex.CreatorToolkit
{
    public class CreatorToolkitLinks : ScriptableObject
    {
        private static CreatorToolkitLinks loaded;

        public GameObject BrabeMexPrefab;
        public GameObject PlayerSpawnPrefab;
        public CreatorToolkitNetworkOperations NetworkOpsPrefab;
        /// <summary>
        /// Keeps values serialized under the old field name mapped onto this field.
        /// </summary>
        [FormerlySerializedAs("GrabPrefab")]
        public CreatorToolkitGrabbable GrabPrefabNetworked;
        public CreatorToolkitGrabbable GrabPrefabNonNetworked;
        public CreatorToolkitGrabbable GrabPrefabClimbable;
        public GameObject SitTriggerPrefab;
        public GameObject MediaScreenPrefab;
        public AudioMixerGroup MusicMixerGroup;

        public static CreatorToolkitLinks Load()
        {
            if (loaded == null)
            {
                loaded = Resources.Load<CreatorToolkitLinks>("CreatorToolkitLinks");
            }

            // While the asset is missing, every call tries again, logs an error, and returns null.
            if (loaded == null)
            {
                Debug.LogError("Creator Toolkit links asset is missing from a Resources folder.");
            }

            return loaded;
        }
    }
}
