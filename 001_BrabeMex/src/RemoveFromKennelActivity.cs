/*
 * Exposes Bite, Cower and SniffObject as public methods with empty bodies, so calling them has no
 * effect.
 */
using UnityEngine;

public class RemoveFromKennelActivity : MonoBehaviour
{
    public void Bite()
    {
        
    }

    public void Cower()
    {
        
    }

    public void SniffObject(Transform transform)
    {
        
    }
}
