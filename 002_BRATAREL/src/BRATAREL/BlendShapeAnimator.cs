/*
 * Drives procedural blendshape motion on one SkinnedMeshRenderer. Each BlendShapeAnimationEntry
 * holds a list of shape names with parallel resolved mesh indices plus its own timing, range and
 * smoothing state, and every resolved name in an entry receives the same weight. Initialize finds
 * the renderer, maps names to indices and seeds each entry's schedule. After that, Update advances
 * a scaled clock, and for each active entry it builds a target weight from a curve ramp or from
 * Perlin noise, smooths toward it and writes it to the mesh. Indices must be resolved again
 * whenever names or the renderer change; AddAnimationEntry, the SetTarget methods and OnValidate
 * do this.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace BRATAREL
{
    /// <summary>
    /// Each resolved name is written through targetRenderer, so nothing moves until
    /// InitializeAnimator has found a renderer and set isInitialized.
    /// </summary>
    public class BlendShapeAnimator : AgentBehavior
    {
        /// <summary>
        /// Serializable so entries appear and persist in the inspector list. The runtime fields
        /// below hold per-entry state and are not meant to be edited.
        /// </summary>
        [System.Serializable]
        public class BlendShapeAnimationEntry
        {
            [Header("Entry Information")]
            [Tooltip("Label for this animation entry (e.g., 'Eye Blinking', 'Breathing', 'Micro Expressions')")]
            public string label = "New Animation";

            [Header("BlendShape Settings")]
            [Tooltip("Names of the blendshapes to animate (supports multiple for synchronized animations)")]
            public string[] blendShapeNames = new string[1];

            /// <summary>
            /// Not serialized, so after loading it keeps its initializer length while
            /// blendShapeNames may differ. EnsureArraysInitialized rebuilds it to match before any
            /// loop indexes both arrays.
            /// </summary>
            [System.NonSerialized]
            [Tooltip("Indices of the blendshapes (auto-populated if names are found)")]
            public int[] blendShapeIndices = new int[1];

            /// <summary>
            /// In curve mode this is both the spacing between cycle starts and the length of the
            /// 0-to-1 ramp.
            /// </summary>
            [Header("Animation Parameters")]
            [Tooltip("Base interval between animation cycles (in seconds)")]
            [Range(0.1f, 10f)]
            public float baseInterval = 2f;

            /// <summary>
            /// Each new cycle is scheduled baseInterval plus a uniform draw in
            /// [-intervalRandomness, intervalRandomness] seconds of scaled time ahead.
            /// </summary>
            [Tooltip("Random variation added to the base interval (±range)")]
            [Range(0f, 5f)]
            public float intervalRandomness = 0.5f;

            [Tooltip("Maximum weight value the blendshape can reach (0-100)")]
            [Range(0f, 100f)]
            public float maxWeight = 30f;

            [Tooltip("Minimum weight value the blendshape can reach (0-100)")]
            [Range(0f, 100f)]
            public float minWeight = 0f;

            /// <summary>
            /// Multiplies the span between minWeight and maxWeight, and the result is not clamped.
            /// With min 0, max 30, power 2 and a curve value of 0.75, the target is 45.
            /// </summary>
            [Tooltip("Power/strength multiplier for the animation")]
            [Range(0.1f, 3f)]
            public float power = 1f;

            /// <summary>
            /// Passed to Mathf.SmoothDamp as the approximate time to reach the target. SmoothDamp
            /// uses Unity's frame delta, so globalSpeedMultiplier does not speed up smoothing.
            /// </summary>
            [Header("Smoothing")]
            [Tooltip("Smoothing time for transitions (lower = faster)")]
            [Range(0.01f, 1f)]
            public float smoothTime = 0.2f;

            /// <summary>
            /// Evaluated at animationProgress, which runs from 0 to 1 over each cycle. The default
            /// ease rises from 0 to 1, so weight ramps from minWeight toward maxWeight.
            /// </summary>
            [Tooltip("Curve type for the animation")]
            public AnimationCurve animationCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

            [Tooltip("Phase offset for this animation (0-1)")]
            [Range(0f, 1f)]
            public float phaseOffset = 0f;

            /// <summary>
            /// Inactive entries are skipped by Update and by schedule seeding, but
            /// ResetAllBlendShapes still writes to them.
            /// </summary>
            [Header("Advanced")]
            [Tooltip("Whether this blendshape animation is currently active")]
            public bool isActive = true;

            [Tooltip("Whether to use noise-based animation instead of sine wave")]
            public bool useNoiseAnimation = false;

            /// <summary>
            /// Scales how fast the clock moves through the noise. At 2 the noise sample advances
            /// twice as fast as the scaled time.
            /// </summary>
            [Tooltip("Noise scale for noise-based animation")]
            [Range(0.1f, 10f)]
            public float noiseScale = 1f;

            /// <summary>
            /// The smoothed weight that is actually written to every resolved index of the entry.
            /// </summary>
            [HideInInspector]
            public float currentWeight;
            /// <summary>
            /// Recomputed every frame by the curve or noise calculation. currentWeight moves toward
            /// it.
            /// </summary>
            [HideInInspector]
            public float targetWeight;
            /// <summary>
            /// SmoothDamp's running velocity, carried from frame to frame. Manual weight setters
            /// zero it so the next smoothing starts from rest.
            /// </summary>
            [HideInInspector]
            public float velocity;
            /// <summary>
            /// Scaled-clock time at which the next cycle starts. It starts at 0, so a newly added
            /// entry begins a cycle on its first update.
            /// </summary>
            [HideInInspector]
            public float nextAnimationTime;
            [HideInInspector]
            public float animationProgress;
            /// <summary>
            /// A random start point along the noise axis, so noise entries do not move in step with
            /// one another.
            /// </summary>
            [HideInInspector]
            public float noiseOffset = 0f;

            /// <summary>
            /// Grows both arrays by one slot and gives the new index -1. It stays unused by the
            /// animator until UpdateBlendShapeIndices resolves it.
            /// </summary>
            public void AddBlendShapeName(string blendShapeName)
            {
                if (string.IsNullOrEmpty(blendShapeName)) return;

                // A name already in the list is ignored, so each name appears at most once per
                // entry.
                for (int i = 0; i < blendShapeNames.Length; i++)
                {
                    if (blendShapeNames[i] == blendShapeName) return;
                }

                System.Array.Resize(ref blendShapeNames, blendShapeNames.Length + 1);

                System.Array.Resize(ref blendShapeIndices, blendShapeIndices.Length + 1);

                blendShapeNames[blendShapeNames.Length - 1] = blendShapeName;
                blendShapeIndices[blendShapeIndices.Length - 1] = -1;
            }

            /// <summary>
            /// Removes the first matching name and its index together, keeping the two arrays
            /// aligned. For example, [A,B,C] without B becomes [A,C].
            /// </summary>
            public void RemoveBlendShapeName(string blendShapeName)
            {
                if (string.IsNullOrEmpty(blendShapeName)) return;

                for (int i = 0; i < blendShapeNames.Length; i++)
                {
                    if (blendShapeNames[i] == blendShapeName)
                    {
                        // Shifts later slots left by one before trimming the last, so the order of
                        // the remaining names is kept.
                        for (int j = i; j < blendShapeNames.Length - 1; j++)
                        {
                            blendShapeNames[j] = blendShapeNames[j + 1];
                            blendShapeIndices[j] = blendShapeIndices[j + 1];
                        }
                        
                        System.Array.Resize(ref blendShapeNames, blendShapeNames.Length - 1);
                        System.Array.Resize(ref blendShapeIndices, blendShapeIndices.Length - 1);
                        return;
                    }
                }
            }

            /// <summary>
            /// Exact, case-sensitive match. Null or empty input always gives false.
            /// </summary>
            public bool ContainsBlendShapeName(string blendShapeName)
            {
                if (string.IsNullOrEmpty(blendShapeName)) return false;

                for (int i = 0; i < blendShapeNames.Length; i++)
                {
                    if (blendShapeNames[i] == blendShapeName) return true;
                }
                return false;
            }

            /// <summary>
            /// Single-name view of the first slot, used by object initializers such as
            /// AddAnimationEntry's. It reads as "" when the list is empty.
            /// </summary>
            public string blendShapeName
            {
                get
                {
                    return blendShapeNames.Length > 0 ? blendShapeNames[0] : "";
                }
                set
                {
                    // Setting it on an empty entry recreates one slot in each array so that slot 0
                    // exists.
                    if (blendShapeNames.Length == 0)
                    {
                        blendShapeNames = new string[1];
                        blendShapeIndices = new int[1];
                    }
                    blendShapeNames[0] = value;
                }
            }

            /// <summary>
            /// First-slot view of the resolved index. It reads -1 when the array is missing or
            /// empty, matching the "unresolved" convention.
            /// </summary>
            public int blendShapeIndex
            {
                get
                {
                    return blendShapeIndices != null && blendShapeIndices.Length > 0 ? blendShapeIndices[0] : -1;
                }
                set
                {
                    if (blendShapeIndices == null || blendShapeIndices.Length == 0)
                    {
                        blendShapeNames = new string[1];
                        blendShapeIndices = new int[1];
                    }
                    blendShapeIndices[0] = value;
                }
            }

            /// <summary>
            /// Called before every loop that indexes both arrays, so those loops never read past
            /// the end of blendShapeIndices.
            /// </summary>
            public void EnsureArraysInitialized()
            {
                // A null name list becomes a single empty slot, which later resolves to -1.
                if (blendShapeNames == null)
                {
                    blendShapeNames = new string[1];
                }
                
                // When the lengths differ, all indices are discarded and set to -1. With 3 names
                // and 1 index, the result is new int[3] filled with -1, and
                // UpdateBlendShapeIndices must run again to restore them.
                if (blendShapeIndices == null || blendShapeIndices.Length != blendShapeNames.Length)
                {
                    blendShapeIndices = new int[blendShapeNames.Length];
                    for (int i = 0; i < blendShapeIndices.Length; i++)
                    {
                        blendShapeIndices[i] = -1;
                    }
                }
            }
        }

        /// <summary>
        /// Gates Update together with isInitialized. It is set by StartAnimations and cleared by
        /// StopAnimations.
        /// </summary>
        [Tooltip("Whether the animator is currently running")]
        [HideInInspector]
        public bool isAnimating = true;

        /// <summary>
        /// Scales the shared clock. At 2, baseInterval 2 cycles take one real second.
        /// </summary>
        [Tooltip("Global speed multiplier for all animations")]
        [Range(0.1f, 3f)]
        public float globalSpeedMultiplier = 1f;

        [Header("General Settings")]
        [Tooltip("The SkinnedMeshRenderer containing the blendshapes")]
        [NaughtyAttributes.DisableIf("true")]
        public SkinnedMeshRenderer targetRenderer;

        /// <summary>
        /// Searched only when autoFindRenderer is on, searchOnTargetTransform is set and no
        /// renderer is assigned yet.
        /// </summary>
        [Tooltip("Target transform to search for SkinnedMeshRenderer (if targetRenderer is not assigned)")]
        public Transform targetTransform;

        [Tooltip("Whether to search for SkinnedMeshRenderer on the target transform")]
        public bool searchOnTargetTransform = false;

        [Tooltip("Whether to automatically find the SkinnedMeshRenderer on this GameObject")]
        public bool autoFindRenderer = true;

        /// <summary>
        /// Processed in list order every frame. If two entries name the same shape, the later one's
        /// write wins.
        /// </summary>
        [Tooltip("List of blendshape animations to apply")]
        public List<BlendShapeAnimationEntry> animationEntries = new List<BlendShapeAnimationEntry>();

        /// <summary>
        /// Only gates some messages. The logs at the top of InitializeAnimator are written
        /// regardless.
        /// </summary>
        [Header("Debug")]
        [Tooltip("Whether to show debug information in the console")]
        public bool showDebugInfo = false;

        /// <summary>
        /// Scaled time that advances only while animating and initialized. All schedules and the
        /// noise sampling are measured against it, not against Time.time.
        /// </summary>
        private float globalTime = 0;
        /// <summary>
        /// Set only when a renderer is found. It stays false after a failed search, which halts
        /// Update.
        /// </summary>
        private bool isInitialized = false;

        /// <summary>
        /// Resolves the renderer and indices before the base initialization, then seeds schedules
        /// and enables animation.
        /// </summary>
        public override void Initialize(Agent agent)
        {
            InitializeAnimator();
            base.Initialize(agent);
            // InitializeAnimator has already seeded the schedules once. This call sets isAnimating
            // and draws new random schedules.
            StartAnimations(); // <-- Start animation automatically
        }

        private void Update()
        {
            if (!isAnimating || !isInitialized) return;

            // Clock advance is scaled. With a deltaTime of 0.02 and a multiplier of 1.5,
            // globalTime grows by 0.03.
            globalTime += Time.deltaTime * globalSpeedMultiplier;
            UpdateAnimations();
        }

        /// <summary>
        /// Unity editor callback after inspector edits. It remaps names to indices so renamed
        /// entries resolve again without entering play mode.
        /// </summary>
        private void OnValidate()
        {
            if (targetRenderer != null)
            {
                UpdateBlendShapeIndices();
            }
        }

        public void InitializeAnimator()
        {
            // These log calls run on every initialization, whatever showDebugInfo is set to.
            Debug.Log("InitializeAnimator");
            Debug.Log(targetRenderer);
            Debug.Log(autoFindRenderer);
            Debug.Log(searchOnTargetTransform);
            Debug.Log(targetTransform);
            Debug.Log(GetComponent<SkinnedMeshRenderer>());
            Debug.Log(GetComponentInChildren<SkinnedMeshRenderer>());

            // Searching happens only when nothing is assigned, so callers that want a new search
            // must clear targetRenderer first, as SetTargetTransform does.
            if (autoFindRenderer && targetRenderer == null)
            {
                // First try to find on target transform if specified
                if (searchOnTargetTransform && targetTransform != null)
                {
                    targetRenderer = targetTransform.GetComponentInChildren<SkinnedMeshRenderer>();
                    if (showDebugInfo && targetRenderer != null)
                    {
                        Debug.Log($"Found SkinnedMeshRenderer on target transform: {targetRenderer.name}");
                    }
                }
                
                // If still not found, try this GameObject
                if (targetRenderer == null)
                {
                    // Fallback order: this object's own renderer first, then the first one found
                    // among its children.
                    targetRenderer = GetComponent<SkinnedMeshRenderer>();
                    if (targetRenderer == null)
                        targetRenderer = GetComponentInChildren<SkinnedMeshRenderer>();
                }
            }

            // Without a renderer, the method leaves isInitialized unchanged and skips index and
            // schedule setup.
            if (targetRenderer == null)
            {
                Debug.LogError("BlendShapeAnimator: No SkinnedMeshRenderer found!", this);
                return;
            }

            // Indices must exist before seeding, because seeding only touches entries with a
            // resolved index.
            UpdateBlendShapeIndices();
            InitializeAnimationEntries();
            isInitialized = true;

            if (showDebugInfo)
            {
                Debug.Log($"BlendShapeAnimator initialized with {animationEntries.Count} entries on {targetRenderer.name}");
            }
        }

        /// <summary>
        /// Maps each entry's names to mesh indices through sharedMesh.GetBlendShapeIndex, for all
        /// entries active or not. It does nothing without a renderer or a mesh.
        /// </summary>
        private void UpdateBlendShapeIndices()
        {
            if (targetRenderer == null || targetRenderer.sharedMesh == null) return;

            foreach (BlendShapeAnimationEntry entry in animationEntries)
            {
                entry.EnsureArraysInitialized();
                for (int i = 0; i < entry.blendShapeNames.Length; i++)
                {
                    // Empty name slots get -1. A name that is not on the mesh also gets -1, and
                    // the animator skips that index.
                    if (string.IsNullOrEmpty(entry.blendShapeNames[i]))
                    {
                        entry.blendShapeIndices[i] = -1;
                    }
                    else
                    {
                        entry.blendShapeIndices[i] = targetRenderer.sharedMesh.GetBlendShapeIndex(entry.blendShapeNames[i]);
                        if (entry.blendShapeIndices[i] == -1 && showDebugInfo)
                        {
                            Debug.LogWarning($"BlendShape '{entry.blendShapeNames[i]}' not found in mesh!", this);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Seeds the timing of each active entry that has at least one resolved index. Entries with
        /// nothing resolved keep their previous timing.
        /// </summary>
        private void InitializeAnimationEntries()
        {
            foreach (BlendShapeAnimationEntry entry in animationEntries)
            {
                if (entry.isActive)
                {
                    entry.EnsureArraysInitialized();
                    // Check if any blendshape in the entry is valid
                    for (int i = 0; i < entry.blendShapeNames.Length; i++)
                    {
                        if (entry.blendShapeIndices[i] >= 0)
                        {
                            // The first cycle starts at a random point within one baseInterval, so
                            // entries with equal settings do not all start together. These draws
                            // repeat for each resolved slot, and the last draw is the one kept.
                            entry.nextAnimationTime = globalTime + UnityEngine.Random.Range(0f, entry.baseInterval);
                            // Range 0 to 1000 spreads entries far apart along the Perlin noise
                            // axis.
                            entry.noiseOffset = UnityEngine.Random.Range(0f, 1000f);
                            entry.animationProgress = entry.phaseOffset;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Per frame, each active entry first computes its new weight and then writes it, so the
        /// mesh always receives this frame's value.
        /// </summary>
        private void UpdateAnimations()
        {
            foreach (BlendShapeAnimationEntry entry in animationEntries)
            {
                if (!entry.isActive) continue;

                UpdateSingleAnimation(entry);
                ApplyBlendShapeWeight(entry);
            }
        }

        /// <summary>
        /// Advances one entry: it reschedules cycles, derives progress, computes the target and
        /// smooths currentWeight toward it.
        /// </summary>
        private void UpdateSingleAnimation(BlendShapeAnimationEntry entry)
        {
            entry.EnsureArraysInitialized();
            // Check if all blendshapes in the entry are valid
            bool allBlendShapesValid = true;
            // A new cycle is scheduled only when every name in the entry resolved. A single
            // missing name leaves nextAnimationTime fixed, though resolved names are still
            // animated from the old schedule.
            for (int i = 0; i < entry.blendShapeNames.Length; i++)
            {
                if (entry.blendShapeIndices[i] < 0)
                {
                    allBlendShapesValid = false;
                    break;
                }
            }

            // Check if it's time for a new animation cycle
            if (allBlendShapesValid && globalTime >= entry.nextAnimationTime)
            {
                // Add some randomness to the next animation time
                float randomVariation = UnityEngine.Random.Range(-entry.intervalRandomness, entry.intervalRandomness);
                // With baseInterval 2, randomness 0.5 and globalTime 10, the next cycle falls
                // between 11.5 and 12.5.
                entry.nextAnimationTime = globalTime + entry.baseInterval + randomVariation;
                
                // Reset animation progress for a new cycle
                for (int i = 0; i < entry.blendShapeNames.Length; i++)
                {
                    entry.animationProgress = 0f;
                }
            }

            // Calculate animation progress (0 to 1) based on timing
            for (int i = 0; i < entry.blendShapeNames.Length; i++)
            {
                if (entry.blendShapeIndices[i] >= 0)
                {
                    // Measures time since a point one baseInterval before nextAnimationTime, so
                    // the ramp ends exactly at the next cycle. With next = 12.3 and base 2,
                    // progress is 0 up to 10.3, then 0.5 at 11.3, then 1 at 12.3.
                    float progressValue = globalTime - (entry.nextAnimationTime - entry.baseInterval);
                    // The clamp keeps the ramp at 0 before it starts and at 1 after it ends. If
                    // the random variation was negative, progress begins above 0, and when a cycle
                    // restarts the target drops back, with SmoothDamp easing the fall.
                    entry.animationProgress = Mathf.Clamp01(progressValue / entry.baseInterval);
                }
            }

            // Calculate target weight based on animation type
            for (int i = 0; i < entry.blendShapeNames.Length; i++)
            {
                if (entry.blendShapeIndices[i] >= 0)
                {
                    // Noise mode ignores progress and the curve. It follows the shared clock
                    // continuously instead of running in cycles.
                    if (entry.useNoiseAnimation)
                    {
                        CalculateNoiseBasedWeight(entry, i);
                    }
                    else
                    {
                        CalculateCurveBasedWeight(entry, i);
                    }
                }
            }

            // Smooth the current weight towards the target
            for (int i = 0; i < entry.blendShapeNames.Length; i++)
            {
                if (entry.blendShapeIndices[i] >= 0)
                {
                    // All slots of the entry share one currentWeight and one velocity, which is
                    // what keeps multi-name entries in step.
                    entry.currentWeight = Mathf.SmoothDamp(entry.currentWeight, entry.targetWeight, ref entry.velocity, entry.smoothTime);
                }
            }
        }

        /// <summary>
        /// Maps the curve value onto the weight range. With min 0, max 30, power 1 and a curve
        /// value of 0.5, the target is 15.
        /// </summary>
        private void CalculateCurveBasedWeight(BlendShapeAnimationEntry entry, int blendShapeIndex)
        {
            // Evaluate the animation curve
            float curveValue = entry.animationCurve.Evaluate(entry.animationProgress);
            
            // Map to weight range
            float weightRange = entry.maxWeight - entry.minWeight;
            entry.targetWeight = entry.minWeight + (curveValue * weightRange * entry.power);
        }

        /// <summary>
        /// Samples one row (y = 0) of Unity's Perlin noise, which yields roughly 0 to 1 and changes
        /// smoothly as the clock moves.
        /// </summary>
        private void CalculateNoiseBasedWeight(BlendShapeAnimationEntry entry, int blendShapeIndex)
        {
            // Use Perlin noise for organic, continuous movement
            float noiseValue = Mathf.PerlinNoise(
                (globalTime * entry.noiseScale) + entry.noiseOffset, 
                0f
            );
            
            // Map to weight range
            float weightRange = entry.maxWeight - entry.minWeight;
            // Mapped in the same way as the curve value. With min 10, max 30, power 1 and noise
            // 0.25, the target is 15.
            entry.targetWeight = entry.minWeight + (noiseValue * weightRange * entry.power);
        }

        /// <summary>
        /// Writes the entry's single weight to every resolved index. Unresolved slots (-1) are
        /// skipped, since the renderer rejects negative indices.
        /// </summary>
        private void ApplyBlendShapeWeight(BlendShapeAnimationEntry entry)
        {
            if (targetRenderer != null)
            {
                entry.EnsureArraysInitialized();
                for (int i = 0; i < entry.blendShapeNames.Length; i++)
                {
                    if (entry.blendShapeIndices[i] >= 0)
                    {
                        targetRenderer.SetBlendShapeWeight(entry.blendShapeIndices[i], entry.currentWeight);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a new blendshape animation entry
        /// </summary>
        public BlendShapeAnimationEntry AddAnimationEntry(string blendShapeName)
        {
            // Uses the blendShapeName setter, so the entry starts with just this name in slot 0.
            BlendShapeAnimationEntry entry = new BlendShapeAnimationEntry
            {
                blendShapeName = blendShapeName,
                isActive = true
            };

            animationEntries.Add(entry);
            // Resolves indices for all entries, including the new one. Without a renderer, the new
            // index stays at its default until a later resolution.
            UpdateBlendShapeIndices();
            return entry;
        }

        /// <summary>
        /// Removes a blendshape animation entry
        /// </summary>
        public void RemoveAnimationEntry(int index)
        {
            // An out-of-range index is ignored. The weights already written to the mesh by the
            // removed entry stay as they are.
            if (index >= 0 && index < animationEntries.Count)
            {
                animationEntries.RemoveAt(index);
            }
        }

        /// <summary>
        /// Starts all animations
        /// </summary>
        public void StartAnimations()
        {
            // Restarting draws new random phases, so calling this again also resynchronizes every
            // entry.
            isAnimating = true;
            InitializeAnimationEntries();
        }

        /// <summary>
        /// Stops all animations
        /// </summary>
        public void StopAnimations()
        {
            // Freezes the clock and leaves the mesh at its last written weights, which are not
            // reset.
            isAnimating = false;
        }

        /// <summary>
        /// Resets all blendshapes to their minimum weight
        /// </summary>
        public void ResetAllBlendShapes()
        {
            // Applies to inactive entries too. It does not stop animation, so a running animator
            // moves the weights again on the next frame.
            foreach (BlendShapeAnimationEntry entry in animationEntries)
            {
                entry.EnsureArraysInitialized();
                for (int i = 0; i < entry.blendShapeNames.Length; i++)
                {
                    if (entry.blendShapeIndices[i] >= 0)
                    {
                        // Also zeroes the smoothing velocity so that a later SmoothDamp does not
                        // carry momentum from before the reset.
                        entry.currentWeight = entry.minWeight;
                        entry.targetWeight = entry.minWeight;
                        entry.velocity = 0f;
                        ApplyBlendShapeWeight(entry);
                    }
                }
            }
        }

        /// <summary>
        /// Sets a specific blendshape weight manually
        /// </summary>
        public void SetBlendShapeWeight(string blendShapeName, float weight)
        {
            // Only the first entry containing the name is changed, and every resolved name in that
            // entry receives the weight. If the animator is running, the next frame smooths away
            // from this value toward the computed target.
            foreach (BlendShapeAnimationEntry entry in animationEntries)
            {
                if (entry.ContainsBlendShapeName(blendShapeName))
                {
                    for (int i = 0; i < entry.blendShapeNames.Length; i++)
                    {
                        if (entry.blendShapeNames[i] == blendShapeName)
                        {
                            entry.currentWeight = weight;
                            entry.targetWeight = weight;
                            entry.velocity = 0f;
                            ApplyBlendShapeWeight(entry);
                            return;
                        }
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Gets all available blendshape names from the target renderer
        /// </summary>
        public string[] GetAvailableBlendShapeNames()
        {
            // Returns an empty array rather than null when there is no renderer or mesh.
            if (targetRenderer == null || targetRenderer.sharedMesh == null)
                return new string[0];

            int count = targetRenderer.sharedMesh.blendShapeCount;
            string[] names = new string[count];

            for (int i = 0; i < count; i++)
            {
                // The position in the array equals the mesh's blendshape index, so names[i]
                // resolves back to i.
                names[i] = targetRenderer.sharedMesh.GetBlendShapeName(i);
            }

            return names;
        }

        /// <summary>
        /// Sets the target transform and enables searching for SkinnedMeshRenderer
        /// </summary>
        public void SetTargetTransform(Transform newTargetTransform)
        {
            // Redirects the search to this transform's hierarchy before this object's own, and
            // rebuilds the animator at once.
            targetTransform = newTargetTransform;
            searchOnTargetTransform = true;
            autoFindRenderer = true;
            // Clearing targetRenderer is required because InitializeAnimator only searches when it
            // is null.
            targetRenderer = null; // Clear existing renderer to force re-search
            // Marked uninitialized first. If no renderer is found, Update stays halted instead of
            // running with stale indices.
            isInitialized = false;
            InitializeAnimator();
        }

        /// <summary>
        /// Sets the target renderer directly
        /// </summary>
        public void SetTargetRenderer(SkinnedMeshRenderer newTargetRenderer)
        {
            // Passing null with autoFindRenderer on makes InitializeAnimator search again. Either
            // way, indices and schedules are rebuilt for the new renderer.
            targetRenderer = newTargetRenderer;
            isInitialized = false;
            InitializeAnimator();
        }

        /// <summary>
        /// Auto-populates animation entries from available blendshapes
        /// </summary>
        [ContextMenu("Auto-Populate from Available BlendShapes")]
        public void AutoPopulateFromAvailableBlendShapes()
        {
            // Creates one entry per mesh shape that no existing entry names. Because it is exposed
            // in the inspector's context menu, it can run in edit mode.
            if (targetRenderer == null || targetRenderer.sharedMesh == null)
                return;

            string[] availableShapes = GetAvailableBlendShapeNames();
            
            foreach (string shapeName in availableShapes)
            {
                // Check if already exists
                bool alreadyExists = false;
                // Checks every name in every entry, not only slot 0, so shapes that are already
                // inside multi-name entries are skipped.
                foreach (var entry in animationEntries)
                {
                    if (entry.ContainsBlendShapeName(shapeName))
                    {
                        alreadyExists = true;
                        break;
                    }
                }

                if (!alreadyExists)
                {
                    // Each addition re-resolves all entries' indices, so a mesh with N new shapes
                    // does N full passes.
                    AddAnimationEntry(shapeName);
                }
            }

            if (showDebugInfo)
            {
                // Reports the mesh's total shape count, including shapes that were skipped because
                // they already existed.
                Debug.Log($"Auto-populated {availableShapes.Length} blendshapes");
            }
        }

        /// <summary>
        /// Clears all animation entries
        /// </summary>
        [ContextMenu("Clear All Entries")]
        public void ClearAllEntries()
        {
            // Only the entry list is emptied. Blendshape weights already on the mesh keep their
            // last values.
            animationEntries.Clear();
        }
    }
}
