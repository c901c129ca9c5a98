using System;
using System.Collections.Generic;
using Autohand;
using UnityEngine;

public class AlgebraPiece : MonoBehaviour, ICrushable
{
    
    public delegate void TutorialDelegate(AlgebraPiece piece);
    public TutorialDelegate OnGrabEvent;
    public TutorialDelegate OnCombinedEvent;
    
    public AlgebraPieceType pieceType;

    [SerializeField] protected Collider[] selfColliders;
    [HideInInspector] public Rigidbody rb;
    [HideInInspector] public bool isBeingScanned = false;
    protected Collider[] wallColliders;
    [HideInInspector] public Grabbable grabbable;
    [HideInInspector] public FactoryPieceStickable stickable;

    private readonly HashSet<Collider> ignoredOthers = new HashSet<Collider>();
    private bool hasSetIgnoreCollision = false;
    [SerializeField] private int baseCapability;  
    [SerializeField] private int signMultiplier = 1;
    
    /// <summary>
    /// Negative values live only in signMultiplier; baseCapability keeps the magnitude, so a base
    /// of 3 flipped once reads as -3 and flipped again reads as 3.
    /// </summary>
    public int Capability => baseCapability * signMultiplier;
    public string LatestTranslationKey { get; set; }
    public bool LatestPieceInverted { get; set; }
    private InspectSpin3D spinLogic;
    private FactoryPieceSticky sticky;
    
    private ObjPool objectPoolThatSpawnedMe;
    public ObjPool GetPool => objectPoolThatSpawnedMe;

    [Header("Negative")]
    [SerializeField] private MeshRenderer meshRenderer;
    [SerializeField] private Material negativeMaterial;
    private readonly List<MeshRenderer> compositeRenderers = new List<MeshRenderer>();
    private readonly Dictionary<MeshRenderer, Material> positiveMaterials = new Dictionary<MeshRenderer, Material>();

    public Material GetNegativeMaterialForComposite() => negativeMaterial;
    
    protected void Awake()
    {
        rb = GetComponent<Rigidbody>();
        
        //Grabbable properties
        grabbable = GetComponent<Grabbable>();
        grabbable.OnGrabEvent += OnGrab;
        
        //Sticky Properties
        if (GetComponent<FactoryPieceSticky>())
        {
            sticky = GetComponent<FactoryPieceSticky>();
            sticky.active = false;
        }
        
        //Stickable Properties
        if (GetComponent<FactoryPieceStickable>())
        {
            stickable = GetComponent<FactoryPieceStickable>();
            stickable.OnStick.AddListener(() => OnCombinedEvent?.Invoke(this));
        }

        spinLogic = GetComponent<InspectSpin3D>();
        grabbable.OnPlacePointAddEvent += (point, grabbable) => spinLogic.enabled = true;
        grabbable.OnPlacePointRemoveEvent += (point, grabbable) => spinLogic.enabled = false;

        RegisterRenderer(meshRenderer);
    }

    private void RegisterRenderer(MeshRenderer r)
    {
        if (!r) return;
        if (!compositeRenderers.Contains(r)) compositeRenderers.Add(r);
        if (!positiveMaterials.ContainsKey(r)) positiveMaterials[r] = r.sharedMaterial;
    }

    // Spawner calls this right after SpawnObject once the piece parent object is being spawned.
    public void Initialize(ObjPool pool, Collider[] wallColliders)
    {
        CacheSelfCollidersIfNeeded();

        // When a pooled piece is reused, the last owner's calibration can still be around.
        // Reset ignores first so the new owner can calibrate cleanly.
        ResetIgnoredCollisions();
        // Cleared after the reset so the next grab recalibrates against the new owner's walls
        // instead of returning early.
        hasSetIgnoreCollision = false;
        this.wallColliders = wallColliders;

        objectPoolThatSpawnedMe = pool;

        // A pooled piece may come back kinematic, so physics is switched back on before the spawn
        // impulse is applied.
        if (rb) rb.isKinematic = false;
    }

    

    protected void OnGrab(Hand hand, Grabbable grabbable)
    {
        CalbirateCollision();
        OnGrabEvent?.Invoke(this);
        // Set after calibration, so only the first grab since Initialize or ReturnToObjectPool
        // ignores the walls; later grabs return early.
        hasSetIgnoreCollision = true;
    }

    public void ActivateSticky()
    {
        // Does nothing if the piece has no FactoryPieceSticky, because sticky stays null in Awake.
        if (sticky) sticky.active = true;
    }

