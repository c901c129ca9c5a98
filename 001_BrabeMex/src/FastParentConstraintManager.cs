/*
 * Pulls registered follower transforms toward their target transforms every frame from one
 * scene-persistent manager. Register and Unregister edit a managed list and set a dirty flag.
 * Update then prunes destroyed entries, copies moved target poses into native arrays, and rebuilds
 * those arrays when the list has changed. Finally it blends position and rotation, either in a
 * Burst job over a TransformAccessArray or directly on the main thread. Slot i of every native
 * array belongs to constraints[i], and the arrays are freed on destroy or quit.
 */
using System.Collections.Generic;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;
using UnityEngine.Jobs;

public class FastParentConstraintManager : MonoBehaviour
{
    [Header("Performance Settings")]
    [Tooltip("How many constraints to process per batch")]
    public int batchSize = 64;
    [Tooltip("Whether to use job system for processing")]
    public bool useJobSystem = true;
    
    /// <summary>
    /// Its order defines the slots: after a rebuild, entry i maps to index i of the access array
    /// and of every native array.
    /// </summary>
    private List<ConstraintData> constraints;
    /// <summary>
    /// Mirrors the followers in the list so Register can reject a second constraint on the same
    /// transform without scanning the list.
    /// </summary>
    private HashSet<Transform> registeredObjects;
    /// <summary>
    /// Set by Register, Unregister and the pruning in Update. It is cleared only at the end of a
    /// complete array fill.
    /// </summary>
    private bool isDirty;
    
    // Job system arrays
    private TransformAccessArray transformAccessArray;
    /// <summary>
    /// The target pose last copied for each slot, which the job reads instead of touching the
    /// target transforms.
    /// </summary>
    private NativeArray<Vector3> targetPositions;
    private NativeArray<Quaternion> targetRotations;
    private NativeArray<float> weights;
    private NativeArray<bool> constrainPositions;
    private NativeArray<bool> constrainRotations;
    
    // Singleton instance
    private static FastParentConstraintManager instance;
    public static FastParentConstraintManager Instance
    {
        get
        {
            // AddComponent runs Awake at once, so the created manager already has its list and
            // arrays before it is returned.
            if (instance == null)
            {
                GameObject go = new GameObject("FastParentConstraintManager");
                instance = go.AddComponent<FastParentConstraintManager>();
            }
            return instance;
        }
    }
    
    private void Awake()
    {
        // A duplicate destroys its whole GameObject before allocating anything. Its arrays stay
        // uncreated, which the IsCreated checks in DisposeArrays allow for when its OnDestroy
        // runs.
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        
        instance = this;
        DontDestroyOnLoad(gameObject);
        
        constraints = new List<ConstraintData>();
        registeredObjects = new HashSet<Transform>();
        
        InitializeJobArrays();
    }
    
    private void InitializeJobArrays()
    {
        // Initialize with small capacity, will grow as needed
        int initialCapacity = 32;
        
        // The TransformAccessArray starts with capacity 32 but length 0, while each NativeArray
        // has Length 32 straight away.
        transformAccessArray = new TransformAccessArray(initialCapacity);
        targetPositions = new NativeArray<Vector3>(initialCapacity, Allocator.Persistent);
        targetRotations = new NativeArray<Quaternion>(initialCapacity, Allocator.Persistent);
        weights = new NativeArray<float>(initialCapacity, Allocator.Persistent);
        constrainPositions = new NativeArray<bool>(initialCapacity, Allocator.Persistent);
        constrainRotations = new NativeArray<bool>(initialCapacity, Allocator.Persistent);
    }
    
