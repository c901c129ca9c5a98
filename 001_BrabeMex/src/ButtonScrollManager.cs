/*
 * Moves the assigned content object along world Y by unitsToMove per call: ScrollUp lowers its
 * position and ScrollDown raises it, with no limit on how far it travels.
 */
using UnityEngine;

public class ButtonScrollManager : MonoBehaviour
{
    [SerializeField]
    private GameObject scrollContent;
    [SerializeField]
    private float unitsToMove;

    private Vector3 moveVector;
    // Start is called before the first frame update
    void Start()
    {
        moveVector = new Vector3(0, unitsToMove, 0);
    }

    public void ScrollUp()
    {
        scrollContent.transform.position -= new Vector3(0, unitsToMove, 0);
    }

    public void ScrollDown()
    {
        scrollContent.transform.position += new Vector3(0, unitsToMove, 0);
    }
}
