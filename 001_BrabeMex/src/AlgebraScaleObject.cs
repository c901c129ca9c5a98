/*
 * Makes a weighable object for the algebra scales. Awake caches the Rigidbody and Grabbable,
 * renames the GameObject, gives the rigidbody the authored mass in kilograms unless a custom mass
 * is used, and adds the object to the static per-name registry in AlgebraScalesManager. OnEnable
 * subscribes it to the manager; OnDisable unsubscribes it and takes it off the arm it is on.
 * Objects not marked equationSpawned count against the UserObjectSpawner limit in Start and give
 * the count back in OnDestroy.
 */
using System.Collections.Generic;
using Autohand;
using NaughtyAttributes;
using TMPro;
using UnityEngine;

public class AlgebraScaleObject : MonoBehaviour
{
    public enum Unit
    {
        kg,
        g,
        mg,
        lb,
        oz,
        cwt,
        T,
        Earths
    }

    public string objectName;
    public bool useMassRange;
    [SerializeField] private Unit unit;
    
    [SerializeField, HideIf("useMassRange")] private float unscaledMass;
    
    [ShowIf("useMassRange")] public Vector2 massRange = new Vector2(.5f, 1f);

    [Tooltip(
        "Check if you wish to set the rigidbody mass manually. Useful for faking mass of scaled objects")]
    [SerializeField, ShowIf("scaleWithMass")] private AnimationCurve massScaleCurve = new AnimationCurve();

    [SerializeField, ShowIf("useMassRange")] private bool scaleWithMass;

    [SerializeField] public bool useCustomRigidbodyMass;
    [SerializeField] private TextMeshPro tmp;

    private Rigidbody body;
    [HideInInspector] public Grabbable grab;

    [SerializeField] private float initScale = 1f;
    [SerializeField] private float adjustedScale;
    
    private int totalScale;
    public Texture2D thumbnailTexture;

    public AlgebraScaleEquationRepresentation equationRep;

    private AlgebraScaleArm scaleArm;
    public int count = 1;
    public Unit GetUnit
    {
        get { return unit; }
    }

    public Rigidbody GetBody => body;

    public void EnterScale(AlgebraScaleArm newScaleArm)
    {
        scaleArm = newScaleArm;
    }

    public void ExitScale(AlgebraScaleArm leavingArm)
    {
        // Only the arm currently recorded can clear it: if the object enters arm B before arm A
        // reports its exit, A's exit leaves B in place.
        if (scaleArm != leavingArm) return;
        scaleArm = null;
    }

    private void OnDisable()
    {
        if (AlgebraScalesManager.instance != null)
        {
            AlgebraScalesManager.instance.Unsubscribe(this);
        }

        // The arm's own list is checked first, so ManualRemoveObject runs only while the arm still
        // holds this object.
        if (scaleArm != null && scaleArm.GetObjectsOnScale.Contains(this))
        {
            scaleArm.ManualRemoveObject(this);
        }
    }

    /// <summary>
    /// Returns the authored mass in the object's own unit, not the kilogram value given to the
    /// rigidbody.
    /// </summary>
    public float GetMass()
    {
        return unscaledMass;
    }

    private void Awake()
    {
        body = GetComponent<Rigidbody>();
        grab = GetComponent<Grabbable>();
        Initialize();
    }

    public bool isOnAnArm = false;


    public bool equationSpawned = false;
    private UserObjectSpawner spawner;

    private void Start()
    {
        if (equationSpawned) return;
        spawner.IncrementSpawnCount(1);

        // The count is raised before the check, so this object counts itself: with spawnLimit 10,
        // the eleventh spawn makes the count 11 and is destroyed.
        if (spawner.GetSpawnedCount <= spawner.spawnLimit) return;
        
        spawner.DestroySpawned(gameObject, false);
    }

    private void OnEnable()
    {
        AlgebraScalesManager.instance.Subscribe(this);
    }

    private void Initialize()
    {
        name = objectName;

        body = GetComponent<Rigidbody>();

        adjustedScale = initScale;

        float tempMass = 0;

        tempMass = unscaledMass;

        spawner = UserObjectSpawner.Instance;
        
        if (!useCustomRigidbodyMass)
            body.mass = AlgebraScale.ConvertToKilos(unit, tempMass);

        // The first instance of a name creates its entry, whose weight stays that instance's
        // unscaledMass; later instances with the same name only join its instance list.
        if (!AlgebraScalesManager.scaleObjectData.ContainsKey(objectName))
        {
            AlgebraScalesManager.scaleObjectData.Add(objectName,
                new AlgebraScalesManager.ScaleObjectData(unscaledMass, true, this));
        }
        else
        {
            AlgebraScalesManager.scaleObjectData[objectName].instances.Add(this);
        }
    }

    private void OnDestroy()
    {
        AlgebraScalesManager.scaleObjectData[objectName].instances.Remove(this);

        if (equationSpawned) return;
        
        // Guarded so the spawn count never drops below zero.
        if (spawner.GetSpawnedCount > 0)
        {
            spawner.IncrementSpawnCount(-1);
        }
    }
}