    /// <summary>
    /// Weight is clamped to 0..1: 1.5 becomes 1, which snaps the follower, and 0 makes both blend
    /// paths skip it. The target pose is snapshotted so the first Update does not count it as
    /// moved. The new slot is filled by the rebuild that the dirty flag triggers.
    /// </summary>
    public void Register(Transform obj, Transform target, float weight = 1f, bool constrainPos = true, bool constrainRot = true)
    {
        if (obj == null || target == null)
        {
            Debug.LogWarning("Attempted to register null transform in FastParentConstraintManager");
            return;
        }
        
        if (registeredObjects.Contains(obj))
        {
            Debug.LogWarning($"Object {obj.name} is already constrained");
            return;
        }
        
        ConstraintData data = new ConstraintData
        {
            objectTransform = obj,
            targetTransform = target,
            lastTargetPosition = target.position,
            lastTargetRotation = target.rotation,
            weight = Mathf.Clamp01(weight),
            position = constrainPos,
            rotation = constrainRot
        };
        
        constraints.Add(data);
        registeredObjects.Add(obj);
        isDirty = true;
        
        // Only rebuild arrays if we're approaching capacity
        if (constraints.Count >= transformAccessArray.capacity)
        {
            // Reaching capacity rebuilds at once. With 32 constraints and capacity 32 the arrays
            // are only refilled, while at 33 they grow to NextPowerOfTwo(66) = 128.
            RebuildArraysIfNeeded();
        }
    }
    
    public void Unregister(Transform obj)
    {
        if (obj == null) return;
        
        // At most one entry matches, because Register refuses duplicates. The arrays are rebuilt
        // on the next Update through the dirty flag.
        int removed = constraints.RemoveAll(c => c.objectTransform == obj);
        if (removed > 0)
        {
            registeredObjects.Remove(obj);
            isDirty = true;
        }
    }
    
    private void RebuildArraysIfNeeded()
    {
        if (!isDirty) return;
        
        // The arrays grow past capacity and shrink when large and under half used. For example,
        // capacity 256 with 60 constraints gives 60 < 128, so the new capacity is
        // NextPowerOfTwo(120) = 128.
        int requiredCapacity = constraints.Count;
        
        // Only resize if we need more capacity
        if (requiredCapacity > transformAccessArray.capacity || 
            (transformAccessArray.capacity > 64 && requiredCapacity < transformAccessArray.capacity / 2))
        {
            // Dispose old arrays
            DisposeArrays();
            
            // Create new arrays with some extra padding
            int newCapacity = Mathf.Max(32, Mathf.NextPowerOfTwo(requiredCapacity * 2));
            
            // A new TransformAccessArray is empty, so the fill loop below appends from index 0,
            // just as it does after the clear in the other branch.
            transformAccessArray = new TransformAccessArray(newCapacity);
            targetPositions = new NativeArray<Vector3>(newCapacity, Allocator.Persistent);
            targetRotations = new NativeArray<Quaternion>(newCapacity, Allocator.Persistent);
            weights = new NativeArray<float>(newCapacity, Allocator.Persistent);
            constrainPositions = new NativeArray<bool>(newCapacity, Allocator.Persistent);
            constrainRotations = new NativeArray<bool>(newCapacity, Allocator.Persistent);
        }
        else
        {
            // Just clear existing arrays
            transformAccessArray.SetTransforms(new Transform[0]);
        }
        
        // Verify we have enough capacity
        if (constraints.Count > transformAccessArray.capacity)
        {
            Debug.LogError($"Constraint count ({constraints.Count}) exceeds array capacity ({transformAccessArray.capacity})");
            return;
        }
        
        // Populate arrays
        for (int i = 0; i < constraints.Count; i++)
        {
            var data = constraints[i];
            
            // Skip invalid constraints
            if (data.objectTransform == null || data.targetTransform == null)
            {
                // Decrementing i revisits the entry that shifted down. This keeps constraints[i],
                // native slot i and the i-th appended transform aligned.
                constraints.RemoveAt(i);
                i--;
                continue;
            }
            
            // Add appends, so its index equals i only because the array was emptied or recreated
            // above.
            transformAccessArray.Add(data.objectTransform);
            targetPositions[i] = data.targetTransform.position;
            targetRotations[i] = data.targetTransform.rotation;
            weights[i] = data.weight;
            constrainPositions[i] = data.position;
            constrainRotations[i] = data.rotation;
        }
        
        // The early error return skips this line, so the flag stays set and the next Update tries
        // the rebuild again.
        isDirty = false;
    }
    
