/*
 * A pooled, grabbable item. On its first grab it turns off physics contact between its own
 * colliders and the wall colliders passed to Initialize. It can also release itself back to the
 * pool that spawned it, or deactivate itself when no pool was given.
 */
using Autohand;
using UnityEngine;

public class AlgebraDollar : MonoBehaviour, ICrushable
{
    private Grabbable grabbable;
    [SerializeField] protected Collider[] selfColliders;
    [HideInInspector] public bool isBeingScanned;
    private bool hasSetIgnoreCollision;
    protected Collider[] wallColliders;
    private ObjPool objPoolThatSpawnedMe;

    protected void Awake(){
        grabbable = GetComponent<Grabbable>();
        grabbable.OnGrabEvent += OnGrab;
    }

    public void Initialize(ObjPool pool, Collider[] wallColliders){
        objPoolThatSpawnedMe = pool;
        this.wallColliders = wallColliders;
    }

    protected void OnGrab(Hand hand, Grabbable grabbable){
        // Initialize must have run before the first grab because wallColliders is read here. The
        // flag is never reset, so once collisions are ignored they stay ignored for the life of
        // this instance, including reuse from the pool.
        if (hasSetIgnoreCollision || wallColliders.Length == 0){
            return;
        }
        foreach (var selfCollider in selfColliders){
            foreach (var wallCollider in wallColliders){
                Physics.IgnoreCollision(selfCollider, wallCollider, true);
            }
        }
        hasSetIgnoreCollision = true;
    }

    public void ReturnToObjectPool(){
        // Hands are made to let go first so the object is not left held when it is pooled or
        // hidden.
        grabbable.ForceHandsRelease();
        if (objPoolThatSpawnedMe){
            objPoolThatSpawnedMe.ReleaseObj(gameObject);
        }else{
            gameObject.SetActive(false);
        }
    }
}
