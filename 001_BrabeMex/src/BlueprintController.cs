/*
 * Drives pointing, selecting and placing of blueprint pieces with a ray from a finger transform.
 * Each fixed step redraws the ray line and runs the handler for the current state. Selecting
 * highlights or picks a selectable piece. Placing moves the blueprint's placeholder piece to the
 * aimed cell and places the selected piece there on a press. ChangeState shows the placeholder
 * while Placing and hides it on leaving, and the press flag is set by the input action and cleared
 * once a press has been used.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.XR;

public class BlueprintController : MonoBehaviour
{
    [SerializeField]
    private LineRenderer lineRenderer;
    private Material defaultLineMat;

    public InputAction selectAction;

    public enum State
    {
        Idle, Selecting, Placing
    }

    public Blueprint blueprint;

    public State state = State.Idle;

    [SerializeField]
    private Transform finger;
    RaycastHit hit;

    [SerializeField] private float raycastDistance = 5f;

    /// <summary>
    /// True from press until release, or until a selection or placement uses it, so one press acts
    /// once.
    /// </summary>
    bool trySelect;

    BlueprintPiece selected;
    BlueprintPiece highlighted;

    private void Start()
    {
        defaultLineMat = lineRenderer.material;
        
        selectAction.Enable();
        selectAction.started += (ctx) => {trySelect = true;};
        selectAction.canceled += (ctx) => {trySelect = false;};
    }

    void FixedUpdate()
    {
        // The line is drawn at full length here; the state handlers shorten it to the hit point.
        lineRenderer.SetPosition(0, finger.transform.position);
        lineRenderer.SetPosition(1, finger.transform.position + finger.transform.forward * raycastDistance);

        switch (state)
        {
            case State.Selecting:
                Selecting();
                break;
            case State.Placing:
                Placing();
                break;
        }
    }

    void ChangeState(State newState)
    {
        switch (state)
        {
            case State.Idle:
                break;
            case State.Selecting:
                break;
            case State.Placing:
                blueprint.placeholder.gameObject.SetActive(false);
                break;
        }

        switch (newState)
        {
            case State.Idle:
                break;
            case State.Selecting:
                break;
            case State.Placing:
                blueprint.placeholder.gameObject.SetActive(true);
                break;
        }

        state = newState;
    }

    void Selecting()
    {
        // The previous highlight is undone at the start of each step, so a highlight lasts only
        // while the ray stays on the piece.
        if (highlighted != null)
        {
            highlighted.meshRenderer.material = highlighted.defaultMat;
            highlighted = null;

            lineRenderer.material = defaultLineMat;
        }

        if (!Physics.Raycast(finger.position, finger.forward, out hit, raycastDistance)) return;

        lineRenderer.SetPosition(1, hit.point);

        if (hit.collider.tag == "Blueprint_Piece")
        {
            if (!hit.collider.TryGetComponent(out BlueprintPiece piece)) return;

            if (!piece.selectable) return;

            if (trySelect)
            {
                selected = piece;
                selected.Select();

                ChangeState(State.Placing);

                    trySelect = false;
            }
            else
            {
                highlighted = piece;
                piece.meshRenderer.material = blueprint.highlightMat;
                lineRenderer.material = blueprint.highlightMat;
            }
        }
    }

    void Placing()
    {
        // This ray tests every layer and includes trigger colliders. Missing everything while
        // pressing cancels placing and deselects the piece.
        if (!Physics.Raycast(finger.position, finger.forward, out hit, raycastDistance,
            ~0,
            QueryTriggerInteraction.Collide))
        {
            if (trySelect)
            {
                ChangeState(State.Selecting);

                if (selected)
                {
                    selected.Deselect();
                    selected = null;
                }
            }

            return;
        }

        lineRenderer.SetPosition(1, hit.point);

        if (!hit.collider.TryGetComponent(out Blueprint _blueprint)) return;
        if (blueprint != _blueprint) return;

        // The hit point, taken in this controller's local space, becomes a grid cell plus the
        // piece's offset and is then truncated to integers, so 3.9 becomes 3.
        Vector3 pos = blueprint.grid.LocalToCell(this.transform.InverseTransformPoint(hit.point)) + selected.positionOffset;
        Vector2Int gridHit = new Vector2Int((int)pos.x, (int)pos.y);

        blueprint.placeholderPiece.piece.MoveTo(gridHit);

        // Any overlap the placeholder reports tints it and blocks placing for this step.
        if (blueprint.placeholderPiece.collidingWith.Count > 0)
        {
            blueprint.placeholderPiece.piece.meshRenderer.sharedMaterial = blueprint.collideMat;
            return;
        }
        else
        {
            blueprint.placeholderPiece.piece.meshRenderer.sharedMaterial = blueprint.placeholderPiece.piece.defaultMat;
        }

        if (trySelect)
        {
            PlaceSelected(gridHit);
            trySelect = false;
        }
    }

    /// <summary>
    /// MoveTo may refuse an occupied cell, but the piece is still deselected and control returns to
    /// Selecting.
    /// </summary>
    void PlaceSelected(Vector2Int pos)
    {
        selected.MoveTo(pos);
        selected.Deselect();
        selected = null;

        ChangeState(State.Selecting);
    }
}
