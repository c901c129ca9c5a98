/*
 * Copies another BoxCollider's size and center onto this object's BoxCollider, in the editor as
 * well as at runtime. The copy runs on every enable when copyOnAwake is set, and from an inspector
 * button.
 */
using NaughtyAttributes;
using UnityEngine;

[ExecuteAlways]
public class CopyBoxCollider : MonoBehaviour
{
    private BoxCollider myCollider;
    [SerializeField] private BoxCollider copyCollider;
    [SerializeField] private bool copyOnAwake = true;
    void OnEnable()
    {
        myCollider = GetComponent<BoxCollider>();
        if (copyOnAwake) Copy();
    }

    [Button]
    public void Copy()
    {
        myCollider.size = copyCollider.size;
        myCollider.center = copyCollider.center;
    }
}