    private void Update()
    {
        // Clean up destroyed references
        for (int i = constraints.Count - 1; i >= 0; i--)
        {
            // The loop walks backwards so RemoveAt never shifts an entry that has not been visited
            // yet. Unity's == null is true for destroyed objects.
            if (constraints[i].objectTransform == null || constraints[i].targetTransform == null)
            {
                registeredObjects.Remove(constraints[i].objectTransform);
                constraints.RemoveAt(i);
                isDirty = true;
            }
        }
        
        if (constraints.Count == 0)
        {
            // Clear the transform array if we have no constraints
            if (transformAccessArray.length > 0)
            {
                // With nothing registered, Update clears the transforms and returns before any
                // blending or job scheduling.
                transformAccessArray.SetTransforms(new Transform[0]);
            }
            return;
        }
        
        // Only rebuild if dirty or target positions changed
        bool needsUpdate = false;
        
        // Update target positions only if capacity allows
        for (int i = 0; i < constraints.Count; i++)
        {
            // Check if we have enough capacity
            if (i >= targetPositions.Length)
            {
                // Slots beyond the native length belong to constraints added since the last grow.
                // The rebuild triggered below reallocates and fills every slot, so the per-slot
                // copies stop here.
                isDirty = true;
                break;
            }
            
            // The list indexer returns a copy of the struct, so edits to data reach the list only
            // through the write-back further down.
            var data = constraints[i];
            // A weight under 1 closes only part of the gap each run, so its follower runs every
            // frame to reach a target that has stopped.
            needsUpdate |= data.weight < 1f;
            
            // Check if targets moved
            bool targetMoved = data.targetTransform.position != data.lastTargetPosition;
            // Only moved targets are recopied into the native arrays. When no target moved, nothing
            // is dirty and every weight is 1, the frame does no work.
            bool targetRotated = data.targetTransform.rotation != data.lastTargetRotation;
            
            // Marks that the copy was changed and has to be stored back into the list.
            bool safeUpdate = false;
            
            // Only axes this constraint drives count as moves. Unity's Vector3 and Quaternion !=
            // use a small tolerance, so a change below it leaves the stored pose unchanged.
            if(data.position && targetMoved) {
                targetPositions[i] = data.targetTransform.position;
                data.lastTargetPosition = data.targetTransform.position;
                safeUpdate = true;
                needsUpdate = true;
            }
            
            if(data.rotation && targetRotated) {
                targetRotations[i] = data.targetTransform.rotation;
                data.lastTargetRotation = data.targetTransform.rotation;
                safeUpdate = true;
                needsUpdate = true;
            }
            
            if(safeUpdate) {
                // Without this write-back the new last-seen pose would be lost, and the same move
                // would be detected again next frame.
                constraints[i] = data;
            }
        }
        
        // Only rebuild if structure changed
        if (isDirty)
        {
            // A rebuild copies every target's current pose, which supersedes the per-slot copies
            // made above.
            needsUpdate = true;
            RebuildArraysIfNeeded();
        }
        
        // Only update if something changed
        if (!needsUpdate && !isDirty) return;
        
        // Run constraint job
        if (useJobSystem && transformAccessArray.length > 0)
        {
            ProcessConstraintsWithJobs();
        }
        else
        {
            // Blends toward the live target transforms, so it does not depend on the native arrays
            // being current.
            ProcessConstraintsImmediate();
        }
    }
    
    [BurstCompile]
    private struct ConstraintJob : IJobParallelForTransform
    {
        [ReadOnly] public NativeArray<Vector3> targetPositions;
        [ReadOnly] public NativeArray<Quaternion> targetRotations;
        [ReadOnly] public NativeArray<float> weights;
        [ReadOnly] public NativeArray<bool> constrainPositions;
        [ReadOnly] public NativeArray<bool> constrainRotations;
        
