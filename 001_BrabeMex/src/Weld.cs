/*
 * Drives one welding or cutting tool. Each physics step it casts a short ray from rayPos while the
 * trigger is held. On a "weldable" hit it attaches to the parent WeldableObject, extends that
 * object's station path and inter nodes, and shows spark and sound. When contact ends it closes
 * the bead with an end node, clears the path and markers, and grades the attempt against the
 * station's current lesson step by tool, then by line or point goal. Tools with an electrode wear
 * it down until it releases the trigger, and RefillElectrode restores it.
 */
using UnityEngine;
using BrabeMex.Misc;

public class Weld : MonoBehaviour
{
    public enum Tool
    {
        None,
        Cutter,
        Stick,
        MIG,
        TIG,
        Hammer,
    }

    [SerializeField] private AudioSource weldLoop;
    [SerializeField] private ParticleSystem beamParticle;
    [SerializeField] private GameObject spark;
    [SerializeField] private Transform rayPos;
    [SerializeField] private Transform electrodeBase;
    [SerializeField] private TMPro.TextMeshProUGUI refillHint;
    [SerializeField] private Tool tool;
    [SerializeField] private Color pathColor;
    public Transform cableAttach, cableAttach2;

    private float _raycastDistance, _electrodeSize, _electrodeStep;
    private bool _triggerHeld, _touchedLastFrame, _changeRaySize;
    private RaycastHit _lastTouch;
    
    private WeldableObject _weldObject;
    
    private void Start()
    {
        // A tool with a beam particle reaches 0.3 units; without one it must nearly touch, at
        // 0.05.
        _raycastDistance = beamParticle ? 0.3f : 0.05f;
        // Only tools with a visible electrode burn it down; 0.03 per second empties a full
        // electrode in about 33 seconds.
        _electrodeStep = electrodeBase? 0.03f : 0f;
        _electrodeSize = 1;
        // Only Stick uses the shorter strike-in reach computed in FixedUpdate.
        _changeRaySize = tool == Tool.Stick;
    }

