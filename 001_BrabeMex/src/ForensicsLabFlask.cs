/*
 * A flask whose liquid state is simply the active state of its liquid object.
 */
using UnityEngine;

public class ForensicsLabFlask : MonoBehaviour
{
    [SerializeField] private GameObject liquidObject;
    
    public bool hasLiquid
    {
        get { return liquidObject.activeInHierarchy; }
        set { liquidObject.SetActive(value); }
    }
}
