/*
 * Exposes one public ReferenceTag field that can be set from the inspector or by other scripts.
 */
using UnityEngine;

public class UseReferenceTag : MonoBehaviour
{
    public ReferenceTag refTag;
 
    private void Start()
    {
    }
}
