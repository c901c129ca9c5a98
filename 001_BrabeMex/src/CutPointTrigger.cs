using UnityEngine;

public class CutPointTrigger : MonoBehaviour
{
    [SerializeField]
    string tagToLookFor;
    public bool isCut = false;
    /// <summary>
    /// Only the first matching entry counts. Deactivating stops further triggers, and isCut stays
    /// true.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag(tagToLookFor))
        {
            isCut = true;
            gameObject.SetActive(false); // set this to false and disable all child objecst
        }
    }
}
