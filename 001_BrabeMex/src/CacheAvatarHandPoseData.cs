/*
 * Builds, for each listed avatar prefab, a table of per-finger grip poses copied from the prefab's
 * Finger components, and publishes it in a static map keyed by prefab name. Awake starts a
 * coroutine that waits for two end-of-frame points, then runs InitCache on every entry and fills
 * avatarCacheMap; the inspector button runs InitCache alone and leaves the map untouched. Finger
 * data is keyed by the type each finger's FingerSpecifier reports, into the fixed set of ten slots
 * created by the AvatarHandPoseData constructor.
 */
using UnityEngine;
using UMA.CharacterSystem;
using System.Collections.Generic;
using Autohand;
using NaughtyAttributes;
using System.Collections;
using UMA;

public class CacheAvatarHandPoseData:MonoBehaviour
{
    public List<AvatarCache> cache = new List<AvatarCache>();

    /// <summary>
    /// Static, so it is shared by all instances; it is replaced as a whole when a delayed
    /// initialization finishes.
    /// </summary>
    public static Dictionary<string, AvatarCache> avatarCacheMap = new Dictionary<string, AvatarCache>();

    private void Awake()
    {
        StartCoroutine(DelayedInitialization());
    }

    private IEnumerator DelayedInitialization()
    {
        // Wait a frame to ensure UMA components are initialized
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame(); // Sometimes UMA needs 2 frames
        
        // A fresh dictionary drops the entries of any earlier run, and readers before this point
        // still see the old map.
        avatarCacheMap = new Dictionary<string, AvatarCache>();
        
        // Initialize cache
        foreach (var avatarCache in cache)
        {
            InitCache(avatarCache);
            
            // Null prefabs were already reported by InitCache and are left out of the map.
            if (avatarCache.prefab != null)
            {
                var dca = avatarCache.prefab.GetComponent<DynamicCharacterAvatar>();
                if (dca != null && dca.activeRace != null && dca.activeRace.data != null)
                {
                    Debug.Log($"{avatarCache.prefab.name}: {dca.activeRace.data.raceName}");
                }
                else
                {
                    Debug.LogWarning($"UMA data not ready for {avatarCache.prefab.name}, skipping race name access");
                }
                // Add throws on a duplicate prefab name, which ends this coroutine and leaves the
                // later entries unmapped; the entry is added whether or not the race data was
                // ready.
                avatarCacheMap.Add(avatarCache.prefab.name, avatarCache);
            }
        }
    }

    private void InitCache(AvatarCache ac)
    {
        if (ac.prefab == null)
        {
            Debug.LogError("Avatar cache prefab is null!");
            return;
        }
        
        ac.handPoseData = CreatePoseData(ac);
        Debug.Log($"{ac.prefab.name}: {ac.handPoseData}");
        // Overwrites any pose data from a previous run, including one made by EditorInit.
        ac.hasBeenCached = true;
    }

    
    [Button]
    void EditorInit()
    {
        foreach (var avatarCache in cache)
        {
            InitCache(avatarCache);
        }
    }

