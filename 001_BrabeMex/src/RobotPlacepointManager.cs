/*
 * Ties three networked place points (X, Y, Z) to one assigned algebra problem and decides when the
 * pieces placed on them solve it. Initialize must run before any placement, because CheckAnswers
 * reads the stored problem and generator on every check. Each local placement plays a sound, may
 * turn a wildcard piece into the correct value, may log to the lab report, and then re-checks the
 * answer. Once a check succeeds, isSolved latches true and OnSolved fires. The spawn and cleanup
 * code can then gather the placed pieces' physics parts or send them back to their pool.
 */
using System;
using Autohand;
using UnityEngine;

public class RobotPlacepointManager : MonoBehaviour
{
    /// <summary>
    /// Reading this property runs a full check first, so it can fire OnSolved and write to the lab
    /// report as a side effect.
    /// </summary>
    public bool IsSolved {
        get
        {
            CheckAnswers();
            return isSolved;
        }
    }

    public delegate void TutorialDelegate();
    public TutorialDelegate OnSolved;

    [SerializeField] private PlacePointNetworked xPlacepoint;
    [SerializeField] private PlacePointNetworked yPlacepoint;
    [SerializeField] private PlacePointNetworked zPlacepoint;

    [SerializeField] private SpriteRenderer xSprite;
    [SerializeField] private SpriteRenderer ySprite;
    [SerializeField] private SpriteRenderer zSprite;

    [SerializeField] private Color placePointCorrectColor;
    [SerializeField] private Color placePointDefaultColor;

    [Header("Audio")]
    [SerializeField] private AudioSource placeAudioSource;
    [SerializeField] private AudioSource removeAudioSource;

    /// <summary>
    /// Latches true on the first successful check; only Initialize clears it again.
    /// </summary>
    private bool isSolved = false;

    private AlgebraProblemGenerator problemGenerator;
    private AlgebraProblemGenerator.ProblemContext assignedProblem;
    /// <summary>
    /// Guards TutorialBindPlaceCheckSolve so the extra listener is added at most once.
    /// </summary>
    private bool hasBoundTutorial = false;

    private void Awake()
    {
        // Each lambda passes its own place point, so one handler can tell X, Y and Z apart.
        // Listeners are added once here and never removed.
        xPlacepoint.OnPlaceLocal.AddListener(() => HandlePlaceLocal(xPlacepoint));
        yPlacepoint.OnPlaceLocal.AddListener(() => HandlePlaceLocal(yPlacepoint));
        zPlacepoint.OnPlaceLocal.AddListener(() => HandlePlaceLocal(zPlacepoint));

        xPlacepoint.OnRemoveLocal.AddListener(() => PlayRemoveAudio(xPlacepoint));
        yPlacepoint.OnRemoveLocal.AddListener(() => PlayRemoveAudio(yPlacepoint));
        zPlacepoint.OnRemoveLocal.AddListener(() => PlayRemoveAudio(zPlacepoint));
    }

    public void Initialize(AlgebraProblemGenerator.ProblemContext problem, AlgebraProblemGenerator problemGenerator)
    {
        // The problem is stored as given. CheckAnswers later refuses to run if its VarsUsed is
        // null or empty.
        assignedProblem = problem;
        this.problemGenerator = problemGenerator;

        xSprite.color = placePointDefaultColor;
        ySprite.color = placePointDefaultColor;
        zSprite.color = placePointDefaultColor;

        // Resetting this is what lets a reused manager be solved again after it has latched.
        isSolved = false;
    }

    /// <summary>
    /// Shows as many place points as the problem has variables: 1 shows X only, 2 shows X and Y,
    /// and any other count (0, 3 or more) shows all three. VarsUsed must be non-null, or reading
    /// Length throws.
    /// </summary>
    public void HandleProblemVariableCount(AlgebraProblemGenerator.ProblemContext problem)
    {
        if (problem.VarsUsed.Length == 1)
        {
            xPlacepoint.gameObject.SetActive(true);
            yPlacepoint.gameObject.SetActive(false);
            zPlacepoint.gameObject.SetActive(false);
        }
        else if (problem.VarsUsed.Length == 2)
        {
            xPlacepoint.gameObject.SetActive(true);
            yPlacepoint.gameObject.SetActive(true);
            zPlacepoint.gameObject.SetActive(false);
        }
        else
        {
            xPlacepoint.gameObject.SetActive(true);
            yPlacepoint.gameObject.SetActive(true);
            zPlacepoint.gameObject.SetActive(true);
        }
    }