    /// <summary>
    ///     Call after grab to ignore collisions against reinitialized item's walls. This ensures new grabbed items can be
    ///     sticked correctly.
    /// </summary>
    public void CalbirateCollision()
    {
        CacheSelfCollidersIfNeeded();
        // Calibration runs only once per spawn; a repeat grab does not reapply ignores.
        if (hasSetIgnoreCollision) return;
        if (wallColliders == null || wallColliders.Length == 0) return;
        if (selfColliders == null || selfColliders.Length == 0) return;

        for (int i = 0; i < selfColliders.Length; i++)
        {
            Collider selfCol = selfColliders[i];
            if (!selfCol) continue;

            for (int k = 0; k < wallColliders.Length; k++)
            {
                Collider wallCol = wallColliders[k];
                if (!wallCol) continue;

                Physics.IgnoreCollision(selfCol, wallCol, true);
                // Each wall is recorded so ResetIgnoredCollisions can switch the collision back on
                // when the piece is reused.
                ignoredOthers.Add(wallCol);
            }
        }
    }
    public void IgnoreCollisionWith(Collider other)
    {
        CacheSelfCollidersIfNeeded();
        if (!other) return;
        if (selfColliders == null || selfColliders.Length == 0) return;

        for (int i = 0; i < selfColliders.Length; i++)
        {
            Collider selfCol = selfColliders[i];
            if (!selfCol) continue;
            Physics.IgnoreCollision(selfCol, other, true);
        }

        // Recorded even though no self collider may have been valid, so the later reset still
        // covers this collider.
        ignoredOthers.Add(other);
    }

    /// <summary>
    ///     Set the capability value directly.
    /// </summary>
    public void SetCapability(int newCapability)
    {
        baseCapability = newCapability;
    }

    /// <summary>
    ///     Increase/decrease capability by a delta (e.g. morph ±1).
    /// </summary>
    public void AddCapability(int delta)
    {
        baseCapability += delta;
    }

    public void AbsorbCompositeRenderersFrom(AlgebraPiece other)
    {
        if (!other) return;
        // If the other piece's list is empty, its own renderer is registered first so it is not
        // lost when absorbed.
        other.EnsureCompositeRendererSetup();

        for (int i = 0; i < other.compositeRenderers.Count; i++)
        {
            var r = other.compositeRenderers[i];
            if (!r) continue;
            if (!compositeRenderers.Contains(r)) compositeRenderers.Add(r);
            if (!positiveMaterials.ContainsKey(r) && other.positiveMaterials.TryGetValue(r, out var m)) positiveMaterials[r] = m;
        }
    }

    private void EnsureCompositeRendererSetup()
    {
        // Ensures a piece always contributes at least its own renderer.
        if (compositeRenderers.Count == 0) RegisterRenderer(meshRenderer);
    }
    
    /// <summary>
    ///     Capability storage NEVER goes negative.
    ///     Instead, negative is represented by flipping sign multiplier and swapping materials.
    /// </summary>
    public void ApplyNegative()
    {
        // Each call toggles the sign, and the material follows it: negative material when the sign
        // is negative, the renderer's original material when it is positive again.
        signMultiplier *= -1;

        // Update ALL renderers that represent this piece (host + absorbed)
        for (int i = compositeRenderers.Count - 1; i >= 0; i--)
        {
            var r = compositeRenderers[i];
            if (!r)
            {
                compositeRenderers.RemoveAt(i);
                continue;
            }

            if (signMultiplier < 0) r.sharedMaterial = negativeMaterial;
            else if (positiveMaterials.TryGetValue(r, out var positive)) r.sharedMaterial = positive;
        }
    }
    
    private void CacheSelfCollidersIfNeeded()
    {
        if (selfColliders != null && selfColliders.Length > 0) return;
        // Includes inactive children, so colliders that are disabled at the time are still covered
        // by the ignores.
        selfColliders = GetComponentsInChildren<Collider>(true);
    }

    private void ResetIgnoredCollisions()
    {
        CacheSelfCollidersIfNeeded();
        if (selfColliders == null || selfColliders.Length == 0)
        {
            // If we at least have a record, clear it so we don't carry over stale state.
            ignoredOthers.Clear();
            return;
        }

        // Nothing was ignored, so there is nothing to re-enable.
        if (ignoredOthers.Count == 0) return;

        foreach (var other in ignoredOthers)
        {
            if (!other) continue;

            for (int i = 0; i < selfColliders.Length; i++)
            {
                var selfCol = selfColliders[i];
                if (!selfCol) continue;
                // Re-enables the pair for every self collider, undoing both CalbirateCollision and
                // IgnoreCollisionWith.
                Physics.IgnoreCollision(selfCol, other, false);
            }
        }

        // Cleared only after re-enabling, because once the record is gone those pairs can no
        // longer be undone.
        ignoredOthers.Clear();
    }

    public void ReturnToObjectPool()
    {
        // Ignores are undone before release so the pooled object carries no collision state into
        // its next spawn.
        ResetIgnoredCollisions();
        hasSetIgnoreCollision = false;
        if (TryGetComponent(out FactoryPieceStickable selfStickable))
        {
            // Attached pieces are consumed along with this one, so a composite is released as a
            // whole.
            selfStickable.ConsumeAllAttached();
        }
        // A piece without a pool is only deactivated, not destroyed.
        if (objectPoolThatSpawnedMe)
            objectPoolThatSpawnedMe.ReleaseObj(gameObject);
        else
            gameObject.SetActive(false);
    }
}
