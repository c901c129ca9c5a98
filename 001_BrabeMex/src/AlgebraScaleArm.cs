/*
 * Each arm tracks the objects reported by ObjectEnter and ObjectExit. It keeps a list of them and
 * a per-name count, and sums their masses in the arm's unit. It shows that sum, red at the scale's
 * limit, and builds a rich-text equation such as "2(apple 3kg) + pear ?kg". The arm eases toward a
 * point hung below its pivot by the owning scale's hang distance. The number-block subclass adds
 * block values instead of masses, and its label shows a plain integer.
 */
using NaughtyAttributes;
using System.Collections.Generic;
using TelegramSystem;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class AlgebraScaleArm : MonoBehaviour
{
    public List<AlgebraScaleEquationRepresentation> equationRepPool = new List<AlgebraScaleEquationRepresentation>();

    /// <summary>
    /// One entry per objectName: how many objects with that name arrived, plus the first one, which
    /// supplies the sprite and name for the equation.
    /// </summary>
    public class RepresentationData
    {
        public int count;
        public AlgebraScaleObject obj;

        public RepresentationData(int _count, AlgebraScaleObject _obj)
        {
            count = _count;
            obj = _obj;

        }
    }


    [SerializeField] private AlgebraScale algScale;
    [SerializeField] private bool useOwnUnit;

    public AlgebraScaleObject.Unit unit;

    /// <summary>
    /// Holds each object at most once. The duplicate and isOnAnArm checks in ObjectEnter keep the
    /// same object from being counted twice.
    /// </summary>
    protected List<AlgebraScaleObject> objectsOnScale = new List<AlgebraScaleObject>();
    public Dictionary<string, RepresentationData> objectsMap = new Dictionary<string, RepresentationData>();

    public TextMeshPro tmp;
    public float scaleValue;
    [DisableIf("true")] public float lerpedScaleValue;

    private float _currentTriggerStayTime = 5;

    public UnityEvent<float> onValueChange;
    public Transform pivotPoint;
    public Canvas equationCanvas;

    public bool isLeftArm;

    public Transform spawnPoint;
    public GameObject blocker;
    private bool isBlocked = false;
    
    public TextMeshProUGUI tmpEquation;
    private float _sign;

    public List<AlgebraScaleObject> GetObjectsOnScale => objectsOnScale;

    protected void Awake()
    {
        if (!algScale)
            return;

        // Takes the scale's unit unless useOwnUnit is set. Without an algScale reference the
        // serialized unit stays.
        if (!useOwnUnit)
            unit = algScale.GetUnit;
    }

    private void Start()
    {
        _sign = isLeftArm ? -1 : 1;
        scaleValue = 0;
        // Blocked state starts out matching whether the blocker object is active.
        isBlocked = blocker.activeSelf;
    }

    protected void OnEnable()
    {
        SetTextMesh();
        // Needs AlgebraScalesManager.instance at enable time. OnDisable checks that it still
        // exists before unsubscribing.
        AlgebraScalesManager.instance.OnSigFigChange += HandleSigFigChange;
        AlgebraScalesManager.instance.OnObjectDataChange += SetTextMesh;
    }
    protected void OnDisable()
    {
        if (AlgebraScalesManager.instance)
        {
            AlgebraScalesManager.instance.OnSigFigChange -= HandleSigFigChange;
            AlgebraScalesManager.instance.OnObjectDataChange -= SetTextMesh;
        }
    }
    private void HandleSigFigChange(int val) => SetTextMesh();
    protected void Update()
    {
        SetPosition();

        // Closes half the gap to scaleValue each frame and never goes below zero.
        lerpedScaleValue = Mathf.Clamp(Mathf.Lerp(lerpedScaleValue, scaleValue, .5f), 0, float.PositiveInfinity);

        // Recomputes the sum every frame through SetTextMesh, so scaleValue always reflects the
        // current list.
        SetTextMesh();

        if (_currentTriggerStayTime > Time.deltaTime)
            _currentTriggerStayTime = 0;

        _currentTriggerStayTime += Time.deltaTime;
    }
    public virtual void ObjectEnter(Collider col)
    {
        // Only colliders whose rigidbody carries an AlgebraScaleObject count. isOnAnArm keeps an
        // object already on either arm from being added again.
        if (!col.attachedRigidbody.TryGetComponent<AlgebraScaleObject>(out var value))
            return;

        if (value.isOnAnArm)
            return;

        if (objectsOnScale.Contains(value))
            return;

        objectsOnScale.Add(value);

        if (objectsMap.ContainsKey(value.objectName))
            objectsMap[value.objectName].count++;
        else
            objectsMap.Add(value.objectName, new RepresentationData(1, value));

        value.isOnAnArm = true;

        // The sum is recomputed before onValueChange so listeners such as the scale's label get
        // the new value.
        UpdateScaleValue();

        onValueChange?.Invoke(scaleValue);
        value.EnterScale(this);

        UpdateRepString();
    }
    public virtual void ObjectExit(Collider col)
    {
        if (!col.attachedRigidbody.TryGetComponent<AlgebraScaleObject>(out var value))
            return;

        if (!objectsOnScale.Contains(value))
            return;

        objectsOnScale.Remove(value);

        UpdateScaleValue();

        if (!objectsMap.ContainsKey(value.objectName))
            Debug.LogError("Map does not contain object that left scale arm");

        // The last object of a name removes its map entry, and earlier ones only lower the count.
        // The equation text is then rebuilt without it.
        if (objectsMap[value.objectName].count == 1)
        {
            objectsMap.Remove(value.objectName);

            if (!value.isOnAnArm)
                Debug.LogError("Object on scale has no ref to an equation rep");
        }
        else
            objectsMap[value.objectName].count--;

        value.isOnAnArm = false;

        UpdateRepString();

        onValueChange?.Invoke(scaleValue);

        value.ExitScale(this);
    }
    protected void OnCollisionEnter(Collision col)
    {
    }
    protected virtual void SetTextMesh()
    {
        UpdateScaleValue();

        float scaleVal = scaleValue;
        string toRet = "";

        // Turns red at twice the scale's unscaledArmBaseWeight, for example at 10 or more with a
        // base of 5. The color tag stays open to the end of the label.
        if (scaleVal >= algScale.unscaledArmBaseWeight * 2)
            toRet += $"<color=\"red\">";

        toRet += $"{scaleVal} {unit.ToString()}";

        tmp.text = toRet;
    }
    protected void SetPosition()
    {
        // Moves lerpValue of the way each frame toward a point scaledHangDistanceAtRest below the
        // pivot.
        transform.position = Vector3.Lerp(transform.position, pivotPoint.position + (Vector3.down * algScale.scaledHangDistanceAtRest), algScale.lerpValue);
    }
    public void ActivateBlocker()
    {
        blocker.SetActive(true);
        isBlocked = true;
    }

    public void DeactivateBlocker()
    {
        blocker.SetActive(false);
        isBlocked = false;
    }

    public void ManualRemoveObject(AlgebraScaleObject objToRemove)
    {
        if (!objectsOnScale.Contains(objToRemove))
            return;

        if (!objectsMap.ContainsKey(objToRemove.objectName))
            Debug.Log("Map does not contain object that left scale arm");

        // When the last object of that name goes, its representation object is also hidden. The
        // object's equationRep reference is cleared either way, and onValueChange is not raised.
        if (objectsMap[objToRemove.objectName].count == 1)
        {
            objectsMap.Remove(objToRemove.objectName);

            if (!objToRemove.equationRep)
                Debug.Log("Object on scale has no ref to an equation rep");
            else
                objToRemove.equationRep.gameObject.SetActive(false);

        }
        else
            objectsMap[objToRemove.objectName].count--;

        objToRemove.equationRep = null;
        objectsOnScale.Remove(objToRemove);

        UpdateScaleValue();

        UpdateRepString();
    }
    public void ManualRemovalAllObjects()
    {
        // Empties the list and map and zeroes the value, then notifies listeners once.
        objectsMap.Clear();
        objectsOnScale.Clear();
        scaleValue = 0;
        UpdateRepString();
        onValueChange?.Invoke(scaleValue);
    }

    private void UpdateScaleValue()
    {
        float val = 0;
        foreach (var obj in objectsOnScale)
        {
            float m;
            // Objects with a custom mass convert from their own unit, and others convert their
            // rigidbody mass from kg. Each term is multiplied by the object's count, so 0.5 kg
            // with count 2 shown in g adds 1000.
            if (obj.useCustomRigidbodyMass)
                m = AlgebraScale.GetConvertedValue(obj.GetUnit, unit, obj.GetMass()) * obj.count;
            else
                m = AlgebraScale.GetConvertedValue(AlgebraScaleObject.Unit.kg, unit, obj.GetBody.mass) * obj.count;

            val += m;
        }
        scaleValue = val;
    }
    private string repString = "";

    public void UpdateRepString()
    {
        repString = "";
        // Joins one piece per map entry, in dictionary order, with " + " between them.
        if (objectsMap.Keys.Count > 0)
        {
            var index = 0;
            foreach (var obj in objectsMap.Values)
            {
                repString += GetRepresentedObjectString(obj.obj);
                if (index < objectsMap.Values.Count - 1)
                    repString += " + ";
                index++;
            }
        }
        else
            repString = "";

        tmpEquation.text = repString;
        // Forces a mesh rebuild so textBounds measure the new text before it is used for sizing.
        tmpEquation.ForceMeshUpdate();
        if (repString.Length > 0)
            tmpEquation.transform.localScale = Vector3.one * Mathf.Clamp(.1f / tmpEquation.textBounds.size.x, .25f, 1.25f);
    }
    private string GetRepresentedObjectString(AlgebraScaleObject currentObject)
    {
        string toRet = "";

        string massString = "";
        string endModifier = "";

        string col = "";

        if (!objectsMap.ContainsKey(currentObject.objectName))
        {
            gameObject.SetActive(false);
            return "";
        }

        var rep = objectsMap[currentObject.objectName].obj;
        var count = 0;

        // Adds up the count of every listed object with this name, and wraps the piece as "3(...)"
        // when the total is above 1.
        foreach (var obj in objectsOnScale)
        {
            if (obj.objectName == currentObject.objectName)
                count += obj.count;
        }

        if (count > 1)
        {
            toRet += $"{count}(";
            endModifier = ")";
        }

        // Mass is shown in the owning scale's unit, not the arm's own unit.
        float cur = AlgebraScale.GetConvertedValue(currentObject.GetUnit, algScale.GetUnit, currentObject.GetMass());

        var weightVal = cur.ToString();
        // Zero mass shows "≈0" in grey. Otherwise "?" appears when the manager's data, looked up
        // by GameObject name, marks the weight unknown.
        if (cur == 0)
        {
            col = "<color=#333333>";
            massString = $"≈0";
        }
        else if (!AlgebraScalesManager.scaleObjectData[currentObject.name].weightIsKnown)
            massString = $"?";
        else
            massString = $"{weightVal}";

        return col +
               toRet +
               $"<size=2em><space=0.3em>" +
               $"<voffset=.1em>" +
               $"<sprite=\"algebra_scales_sprites\" name=\"{rep.objectName.ToLower()}\">" +
               $"</voffset>" +
               $"<space=-.6em>" +
               $"</size>" +
               $"{massString}" +
               $"<size=50%>{algScale.GetUnit.ToString()}" +
               $" </size>" +
               $"{endModifier}";
    }
}