    private void HandlePlaceLocal(PlacePointNetworked placePoint)
    {
        PlayPlaceAudio(placePoint);
        // This has to run before CheckAnswers below, so that a wildcard piece already holds the
        // correct value when GetPlacedValueOrZero reads it.
        TryAutoFillWildcard(placePoint);

        // Every early return still ends in CheckAnswers, so each placement triggers a check
        // whether or not it gets logged.
        if (placePoint == null || placePoint.placedObject == null)
        {
            CheckAnswers();
            return;
        }

        if (!TryGetVarForPlacePoint(placePoint, out AlgebraProblemGenerator.Var var))
        {
            CheckAnswers();
            return;
        }

        // The placement is logged only when the point's variable is one the problem uses. For
        // example, a piece on Z in a two-variable X/Y problem is checked but not logged.
        if (assignedProblem.VarsUsed == null || !System.Linq.Enumerable.Contains(assignedProblem.VarsUsed, var))
        {
            CheckAnswers();
            return;
        }

        AlgebraScannable scannable = placePoint.placedObject.GetComponent<AlgebraScannable>();
        if (scannable != null)
        {
            LabReport.Instance.AddWithTimeStamp(
                $"Placed item with a capability of {scannable.Capability} " +
                $"to satisfy {VarToLabel(var)} in the equation {assignedProblem.ProblemText}"
            );
        }
        CheckAnswers();
    }

    private void TryAutoFillWildcard(PlacePointNetworked placePoint)
    {
        if (placePoint == null || placePoint.placedObject == null)
        {
            return;
        }

        if (assignedProblem.VarsUsed == null || assignedProblem.VarsUsed.Length == 0)
        {
            return;
        }

        var placedAlgebraPiece = placePoint.placedObject.GetComponent<AlgebraPiece>();
        if (placedAlgebraPiece == null)
        {
            return;
        }

        // A capability of -1 marks the wildcard piece. Any other value is left untouched.
        if (placedAlgebraPiece.Capability != -1)
        {
            return;
        }

        LabReport.Instance.AddWithTimeStamp($"Used plasma wildcard to instantly solve equation {assignedProblem.ProblemText}");

        // Overwrites the wildcard with the solution's component for this point. For an unknown
        // place point this is 0.
        int resolvedValue = ResolveCorrectValueForPlacePoint(placePoint);
        placedAlgebraPiece.SetCapability(resolvedValue);
    }

    private int ResolveCorrectValueForPlacePoint(PlacePointNetworked placePoint)
    {
        // The value comes from the problem's stored UniqueSolution, not from IsValidSolution.
        AlgebraProblemGenerator.Solution3 solution = assignedProblem.UniqueSolution;

        if (placePoint == xPlacepoint)
        {
            return solution.X;
        }

        if (placePoint == yPlacepoint)
        {
            return solution.Y;
        }

        if (placePoint == zPlacepoint)
        {
            return solution.Z;
        }

        // This is reached only for a place point other than the three assigned ones.
        return 0;
    }

    public void CheckAnswers()
    {
        // After the first success, further calls do nothing, so OnSolved and the success log
        // happen once per Initialize.
        if (isSolved) return;

        if (problemGenerator == null)
        {
            Debug.LogError("ProblemGenerator is not assigned.");
            return;
        }

        // defensive: if context wasn't initialized right, don't throw
        if (assignedProblem.VarsUsed == null || assignedProblem.VarsUsed.Length == 0)
        {
            Debug.LogError("assignedProblem.VarsUsed is null/empty.");
            return;
        }

        // An empty or unsuitable place point counts as 0. The generator decides whether zeros for
        // unused variables are accepted.
        int placedX = GetPlacedValueOrZero(xPlacepoint);
        int placedY = GetPlacedValueOrZero(yPlacepoint);
        int placedZ = GetPlacedValueOrZero(zPlacepoint);

        if (problemGenerator.IsValidSolution(assignedProblem, placedX, placedY, placedZ))
        {
            // Start ending sequence
            OnSolved?.Invoke();

            isSolved = true;

            System.Text.StringBuilder successMessage = new System.Text.StringBuilder();
            // X is always reported. Y and Z are appended only if the problem uses them. For
            // example, VarsUsed {X, Y} with 3 and 5 placed gives "Robot equation SOLVED with X=3,
            // Y=5".
            successMessage.Append($"Robot equation SOLVED with X={placedX}");

            if (System.Linq.Enumerable.Contains(assignedProblem.VarsUsed, AlgebraProblemGenerator.Var.Y))
            {
                successMessage.Append($", Y={placedY}");
            }

            if (System.Linq.Enumerable.Contains(assignedProblem.VarsUsed, AlgebraProblemGenerator.Var.Z))
            {
                successMessage.Append($", Z={placedZ}");
            }

            LabReport.Instance.AddWithTimeStamp(successMessage.ToString());
        }
        else
        {
            Debug.Log($"Not solved. Current: X={placedX}, Y={placedY}, Z={placedZ}");
        }
    }



    private int GetPlacedValueOrZero(PlacePointNetworked placepoint)
    {
        if (placepoint == null) return 0;
        if (placepoint.placedObject == null) return 0;

        // The piece's Capability is the number it contributes to the equation.
        AlgebraPiece p = placepoint.placedObject.GetComponent<AlgebraPiece>();
        if (p == null)
        {
            Debug.LogWarning("Placed object has no AlgebraPiece component.");
            return 0;
        }

        return p.Capability;
    }