    AvatarHandPoseData CreatePoseData(AvatarCache cache)
    {
        var prefab = cache.prefab;
        AvatarHandPoseData avatarHandPoseData = new AvatarHandPoseData();

        Finger[] prefabFingers = prefab.GetComponentsInChildren<Finger>();
        Dictionary<FingerSpecifier.SpecificFingerType, Finger> prefebDictionary = new Dictionary<FingerSpecifier.SpecificFingerType, Finger>();
        for (int i = 0; i < prefabFingers.Length; i++)
        {
            // Every Finger needs a FingerSpecifier on the same object, or the call on null throws;
            // two fingers that report the same type make Add throw.
            var fingerSpecifier = prefabFingers[i].GetComponent<FingerSpecifier>();
            prefebDictionary.Add(fingerSpecifier.GetSpecificFingerType(), prefabFingers[i]);
        }

        foreach (var keyValuePair in prefebDictionary)
        {
            var finger = keyValuePair.Value;
            // The indexer finds only the ten types pre-filled in the constructor; any other type
            // throws.
            var handPoseDataFinger = avatarHandPoseData.fingers[keyValuePair.Key];
            // Three entries per array are copied value by value, so source arrays shorter than
            // three throw, and later edits to the Finger do not reach the cache.
            handPoseDataFinger.minGripPosPose[0] = finger.minGripPosPose[0];
            handPoseDataFinger.minGripPosPose[1] = finger.minGripPosPose[1];
            handPoseDataFinger.minGripPosPose[2] = finger.minGripPosPose[2];
            
            handPoseDataFinger.maxGripPosPose[0] = finger.maxGripPosPose[0];
            handPoseDataFinger.maxGripPosPose[1] = finger.maxGripPosPose[1];
            handPoseDataFinger.maxGripPosPose[2] = finger.maxGripPosPose[2];
            
            handPoseDataFinger.minGripRotPose[0] = finger.minGripRotPose[0];
            handPoseDataFinger.minGripRotPose[1] = finger.minGripRotPose[1];
            handPoseDataFinger.minGripRotPose[2] = finger.minGripRotPose[2];
            
            handPoseDataFinger.maxGripRotPose[0] = finger.maxGripRotPose[0];
            handPoseDataFinger.maxGripRotPose[1] = finger.maxGripRotPose[1];
            handPoseDataFinger.maxGripRotPose[2] = finger.maxGripRotPose[2];
        }

        return avatarHandPoseData;
    }

    [System.Serializable]
    public class AvatarCache
    {
        
        public GameObject prefab;
        [DisableIf("true")] public bool hasBeenCached;
        [DisableIf("true")] public AvatarHandPoseData handPoseData;
        public List<byte> bonesPerVertexArray;
        public List<BoneWeight1> boneWeightsArray;
        public Mesh mesh;
        [DisableIf("true")] public Dictionary<string, TransformWrapper> cacheBoneTransforms = new Dictionary<string, TransformWrapper>();

    }

    [System.Serializable]
    public class AvatarHandPoseData
    {
        /// <summary>
        /// Unity's serializer skips Dictionary fields, so these finger poses are not saved with the
        /// component and come from InitCache at runtime.
        /// </summary>
        public Dictionary<FingerSpecifier.SpecificFingerType, FingerData> fingers;

        public AvatarHandPoseData()
        {
            fingers = new Dictionary<FingerSpecifier.SpecificFingerType, FingerData>()
            {
                { FingerSpecifier.SpecificFingerType.LeftThumb, new FingerData() },
                { FingerSpecifier.SpecificFingerType.LeftIndex, new FingerData()},
                { FingerSpecifier.SpecificFingerType.LeftMiddle, new FingerData()},
                { FingerSpecifier.SpecificFingerType.LeftRing, new FingerData()},
                { FingerSpecifier.SpecificFingerType.LeftPinky, new FingerData()},
                { FingerSpecifier.SpecificFingerType.RightThumb, new FingerData()},
                { FingerSpecifier.SpecificFingerType.RightIndex, new FingerData()},
                { FingerSpecifier.SpecificFingerType.RightMiddle, new FingerData()},
                { FingerSpecifier.SpecificFingerType.RightRing, new FingerData()},
                { FingerSpecifier.SpecificFingerType.RightPinky, new FingerData()},
            };
        }
        [System.Serializable]
        public class FingerData
        {
            /// <summary>
            /// Three slots per finger, matching the three indices that CreatePoseData copies.
            /// </summary>
            public Quaternion[] minGripRotPose = new Quaternion[3];

            public Vector3[] minGripPosPose = new Vector3[3];

            public Quaternion[] maxGripRotPose = new Quaternion[3];

            public Vector3[] maxGripPosPose = new Vector3[3];

        }
    }
}
