using UnityEngine;

public class FreezeRigidBodyEnabler : MonoBehaviour
{
    [SerializeField] // drag the object holding the rigidbodies to freeze
    FreezeRigidBody Freezer;
    [SerializeField] // true if wanna unfreeze the the component
    bool Unfreeze;

    private void OnEnable()
    {
        // This acts on every enable, so toggling this object reapplies the freeze or unfreeze.
        if (Unfreeze == false)
        {
            Freezer.FreezeAll();
        }
        else
        {
            Freezer.UnFreezeAll();
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