    /// <summary>
    /// Lazily yields at most one Rigidbody per occupied point, in X, Y, Z order, and only when that
    /// body sits on the placed object itself.
    /// </summary>
    public System.Collections.Generic.IEnumerable<Rigidbody> GetPlacedPieceRigidbodies()
    {
        if (xPlacepoint && xPlacepoint.placedObject && xPlacepoint.placedObject.GetComponent<Rigidbody>())
            yield return xPlacepoint.placedObject.GetComponent<Rigidbody>();

        if (yPlacepoint && yPlacepoint.placedObject && yPlacepoint.placedObject.GetComponent<Rigidbody>())
            yield return yPlacepoint.placedObject.GetComponent<Rigidbody>();

        if (zPlacepoint && zPlacepoint.placedObject && zPlacepoint.placedObject.GetComponent<Rigidbody>())
            yield return zPlacepoint.placedObject.GetComponent<Rigidbody>();
    }

    public System.Collections.Generic.IEnumerable<Collider> GetPlacedPieceColliders()
    {
        // The true argument includes colliders on inactive children, so disabled parts are
        // returned too.
        if (xPlacepoint && xPlacepoint.placedObject)
            foreach (var c in xPlacepoint.placedObject.GetComponentsInChildren<Collider>(true)) yield return c;
        if (yPlacepoint && yPlacepoint.placedObject)
            foreach (var c in yPlacepoint.placedObject.GetComponentsInChildren<Collider>(true)) yield return c;
        if (zPlacepoint && zPlacepoint.placedObject)
            foreach (var c in zPlacepoint.placedObject.GetComponentsInChildren<Collider>(true)) yield return c;
    }

    /// <summary>
    /// Unlike the getters above, this dereferences all three place points without a null check, so
    /// all three must be assigned.
    /// </summary>
    public void FreeUpPiecesInPlacepoints()
    {
        if (xPlacepoint.placedObject)
        {
            // The piece goes back to the object pool before the place point is told to remove it.
            if (xPlacepoint.placedObject.GetComponent<AlgebraPiece>()) xPlacepoint.placedObject.GetComponent<AlgebraPiece>().ReturnToObjectPool();
            xPlacepoint.Remove();
        }
        if (yPlacepoint.placedObject)
        {
            if (yPlacepoint.placedObject.GetComponent<AlgebraPiece>()) yPlacepoint.placedObject.GetComponent<AlgebraPiece>().ReturnToObjectPool();
            yPlacepoint.Remove();
        }
        if (zPlacepoint.placedObject)
        {
            if (zPlacepoint.placedObject.GetComponent<AlgebraPiece>()) zPlacepoint.placedObject.GetComponent<AlgebraPiece>().ReturnToObjectPool();
            zPlacepoint.Remove();
        }
    }

    public void TutorialBindPlaceCheckSolve()
    {
        if (hasBoundTutorial)
        {
            return;
        }

        // Only the X place point gets this listener, and it uses the general OnPlace event rather
        // than OnPlaceLocal. The method group resolves to the two-parameter overload below.
        xPlacepoint.OnPlace.AddListener(CheckAnswers);
        hasBoundTutorial = true;
    }

    // wrapper solely to bind the OnPlace event from PlacePoint
    private void CheckAnswers(PlacePoint p, Grabbable g)
    {
        // The event's piece and place point are ignored, because the check reads all three place
        // points itself.
        CheckAnswers();
    }

    public void PlayPlaceAudio(PlacePointNetworked placePoint)
    {
        // There is a single shared source, so a new placement cuts off a sound that is still
        // playing. The source is moved to the place point before it plays again.
        placeAudioSource.Stop();
        placeAudioSource.transform.position = placePoint.transform.position;
        placeAudioSource.Play();
    }

    private bool TryGetVarForPlacePoint(PlacePointNetworked placePoint, out AlgebraProblemGenerator.Var var)
    {
        if (placePoint == xPlacepoint)
        {
            var = AlgebraProblemGenerator.Var.X;
            return true;
        }

        if (placePoint == yPlacepoint)
        {
            var = AlgebraProblemGenerator.Var.Y;
            return true;
        }

        if (placePoint == zPlacepoint)
        {
            var = AlgebraProblemGenerator.Var.Z;
            return true;
        }

        // On false, the out value defaults to X, so callers must test the return value before
        // using it.
        var = AlgebraProblemGenerator.Var.X;
        return false;
    }

    private string VarToLabel(AlgebraProblemGenerator.Var var)
    {
        switch (var)
        {
            case AlgebraProblemGenerator.Var.X: return "X";
            case AlgebraProblemGenerator.Var.Y: return "Y";
            case AlgebraProblemGenerator.Var.Z: return "Z";
            // Any value that is not X, Y or Z is shown as "?".
            default: return "?";
        }
    }

    public void PlayRemoveAudio(PlacePointNetworked placePoint)
    {
        // This works the same way as PlayPlaceAudio, with a separate source, so place and remove
        // sounds can overlap.
        removeAudioSource.Stop();
        removeAudioSource.transform.position = placePoint.transform.position;
        removeAudioSource.Play();
    }
}