        /// <summary>
        /// Each call moves the follower a fixed fraction of the gap per frame. With weight 0.5, a
        /// follower at x=0 and a target at x=10 goes to 5, then 7.5, then 8.75; weight 1 snaps.
        /// </summary>
        public void Execute(int index, TransformAccess transform)
        {
            float weight = weights[index];
            if (weight <= 0f) return;
            
            if (constrainPositions[index])
            {
                transform.position = Vector3.Lerp(transform.position, targetPositions[index], weight);
            }
            
            if (constrainRotations[index])
            {
                transform.rotation = Quaternion.Slerp(transform.rotation, targetRotations[index], weight);
            }
        }
    }
    
    /// <summary>
    /// The rebuild is a no-op unless the list changed since the last fill. An empty access array
    /// means no valid constraints remain after pruning.
    /// </summary>
    private void ProcessConstraintsWithJobs()
    {
        // Make sure arrays are properly set up
        RebuildArraysIfNeeded();
        
        // If still not valid after rebuild, exit
        if (transformAccessArray.length == 0) return;
        
        // Create and schedule job
        ConstraintJob job = new ConstraintJob
        {
            targetPositions = this.targetPositions,
            targetRotations = this.targetRotations,
            weights = this.weights,
            constrainPositions = this.constrainPositions,
            constrainRotations = this.constrainRotations
        };
        
        JobHandle jobHandle = job.Schedule(transformAccessArray);
        // Completing at once writes the transforms before Update returns, and no job is still
        // reading the arrays when they are next written or disposed.
        jobHandle.Complete();
    }
    
    private void ProcessConstraintsImmediate()
    {
        // Process constraints directly on the main thread
        for (int i = 0; i < constraints.Count; i++)
        {
            var data = constraints[i];
            
            // Weights are clamped when registered, so this skips only constraints registered with
            // weight 0 or less.
            if (data.weight <= 0f) continue;
            
            if (data.position)
            {
                data.objectTransform.position = Vector3.Lerp(
                    data.objectTransform.position, 
                    data.targetTransform.position, 
                    data.weight);
            }
            
            if (data.rotation)
            {
                data.objectTransform.rotation = Quaternion.Slerp(
                    data.objectTransform.rotation, 
                    data.targetTransform.rotation, 
                    data.weight);
            }
        }
    }
    
    /// <summary>
    /// The IsCreated checks let both OnApplicationQuit and OnDestroy call this. They also cover a
    /// duplicate that never allocated its arrays.
    /// </summary>
    private void DisposeArrays()
    {
        if (transformAccessArray.isCreated)
            transformAccessArray.Dispose();
        
        if (targetPositions.IsCreated)
            targetPositions.Dispose();
        
        if (targetRotations.IsCreated)
            targetRotations.Dispose();
        
        if (weights.IsCreated)
            weights.Dispose();
        
        if (constrainPositions.IsCreated)
            constrainPositions.Dispose();
        
        if (constrainRotations.IsCreated)
            constrainRotations.Dispose();
    }
    
    private void OnDestroy()
    {
        DisposeArrays();
    }
    
    private void OnApplicationQuit()
    {
        DisposeArrays();
    }
    
    // Struct to hold constraint data
    private struct ConstraintData
    {
        public Transform objectTransform;
        public Transform targetTransform;
        /// <summary>
        /// The target pose most recently copied into the native arrays, or taken at registration.
        /// Update compares it to the live pose to detect motion.
        /// </summary>
        public Vector3 lastTargetPosition;
        public Quaternion lastTargetRotation;
        /// <summary>
        /// The fraction of the remaining gap closed per frame, kept within 0..1.
        /// </summary>
        public float weight;
        public bool position;
        public bool rotation;
    }
}
