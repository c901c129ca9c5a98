/*
 * Sets up a pooled robot that carries one algebra problem and tears it down again. Initialize
 * wires the placepoint manager, the conveyor agent, the hover screen and the problem display, then
 * picks a mesh by the variables in the problem. ReturnToObjectPool is the single teardown path:
 * external callers use it, and the Dissolvable's finish event reaches it through Dissolve. Problem
 * and ProblemToken are read-only outside and change only in Initialize.
 */
using System;
using System.Linq;
using UnityEngine;
using static AlgebraProblemGenerator;

public class AlgebraRobot : MonoBehaviour, ICrushable
{
    /// <summary>
    /// Placepoint manager local position used with the normal mesh; the long mesh uses the lower Y
    /// in the next field.
    /// </summary>
    private Vector3 placePointManagerPosNormal = new Vector3(0.054f, 0.5546f, -0.321f);
    private Vector3 placePointManagerPosLong = new Vector3(0.054f, 0.2f, -0.321f);
    /// <summary>
    /// Shared by all robots, so each Initialize call gets a new token even when the same pooled
    /// object is reused.
    /// </summary>
    private static int nextProblemToken = 1;
    public ProblemContext Problem { get; private set; }
    public int ProblemToken { get; private set; }
    public bool IsSolved => placepointManager.IsSolved;

    public delegate void ReturnToPoolDelegate(AlgebraRobot robot);
    public ReturnToPoolDelegate OnReturnToPool;

    public HoverScreenFollower hoverScreen;
    public RobotProblemDisplay problemDisplay;
    public RobotPlacepointManager placepointManager;

    [SerializeField] RobotConveyorAgent selfConveyorLogic;

    DisplayCorral displayCorral;
    [SerializeField] GameObject answerRevealedIndicator;
    [SerializeField] Dissolvable dissolvable;
    private Material startCachedMaterial;
    private Material startCachedMaterialLong;
    [SerializeField] MeshRenderer longMesh;
    [SerializeField] MeshRenderer normalMesh;

    ObjPool objPoolThatSpawnedMe;
    ConveyorBeltPhysics cachedConveyorBelt;
    private Rigidbody rb;
    void Awake()
    {
        rb = GetComponent<Rigidbody>();
        // Awake runs once per object and not on pool reactivation, so this handler is subscribed
        // only once.
        dissolvable.OnDissolveFinish += Dissolve;
    }

    /// <summary>
    /// Runs on every reactivation from the pool and re-shows the hover screen that DetatchDisplay
    /// handed to the corral.
    /// </summary>
    public void OnEnable()
    {
        hoverScreen.gameObject.SetActive(true);
        hoverScreen.SetTarget(transform);
    }

    public void Initialize(ObjPool pool, ConveyorBeltPhysics conveyorBelt, ProblemContext problem, AlgebraProblemGenerator problemGenerator, DisplayCorral corral)
    {
        displayCorral = corral;
        placepointManager.Initialize(problem, problemGenerator);
        selfConveyorLogic.Initialize(conveyorBelt);
        conveyorBelt.RegisterAgent(selfConveyorLogic);
        hoverScreen.Initialize(transform);
        problemDisplay.SetProblem(problem.ProblemText);
        RevealAnswerRevealedIndicator(false);
        placepointManager.HandleProblemVariableCount(problem);
        objPoolThatSpawnedMe = pool;
        Problem = problem;
        // Post-increment: this robot takes the current value and the counter moves on, so the
        // first robot gets 1.
        ProblemToken = nextProblemToken++;
        SetMeshBasedOnVarsUsed(problem);
        LabReport.Instance.AddWithTimeStamp("Spawned robot with equation: " + problem.ProblemText);
        // Resets scale so a scale left from earlier use does not carry into the new life.
        transform.localScale = Vector3.one;
        cachedConveyorBelt = conveyorBelt;
    }

    public void ReleasePlacedParts()
    {
        placepointManager.FreeUpPiecesInPlacepoints();
    }

    /// <summary>
    /// Listeners are notified first, while the robot is still intact, before parts are freed and
    /// the object is released. Without a pool the object is not released, but the conveyor removal
    /// still runs.
    /// </summary>
    public void ReturnToObjectPool()
    {
        OnReturnToPool?.Invoke(this);
        placepointManager.FreeUpPiecesInPlacepoints();
        DetatchDisplay();
        if (objPoolThatSpawnedMe)
        {
            objPoolThatSpawnedMe.ReleaseObj(gameObject); 
        }
        if (cachedConveyorBelt)
            cachedConveyorBelt.ForceRemoveKinematicRobot(rb);
    }

    public void DetatchDisplay()
    {
        problemDisplay.SetDisconnected();
        displayCorral.SetDisplayIntoSlot(hoverScreen);
    }

    void SetMeshBasedOnVarsUsed(ProblemContext problem)
    {
        // VarsUsed of {X} or null gives the normal mesh; any set containing Y or Z gives the long
        // mesh.
        bool useLongMesh = problem.VarsUsed != null && (problem.VarsUsed.Contains(Var.Y) || problem.VarsUsed.Contains(Var.Z));
        normalMesh.gameObject.SetActive(!useLongMesh);
        longMesh.gameObject.SetActive(useLongMesh);
        placepointManager.transform.localPosition = useLongMesh ? placePointManagerPosLong : placePointManagerPosNormal;
        dissolvable.SetTargetRenderer(useLongMesh ? longMesh : normalMesh);
    }

    public void RevealAnswerRevealedIndicator(bool active)
    {
        answerRevealedIndicator.SetActive(active);
    }

    void Dissolve()
    {
        LabReport.Instance.AddWithTimeStamp("Acid dissolved robot with equation: " + Problem.ProblemText);
        ReturnToObjectPool();
    }
}
