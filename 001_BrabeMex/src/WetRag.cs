/*
 * While isActive is set, a collision with a collider tagged tagToCheck sets the MonoFlag on that
 * collider's rigidbody to true. SetActive and SetInactive toggle this, and debug logs trace each
 * check that passes.
 */
using UnityEngine;

public class WetRag : MonoBehaviour
{
    [SerializeField] 
    public bool isActive;

    [SerializeField] 
    private string tagToCheck;

    public void SetActive()
    {
        isActive = true;
    }

    public void SetInactive()
    {
        isActive = false;
    }

    private void OnCollisionEnter(Collision other)
    {
        if (!isActive)
            return;
        
        Debug.Log("abc?");
        Debug.Log(other.collider.tag + ", " + tagToCheck);
        
        if (!other.collider.CompareTag(tagToCheck))
            return;
        
        Debug.Log("abcde?");

        MonoFlag flag;
        
        // MonoFlag is looked up on the rigidbody's object, not on the hit collider's.
        if(!other.collider.attachedRigidbody.TryGetComponent(out flag))
            return;
        
        
        Debug.Log("abcdefg?");
        
        flag.Set(true);
    }
}
