using UnityEngine;

public class EquationScaleCollider : MonoBehaviour
{
    /// <summary>
    /// Tag to ensure even when inactive, this collider should be ignored
    /// </summary>
    [SerializeField]
    public string preventEscapeTag;
    private CapsuleCollider capsuleCollider;
    // Start is called before the first frame update
    void Start()
    {
        capsuleCollider = GetComponent<CapsuleCollider>();
    }

    private void OnTriggerExit(Collider other)
    {
        //If found out of bound object
        if (other.CompareTag(preventEscapeTag))
        {
            //if outside bounds
            if (!capsuleCollider.bounds.Contains(other.transform.position))
            {
                //locate closest point
                Vector3 closest = capsuleCollider.ClosestPoint(other.transform.position);
                // Moves the escaping object back to the nearest point on the capsule surface.
                other.transform.position = closest;
            }
        }
    }
}