/// <summary>
/// Number-block arm: the value is a running total of block slot values, added on enter and
/// subtracted on exit, without the name map.
/// </summary>
public class AlgebraScaleArmNumberBlock : AlgebraScaleArm
{
    public override void ObjectEnter(Collider col)
    {
        if (!col.attachedRigidbody.TryGetComponent<AlgebraScaleBlock>(out var block))
            return;

        if (!col.attachedRigidbody.TryGetComponent<AlgebraScaleObject>(out var obj))
            return;

        scaleValue += block.slot.value;

        objectsOnScale.Add(obj);

        SetTextMesh();
        onValueChange?.Invoke(scaleValue);
    }
    public override void ObjectExit(Collider col)
    {
        if (!col.attachedRigidbody.TryGetComponent<AlgebraScaleBlock>(out var block))
            return;

        if (!col.attachedRigidbody.TryGetComponent<AlgebraScaleObject>(out var obj))
            return;

        scaleValue -= block.slot.value;

        objectsOnScale.Remove(obj);
        SetTextMesh();
        onValueChange?.Invoke(scaleValue);
    }
    /// <summary>
    /// This override does not recompute from the list, so Update's per-frame call keeps the running
    /// total. The value is shown rounded to an integer.
    /// </summary>
    protected override void SetTextMesh()
    {
        tmp.text = $"{Mathf.RoundToInt(scaleValue)}";
    }
}
