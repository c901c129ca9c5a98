/*
 * Optionally sets the sibling Rigidbody's centre of mass from the inspector when the object
 * starts.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class RigidbodyOverride : MonoBehaviour
{
    Rigidbody _rigidbody;
    /// <summary>
    /// Looks up the Rigidbody on first use and caches it for later calls.
    /// </summary>
    private Rigidbody GetRigidbody
    {
        get
        {
            if (_rigidbody == null)
            {
                _rigidbody = GetComponent<Rigidbody>();
            }

            return _rigidbody;
        }
    }

    public Vector3 centerOfMass;
    public bool overrideCenterOfMass;

    void Start()
    {
        if (overrideCenterOfMass)
        {
            GetRigidbody.centerOfMass = centerOfMass;
        }
    }

    /// <summary>
    /// Unity's Reset restores these defaults when the component is added or reset in the editor.
    /// </summary>
    private void Reset()
    {
        centerOfMass = Vector3.zero;
        overrideCenterOfMass = false;
    }
}