    private void FixedUpdate()
    {
        // An object that has finished a bead or is being moved is released, so the next hit must
        // reacquire it.
        if (_weldObject && (_weldObject.EndNode.IsSet || _weldObject.Moving()))
        {
            if (_touchedLastFrame) _touchedLastFrame = false;
            _weldObject.SetTool(Tool.None, Color.clear);
            _weldObject = null;
            if (spark && spark.activeInHierarchy)
            {
                spark.SetActive(false);   
            }
            if (weldLoop && weldLoop.isPlaying) weldLoop.Stop();
            return;
        }
        // Example at full electrode (size 1) and reach 0.05: a Stick tool not yet in contact gets
        // 0.05 × 0.533 ≈ 0.027, while contact continues at 0.05 × 1.0; at size 0.3 the continuing
        // reach is 0.05 × 0.86 = 0.043, so a worn electrode must be held closer.
        float raySize = _changeRaySize && !_touchedLastFrame ? _raycastDistance * (_electrodeSize / 3 + 0.2f) : _raycastDistance * (_electrodeSize / 5 + 0.8f);
        if (_triggerHeld && Physics.Raycast(rayPos.position, rayPos.forward, out var hit, raySize) && hit.transform.gameObject.IsTaggedAs("weldable"))
        {
            if (!_weldObject)
            {
                // The collider may be a child, so the component is searched upward.
                var newObject = hit.transform.GetComponentInParent<WeldableObject>();
                if (!newObject)
                {
                    Debug.LogError(hit.transform.gameObject.name + " does not have WeldableObject component");
                    return;
                }
                if (newObject.Moving()) return;
                _weldObject = newObject;
                _weldObject.SetTool(tool, pathColor);
                _weldObject.station.HintText();
            }
            // The first frame of contact only sets _touchedLastFrame; path and nodes start on the
            // second consecutive hit.
            if (_touchedLastFrame && !_weldObject.Moving())
            {
                var sameNode = false;
                var node = _weldObject.transform.InverseTransformPoint(hit.point);
                // On the first welding frame the hit point goes into the path and, through the
                // flag, into the inter nodes and StartNode.
                if (!_weldObject.StartNode.IsSet)
                {
                    sameNode = true;
                    _weldObject.AddLineNode(hit.point);
                }
                // Later frames add a path vertex after moving more than 0.02 from the last inter
                // node, and a new inter node only after more than 0.05, so inter nodes are sparser
                // than path vertices.
                if (!sameNode && _weldObject.InterNodes.Count > 0)
                {
                    var distance = Vector3.Distance(_weldObject.InterNodes[_weldObject.InterNodes.Count - 1], hit.point);
                    if (distance > 0.02f)
                    {
                        _weldObject.AddLineNode(hit.point);
                    }
                    sameNode = distance > 0.05f;
                }
                if (sameNode)
                {
                    _weldObject.AddInterNode(hit.point);
                    if (!_weldObject.StartNode.IsSet)
                    {
                        _weldObject.StartNode.IsSet = true;
                        _weldObject.StartNode.Position = hit.point;
                    }
                }
                // The last path position is a live cursor that follows the tip; AddLineNode keeps
                // it last by writing into the slot before it, and the 0.001 lift keeps the line
                // above the surface.
                _weldObject.station.path.SetPosition(_weldObject.station.path.positionCount - 1, hit.point + new Vector3(0, 0.001f, 0));
                if (spark)
                {
                    spark.transform.position = hit.point;
                    // Pulls the spark 0.01 back along its local z, off the surface.
                    spark.transform.localPosition -= new Vector3(0, 0, 0.01f);
                    if (!spark.activeInHierarchy)
                    {
                        spark.SetActive(true);
                    } 
                }
                if (weldLoop && !weldLoop.isPlaying) weldLoop.Play();
                if (electrodeBase)
                {
                    if (_electrodeSize >= 0)
                    {
                        // Inside FixedUpdate Time.deltaTime is the fixed step, so wear is per
                        // simulated second; from full, the refill hint appears at 0.3, about 23
                        // seconds in.
                        _electrodeSize -= _electrodeStep * Time.deltaTime;
                        electrodeBase.localScale = new Vector3(1f,_electrodeSize,1f);
                        if (refillHint && _electrodeSize <= 0.3f && !refillHint.enabled)
                        {
                            refillHint.enabled = true;
                        }
                    }
                    else
                    {
                        // Once the size goes below zero the trigger is dropped, stopping welding
                        // until RefillElectrode sets it again.
                        SetTriggerHeld(false);
                    }
                }
            }
            else
            {
                _touchedLastFrame = true;
            }
            _lastTouch = hit;
        }
        else
        {
            // Leaving contact after at least one hit ends the attempt and grades it.
            if (_touchedLastFrame)
            {
                if (_weldObject)
                {
                    var step = _weldObject.station.CurrentStep;
                    if (_weldObject.InterNodes.Count > 0)
                    {
                        // Non-Stick tools must press the trigger again for the next bead; the end
                        // point is the last hit position, not where the ray stopped.
                        if(tool != Tool.Stick) SetTriggerHeld(false);
                        _weldObject.EndNode.IsSet = true;
                        _weldObject.EndNode.Position = _lastTouch.point;
                        _weldObject.AddInterNode(_lastTouch.point);
                        _weldObject.AddLineNode(_lastTouch.point);
                    }
                    // Resetting to one position discards the drawn path for every outcome.
                    _weldObject.station.path.positionCount = 1;
                    _weldObject.station.markers.Clear();
                    _weldObject.station.slagSystem.gameObject.SetActive(false);

                    // A wrong tool fails the step before the goal is checked.
                    if (_weldObject.GetTool() != step.tool)
                    {
                        _weldObject.station.TryAgain("cysavo_welding_tryagain_tool");
                    }
                    else
                    {
                        if (step.goal == WeldingLesson.Goal.Line)
                        {
                            _weldObject.TryLine();
                        }
                        else if (step.goal == WeldingLesson.Goal.Point)
                        {
                            if (_weldObject.TryPoint(_lastTouch.point, out var i))
                            {
                                // TryPoint returns the index of the matched lesson point; storing
                                // by index means hitting one point twice overwrites rather than
                                // counts twice, so completion needs each point once.
                                _weldObject.WeldedPoints[i] = _lastTouch.point;
                                if (_weldObject.WeldedPoints.Count == step.points.Length)
                                {
                                    _weldObject.TryPoints();
                                }
                            }
                            else
                            {
                                _weldObject.station.TryAgain("cysavo_welding_tryagain_weld_marks");
                            }
                        }
                    }
                }
                _touchedLastFrame = false;
                if (spark && spark.activeInHierarchy)
                {
                    spark.SetActive(false);   
                }
                if (weldLoop && weldLoop.isPlaying) weldLoop.Stop();
            }
            // Runs on every frame without a valid hit, releasing the object even if contact never
            // began.
            if (_weldObject)
            {
                _weldObject.SetTool(Tool.None, Color.clear);
                _weldObject = null;
            }
        }
    }

    public Tool GetTool(){
        return tool;
    }

    public void SetTriggerHeld(bool b)
    {
        _triggerHeld = b;
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (collision.transform.gameObject.IsTaggedAs("electrode_replenish"))
        {
            RefillElectrode();
        }
    }

    /// <summary>
    /// Only a partly used electrode is refilled; the trigger is re-held so welding resumes after
    /// depletion released it.
    /// </summary>
    public void RefillElectrode()
    {
        if (electrodeBase && _electrodeSize < 1)
        {
            SetTriggerHeld(true);
            _electrodeSize = 1;
            electrodeBase.localScale = Vector3.one;
            if (refillHint && refillHint.enabled)
            {
                refillHint.enabled = false;
            }
        }
    }
}
